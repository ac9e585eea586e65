// Stand-in for the FMOD Studio API (FMOD, FMOD.Studio): a plain audio engine that records state and hears nothing.
// EventInstance, Bus and VCA are handles (structs) onto shared state, as in FMOD; a default handle is invalid.
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }

    /// <summary>Where an event sounds in the world.</summary>
    public struct ATTRIBUTES_3D { public UnityEngine.Vector3 position; }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    /// <summary>Named parameters, as held by an event instance or by the studio system (global parameters).</summary>
    public class ParameterTable
    {
        internal readonly Dictionary<string, float> values = new Dictionary<string, float>();
        internal readonly Dictionary<string, string> labels = new Dictionary<string, string>();

        /// <summary>
        /// Any name is stored here; FMOD returns ERR_EVENT_NOTFOUND for a parameter that is not
        /// defined.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) { values[name] = value; return RESULT.OK; }
        public RESULT getParameterByName(string name, out float value) => values.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
    }

    public class System : ParameterTable
    {
        internal readonly List<EventState> instances = new List<EventState>();
        internal readonly Dictionary<string, MixerState> buses = new Dictionary<string, MixerState>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, MixerState> vcas = new Dictionary<string, MixerState>(StringComparer.OrdinalIgnoreCase);
    }

    internal class EventState : ParameterTable
    {
        public string path;
        public PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        public bool paused, released;
        public ATTRIBUTES_3D attributes;
    }

    internal class MixerState
    {
        public string path;
        public float volume = 1f;
        public bool paused;
    }

    public struct EventDescription
    {
        internal string path;
        /// <summary>
        /// The length is always 0 here; FMOD gives the event's length in milliseconds.
        /// </summary>
        public RESULT getLength(out int length) { length = 0; return path == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }

    public struct EventInstance
    {
        internal EventState handle;
        internal System system;

        public bool isValid() => handle != null && !handle.released;
        RESULT Do(Action<EventState> action) { if (!isValid()) return RESULT.ERR_INVALID_HANDLE; action(handle); return RESULT.OK; }

        public RESULT start() => Do(h => h.state = PLAYBACK_STATE.PLAYING);
        /// <summary>
        /// The mode is ignored and the state becomes STOPPED at once; with ALLOWFADEOUT, FMOD may
        /// pass through STOPPING first.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(h => h.state = PLAYBACK_STATE.STOPPED);
        /// <summary>Frees the instance: here no sound has a length, so a released instance ends at once.</summary>
        public RESULT release() { var s = system; return Do(h => { h.released = true; h.state = PLAYBACK_STATE.STOPPED; s.instances.Remove(h); }); }
        public RESULT setPaused(bool paused) => Do(h => h.paused = paused);
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(h => h.attributes = attributes);
        public RESULT getPlaybackState(out PLAYBACK_STATE state) { state = isValid() ? handle.state : PLAYBACK_STATE.STOPPED; return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => isValid() ? handle.setParameterByName(name, value) : RESULT.ERR_INVALID_HANDLE;
        public RESULT setParameterByNameWithLabel(string name, string label, bool ignoreseekspeed = false) => Do(h => h.labels[name] = label);
        public RESULT getParameterByName(string name, out float value) { value = 0f; return isValid() ? handle.getParameterByName(name, out value) : RESULT.ERR_INVALID_HANDLE; }
    }

    public struct Bus
    {
        internal MixerState handle;
        internal System system;

        public bool isValid() => handle != null;
        public RESULT setVolume(float volume) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = handle?.volume ?? 0f; return handle == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        public RESULT setPaused(bool paused) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.paused = paused; return RESULT.OK; }

        /// <summary>Stops the events routed into this bus: the stand-in routes every event into the master bus ("bus:/").</summary>
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (handle == null) return RESULT.ERR_INVALID_HANDLE;
            if (handle.path.TrimEnd('/').Equals("bus:", StringComparison.OrdinalIgnoreCase))
                foreach (var e in system.instances) e.state = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }
    }

    public struct VCA
    {
        internal MixerState handle;

        public bool isValid() => handle != null;
        public RESULT setVolume(float volume) { if (handle == null) return RESULT.ERR_INVALID_HANDLE; handle.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume) { volume = handle?.volume ?? 0f; return handle == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
    }
}
