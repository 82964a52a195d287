/*
 * Makes every unit hit by the DARKCLOUD combo effect receive a burn debuff credited to this
 * avatar. On enable it looks up that effect once, stores it and subscribes to its attack event; on
 * disable it unsubscribes through the stored reference and clears it. If DARKCLOUD is missing or
 * disabled at enable time, nothing is hooked until the next enable.
 */
using UnityEngine;
using Mirror;
public class Charm_BlazingStormcloud : Charm_StatusInstance
{
    public CharacterDebuff_Burn debuffPrefab;

    /// <summary>
    /// Kept so OnDisabledEffect unsubscribes from the same instance it subscribed to.
    /// </summary>
    private ComboEffect_DarkCloud darkCloudEffect;
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (NetworkAvatar && NetworkAvatar.Inventory)
        {
            var comboEffect = NetworkAvatar.Inventory.FindComboEffect("DARKCLOUD");
            if (comboEffect != null && comboEffect.isEnabled)
            {
                var darkCloudEffect = comboEffect as ComboEffect_DarkCloud;
                if (darkCloudEffect is not null)
                {
                    this.darkCloudEffect = darkCloudEffect;
                    this.darkCloudEffect.OnAttackUnit += InflictBurn;
                }
            }
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (darkCloudEffect)
        {
            darkCloudEffect.OnAttackUnit -= InflictBurn;
            darkCloudEffect = null;
        }
    }

    private void InflictBurn(UnitAvatar target)
    {
        // The debuff is applied with this avatar as its source.
        target.ApplyDebuff(debuffPrefab, NetworkAvatar);
    }
}
