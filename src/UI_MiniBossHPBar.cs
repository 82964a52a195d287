/*
 * Screen-space health bar for a mini boss that adds loss effects to the base bar. Each LateUpdate,
 * before calling the base update, it compares the bar's fill with the target's health ratio. A
 * drop spawns a flying fragment from a round-robin pool and plays a small or big flash at the new
 * end of the fill. The bar also shows the target's name, refreshes it when the language changes,
 * and fades out through the canvas alpha after Hide.
 */
using TMPro;
using UnityEngine;

public class UI_MiniBossHPBar : UI_UnitHPBar
{
    [Header("Lost HP Bar Animation")]
    public Animator2D_UI hpLostFx;
    public Animator2D_UI hpLostBigFx;

    [Header("Lost HP Bar Particle")]
    public UI_BossHPLostFx[] hpLostBarFxPool = new UI_BossHPLostFx[0];
    private int currentBarIndex;

    public float showSpeed = 10f;
    public float hideSpeed = 2f;
    protected int fxDir = 1;

    public TextMeshProUGUI nameText;
    public CanvasGroup canvas;
    private bool hide;

    public override bool IsWorldUI => false;

    private void Awake()
    {
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void OnLanguageChanged(string language)
    {
        if (target == null)
            return;

        nameText.text = target.Name;
    }

    protected override void LateUpdate()
    {
        if (target)
        {
            var hpRatio = Mathf.Clamp(target.hp / target.MaxHp, 0f, 1f);

            if (valueImage.fillAmount > hpRatio)
            {
                // For example, fill 0.8 and health 0.7 give a loss of 0.1, which is above 0.05, so
                // the big flash plays.
                var lostBarRatio = valueImage.fillAmount - hpRatio;
                SpawnLostBarFx(hpRatio, lostBarRatio);

                if (lostBarRatio > 0.05f)
                {
                    if (!hpLostBigFx.gameObject.activeSelf)
                        hpLostBigFx.gameObject.SetActive(true);

                    // The flash is placed on the bar, then shifted right by the bar width times
                    // the health ratio; with width 200 and ratio 0.7 the shift is 140 units.
                    hpLostBigFx.transform.position = valueImage.rectTransform.position;
                    if (hpLostBigFx.transform is RectTransform rt)
                    {
                        rt.anchoredPosition += new Vector2(valueImage.rectTransform.sizeDelta.x * hpRatio, 0);
                    }
                    hpLostBigFx.SetEntryState();
                }
                else
                {
                    if (!hpLostFx.gameObject.activeSelf)
                        hpLostFx.gameObject.SetActive(true);

                    hpLostFx.transform.position = valueImage.rectTransform.position;
                    if (hpLostFx.transform is RectTransform rt)
                    {
                        rt.anchoredPosition += new Vector2(valueImage.rectTransform.sizeDelta.x * hpRatio, 0);
                    }
                    hpLostFx.SetEntryState();
                }
            }
        }

        base.LateUpdate();

        // Fades by hideSpeed per second; at the default of 2, full alpha reaches zero in half a
        // second.
        if (hide && canvas.alpha > 0)
        {
            canvas.alpha -= hideSpeed * Time.deltaTime;
        }
    }

    public override void SetTarget(UnitAvatar t)
    {
        base.SetTarget(t);

        if (t == null)
            return;

        nameText.text = t.Name;
    }

    private void SpawnLostBarFx(float hpRatio, float lostRatio)
    {
        var hpBarWidth = valueImage.rectTransform.sizeDelta.x;

        // Pool slots are used in order and wrap to 0, so once the pool is exhausted the oldest
        // fragment is spawned again.
        var target = hpLostBarFxPool[currentBarIndex];
        target.Spawn();

        target.transform.position = valueImage.rectTransform.position;
        target.rectTransform.anchoredPosition += new Vector2(hpBarWidth * hpRatio, 0);

        var lostAmount = hpBarWidth * lostRatio;
        target.SetLostValue(lostAmount);

        if (lostRatio > Mathf.Epsilon)
        {
            // Base speed is 120 to 200, scaled by the lost share relative to 5% and capped at
            // 1.25. A loss of 0.025 gives a factor of 0.5, so a speed of 60 to 100.
            var velocity = (160f + UnityEngine.Random.Range(-40f, 40f)) *
                Mathf.Clamp(lostRatio / 0.05f, 0f, 1.25f); // 5.0% -> 1.0f
            // The direction angle is -40 degrees, jittered by up to 10 either way.
            target.SetVelocity(BratavexUtility.GetVector3FromAngle(-40f + UnityEngine.Random.Range(-10f, 10f)) * velocity);
        }

        currentBarIndex++;
        if (currentBarIndex >= hpLostBarFxPool.Length)
        {
            currentBarIndex = 0;
        }
    }

    public override void Hide(bool forced = false)
    {
        hide = true;
        if (forced)
        {
            // A forced hide drops the alpha to 0 at once instead of fading.
            canvas.alpha = 0;
        }
    }

    public override void Show()
    {
        canvas.alpha = 1;
        hide = false;
    }
}
