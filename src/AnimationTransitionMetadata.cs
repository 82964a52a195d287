/*
 * Asset listing state transitions, each from one state name to another. Each carries a flag for
 * transitioning at the end of a state and a trigger or boolean parameter whose condition is stored
 * as an int.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationTransitionMetadata : ScriptableObject
{
    public class Transition
    {
        public string from;
        public string to;

        public bool transitionOnEnd;
        public ParameterType parameterType;
        public string parameter;
        public int condition;
    }

    public enum ParameterType
    {
        Trigger,
        Boolean
    }

    public enum ConditionType_Trigger
    {
        IsTriggered
    }

    public enum ConditionType_Boolean
    {
        IsTrue,
        IsFalse
    }

    public List<Transition> transitions = new List<Transition>();
}
