using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Boss bar of the armadillo riding its golem: besides the boss's hp it shows the golem's hp,
/// which fills again each time the armadillo climbs back into the golem (InSlot).
/// </summary>
public class UI_LibraryBossHPBar : UI_BossHPBar
{
    [Header("Golem")]
    public Image golemValueImage;
    public Animator2D_UI inSlotFx;

    private Unit_ArmadilloGolem golem;

    private float GolemRatio => golem && golem.MaxHp > 0f ? Mathf.Clamp01(golem.hp / golem.MaxHp) : 0f;

    public void SetGolem(Unit_ArmadilloGolem golem)
    {
        this.golem = golem;

        if (golemValueImage)
            golemValueImage.fillAmount = GolemRatio;
    }

    /// <summary>
    /// The armadillo is back in the golem: the golem bar shows its revived hp at once.
    /// </summary>
    public void InSlot()
    {
        if (golemValueImage)
            golemValueImage.fillAmount = GolemRatio;

        if (inSlotFx)
        {
            inSlotFx.gameObject.SetActive(true);
            inSlotFx.SetEntryState();
        }
    }

    protected override void UpdateHP()
    {
        base.UpdateHP();

        if (!golem || !golemValueImage)
            return;

        float newFill = GolemRatio;
        if (golemValueImage.fillAmount > newFill)
            SpawnLostBarFx(golemValueImage.rectTransform, newFill, golemValueImage.fillAmount - newFill);

        golemValueImage.fillAmount = newFill;
    }
}
