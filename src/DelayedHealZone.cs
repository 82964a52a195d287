/*
 * Heals once after a delay: when its timer fires, it heals every creature of the target faction
 * within 3 units and then destroys its GameObject. Initialize must run before the timer fires,
 * because the faction lookup needs a registered faction.
 */
using UnityEngine;

public class DelayedHealZone : MonoBehaviour
{
    Timer           delayTimer = new Timer(1.0f);

    float healAmount;
    string targetFaction;

    private void Update()
    {
        if (delayTimer.Update(Time.deltaTime))
        {
            foreach (var targetCreature in CombatManager.Instance.GetAllCreatureInFaction(targetFaction))
            {
                if ((transform.position - targetCreature.transform.position).magnitude < 3.0f)
                {
                    targetCreature.Heal(healAmount, false);
                }
            }

            Destroy(gameObject);
        }
    }

    public void Initialize(string targetFaction, float healAmount, float delayTime)
    {
        this.targetFaction = targetFaction;
        this.healAmount = healAmount;
        this.delayTimer.SetTimer(0f);
        this.delayTimer.time = delayTime;
    }
}
