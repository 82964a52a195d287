/*
 * Counts down a per-level timer; when it expires, gives the avatar 100 ABSOLUTEEVASION and shows a
 * barrier effect until one attack is evaded, then removes the stat and restarts the countdown. The
 * countdown runs only while the barrier is off, and the synced enabledEvasionBarrier flag keeps
 * the stat, the OnEvade subscription and the visual in step. Its hook spawns or dismisses the
 * barrier sprite on every change. Disabling takes down an active barrier and parks the timer at a
 * large value.
 */
using UnityEngine;
using Mirror;

public class Charm_BrokenSapphire : Charm_StatusInstance
{
    /// <summary>
    /// Seconds until the barrier appears, per level index: 16, 12, 8.
    /// </summary>
    public int[] timeByLevel = new int[3] { 16, 12, 8};
    private float currentTime = 0;

    [SyncVar(hook =nameof(OnEnabledEvasionBarrierChanged))]
    private bool enabledEvasionBarrier = false;
    /// <summary>
    /// Assign through this property rather than the field so the change is synced and
    /// OnEnabledEvasionBarrierChanged runs.
    /// </summary>
    public bool NetworkenabledEvasionBarrier { get => enabledEvasionBarrier; set => GeneratedSyncVarSetter(value, ref enabledEvasionBarrier, 128uL, OnEnabledEvasionBarrierChanged); }

    public GameObject evasionBarrierFxPrefab;
    private SpriteFx evasionBarrierFx;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string supplyStr = "";
        if (showAllLevel == false)
        {
            supplyStr = timeByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            supplyStr = timeByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" +
                timeByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp);
        }

        Loc.KeywordValue[] values = new Loc.KeywordValue[]
        {
            new Loc.KeywordValue("TIME", supplyStr, GetPositiveColor(virtualLevelOffset)),
        };

        return values;
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // The countdown starts full each time the effect is enabled.
        currentTime = timeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if(enabledEvasionBarrier)
        {
            NetworkenabledEvasionBarrier = false;
            NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", -100);
            NetworkAvatar.OnEvade -= OnEvade;
        }

        // Keeps the countdown far from zero until OnEnabledEffect sets it again.
        currentTime = 99999;
    }
    protected override void OnUpdatedLevel(int oldLevel, int newLevel)
    {
        base.OnUpdatedLevel(oldLevel, newLevel);

        // A level change can only shorten the wait: with 10 s left and a new time of 8, it becomes
        // 8; with 5 s left it stays 5.
        var newLevelTime = timeByLevel.SafeRandomAccess(LevelToIdx(newLevel), ArrayExtensions.ERandomAccessType.Clamp);
        if (currentTime >= newLevelTime)
        {
            currentTime = newLevelTime;
        }
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if(!enabledEvasionBarrier)
        {
            currentTime -= Time.deltaTime;

            // Raising the flag stops further countdown, so the stat and subscription are added
            // once per barrier.
            if(currentTime <= 0)
            {
                NetworkenabledEvasionBarrier = true;
                NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", 100);
                NetworkAvatar.OnEvade += OnEvade;
            }
        }
    }

    public void OnEnabledEvasionBarrierChanged(bool oldValue, bool newValue)
    {
        // Any existing effect is dismissed first: an AskardCircle animation override is asked to
        // end, and any other effect is despawned at once.
        if(evasionBarrierFx)
        {
            if (evasionBarrierFx.overrideAnimationTransition)
            {
                var fx = evasionBarrierFx.overrideAnimationTransition as SpriteFxAnimation_AskardCircle;
                if (fx == null)
                    evasionBarrierFx.Despawn();
                else
                    fx.EndRequest = true;
            }
            else
            {
                evasionBarrierFx.Despawn();
            }
            evasionBarrierFx = null;
        }

        if(newValue == true)
        {
            // The new effect is spawned just below the avatar, parented to it, with its body
            // raised to half the actor's height.
            evasionBarrierFx = SpriteFx.Pool.Spawn(evasionBarrierFxPrefab,
                    NetworkAvatar.transform.position + new Vector3(0, -0.001f, 0), NetworkAvatar.gameObject);
            evasionBarrierFx.SetParent(NetworkAvatar.transform);

            evasionBarrierFx.SetBodyYPos(NetworkAvatar.TopdownActor.size.y * 0.5f);
        }
    }

    private void OnEvade(DamageInstance damageInstance)
    {
        // An evade from damage that already carried 100 or more absolute evasion leaves the
        // barrier up.
        if(damageInstance.absoluteEvasionPercent >= 100)
        {
            Debug.Log("OnEvade ignore: absoluteEvasionPercent >= 100");
            return;
        }
        
        // Reverses the setup done in OnUpdate, then restarts the countdown at the current level's
        // time.
        NetworkenabledEvasionBarrier = false;
        NetworkAvatar.AddCustomStatUnsafe("ABSOLUTEEVASION", -100);
        NetworkAvatar.OnEvade -= OnEvade;
        currentTime = timeByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp);
    }

}
