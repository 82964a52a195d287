using UnityEngine;

/// <summary>
/// Heals every unit of the target faction at each tick, then destroys itself when destroyTimer
/// expires.
/// </summary>
public class HealingZone : MonoBehaviour
{
    /// <summary>
    /// ally 또는 enemy(대상 진영)
    /// </summary>
    public string targetFaction;
    public float healRange = 6f;
    public Timer healTimer = new Timer(0.5f); //체력 회복 간격
    public float healAmount = 20; //회복 간격마다의 회복량
    public Timer destroyTimer = new Timer(3f); //해당 객체의 유지시간을 표시합니다.

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, healRange);
    }

    // Update is called once per frame
    void Update()
    {
        if (healTimer.Update(Time.deltaTime))
        {
            foreach (UnitAvatar unit in CombatManager.Instance.GetAllCreatureInFaction(targetFaction))
            {
                float distance = (transform.position - unit.transform.position).magnitude;
                // The heal radius is healRange, matching the gizmo drawing.
                if (distance < healRange)
                {
                    unit.Heal(healAmount, false);
                }
            }
        }

        //일정 시간 후 조건들에 대한 체크가 없더라도 삭제합니다.
        if (destroyTimer.Update(Time.deltaTime))
        {
            Destroy(gameObject);
        }
    }

    public void Initialize(string targetFaction, float destroyTime, float healAmount)
    {
        this.targetFaction = targetFaction;
        this.healAmount = healAmount;
        // The timer length is changed without resetting it, so it should be called before any time
        // has passed.
        this.destroyTimer.time = destroyTime;
    }
}
