/*
 * A heal potion: drinking applies a buff whose strength is amplified, reduced by the hard-mode
 * DECLINE percentage. Clients also hear a regeneration sound and see a sprite effect. The tooltip
 * fills in the buff duration and the same reduced strength.
 */
using Mirror;
using FMODUnity;
using UnityEngine;

public class PotionEffect_AppleJuice : PotionEffect
{
    public CharacterBuff buffPrefab;
    public float amplified = 1;

    public override bool IsHealEffectPotion => true;

    public GameObject regenerationFxPrefab;

    public EventReference regenerationSoundEvent;

    public override void CreateEffect_OnDrink(UnitAvatar avatar)
    {
        // The base call runs first so consumption and the drink-visual RPC happen before the buff.
        base.CreateEffect_OnDrink(avatar);

        float am = amplified;

        int dec;

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("DECLINE", out dec))
        {
            // DECLINE is a percentage: amplified 1 with DECLINE 25 gives 0.75, and 100 gives 0.
            float de = dec / 100f;

            am -= am * de;
        }

        avatar.ApplyBuff<CharacterBuff>(buffPrefab, am);
    }

    public override void CreateDrinkVisual(Vector3 position)
    {
        base.CreateDrinkVisual(position);

        var fev = RuntimeManager.CreateInstance(regenerationSoundEvent);
        fev.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        fev.start();
        fev.release();

        SpriteFx.Pool.Spawn(regenerationFxPrefab, position, null);
    }

    public override string GetEffectString(string start, string end)
    {
        float am = amplified;

        int dec;

        // The same reduction is repeated so the tooltip shows the applied strength.
        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("DECLINE", out dec))
        {
            float de = dec / 100f;

            am -= am * de;
        }


        // "0.#" keeps at most one decimal, so 0.75 is shown as "0.8".
        Loc.KeywordValue[] keys = new[] { 
            new Loc.KeywordValue("TIME", buffPrefab.defaultDuration.ToString()), 
            new Loc.KeywordValue("HEAL", am.ToString("0.#"))
        };


        return Loc.Convert(base.GetEffectString(start, end), keys);
    }

}
