// Stand-in for the Unity engine (UnityEngine): Animator, RuntimeAnimatorController, AnimationClip, AnimationEvent — the
// animator plays its controller (UnityEditor.Animations.AnimatorController, AnimatorController.cs) each frame after
// Update: a layer's state takes the first transition whose conditions hold on the parameters (the controller's default
// until set; and whose exit time has come), a trigger is used up by the transition it fires, and the state's clip
// advances, its events sent to the components of the animator's object as Unity's messages are. A layer synced to
// another plays that layer's states with its own clips while its weight is above 0. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEditor.Animations;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        /// <summary>Seconds (the stand-in has no curves to measure it from).</summary>
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get { return m_Events.ToArray(); } }

        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
    }

    /// <summary>A controller's parameter and its default value (an int's), read until the animator sets its own.</summary>
    public class AnimatorControllerParameter
    {
        public string name;
        public int defaultInt;
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public int intParameter;
        public float floatParameter;
        public string stringParameter;
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_All = new List<Animator>();

        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        RuntimeAnimatorController m_Controller;
        [NonSerialized] AnimatorState[] m_States = new AnimatorState[0];
        [NonSerialized] float[] m_Times = new float[0];
        [NonSerialized] bool[] m_Entered = new bool[0];
        int m_StateHash;
        float m_NormalizedTime;

        public Animator() { s_All.Add(this); }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; ResetStates(); }
        }
        public float speed { get; set; } = 1f;

        /// <summary>A stable 32-bit hash of the name (CRC-32), so a name and its hash address the same parameter.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        T Get<T>(int id) { return m_Params.TryGetValue(id, out var v) && v is T t ? t : default; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Params[id] = value; m_Triggers.Remove(id); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        /// <summary>A trigger stays set until a transition uses it or ResetTrigger clears it.</summary>
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Params[id] = true; m_Triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params[id] = false; }

        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_StateHash = stateNameHash;
            m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            AnimatorControllerLayer[] layers = Layers();
            for (int i = Math.Max(layer, 0); i < layers.Length; i++)
            {
                AnimatorState state = layers[i].stateMachine.Find(stateNameHash);
                if (state == null) { if (layer >= 0) break; continue; }
                Enter(i, state, m_NormalizedTime * Length(i, state));
                break;
            }
        }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        /// <summary>Back to the default state with default parameter values.</summary>
        public void Rebind() { m_Params.Clear(); m_Triggers.Clear(); m_StateHash = 0; m_NormalizedTime = 0f; ResetStates(); }

        /// <summary>Plays the controller on by deltaTime seconds (scaled by speed): transitions, clip time, events.</summary>
        public void Update(float deltaTime)
        {
            AnimatorControllerLayer[] layers = Layers();
            if (m_States.Length != layers.Length) ResetStates();
            for (int i = 0; i < layers.Length && Object.IsAlive(this); i++)
            {
                if (layers[i].syncedLayerIndex >= 0 || (i > 0 && Weight(i) <= 0f)) continue;
                if (m_States[i] == null)
                {
                    if (layers[i].stateMachine.defaultState == null) continue;
                    Enter(i, layers[i].stateMachine.defaultState, 0f);
                }
                else
                {
                    AnimatorStateTransition transition = Transition(i);
                    if (transition != null)
                    {
                        foreach (AnimatorCondition condition in transition.conditions)
                        {
                            int id = StringToHash(condition.parameter);
                            if (m_Triggers.Remove(id)) m_Params[id] = false;
                        }
                        AnimatorState next = transition.isExit || transition.destinationState == null
                            ? layers[i].stateMachine.defaultState : transition.destinationState;
                        Enter(i, next, 0f);
                    }
                }
                Advance(i, deltaTime * speed * m_States[i].speed);
            }
        }

        /// <summary>Each frame after Update and the coroutines that wait a frame: every playing animator in the scene.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            s_All.RemoveAll(a => a.m_Destroyed);
            foreach (Animator animator in s_All.ToArray())
                if (animator.isActiveAndEnabled && animator.m_Controller) animator.Update(deltaTime);
        }

        internal static void Clear() { s_All.Clear(); }

        AnimatorControllerLayer[] Layers()
        {
            return m_Controller is AnimatorController controller && controller ? controller.layers : new AnimatorControllerLayer[0];
        }

        float Weight(int layer) { return layer == 0 ? 1f : m_LayerWeights.TryGetValue(layer, out float w) ? w : Layers()[layer].defaultWeight; }

        void ResetStates()
        {
            int count = Layers().Length;
            m_States = new AnimatorState[count];
            m_Times = new float[count];
            m_Entered = new bool[count];
        }

        void Enter(int layer, AnimatorState state, float time)
        {
            if (m_States.Length != Layers().Length) ResetStates();
            m_States[layer] = state;
            m_Times[layer] = time;
            m_Entered[layer] = true;
        }

        /// <summary>The clip the state plays: the one of the highest weighted layer synced to this one that overrides it, else its own.</summary>
        AnimationClip Clip(int layer, AnimatorState state)
        {
            AnimatorControllerLayer[] layers = Layers();
            for (int i = layers.Length - 1; i > layer; i--)
                if (layers[i].syncedLayerIndex == layer && Weight(i) > 0f && layers[i].GetOverrideMotion(state) is AnimationClip clip && clip) return clip;
            return state.motion as AnimationClip;
        }

        float Length(int layer, AnimatorState state)
        {
            AnimationClip clip = Clip(layer, state);
            return clip && clip.length > 0f ? clip.length : 1f;
        }

        AnimatorStateTransition Transition(int layer)
        {
            AnimatorState state = m_States[layer];
            float normalized = m_Times[layer] / Length(layer, state);
            foreach (AnimatorStateTransition transition in state.transitions)
            {
                if (transition.hasExitTime && normalized < transition.exitTime) continue;
                bool holds = true;
                foreach (AnimatorCondition condition in transition.conditions) holds &= Holds(condition);
                if (holds) return transition;
            }
            return null;
        }

        bool Holds(AnimatorCondition condition)
        {
            if (!m_Params.TryGetValue(StringToHash(condition.parameter), out object value) && m_Controller is AnimatorController controller)
                value = Array.Find(controller.parameters, p => p.name == condition.parameter)?.defaultInt;
            float number = value is int i ? i : value is float f ? f : 0f;
            switch (condition.mode)
            {
                case AnimatorConditionMode.If: return value is bool b && b;
                case AnimatorConditionMode.IfNot: return !(value is bool c && c);
                case AnimatorConditionMode.Greater: return number > condition.threshold;
                case AnimatorConditionMode.Less: return number < condition.threshold;
                case AnimatorConditionMode.Equals: return number == condition.threshold;
                case AnimatorConditionMode.NotEqual: return number != condition.threshold;
            }
            return false;
        }

        /// <summary>Moves the state's clip on and raises the events passed on the way (from time 0 itself for a state just entered).</summary>
        void Advance(int layer, float delta)
        {
            AnimatorState state = m_States[layer];
            AnimationClip clip = Clip(layer, state);
            float length = Length(layer, state);
            float from = m_Entered[layer] ? m_Times[layer] - 1e-6f : m_Times[layer];
            float to = m_Times[layer] + delta;
            m_Entered[layer] = false;
            m_Times[layer] = to;
            if (layer == 0) { m_StateHash = state.nameHash; m_NormalizedTime = to / length; }
            if (!clip) return;
            AnimationEvent[] events = clip.events;
            Array.Sort(events, (a, b) => a.time.CompareTo(b.time));
            int lastCycle = clip.isLooping ? (int)Math.Floor(to / length) : 0;
            for (int cycle = clip.isLooping ? Math.Max(0, (int)Math.Floor(from / length)) : 0; cycle <= lastCycle; cycle++)
                foreach (AnimationEvent evt in events)
                {
                    float at = evt.time + cycle * length;
                    // A later transition or a destroy in an event's receiver ends this state's events.
                    if (at > from && at <= to && m_States[layer] == state && Object.IsAlive(this)) Send(evt);
                }
        }

        /// <summary>Calls the event's method on each script of this object that has it, with the argument its parameter takes.</summary>
        void Send(AnimationEvent evt)
        {
            bool received = false;
            foreach (Component component in m_GameObject.m_Components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour.m_Destroyed) continue;
                var method = Messages.Find(behaviour.GetType(), evt.functionName, -1);
                if (method == null) continue;
                received = true;
                var parameters = method.GetParameters();
                Type type = parameters.Length == 0 ? null : parameters[0].ParameterType;
                object value = type == typeof(int) ? evt.intParameter : type == typeof(float) ? evt.floatParameter
                    : type == typeof(string) ? evt.stringParameter : type == typeof(AnimationEvent) ? evt : (object)null;
                Messages.Send(behaviour, evt.functionName, value);
            }
            if (!received) Debug.LogError($"AnimationEvent '{evt.functionName}' has no receiver on {name}!");
        }
    }
}
