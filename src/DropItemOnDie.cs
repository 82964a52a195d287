/*
 * Awake hooks HandleDie onto the UnitAvatar's OnDie, and OnDestroy unhooks it, so drops need a
 * UnitAvatar on the same object. On death, HandleDie works out the experience and coin totals and
 * passes them to DropEXP and DropMoney. Those load their prefabs from Resources, spawn each piece
 * on the server at the monster's position with z set to 0, and push it in a random direction.
 */
using Mirror;
using UnityEngine;

/// <summary>
/// What a monster leaves when it dies (server only): experience for every player, raised by that
/// player's EXPDrop percent and split into 100-point orbs, and coins, scaled by
/// randomDropMoneyPercent and the killer's MoneyDrop percent. SetEXPBonus adds to the experience;
/// a proliferating monster gives half its proliferate percent less.
/// </summary>
public class DropItemOnDie : MonoBehaviour
{
    [Header("EXP")]
    public int exp = 100;

    [Header("Money")]
    public int money = 3;
    public float randomDropMoneyPercent = 100f;

    private int expBonus;
    private int proliferate;
    private UnitAvatar avatar;

    private void Awake()
    {
        avatar = GetComponent<UnitAvatar>();
        if (avatar)
        {
            avatar.OnDie += HandleDie;
        }
    }

    private void OnDestroy()
    {
        if (avatar)
        {
            avatar.OnDie -= HandleDie;
        }
    }

    /// <summary>
    /// Each call replaces both values set by an earlier call.
    /// </summary>
    public void SetEXPBonus(int bonus, int proliferate = 0)
    {
        expBonus = bonus;
        this.proliferate = proliferate;
    }

    private void HandleDie(DamageInstance diedFrom)
    {
        if (!avatar.isServer)
        {
            return;
        }

        int totalExp = exp + expBonus;
        if (proliferate > 0)
        {
            // Example: exp 100 plus a bonus of 20, with proliferate 40, gives 120 × (1 − 0.2) =
            // 96.
            totalExp = Mathf.RoundToInt(totalExp * (1 - proliferate * 0.5f / 100f));
        }
        if (totalExp > 0)
        {
            DropEXP(totalExp);
        }

        float moneyAmount = money * randomDropMoneyPercent / 100f;
        if (diedFrom != null && diedFrom.origin is UnitAvatar killer)
        {
            // Example: 3 coins at randomDropMoneyPercent 100, killed by a unit with MoneyDrop 50,
            // give 4.5. Damage whose origin is not a UnitAvatar gets no bonus.
            moneyAmount += moneyAmount * killer.GetCustomStat(ECustomStat.MoneyDrop) / 100f;
        }
        // The fraction is a chance for one more coin: 2.5 coins give 2, or 3 half of the time.
        int coins = Mathf.FloorToInt(moneyAmount);
        if (Random.value < moneyAmount - coins)
        {
            coins++;
        }
        DropMoney(coins);
    }

    private void DropEXP(int amount)
    {
        var normalExpPrefab = Resources.Load<GameObject>("Exp");
        var miniExpPrefab = Resources.Load<GameObject>("ExpMini");
        if (!normalExpPrefab)
        {
            return;
        }

        foreach (var kv in NetworkServer.connections)
        {
            // A connection without a player object still gets orbs, but they are untargeted and
            // get no EXPDrop bonus.
            UnitAvatar target = kv.Value.identity ? kv.Value.identity.GetComponent<UnitAvatar>() : null;
            int quantity = amount;
            if (target)
            {
                // The cast truncates the bonus: 96 with EXPDrop 10 gives 96 + 9 = 105.
                quantity += (int)(quantity * (target.GetCustomStat(ECustomStat.EXPDrop) / 100f));
            }

            // 105 splits into an orb of 100 and an orb of 5. The remainder uses ExpMini when that
            // prefab loads.
            for (int i = quantity; i > 0; i -= 100)
            {
                int expAmount = Mathf.Min(i, 100);
                var prefab = expAmount < 100 && miniExpPrefab ? miniExpPrefab : normalExpPrefab;
                var pos = transform.position;
                pos.z = 0f;

                var expObject = Instantiate(prefab, pos, Quaternion.identity);
                var expComp = expObject.GetComponent<Exp>();
                expComp.target = target;
                expComp.amount = expAmount;
                // Passing the target's object makes its connection the owner of the orb.
                NetworkServer.Spawn(expObject, target ? target.gameObject : null);
                expComp.AddPhysicalForce(Random.insideUnitCircle * 3f, Random.Range(3f, 5f));
            }
        }
    }

    private void DropMoney(int coins)
    {
        // Zero coins skip the Resources load.
        var moneyPrefab = coins > 0 ? Resources.Load<GameObject>("Money") : null;
        if (!moneyPrefab)
        {
            return;
        }

        for (int i = 0; i < coins; i++)
        {
            var pos = transform.position;
            pos.z = 0f;
            var moneyObject = Instantiate(moneyPrefab, pos, Quaternion.identity);
            NetworkServer.Spawn(moneyObject);
            moneyObject.GetComponent<Money>().AddPhysicalForce(Random.insideUnitCircle * 3f, Random.Range(3f, 5f));
        }
    }
}
