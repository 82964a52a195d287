// Stand-in for the Unity engine (UnityEngine): Animator — keeps its parameters and the state last played; plays nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        int m_StateHash;
        float m_NormalizedTime;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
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

        public void SetBool(string name, bool value) { m_Params[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        /// <summary>A trigger stays set until ResetTrigger (no state machine consumes it here).</summary>
        public void SetTrigger(string name) { m_Params[StringToHash(name)] = true; }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { m_Params[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { m_Params[id] = false; }

        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_StateHash = stateNameHash;
            m_NormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        /// <summary>Back to the default state with default parameter values.</summary>
        public void Rebind() { m_Params.Clear(); m_StateHash = 0; m_NormalizedTime = 0f; }
        /// <summary>Advances the current state's normalized time (a clip is taken as one second long).</summary>
        public void Update(float deltaTime) { m_NormalizedTime += deltaTime * speed; }
    }
}
