/*
 * Spawns an effect at the target point, looks for corpses within a radius of 1 there, and revives
 * the first one found at full health. The revived unit joins the caster's faction with the caster
 * as its leader, then the skill despawns itself.
 */
using Mirror;
using UnityEngine;

public class ActiveSkill_Resurrection : ActiveSkill
{
    public GameObject mindControlFxPrefab;

    protected override void OnStartMagic()
    {
        base.OnStartMagic();

        SpriteFx.Pool.Spawn(mindControlFxPrefab, CastTargetPos, null);

        RaycastHit2D[] hitList = Physics2D.CircleCastAll(CastTargetPos, 1f, Vector2.zero, 0f, CombatManager.TopdownCorpseLayerMask);
        foreach (RaycastHit2D hit in hitList)
        {
            if (hit)
            {
                UnitAvatar unit = hit.transform.GetComponent<UnitAvatar>();
                unit.Revive(unit.MaxHp);
                unit.ChangeFaction(NetworkCaster.faction);
                unit.SetLeader(NetworkCaster, true);
                // Only one corpse is raised per cast, even when several lie inside the circle.
                break;
            }
        }
        Despawn();
    }
}
