// The start: the first scene built in code (see FirstScene.cs): the animator controller of the player's body, whose clips
// raise the animation events that the weapons' swings, guards and the spells' casts happen through.
using UnityEditor.Animations;
using UnityEngine;

static partial class FirstScene
{
    /// <summary>
    /// The body's WeaponControlAnimator (it passes the events on to the weapon controller) and the controller its animator
    /// plays: for each trigger or bool that the weapons and the skill controller set, a state whose clip raises the
    /// events their handlers expect, in the order they imply (blank art, short plain timings). A weapon whose animator
    /// layer (WeaponSimple.animatorLayer) is a layer synced to the base one plays that layer's clips instead.
    /// </summary>
    static void WeaponAnimation(WeaponControllerSimple weapons)
    {
        weapons.animator.gameObject.AddComponent<WeaponControlAnimator>().weaponControllerSimple = weapons;
        var controller = new AnimatorController { name = "PlayerBody" };
        controller.AddLayer("Base Layer");
        AnimatorStateMachine states = controller.layers[0].stateMachine;
        AnimatorState idle = states.AddState("Idle");

        // The basic combo: each swing begins, strikes, opens the input buffer for the next swing, and ends; the
        // attack trigger moves on to the next swing.
        var swings = new AnimatorState[3];
        for (int i = 0; i < swings.Length; i++)
        {
            swings[i] = Once(states, "Attack" + i, 0.25f, Event(0f, "BeginAttackAnimation", i), Event(0.05f, "CreateBasicAttackProjectile", i),
                Event(0.15f, "AllowInputBuffer", "ATTACK"), Event(0.25f, "EndAttackAnimation"));
        }
        On(idle, swings[0], "Attack");
        for (int i = 0; i < swings.Length; i++) On(swings[i], swings[(i + 1) % swings.Length], "Attack");

        var dashEvents = new[] { Event(0f, "BeginDashAttackAnimation", 0), Event(0.05f, "CreateDashAttackProjectile", 0), Event(0.25f, "EndAttackAnimation") };
        AnimatorState dash = Once(states, "DashAttack", 0.25f, dashEvents);
        // The sweep leaves a guard, so it lets the guard go first.
        AnimatorState sweep = Once(states, "Sweep", 0.3f, Event(0f, "SendMessageToWeapon", "StopGuard"), Event(0f, "BeginSpecialAttackAnimation", 0),
            Event(0.1f, "CreateSpecialAttackProjectile", 0), Event(0.3f, "EndAttackAnimation"));
        // The parry is the special swing 10, with its invincibility.
        AnimatorState parry = Once(states, "Parry", 0.3f, Event(0f, "BeginSpecialAttackAnimation", 10), Event(0f, "StartDodgeInvincible_Parry"),
            Event(0.1f, "CreateSpecialAttackProjectile", 10), Event(0.3f, "EndAttackAnimation"));
        // The dagger's fury is the DashAttack trigger with FuryNum 0 (-2 the lightning fury). FuryNum stays after a fury,
        // so on this layer, which every weapon plays, the Fury state plays the dash; the dagger's own layer plays the
        // special swing 20 there. Other FuryNum values (-1 before any is set) take the DashAttack state.
        AnimatorState fury = Once(states, "Fury", 0.25f, dashEvents);
        controller.AddParameter(new AnimatorControllerParameter { name = "FuryNum", defaultInt = -1 });
        foreach (AnimatorState from in new[] { idle, swings[0], swings[1], swings[2] })
        {
            foreach (int furyNum in new[] { 0, -2 })
            {
                AnimatorStateTransition toFury = from.AddTransition(fury);
                toFury.AddCondition(AnimatorConditionMode.If, 0f, "DashAttack");
                toFury.AddCondition(AnimatorConditionMode.Equals, furyNum, "FuryNum");
            }
            On(from, dash, "DashAttack");
            On(from, sweep, "Sweep");
            On(from, parry, "Parry");
        }

        // The guard holds while its bool is on: it starts the weapon's guard, and lets it go once the bool is off.
        AnimatorState guard = Loop(states, "Guard", 0.25f, Event(0f, "SendMessageToWeapon", "StartGuard"));
        AnimatorState guardEnd = Once(states, "GuardEnd", 0.05f, Event(0f, "SendMessageToWeapon", "StopGuard"));
        On(idle, guard, "Guard");
        On(guard, sweep, "Sweep");
        guard.AddTransition(guardEnd).AddCondition(AnimatorConditionMode.IfNot, 0f, "Guard");

        // A spell's cast: it begins and asks whether the spell still channels (again each loop while it does); it fires
        // and asks whether the spell is still in use (again each loop while it is); it stops firing and ends. A
        // channel that fails ends at once.
        AnimatorState castBegin = Once(states, "Cast_Begin", 0.1f, Event(0f, "MagicEventAnimation_BeginCast"), Event(0.1f, "MagicEventAnimation_CheckChannelingMagic"));
        AnimatorState channel = Loop(states, "Cast_Channeling", 0.1f, Event(0.1f, "MagicEventAnimation_CheckChannelingMagic"));
        AnimatorState fire = Once(states, "Cast_Fire", 0.1f, Event(0f, "MagicEventAnimation_StartFire"), Event(0.1f, "MagicEventAnimation_CheckUsingMagic"));
        AnimatorState use = Loop(states, "Cast_Using", 0.1f, Event(0.1f, "MagicEventAnimation_CheckUsingMagic"));
        AnimatorState stop = Once(states, "Cast_Stop", 0.1f, Event(0f, "MagicEventAnimation_StopFire"), Event(0.1f, "MagicEventAnimation_EndCast"));
        AnimatorState cancel = Once(states, "Cast_Cancel", 0.05f, Event(0f, "MagicEventAnimation_EndCast"));
        On(idle, castBegin, "WeaponMagic_Channeling");
        foreach (AnimatorState channeling in new[] { castBegin, channel })
        {
            On(channeling, cancel, "WeaponMagic_ChannelingFailed");
            channeling.AddTransition(fire).AddCondition(AnimatorConditionMode.IfNot, 0f, "WeaponMagic_Channeling");
        }
        AnimatorStateTransition channels = castBegin.AddTransition(channel);
        channels.hasExitTime = true;
        channels.AddCondition(AnimatorConditionMode.If, 0f, "WeaponMagic_Channeling");
        AnimatorStateTransition using_ = fire.AddTransition(use);
        using_.hasExitTime = true;
        using_.AddCondition(AnimatorConditionMode.If, 0f, "WeaponMagic_IsUsing");
        AnimatorStateTransition stops = fire.AddTransition(stop);
        stops.hasExitTime = true;
        stops.AddCondition(AnimatorConditionMode.IfNot, 0f, "WeaponMagic_IsUsing");
        use.AddTransition(stop).AddCondition(AnimatorConditionMode.IfNot, 0f, "WeaponMagic_IsUsing");

        // Once its clip has played, a state that took no other way goes back to the default state.
        foreach (AnimatorState once in new[] { swings[0], swings[1], swings[2], dash, fury, sweep, parry, guardEnd, castBegin, fire, stop, cancel })
            once.AddExitTransition().hasExitTime = true;

        // A weapon that shoots in its own code (a crossbow: its animatorLayer 1) sets the attack trigger for the look
        // only: its layer's Attack clips raise no event.
        var shooting = new AnimatorControllerLayer { name = "Shooting", syncedLayerIndex = 0 };
        foreach (AnimatorState swing in swings) shooting.SetOverrideMotion(swing, Clip(swing.name, 0.25f, false, new AnimationEvent[0]));
        controller.AddLayer(shooting);
        // The dagger (its animatorLayer 2): its Fury clip is the special swing 20, which spends the fury.
        var dagger = new AnimatorControllerLayer { name = "Dagger", syncedLayerIndex = 0 };
        dagger.SetOverrideMotion(fury, Clip("Fury", 0.25f, false, new[] { Event(0f, "BeginSpecialAttackAnimation", 20),
            Event(0.05f, "CreateSpecialAttackProjectile", 20), Event(0.25f, "EndAttackAnimation") }));
        controller.AddLayer(dagger);
        weapons.animator.runtimeAnimatorController = controller;
    }

