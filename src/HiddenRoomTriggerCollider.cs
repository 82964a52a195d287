/*
 * Makes a breakable wall that hides a secret room. Only direct attacks wear down its hit points.
 * At zero it raises OnBreakServerside with its position and room index, despawns across the
 * network and reports the find to the dungeon manager.
 */
using UnityEngine;
using Mirror;
using System;

public class HiddenRoomTriggerCollider : CombatBehaviour
{
    public BoxCollider2D boxCollider;
    public float hp = 50;
    public int hiddenRoomIndex = -1;
    public event Action<Vector3, int> OnBreakServerside;
    /// <summary>
    /// Sizes the collider by passage direction: 0 gives 3x1, 1 and 3 give 1x3, and 2 gives 3x2
    /// shifted up half a unit. Any other value leaves the collider unchanged.
    /// </summary>
    public void SetPassageDir(int dir)
    {
        switch (dir)
        {
            case 0:
                boxCollider.size = new Vector2(3, 1);
                break;
            case 1:
            case 3:
                boxCollider.size = new Vector2(1, 3);
                break;
            case 2:
                boxCollider.size = new Vector2(3, 2);
                boxCollider.offset = new Vector2(0, 0.5f);
                break;
        }
    }
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        if(instance.fromType == EDamageFromType.DirectAttack)
        {
            // Every direct hit counts as at least 20, so with the default 50 hp three 5-damage
            // hits take it to 30, 10 and then -10, which breaks it.
            float decreaseHp = instance.damage;
            if(decreaseHp <=20)
                decreaseHp = 20;

            hp -= decreaseHp;
            if(hp <= 0)
            {
                Debug.Log("트리거 오브젝트 부서짐", gameObject);
                OnBreakServerside?.Invoke(transform.position, hiddenRoomIndex);
                OnBreakServerside = null;

                NetworkServer.Destroy(gameObject);

                if (DungeonManager.Instance != null)
                {
                    DungeonManager.Instance.FoundHiddenRoom();
                }
            }
            return EApplyDamageResult.Success;
        }
        return EApplyDamageResult.Fail_Absolute;
    }
}
