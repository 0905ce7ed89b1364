// Stand-in for FMOD's Unity integration (FMODUnity): RuntimeManager keeps the events, instances and buses it hands out; no sound.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    /// <summary>Marks a string field as an FMOD event path in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("FMOD event not found: " + path) { }
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            FMOD.ATTRIBUTES_3D attributes = new FMOD.ATTRIBUTES_3D();
            attributes.position.x = position.x;
            attributes.position.y = position.y;
            attributes.position.z = position.z;
            return attributes;
        }
    }

    /// <summary>
    /// There are no banks: every path of the form "event:/..." names an event. Its GUID is derived
    /// from the path, so the same path always gives the same GUID.
    /// </summary>
    public static class RuntimeManager
    {
        static readonly Dictionary<Guid, EventDescription> events = new Dictionary<Guid, EventDescription>();
        static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
        static FMOD.Studio.System studioSystem;

        /// <summary>Stand-in only: the event instances created and not yet released and stopped.</summary>
        public static readonly List<EventInstance> Instances = new List<EventInstance>();

        public static FMOD.Studio.System StudioSystem
        {
            get
            {
                if (studioSystem == null) studioSystem = new FMOD.Studio.System();
                return studioSystem;
            }
        }

        public static Guid PathToGUID(string path)
        {
            if (path == null || !path.StartsWith("event:/")) throw new EventNotFoundException(path);
            Guid guid = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(path)));
            if (!events.ContainsKey(guid)) events[guid] = new EventDescription(path);
            return guid;
        }

        public static EventDescription GetEventDescription(Guid guid)
        {
            EventDescription description;
            if (!events.TryGetValue(guid, out description)) throw new EventNotFoundException(guid.ToString());
            return description;
        }

        public static EventInstance CreateInstance(string path)
        {
            EventInstance instance;
            GetEventDescription(PathToGUID(path)).createInstance(out instance);
            return instance;
        }

        public static Bus GetBus(string path)
        {
            Bus bus;
            if (!buses.TryGetValue(path, out bus))
            {
                bus = new Bus(path);
                buses[path] = bus;
            }
            return bus;
        }
    }
}
