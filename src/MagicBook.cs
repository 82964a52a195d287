/*
 * Builds the transition table for the book's animation state machine and exposes the fields its
 * conditions read. From IDLE the book moves to the idle state of its element class. castingState 1
 * moves it on to casting, which passes straight to a loop. From the loop, 0 returns to element
 * idle and 2 goes to the fire state, which ends at 0 and then goes straight back to element idle.
 * Each condition is a lambda that reads castingState, currentClass or resetTrigger when it is
 * evaluated, so callers drive the machine just by setting those fields.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class MagicBook : MonoBehaviour
{
    public TopdownActorRenderingMetadata TopdownActor { get; private set; }

    /// <summary>
    /// Compared with the literals 0, 1 and 2, which match EState.Idle, Casting and Firing; any
    /// other value satisfies no castingState condition.
    /// </summary>
    public int castingState = 0;

    public static class EState
    {
        public const int Idle = 0;
        public const int Casting = 1;
        public const int Firing = 2;
    }
    /// <summary>
    /// Read only by the transitions out of IDLE. With Unknown the book stays in IDLE, and no
    /// element idle state leads to another element, so a class change takes effect only after a
    /// return to IDLE.
    /// </summary>
    public EMagicClass currentClass = EMagicClass.Unknown;

    /// <summary>
    /// Its IsTriggered method is the condition on the ANY to IDLE transition, and ResetBook arms
    /// it.
    /// </summary>
    private Trigger resetTrigger = new Trigger();

    private void Awake()
    {
        TopdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    private void Start()
    {

        var metas = new List<FSMTransitionMetadata>();

        // IDLE에서 IDLE_ELEMENT로
        metas.Add(new FSMTransitionMetadata(
            "IDLE",
            "IDLE_EARTH",
            new FSMTransitionCriteria(() => currentClass == EMagicClass.Earth), false));
        metas.Add(new FSMTransitionMetadata(
            "IDLE",
            "IDLE_FIRE",
            new FSMTransitionCriteria(() => currentClass == EMagicClass.Fire), false));
        metas.Add(new FSMTransitionMetadata(
            "IDLE",
            "IDLE_WATER",
            new FSMTransitionCriteria(() => currentClass == EMagicClass.Water), false));
        metas.Add(new FSMTransitionMetadata(
            "IDLE",
            "IDLE_AIR",
            new FSMTransitionCriteria(() => currentClass == EMagicClass.Air), false));


        // IDLE_ELEMENT에서 CASTING_ELEMENT로
        metas.Add(new FSMTransitionMetadata(
            "IDLE_EARTH",
            "CASTING_EARTH",
            new FSMTransitionCriteria(() => castingState == 1), false));// casting다리가 준비되면 CASTING상태
        metas.Add(new FSMTransitionMetadata(
            "IDLE_FIRE",
            "CASTING_FIRE",
            new FSMTransitionCriteria(() => castingState == 1), false));
        metas.Add(new FSMTransitionMetadata(
            "IDLE_WATER",
            "CASTING_WATER",
            new FSMTransitionCriteria(()=> castingState == 1), false));
        metas.Add(new FSMTransitionMetadata(
            "IDLE_AIR",
            "CASTING_AIR",
            new FSMTransitionCriteria(() => castingState == 1), false));

        // CASTING_ELEMENT에서 CASTING_ELEMENT_LOOP로
        metas.Add(new FSMTransitionMetadata("CASTING_EARTH", "CASTING_EARTH_LOOP", new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata("CASTING_FIRE", "CASTING_FIRE_LOOP", new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata("CASTING_WATER", "CASTING_WATER_LOOP", new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata("CASTING_AIR", "CASTING_AIR_LOOP", new FSMTransitionCriteria(() => true), true));

        // CASTING_ELEMENT_LOOP에서 IDLE_ELEMENT로
        metas.Add(new FSMTransitionMetadata(
            "CASTING_EARTH_LOOP",
            "IDLE_EARTH",
            new FSMTransitionCriteria(() => castingState == 0), false));// casting다리 끝나면 다시 IDLE로 빠지는 loop돌기
        metas.Add(new FSMTransitionMetadata(
            "CASTING_FIRE_LOOP",
            "IDLE_FIRE",
            new FSMTransitionCriteria(() => castingState == 0), false));
        metas.Add(new FSMTransitionMetadata(
            "CASTING_WATER_LOOP",
            "IDLE_WATER",
            new FSMTransitionCriteria(() => castingState == 0), false));
        metas.Add(new FSMTransitionMetadata(
            "CASTING_AIR_LOOP",
            "IDLE_AIR",
            new FSMTransitionCriteria(() => castingState == 0), false));

        // CASTING_ELEMENT_LOOP에서 FIRE_ELEMENT로 (action 실행, 완드가 마법을 쏨)
        metas.Add(new FSMTransitionMetadata(
            "CASTING_EARTH_LOOP",
            "FIRE_EARTH",
            new FSMTransitionCriteria(() => castingState == 2), false));
        metas.Add(new FSMTransitionMetadata(
            "CASTING_FIRE_LOOP",
            "FIRE_FIRE",
            new FSMTransitionCriteria(() => castingState == 2), false));
        metas.Add(new FSMTransitionMetadata(
            "CASTING_WATER_LOOP",
            "FIRE_WATER",
            new FSMTransitionCriteria(() => castingState == 2), false));
        metas.Add(new FSMTransitionMetadata(
            "CASTING_AIR_LOOP",
            "FIRE_AIR",
            new FSMTransitionCriteria(() => castingState == 2), false));

        // FIRE_ELEMENT에서 END_ELEMENT로
        metas.Add(new FSMTransitionMetadata(
            "FIRE_EARTH",
            "END_EARTH",
            new FSMTransitionCriteria(() => castingState == 0), false));
        metas.Add(new FSMTransitionMetadata(
            "FIRE_FIRE",
            "END_FIRE",
            new FSMTransitionCriteria(() => castingState == 0), false));
        metas.Add(new FSMTransitionMetadata(
            "FIRE_WATER",
            "END_WATER",
            new FSMTransitionCriteria(() => castingState == 0), false));
        metas.Add(new FSMTransitionMetadata(
            "FIRE_AIR",
            "END_AIR",
            new FSMTransitionCriteria(() => castingState == 0), false));

        // END_ELEMENT에서 IDLE_ELEMENT로
        metas.Add(new FSMTransitionMetadata(
            "END_EARTH",
            "IDLE_EARTH",
            new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata(
            "END_FIRE",
            "IDLE_FIRE",
            new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata(
            "END_WATER",
            "IDLE_WATER",
            new FSMTransitionCriteria(() => true), true));
        metas.Add(new FSMTransitionMetadata(
            "END_AIR",
            "IDLE_AIR",
            new FSMTransitionCriteria(() => true), true));

        // ANY에서 IDLE로 (과열, 클래스 변화 등에 의한 강제 idle)
        metas.Add(new FSMTransitionMetadata(
            "ANY",
            "IDLE",
            new FSMTransitionCriteria(resetTrigger.IsTriggered), false));


        TopdownActor.animator.SetTransition(metas);
    }

    /// <summary>
    /// Only sets the trigger; the state machine acts on it through the ANY to IDLE condition.
    /// </summary>
    public void ResetBook()
    {
        resetTrigger.SetValue(true);
    }
}