    static AnimationEvent Event(float time, string function, int argument = 0)
    {
        return new AnimationEvent { time = time, functionName = function, intParameter = argument };
    }

    static AnimationEvent Event(float time, string function, string argument)
    {
        return new AnimationEvent { time = time, functionName = function, stringParameter = argument };
    }

    static AnimationClip Clip(string name, float length, bool loop, AnimationEvent[] events)
    {
        var clip = new AnimationClip { name = name, length = length, isLooping = loop };
        foreach (AnimationEvent evt in events) clip.AddEvent(evt);
        return clip;
    }

    static AnimatorState Once(AnimatorStateMachine states, string name, float length, params AnimationEvent[] events)
    {
        AnimatorState state = states.AddState(name);
        state.motion = Clip(name, length, false, events);
        return state;
    }

    static AnimatorState Loop(AnimatorStateMachine states, string name, float length, params AnimationEvent[] events)
    {
        AnimatorState state = states.AddState(name);
        state.motion = Clip(name, length, true, events);
        return state;
    }

    /// <summary>From one state to another as soon as the trigger or bool is on.</summary>
    static void On(AnimatorState from, AnimatorState to, string parameter)
    {
        from.AddTransition(to).AddCondition(AnimatorConditionMode.If, 0f, parameter);
    }
}
