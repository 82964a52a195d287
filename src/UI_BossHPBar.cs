using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boss HP bar on the HUD: shows the boss's name and hp, plays a lost-hp effect (big over 5% of the
/// bar) and throws off a piece of the bar for each loss. Hide fades it out and removes it.
/// </summary>
public class UI_BossHPBar : UIBase
{
    [Header("Info")]
    public TextMeshProUGUI nameText;
    public Image valueImage;

    [Header("Lost HP Bar Animation")]
    public Animator2D_UI hpLostFx;
    public Animator2D_UI hpLostBigFx;

    [Header("Lost HP Bar Particle")]
    public UI_BossHPLostFx[] hpLostBarFxPool = new UI_BossHPLostFx[0];
    private int currentBarIndex;

    [Header("Hide")]
    public float hideSpeed = 2f;
    private bool hiding;

    protected UnitAI_BossBasic bossAI;

    protected UnitAvatar Boss => bossAI ? bossAI.Avatar : null;

    public void SetBossAI(UnitAI_BossBasic ai)
    {
        bossAI = ai;
        hiding = false;

        if (CanvasGroup)
            CanvasGroup.alpha = 1f;

        if (Boss)
        {
            if (nameText)
                nameText.text = Boss.Name;

            if (valueImage)
                valueImage.fillAmount = Mathf.Clamp01(Boss.HpRatio);
        }
    }

    protected virtual void LateUpdate()
    {
        if (hiding)
        {
            // Without a CanvasGroup the bar goes at once.
            float alpha = CanvasGroup ? CanvasGroup.alpha - hideSpeed * Time.deltaTime : 0f;
            if (alpha <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            CanvasGroup.alpha = alpha;
            return;
        }

        if (bossAI)
            UpdateHP();
    }

    /// <summary>
    /// Moves the fill to the boss's hp ratio and plays the loss effects for a drop.
    /// </summary>
    protected virtual void UpdateHP()
    {
        if (!Boss || !valueImage)
            return;

        float newFill = Mathf.Clamp01(Boss.HpRatio);

        if (valueImage.fillAmount > newFill)
        {
            float lostFill = valueImage.fillAmount - newFill;
            SpawnLostBarFx(valueImage.rectTransform, newFill, lostFill);

            Animator2D_UI fx = lostFill > 0.05f ? hpLostBigFx : hpLostFx;
            if (fx)
            {
                if (!fx.gameObject.activeSelf)
                    fx.gameObject.SetActive(true);

                fx.transform.position = valueImage.rectTransform.position;
                if (fx.transform is RectTransform rt)
                    rt.anchoredPosition += new Vector2(valueImage.rectTransform.sizeDelta.x * newFill, 0);

                fx.SetEntryState();
            }
        }

        valueImage.fillAmount = newFill;
    }

    /// <summary>
    /// Throws a piece as wide as the lost part off the new fill edge of bar.
    /// </summary>
    protected void SpawnLostBarFx(RectTransform bar, float newFill, float lostFill)
    {
        if (hpLostBarFxPool.Length == 0)
            return;

        float barWidth = bar.sizeDelta.x;

        UI_BossHPLostFx piece = hpLostBarFxPool[currentBarIndex];
        piece.Spawn();
        piece.transform.position = bar.position;
        piece.rectTransform.anchoredPosition += new Vector2(barWidth * newFill, 0);
        piece.SetLostValue(barWidth * lostFill);

        if (lostFill > Mathf.Epsilon)
        {
            // 120 to 200 pixels per second, scaled by the loss against 5% of the bar (at most 1.25).
            float velocity = (160f + Random.Range(-40f, 40f)) * Mathf.Clamp(lostFill / 0.05f, 0f, 1.25f);
            piece.SetVelocity(BratavexUtility.GetVector3FromAngle(-40f + Random.Range(-10f, 10f)) * velocity);
        }

        currentBarIndex = (currentBarIndex + 1) % hpLostBarFxPool.Length;
    }

    /// <summary>
    /// The fight is over: the bar fades out and is removed.
    /// </summary>
    public void Hide()
    {
        hiding = true;
    }
}
