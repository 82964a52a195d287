/*
 * Asset that stores frame-based sprite animations keyed by state name. Each StateInfo holds sprite
 * keyframes matched by frame number, a playback fps and loop flag, and per-frame lists of method
 * events, sound events and transform overrides. Contains checks whether a state name is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using static AnimationTransitionMetadata;

[CreateAssetMenu(fileName = "New Animation Set", menuName = "AnimationSet")]
public class AnimationSet : ScriptableObject
{
    public List<StateInfo> sprites = new List<StateInfo>();

    /// <summary>
    /// Linear scan comparing state names exactly; an empty list returns false.
    /// </summary>
    public bool Contains(string stateName)
    {
        foreach (StateInfo info in sprites)
        {
            if (info.state == stateName)
            {
                return true;
            }
        }
        return false;
    }

    [Serializable]
    public class StateInfo : ICloneable
    {
        /// <summary>
        /// Pairs a frame index with a sprite. Timeline entries are matched by frameIdx, not by
        /// their position in the list.
        /// </summary>
        [Serializable]
        public class SpriteKeyFrame
        {
            public int frameIdx = 0;
            public Sprite sprite;
        }

        [Serializable]
        public class Event
        {
            public enum EPriority
            {
                Essential,
                Ignorable
            }

            public EPriority priority = EPriority.Essential;
            public string componentName = "";
            public string methodName = "";
        }

        [Serializable]
        public class SoundEvent
        {
            public EventReference path;
            public bool attachToPerformer = true;
        }

        [Serializable]
        public class TransformAttribute
        {
            public bool needChangePosition;
            public Vector3 localPosition;

            public bool needChangeRotation;
            public Vector3 localRotation;

            public bool needChangeScale;
            public Vector3 localScale = Vector3.one;
        }

        [Serializable]
        public class FrameEvent //한 프레임당 이벤트가 두 개 이상일 가능성을 두고 리스트로 구성
        {
            public int frame;
            public List<Event> events = new List<Event>();
        }

        [Serializable]
        public class FrameSoundEvent
        {
            public int frame;
            public List<SoundEvent> events = new List<SoundEvent>();
        }

        /// <summary>
        /// Same fields as TransformAttribute, plus the frame they apply to.
        /// </summary>
        [Serializable]
        public class FrameTramsformAttribute
        {
            public int frame;
            public bool needChangePosition;
            public Vector3 localPosition;
            public bool needChangeRotation;
            public Vector3 localRotation;
            public bool needChangeScale;
            public Vector3 localScale = Vector3.one;
        }

        public string state = "Idle";
        public List<SpriteKeyFrame> timeline = new List<SpriteKeyFrame>();
        public bool repeat = true;
        /// <summary>
        /// Frames per second; at the default of 20, each frame lasts 0.05 seconds.
        /// </summary>
        public int fps = 20;
        public List<FrameEvent> frameEvents = new List<FrameEvent>();
        public List<FrameSoundEvent> soundEvents = new List<FrameSoundEvent>();
        public List<FrameTramsformAttribute> transformAttributes = new List<FrameTramsformAttribute>();

        /// <summary>
        /// Returns the first keyframe with that index, or null when none matches.
        /// </summary>
        public SpriteKeyFrame FindFrameByIdx(int idx)
        {
            var info = timeline.FirstOrDefault(info => info.frameIdx == idx);

            return info;
        }

        public void RemoveFrame(int idx)
        {
            foreach (var info in timeline)
            {
                if (info.frameIdx == idx)
                {
                    // Only the first match is removed. The break also ends the loop before the
                    // changed list is enumerated again, which would throw.
                    timeline.Remove(info);
                    break;
                }
            }
        }

        public object Clone()
        {
            // Shallow copy: the clone shares the same timeline and event lists as the original, so
            // editing one edits both.
            return this.MemberwiseClone();
        }
    }
}
