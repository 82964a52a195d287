/*
 * Spawns an effect at the target point and scans units within a radius of 1 there. It applies
 * mindControlBuffPrefab to the first unit outside the caster's faction, then despawns the skill.
 */
using Mirror;
using UnityEngine;

public class ActiveSkill_TempMindControl : ActiveSkill
{
    public GameObject mindControlFxPrefab;
    public CharacterBuff_TempMindControl mindControlBuffPrefab;

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        SpriteFx.Pool.Spawn(mindControlFxPrefab, CastTargetPos, null);

        RaycastHit2D[] hitList = Physics2D.CircleCastAll(CastTargetPos, 1f, Vector2.zero, 0f, CombatManager.Topdown1FLayerMask);
        foreach (RaycastHit2D hit in hitList)
        {
            if (hit)
            {
                UnitAvatar unit = hit.transform.GetComponent<UnitAvatar>();
                if (unit.faction != NetworkCaster.faction)
                {
                    unit.ApplyBuff(mindControlBuffPrefab);
                    // At most one unit is affected per cast.
                    break;
                }
            }
        }
        Despawn();
    }
}
