// Stand-in for FMOD for Unity (FMODUnity): RuntimeManager, EventReference, the [EventRef] attribute.
// Events are made and recorded by the stand-in FMOD.Studio.System; nothing is heard.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;
        public bool IsNull => string.IsNullOrEmpty(Path);
        public override string ToString() => Path;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute { }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position) => new FMOD.ATTRIBUTES_3D { position = position };
    }

    public static class RuntimeManager
    {
        static FMOD.Studio.System studioSystem = new FMOD.Studio.System();

        public static FMOD.Studio.System StudioSystem => studioSystem;

        /// <summary>Every event instance made and not yet released (what a test can read back).</summary>
        public static IReadOnlyList<EventInstance> Instances
        {
            get
            {
                var list = new List<EventInstance>();
                foreach (var h in studioSystem.instances) list.Add(new EventInstance { handle = h, system = studioSystem });
                return list;
            }
        }

        /// <summary>The paths of the one-shots played so far, in order.</summary>
        public static readonly List<string> PlayedOneShots = new List<string>();

        public static EventInstance CreateInstance(EventReference eventReference) => CreateInstance(eventReference.Path);

        public static EventInstance CreateInstance(string path)
        {
            var state = new EventState { path = path };
            studioSystem.instances.Add(state);
            return new EventInstance { handle = state, system = studioSystem };
        }

        /// <summary>
        /// The position is ignored and only the path is recorded here, where FMOD plays the event
        /// at that position.
        /// </summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = new Vector3()) => PlayOneShot(eventReference.Path, position);

        /// <summary>A one-shot starts and ends at once here (no sound has a length); it is recorded.</summary>
        public static void PlayOneShot(string path, Vector3 position = new Vector3()) => PlayedOneShots.Add(path);

        public static EventDescription GetEventDescription(EventReference eventReference) => new EventDescription { path = eventReference.Path ?? "" };

        public static void PauseAllEvents(bool paused) => GetBus("bus:/").setPaused(paused);

        public static Bus GetBus(string path)
        {
            // Any path gives a bus here, made on first use; FMOD throws for a bus its banks lack.
            if (!studioSystem.buses.TryGetValue(path, out var state)) studioSystem.buses[path] = state = new MixerState { path = path };
            return new Bus { handle = state, system = studioSystem };
        }

        public static VCA GetVCA(string path)
        {
            if (!studioSystem.vcas.TryGetValue(path, out var state)) studioSystem.vcas[path] = state = new MixerState { path = path };
            return new VCA { handle = state };
        }
    }
}
