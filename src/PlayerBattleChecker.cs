/*
 * Decides on the server whether its avatar is in battle. Every half-second timer tick it
 * circle-casts around the avatar, counts living, targetable avatars it finds hostile through
 * GetRelation, and calls StartBattle or StopBattle only when that count moves between zero and
 * non-zero. A dead avatar counts zero hostiles, so it leaves battle at the next check.
 */
using Mirror;
using UnityEngine;

public class PlayerBattleChecker : NetworkBehaviour
{
    /// <summary>
    /// World-unit radius of the scan, also drawn as a gizmo in the editor.
    /// </summary>
    public float battleCheckRadius = 10; 

    int checkCount = 0;
    bool isInBattle = false;

    Timer checkInterval = new Timer(0.5f);

    public UnitAvatar Avatar { get; private set; }

    /// <summary>
    /// One static buffer for all instances, so each check can see at most 22 hits; Update reads it
    /// right after filling it.
    /// </summary>
    static RaycastHit2D[] hits = new RaycastHit2D[22];

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, battleCheckRadius);
    }

    void Awake()
    {
        Avatar = GetComponent<UnitAvatar>();
    }

    // Update is called once per frame
    [ServerCallback]
    void Update()
    {
        // Skips the scan when no server is running, as well as on clients through ServerCallback.
        if (!NetworkServer.active)
            return;

        if (checkInterval.Update(Time.deltaTime))
        {
            // Reset before the dead check, so a dead avatar's tick always ends with a count of
            // zero.
            checkCount = 0;

            if (!Avatar.IsDead)
            {
                // A zero direction and zero distance make this a plain overlap test of the circle.
                int count = Physics2D.CircleCastNonAlloc(transform.position, battleCheckRadius, Vector2.zero, hits, 0, CombatManager.Topdown1FLayerMask);
                for (int i = 0; i < count; i++)
                {
                    if (hits[i].transform == null)
                        continue;

                    Hitbox hitbox = hits[i].transform.GetComponent<Hitbox>();
                    CombatBehaviour otherCombatBehaviour = hitbox != null ? hitbox.GetCombatBehaviour(default) : null;

                    if (!otherCombatBehaviour)
                        continue;
                    if (otherCombatBehaviour == this)
                        continue;

                    if (otherCombatBehaviour is UnitAvatar otherAvatar && !otherAvatar.IsDead && !otherAvatar.canBeTarget.IsFalse() &&
                        GetRelation(otherAvatar) == ERelationBehaviour.Hostile)
                    {
                        checkCount++;
                    }
                }
            }

            // isInBattle only changes on an edge, so StartBattle and StopBattle are not repeated
            // on every tick.
            if (isInBattle)
            {
                if (checkCount == 0)
                {
                    isInBattle = false;
                    Avatar.StopBattle();
                }
            }
            else
            {
                if (checkCount > 0)
                {
                    isInBattle = true;
                    Avatar.StartBattle();
                }
            }
        }
    }

    /// <summary>
    /// Uses the target's NetworkLeader faction and selector when it has a leader, and the target's
    /// own otherwise, always measured against this avatar's faction.
    /// </summary>
    public ERelationBehaviour GetRelation(UnitAvatar target) 
    {
        if (target.NetworkLeader)
        {
            return RuntimeFactionManager.Instance.GetRelationBehaviour(target.NetworkLeader.faction, Avatar.faction, target.NetworkLeader.attackableTargetSelector);
        }

        return RuntimeFactionManager.Instance.GetRelationBehaviour(target.faction, Avatar.faction, target.attackableTargetSelector);
    }
}
