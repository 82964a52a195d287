// Stand-in for the Unity editor's animator controller asset (UnityEditor.Animations), as the engine plays it: layers of
// states, each state a clip (motion) and the transitions out of it, a transition's conditions on the animator's
// parameters by name (a parameter added here gives its default), its exit time (normalized), or a way out to the
// layer's default state. The Animator (Animator.cs) plays it; a host or test builds it as the editor would.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEditor.Animations
{
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    public struct AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    public class AnimatorStateTransition
    {
        readonly List<AnimatorCondition> m_Conditions = new List<AnimatorCondition>();

        public AnimatorState destinationState;
        /// <summary>Leaves for the layer's default state.</summary>
        public bool isExit;
        public bool hasExitTime;
        public float exitTime = 1f;

        public AnimatorCondition[] conditions { get { return m_Conditions.ToArray(); } }

        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter)
        {
            m_Conditions.Add(new AnimatorCondition { mode = mode, threshold = threshold, parameter = parameter });
        }
    }

    public class AnimatorState
    {
        readonly List<AnimatorStateTransition> m_Transitions = new List<AnimatorStateTransition>();
        string m_Name;

        public string name { get { return m_Name; } set { m_Name = value; nameHash = Animator.StringToHash(value); } }
        public int nameHash { get; private set; }
        public Motion motion;
        public float speed = 1f;

        /// <summary>In the order they are tried.</summary>
        public AnimatorStateTransition[] transitions { get { return m_Transitions.ToArray(); } }

        public AnimatorStateTransition AddTransition(AnimatorState destinationState)
        {
            var transition = new AnimatorStateTransition { destinationState = destinationState };
            m_Transitions.Add(transition);
            return transition;
        }

        public AnimatorStateTransition AddExitTransition()
        {
            var transition = new AnimatorStateTransition { isExit = true };
            m_Transitions.Add(transition);
            return transition;
        }
    }

    public struct ChildAnimatorState
    {
        public AnimatorState state;
    }

    public class AnimatorStateMachine
    {
        readonly List<AnimatorState> m_States = new List<AnimatorState>();

        public ChildAnimatorState[] states { get { return m_States.ConvertAll(s => new ChildAnimatorState { state = s }).ToArray(); } }

        /// <summary>The first state added, unless set.</summary>
        public AnimatorState defaultState;

        public AnimatorState AddState(string name)
        {
            var state = new AnimatorState { name = name };
            m_States.Add(state);
            if (defaultState == null) defaultState = state;
            return state;
        }

        internal AnimatorState Find(int nameHash) { return m_States.Find(s => s.nameHash == nameHash); }
    }

    public class AnimatorControllerLayer
    {
        readonly Dictionary<AnimatorState, Motion> m_Overrides = new Dictionary<AnimatorState, Motion>();

        public string name;
        public AnimatorStateMachine stateMachine = new AnimatorStateMachine();
        public float defaultWeight;
        /// <summary>The layer whose states this one plays with its own clips (-1: none).</summary>
        public int syncedLayerIndex = -1;

        public void SetOverrideMotion(AnimatorState state, Motion motion) { m_Overrides[state] = motion; }
        public Motion GetOverrideMotion(AnimatorState state) { return m_Overrides.TryGetValue(state, out Motion motion) ? motion : null; }
    }

    public class AnimatorController : RuntimeAnimatorController
    {
        readonly List<AnimatorControllerLayer> m_Layers = new List<AnimatorControllerLayer>();
        readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();

        public AnimatorControllerLayer[] layers { get { return m_Layers.ToArray(); } }

        public void AddLayer(string name) { AddLayer(new AnimatorControllerLayer { name = name }); }
        public void AddLayer(AnimatorControllerLayer layer) { m_Layers.Add(layer); }
        public AnimatorControllerParameter[] parameters { get { return m_Parameters.ToArray(); } }
        public void AddParameter(AnimatorControllerParameter parameter) { m_Parameters.Add(parameter); }
    }
}
