/*
 * Changes the owner's critical damage bonus by critDamageOnApplied while any hostile grounded
 * creature is close. OnUpdate samples creatures every checkTimer interval. It adds or removes the
 * bonus only when the result differs from applied, so the stat changes once per transition.
 * applied is synced to clients, where its hook switches between enableSprite and disableSprite,
 * and this object follows the owner.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_CritAndRanged : Charm_StatusInstance
{
    public Timer checkTimer = new Timer(0.1f);
    public float disableRange = 3f;

    [SyncVar(hook = nameof(HookApplyValue))]
    public bool applied;

    /// <summary>
    /// Weaver-made setter of applied: stores the value and runs HookApplyValue on a change.
    /// </summary>
    public bool Networkapplied
    {
        get { return applied; }
        set
        {
            bool oldValue = applied;
            if (oldValue == value) return;
            applied = value;
            HookApplyValue(oldValue, value);
        }
    }
    /// <summary>
    /// The default of -25 makes this a penalty. The keyword is drawn in the negative color whenever
    /// the value is zero or below.
    /// </summary>
    public int critDamageOnApplied = -25;

    public SpriteRenderer enableSprite;
    public SpriteRenderer disableSprite;

    public override KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        return new KeywordValue[]
        {
            new KeywordValue("VALUE", critDamageOnApplied.ToString(), critDamageOnApplied <= 0 ? GetNegativeColor(0) : GetPositiveColor(0))
        };
    }

    protected override void Update_Client()
    {
        base.Update_Client();

        // With no owner, the indicator is moved far away to (-1000, -1000).
        if (NetworkAvatar)
            transform.position = NetworkAvatar.transform.position;
        else
            transform.position = new Vector3(-1000f, -1000f);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (checkTimer.Update(Time.deltaTime))
        {
            bool enable = false;

            foreach (var item in CombatManager.Instance.AllCreatures)
            {
                if (!item)
                    continue;

                if (item.IsDead)
                    continue;

                //Exclude self
                if (item == NetworkAvatar)
                    continue;

                //Topdown2D 몬스터만 쳐야함. Skip trap
                if (item.canBeTarget.IsFalse() || item.TopdownActor.YPos > 5f)
                    continue;

                if (!item.gameObject.activeSelf)
                    continue;

                // Only creatures whose faction is among the owner's hostile layers count.
                if (!CombatManager.ContainsAttackableFaction(NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None), item.faction))
                    continue;

                // Squared distances avoid a square root. With a range of 3, a creature 2.5 away
                // gives 6.25 < 9 and turns the effect on.
                if ((NetworkAvatar.transform.position - item.transform.position).sqrMagnitude < disableRange * disableRange)
                {
                    enable = true;
                    break;
                }
            }

            // The stat changes before applied is updated, and only on a transition, so repeated
            // checks never stack the bonus.
            if (enable != applied)
            {
                if (enable)
                {
                    NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, critDamageOnApplied);
                }
                else
                {
                    NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -critDamageOnApplied);
                }

                Networkapplied = enable;
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();
        // Takes the bonus back if it is still in force, so disabling leaves the stat as it was
        // before.
        if (applied)
        {
            NetworkAvatar.AddCustomStat(ECustomStat.CriticalDamageBonus, -critDamageOnApplied);
            Networkapplied = false;
        }
    }

    /// <summary>
    /// Runs on clients when the synced value changes, and through Networkapplied on the side that
    /// sets it.
    /// </summary>
    void HookApplyValue(bool oldValue, bool newValue)
    {
        enableSprite.enabled = newValue;
        disableSprite.enabled = !newValue;
    }
}
