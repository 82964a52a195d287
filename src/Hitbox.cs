/*
 * Links a hitbox object to its CombatBehaviour, optionally filtering hits by height layer through
 * an IHitboxYLayerChecker that Awake finds on the owner.
 */
using UnityEngine;

public class Hitbox : MonoBehaviour
{
    public CombatBehaviour combatBehaviour;
    public IHitboxYLayerChecker yLayer;


    public CombatBehaviour GetCombatBehaviour(int attackingLayer = -1)
    {
        // An attacking layer of -1 or a missing checker means no filtering; otherwise a layer that
        // differs from the checker's returns null.
        if (attackingLayer == -1 || yLayer == null || yLayer.HitboxLayer == attackingLayer)
            return combatBehaviour;

        return null;
    }

    private void Awake()
    {
        if (combatBehaviour != null)
        {
            yLayer = combatBehaviour.GetComponent<IHitboxYLayerChecker>();
        }
    }
}
