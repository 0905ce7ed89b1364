// Stand-in for Unity's Animator and its data types: remembers parameters and the state it was told to play;
// no state machine runs. A state's normalizedTime advances with Time.time over its clip's length (1 s if unknown).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimatorControllerParameter
    {
        public string name;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public int fullPathHash;
        public float normalizedTime;
        public bool loop;
        // Tags belong to the controller's states, which this stand-in does not hold, so a state has none (0).
        internal int tagHash;

        public bool IsTag(string tag) { return Animator.StringToHash(tag) == tagHash; }
    }

    public class Animator : Behaviour
    {
        class State
        {
            public string name;
            public int shortHash, fullHash;
            public float startNormalized, startTime, length = 1f;
            public float frozenAt = -1f;
        }

        readonly Dictionary<int, AnimatorControllerParameter> _params = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        readonly Dictionary<int, State> _states = new Dictionary<int, State>();
        readonly HashSet<int> _knownStates = new HashSet<int>();
        RuntimeAnimatorController _controller;
        float _speed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public float speed
        {
            get { return _speed; }
            set
            {
                // Re-anchor running states so time already played keeps its old speed.
                foreach (State s in _states.Values) Anchor(s);
                _speed = value;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return new List<AnimatorControllerParameter>(_params.Values).ToArray(); }
        }

        // CRC-32 of the name, as Unity's hash.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        void Set(string name, object value)
        {
            int h = StringToHash(name);
            // In this stub, setting a name that is not yet a parameter adds it as one; Unity
            // instead warns that the parameter does not exist and changes nothing.
            if (!_params.ContainsKey(h)) _params[h] = new AnimatorControllerParameter { name = name };
            _values[h] = value;
        }

        /// <summary>
        /// A trigger here stays true until ResetTrigger, since no transition consumes it as one
        /// does in Unity.
        /// </summary>
        public void SetTrigger(string name) { Set(name, true); }
        public void ResetTrigger(string name) { Set(name, false); }
        public void SetBool(string name, bool value) { Set(name, value); }
        public void SetFloat(string name, float value) { Set(name, value); }

        // The read side of what the game set (a trigger reads as a bool, as in Unity), for tests and the host.
        public bool GetBool(string name) { object v; return _values.TryGetValue(StringToHash(name), out v) && v is bool && (bool)v; }
        public float GetFloat(string name) { object v; return _values.TryGetValue(StringToHash(name), out v) && v is float ? (float)v : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            State s = new State { name = stateName, shortHash = StringToHash(stateName), fullHash = StringToHash("Base Layer." + stateName) };
            if (_controller != null)
                foreach (AnimationClip clip in _controller.animationClips)
                    if (clip != null && clip.name == stateName) s.length = clip.length;
            Start(s, layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            State known = FindState(stateNameHash);
            if (known != null && known.name != null) { Play(known.name, layer, normalizedTime); return; }
            Start(new State { shortHash = stateNameHash, fullHash = stateNameHash }, layer, normalizedTime);
        }

        State FindState(int hash)
        {
            foreach (State s in _states.Values)
                if (s.shortHash == hash || s.fullHash == hash) return s;
            if (_controller != null)
                foreach (AnimationClip clip in _controller.animationClips)
                    if (clip != null && (StringToHash(clip.name) == hash || StringToHash("Base Layer." + clip.name) == hash))
                        return new State { name = clip.name };
            return null;
        }

        void Start(State s, int layer, float normalizedTime)
        {
            // Layer -1 always means layer 0 here; Unity plays the first state with that name or
            // hash that it finds on any layer.
            if (layer < 0) layer = 0;
            State prev;
            _states.TryGetValue(layer, out prev);
            bool same = prev != null && prev.shortHash == s.shortHash;
            // Unity keeps a state already playing when no time is given; otherwise it starts at the given time (0 by default).
            if (same && float.IsNegativeInfinity(normalizedTime)) return;
            s.startNormalized = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            s.startTime = Time.time;
            if (!isActiveAndEnabled) s.frozenAt = s.startNormalized;
            // The new state is current at once in this stub, whereas Unity applies Play at the
            // animator's next update.
            _states[layer] = s;
            _knownStates.Add(s.shortHash);
            _knownStates.Add(s.fullHash);
        }

        float Normalized(State s)
        {
            if (s.frozenAt >= 0f) return s.frozenAt;
            return s.startNormalized + (Time.time - s.startTime) * _speed / s.length;
        }

        void Anchor(State s)
        {
            if (s.frozenAt >= 0f) return;
            s.startNormalized = Normalized(s);
            s.startTime = Time.time;
        }

        void OnEnable()
        {
            foreach (State s in _states.Values)
                if (s.frozenAt >= 0f) { s.startNormalized = s.frozenAt; s.startTime = Time.time; s.frozenAt = -1f; }
        }

        void OnDisable()
        {
            foreach (State s in _states.Values) s.frozenAt = Normalized(s);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            State s;
            if (!_states.TryGetValue(layerIndex, out s)) return new AnimatorStateInfo();
            // The loop flag is never set here, so it reads false even for a looping clip.
            return new AnimatorStateInfo
            {
                shortNameHash = s.shortHash, fullPathHash = s.fullHash,
                normalizedTime = Normalized(s)
            };
        }

        // A state is known when it was played, or the controller has a clip of that name.
        public bool HasState(int layerIndex, int stateID)
        {
            return _knownStates.Contains(stateID) || FindState(stateID) != null;
        }
    }
}
