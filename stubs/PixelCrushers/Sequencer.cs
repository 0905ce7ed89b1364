// Stand-in for the Dialogue System's Sequencer and SequencerCommand: parses "Name(args)@time;" and runs the project's SequencerCommand<Name> components until they stop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using PixelCrushers.DialogueSystem.SequencerCommands;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Plays one sequence. Commands without a time start at once, others when their time (seconds
    /// of unscaled time from the start) is reached; each is a component added to this object and
    /// runs until it calls Stop. When none is left the sequence is over and this component goes.
    /// </summary>
    public class Sequencer : MonoBehaviour
    {
        class PendingCommand
        {
            public string name;
            public string[] parameters;
            public float time;
        }

        static readonly Dictionary<string, Type> s_commandTypes = new Dictionary<string, Type>();

        readonly List<PendingCommand> _pending = new List<PendingCommand>();
        readonly List<SequencerCommand> _active = new List<SequencerCommand>();
        float _startTime;
        Action _onFinished;
        bool _done;

        internal void Play(string sequence, Action onFinished)
        {
            _onFinished = onFinished;
            _startTime = Time.unscaledTime;
            _pending.AddRange(Parse(sequence));
            StartDueCommands();
        }

        void Update()
        {
            if (_done) return;
            StartDueCommands();
            _active.RemoveAll(c => c == null || !c.IsPlaying);
            if (_pending.Count == 0 && _active.Count == 0)
            {
                _done = true;
                Destroy(this);
                if (_onFinished != null) _onFinished();
            }
        }

        /// <summary>Ends the sequence at once: running commands are destroyed; no end callback.</summary>
        internal void Stop()
        {
            if (_done) return;
            _done = true;
            _pending.Clear();
            foreach (SequencerCommand command in _active)
            {
                if (command != null) Destroy(command);
            }
            _active.Clear();
            Destroy(this);
        }

        void StartDueCommands()
        {
            float elapsed = Time.unscaledTime - _startTime;
            List<PendingCommand> due = _pending.FindAll(p => p.time <= elapsed);
            _pending.RemoveAll(p => p.time <= elapsed);
            foreach (PendingCommand p in due)
            {
                // Only command classes found by name are run. The Dialogue System also has
                // built-in commands such as Delay and Continue, which it handles itself; here they
                // are warned about and skipped.
                Type type = FindCommandType(p.name);
                if (type == null)
                {
                    Debug.LogWarning("Dialogue System: no sequencer command named " + p.name);
                    continue;
                }
                SequencerCommand command = (SequencerCommand)gameObject.AddComponent(type);
                command.Parameters = p.parameters;
                _active.Add(command);
            }
        }

        /// <summary>A type named SequencerCommand + name, in the SequencerCommands namespace or global.</summary>
        static Type FindCommandType(string name)
        {
            Type type;
            if (s_commandTypes.TryGetValue(name, out type)) return type;
            string typeName = "SequencerCommand" + name;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType("PixelCrushers.DialogueSystem.SequencerCommands." + typeName) ?? assembly.GetType(typeName);
                if (type != null && typeof(SequencerCommand).IsAssignableFrom(type)) break;
                type = null;
            }
            s_commandTypes[name] = type;
            return type;
        }

        /// <summary>Splits "A(x, y)@1; B()" into commands; quotes and parentheses protect ';' and ','.</summary>
        static List<PendingCommand> Parse(string sequence)
        {
            List<PendingCommand> commands = new List<PendingCommand>();
            if (string.IsNullOrEmpty(sequence)) return commands;
            foreach (string raw in Split(sequence, ';'))
            {
                string text = raw.Trim();
                if (text.Length == 0) continue;
                int open = text.IndexOf('(');
                int close = text.LastIndexOf(')');
                if (open < 0 || close < open)
                {
                    Debug.LogWarning("Dialogue System: cannot parse sequencer command '" + text + "'");
                    continue;
                }
                PendingCommand command = new PendingCommand { name = text.Substring(0, open).Trim() };
                string args = text.Substring(open + 1, close - open - 1);
                List<string> parameters = new List<string>();
                if (args.Trim().Length > 0)
                {
                    foreach (string arg in Split(args, ',')) parameters.Add(arg.Trim().Trim('"'));
                }
                command.parameters = parameters.ToArray();
                string rest = text.Substring(close + 1).Trim();
                // Only a number of seconds is read after '@'. The Dialogue System also accepts
                // @Message(name) to start a command when a sequencer message arrives; here that
                // text does not parse as a number, so the time stays 0.
                if (rest.StartsWith("@"))
                {
                    float.TryParse(rest.Substring(1).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out command.time);
                }
                commands.Add(command);
            }
            return commands;
        }

        static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start));
            return parts;
        }
    }
}

namespace PixelCrushers.DialogueSystem.SequencerCommands
{
    /// <summary>Base of the project's sequencer commands; a command runs until it calls Stop.</summary>
    public class SequencerCommand : MonoBehaviour
    {
        bool _isPlaying = true;

        public string[] Parameters { get; internal set; } = new string[0];

        public bool IsPlaying { get { return _isPlaying; } }

        protected void Stop()
        {
            if (!_isPlaying) return;
            _isPlaying = false;
            Destroy(this);
        }

        protected string GetParameter(int i, string defaultValue = null)
        {
            return (i >= 0 && i < Parameters.Length) ? Parameters[i] : defaultValue;
        }

        protected int GetParameterAsInt(int i, int defaultValue = 0)
        {
            int value;
            return int.TryParse(GetParameter(i), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected float GetParameterAsFloat(int i, float defaultValue = 0)
        {
            float value;
            return float.TryParse(GetParameter(i), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        protected bool GetParameterAsBool(int i, bool defaultValue = false)
        {
            bool value;
            return bool.TryParse(GetParameter(i), out value) ? value : defaultValue;
        }
    }
}
