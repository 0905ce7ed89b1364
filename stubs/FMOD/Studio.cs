// Stand-in for FMOD Studio's event API (FMOD.Studio): instances remember what they were told; no sound is played.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public struct CPU_USAGE
    {
        public float dspusage;
        public float studiousage;
    }

    /// <summary>The Studio system. Nothing is mixed, so the reported CPU usage is zero.</summary>
    public class System
    {
        public RESULT getCPUUsage(out CPU_USAGE usage)
        {
            usage = new CPU_USAGE();
            return RESULT.OK;
        }
    }

    /// <summary>
    /// An event as the banks describe it. The stand-in has no bank data: an event's length is
    /// unknown (0 ms) and no event has a 3D panner.
    /// </summary>
    public class EventDescription
    {
        /// <summary>Stand-in only: the event path, e.g. "event:/general/burn_loop".</summary>
        public readonly string Path;

        internal EventDescription(string path) { Path = path; }

        public RESULT getLength(out int length)
        {
            length = 0;
            return RESULT.OK;
        }

        public RESULT is3D(ref bool is3D)
        {
            is3D = false;
            return RESULT.OK;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance(this);
            FMODUnity.RuntimeManager.Instances.Add(instance);
            return RESULT.OK;
        }
    }

    /// <summary>
    /// A playing (or ready) event. It is PLAYING after start and STOPPED after stop; once it has
    /// been released and is stopped, the handle is invalid and calls on it do nothing.
    /// </summary>
    public class EventInstance
    {
        readonly EventDescription description;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        bool released;
        bool valid = true;
        float volume = 1f;
        bool paused;
        ATTRIBUTES_3D attributes;

        internal EventInstance(EventDescription description) { this.description = description; }

        /// <summary>Stand-in only: the path of the event this is an instance of.</summary>
        public string Path { get { return description.Path; } }

        public bool isValid() { return valid; }

        public RESULT start()
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            state = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        public RESULT stop(STOP_MODE mode)
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            state = PLAYBACK_STATE.STOPPED;
            DestroyIfDone();
            return RESULT.OK;
        }

        /// <summary>Marks the instance for release; it goes away once it is stopped.</summary>
        public RESULT release()
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            released = true;
            DestroyIfDone();
            return RESULT.OK;
        }

        void DestroyIfDone()
        {
            if (released && state == PLAYBACK_STATE.STOPPED)
            {
                valid = false;
                FMODUnity.RuntimeManager.Instances.Remove(this);
            }
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE playbackState)
        {
            playbackState = state;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getDescription(out EventDescription eventDescription)
        {
            eventDescription = description;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setParameterValue(string name, float value)
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterValue(string name, out float value, out float finalvalue)
        {
            parameters.TryGetValue(name, out value);
            finalvalue = value;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            this.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume, out float finalvolume)
        {
            volume = this.volume;
            finalvolume = this.volume;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setPaused(bool paused)
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            this.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = this.paused;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!valid) return RESULT.ERR_INVALID_HANDLE;
            this.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(ref ATTRIBUTES_3D attributes)
        {
            attributes = this.attributes;
            return valid ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>
    /// A mixer bus. The stand-in has no routing: every event plays on the master bus "bus:/",
    /// other buses hold no events.
    /// </summary>
    public class Bus
    {
        /// <summary>Stand-in only: the bus path.</summary>
        public readonly string Path;

        internal Bus(string path) { Path = path; }

        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (Path != "bus:/") return RESULT.OK;
            foreach (EventInstance instance in FMODUnity.RuntimeManager.Instances.ToArray())
            {
                instance.stop(mode);
            }
            return RESULT.OK;
        }
    }
}
