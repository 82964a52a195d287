// Stand-in for the Unity engine (UnityEngine): ParticleSystem — draws nothing; keeps its module values and counts the
// particles that would be alive (emitted at rateOverTime plus bursts while playing, each living startLifetime).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct MinMaxCurve
    {
        public float constant;
        public MinMaxCurve(float constant) { this.constant = constant; }
        public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
    }

    public sealed class ParticleSystem : Component
    {
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, float count) { this.time = time; this.count = count; }
        }

        // module values
        internal float m_Duration = 5f, m_StartLifetime = 5f, m_Rate = 10f, m_RateOverDistanceMultiplier = 1f, m_Radius = 1f;
        internal bool m_Loop = true, m_EmissionEnabled = true;
        internal Vector3 m_ShapeScale = Vector3.one, m_ShapePosition = Vector3.zero;
        internal List<Burst> m_Bursts = new List<Burst>();

        // play state: emission runs from m_PlayTime until m_StopTime (or the duration's end when not looping)
        [NonSerialized] float m_PlayTime = float.NaN;
        [NonSerialized] float m_StopTime = float.PositiveInfinity;
        [NonSerialized] float m_ClearTime = float.NegativeInfinity;

        public ParticleSystem() { m_PlayTime = Time.time; }   // plays on awake

        public struct EmissionModule
        {
            readonly ParticleSystem m_P;
            internal EmissionModule(ParticleSystem p) { m_P = p; }
            public MinMaxCurve rateOverTime { get { return m_P.m_Rate; } set { m_P.m_Rate = value.constant; } }
            /// <summary>
            /// This value is only stored and adds nothing to particleCount, unlike Unity, where
            /// moving the system emits particles at this rate.
            /// </summary>
            public float rateOverDistanceMultiplier { get { return m_P.m_RateOverDistanceMultiplier; } set { m_P.m_RateOverDistanceMultiplier = value; } }
            public Burst GetBurst(int index) { return m_P.m_Bursts[index]; }
            public void SetBurst(int index, Burst burst)
            {
                while (m_P.m_Bursts.Count <= index) m_P.m_Bursts.Add(new Burst(0f, 0f));
                m_P.m_Bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_P;
            internal ShapeModule(ParticleSystem p) { m_P = p; }
            public float radius { get { return m_P.m_Radius; } set { m_P.m_Radius = value; } }
            public Vector3 scale { get { return m_P.m_ShapeScale; } set { m_P.m_ShapeScale = value; } }
            public Vector3 position { get { return m_P.m_ShapePosition; } set { m_P.m_ShapePosition = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }

        float EmissionEnd { get { return Math.Min(m_StopTime, m_Loop ? float.PositiveInfinity : m_PlayTime + m_Duration); } }

        public bool isPlaying { get { return !float.IsNaN(m_PlayTime) && Time.time < EmissionEnd; } }

        public int particleCount
        {
            get
            {
                if (float.IsNaN(m_PlayTime) || !m_EmissionEnabled) return 0;
                float now = Time.time;
                float from = Math.Max(Math.Max(m_PlayTime, now - m_StartLifetime), m_ClearTime);
                float to = Math.Min(now, EmissionEnd);
                double n = Math.Max(0f, to - from) * m_Rate;
                foreach (var b in m_Bursts)
                {
                    // Each burst counts once, measured from Play, even when looping. Unity fires
                    // bursts again in every cycle of the duration.
                    float t = m_PlayTime + b.time;
                    if (t <= now && t < EmissionEnd && t >= m_ClearTime && now - t < m_StartLifetime) n += b.count.constant;
                }
                // No maximum is applied to this count, unlike Unity, which never keeps more alive
                // than main.maxParticles (1000 by default).
                return (int)Math.Ceiling(n - 1e-4);
            }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            if (!isPlaying) { m_PlayTime = Time.time; m_StopTime = float.PositiveInfinity; }
            if (withChildren) foreach (var c in Children()) c.Play(false);
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            if (isPlaying) m_StopTime = Time.time;
            if (withChildren) foreach (var c in Children()) c.Stop(false);
        }

        IEnumerable<ParticleSystem> Children()
        {
            foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }
    }
}
