// Stand-in for FMOD for Unity (FMOD, FMOD.Studio, FMODUnity): no sound device, so nothing is heard, but event
// instances keep their state (started, stopped, released, parameters, 3D position) so code that checks them runs on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct VECTOR
    {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position, forward, up;
    }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public enum STOP_MODE { ALLOWFADEOUT }

    /// <summary>Handle to one event instance; copies share the same state.</summary>
    public struct EventInstance
    {
        internal sealed class State
        {
            public string path;
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public bool released;
            public FMOD.ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        internal State state;

        internal EventInstance(string path)
        {
            state = new State { path = path };
        }

        public FMOD.RESULT start()
        {
            if (state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            // Nothing is heard: a one-shot ends at once, so a released instance is gone after start.
            state.playback = state.released ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.PLAYING;
            return FMOD.RESULT.OK;
        }

        public FMOD.RESULT stop(STOP_MODE mode)
        {
            if (state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            // Playback ends at once whatever the mode, whereas in FMOD, ALLOWFADEOUT lets the
            // event fade out before it stops.
            state.playback = PLAYBACK_STATE.STOPPED;
            return FMOD.RESULT.OK;
        }

        /// <summary>
        /// Unlike FMOD, where a released instance that is still playing goes on until it stops and
        /// is only then freed, this stub's release also stops it.
        /// </summary>
        public FMOD.RESULT release()
        {
            if (state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            state.released = true;
            // With no sound playing, a released instance has nothing left to finish.
            state.playback = PLAYBACK_STATE.STOPPED;
            return FMOD.RESULT.OK;
        }

        public FMOD.RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            // Any name is stored and gives OK here, whereas FMOD returns an error for a parameter
            // the event does not define.
            state.parameters[name] = value;
            return FMOD.RESULT.OK;
        }

        public FMOD.RESULT set3DAttributes(FMOD.ATTRIBUTES_3D attributes)
        {
            if (state == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            state.attributes = attributes;
            return FMOD.RESULT.OK;
        }
    }

    /// <summary>The Studio system; keeps global parameters.</summary>
    public struct System
    {
        internal Dictionary<string, float> parameters;

        public FMOD.RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (parameters == null) return FMOD.RESULT.ERR_INVALID_HANDLE;
            parameters[name] = value;
            return FMOD.RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    /// <summary>Names an FMOD event by its path.</summary>
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);

        public override string ToString() => Path ?? string.Empty;
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new FMOD.ATTRIBUTES_3D
        {
            position = new FMOD.VECTOR { x = pos.x, y = pos.y, z = pos.z },
            forward = new FMOD.VECTOR { z = 1f },
            up = new FMOD.VECTOR { y = 1f },
        };
    }

    public static class RuntimeManager
    {
        static FMOD.Studio.System studioSystem = new FMOD.Studio.System { parameters = new Dictionary<string, float>() };

        public static FMOD.Studio.System StudioSystem => studioSystem;

        public static FMOD.Studio.EventInstance CreateInstance(EventReference eventReference) => new FMOD.Studio.EventInstance(eventReference.Path);

        public static FMOD.Studio.EventInstance CreateInstance(string path) => new FMOD.Studio.EventInstance(path);

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default) => PlayOneShot(eventReference.Path, position);

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            var instance = CreateInstance(path);
            instance.set3DAttributes(position.To3DAttributes());
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(FMOD.Studio.EventInstance instance, Transform transform, Component rigidBody)
        {
            // The position is set only once here, whereas FMOD for Unity keeps updating the
            // instance's 3D attributes from the attached object as it moves.
            if (transform) instance.set3DAttributes(transform.position.To3DAttributes());
        }
    }
}

namespace FMODUnity
{
    /// <summary>Plays its event on this object's position; keeps the instance it made so it can be stopped.</summary>
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;

        FMOD.Studio.EventInstance instance;

        public void Play()
        {
            if (EventReference.IsNull) return;
            instance = RuntimeManager.CreateInstance(EventReference);
            instance.set3DAttributes(transform.position.To3DAttributes());
            instance.start();
        }

        public void Stop()
        {
            if (instance.state == null) return;
            instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance = default;
        }
    }
}
