/*
 * Heals the caster once on cast by the amount for the skill level and spawns a heal effect under
 * the caster. It adds Cost to the caster's reserved MP. The server then despawns the skill once
 * just over one second has passed. The same level table fills the AMOUNT keyword for descriptions.
 */
using Mirror;
using UnityEngine;

public class ActiveSkill_HealSelf : ActiveSkill
{
    public float[] healTableByLevel = new float[3] { 1f, 1f, 2f };
    public GameObject healFxPrefab;
    
    private float timer = 0f;

    public override int GetPossibleMaxLevel()
    {
        // Levels reach at least as far as the heal table, which holds three by default.
        return Mathf.Max(base.GetPossibleMaxLevel(), healTableByLevel.Length);
    }

    protected override void OnServerUpdate()
    {
        base.OnServerUpdate();
        this.timer += Time.deltaTime;
        // The timer only grows, so the skill despawns on the first server update after one second.
        if (this.timer > 1f)
        {
            this.Despawn();
        }
    }

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        RpcHeal(base.NetworkCaster.transform.position + new Vector3(0, -0.0001f));
        NetworkCaster.Heal(healTableByLevel.SafeRandomAccess(Level));
        NetworkCaster.NetworkreservedMp += Cost;
    }

    /// <summary>
    /// Spawns the heal effect from the sprite effect pool at the given position; OnStartMagic calls
    /// it directly.
    /// </summary>
    public void RpcHeal(Vector3 pos)
    {
        SpriteFx.Pool.Spawn(healFxPrefab, pos);
    }

    public override string GetEffectString(bool calculateWithAP, float ap)
    {
        var baseString = base.GetEffectString(calculateWithAP, ap);
        return baseString;
    }

    public override string GetSpecsValue(int level)
    {
        return KeywordDatabase.Convert(base.GetSpecsValue(level), false, true);
    }

    public override Loc.KeywordValue[] BuildKeywords(int level)
    {
        // Uses the same table as the actual heal, so text and effect stay in step.
        string damageValue = healTableByLevel.SafeRandomAccess(level).ToString();
        var keywords = new Loc.KeywordValue[] {
            new Loc.KeywordValue("AMOUNT", damageValue),
        };

        return keywords;
    }
}
