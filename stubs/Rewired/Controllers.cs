// Stand-in for Rewired's controllers (Controller, Keyboard, Joystick): plain data; the keyboard reads UnityEngine.Input, joysticks have no input and no vibration.
using System;
using System.Collections.Generic;
using Rewired.ControllerExtensions;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public string hardwareName { get; private set; }
        public ControllerType type { get; private set; }
        public bool isConnected { get; internal set; }
        public bool enabled { get; set; }

        protected Controller(int id, string name, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.hardwareName = name;
            this.type = type;
            isConnected = true;
            enabled = true;
        }

        /// <summary>Name of the element with that identifier id, or an empty string.</summary>
        internal abstract string GetElementName(int elementIdentifierId);

        internal virtual ControllerElementType GetElementType(int elementIdentifierId)
        {
            return ControllerElementType.Button;
        }
    }

    /// <summary>Each player has its own keyboard (id 0). Element identifier ids are KeyCode values.</summary>
    public class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard) { }

        public bool GetKeyDown(KeyCode keyCode)
        {
            return UnityEngine.Input.GetKeyDown(keyCode);
        }

        internal override string GetElementName(int elementIdentifierId)
        {
            return ((KeyCode)elementIdentifierId).ToString();
        }
    }

    public class Joystick : Controller
    {
        readonly List<ControllerElementIdentifier> _elementIdentifiers;
        readonly List<ControllerExtension> _extensions = new List<ControllerExtension>();

        public Guid hardwareTypeGuid { get; private set; }
        /// <summary>
        /// Fixed false here, and vibrationMotorCount fixed 0, whereas Rewired reports what the
        /// connected pad's hardware offers.
        /// </summary>
        public bool supportsVibration { get { return false; } }
        public int vibrationMotorCount { get { return 0; } }
        public IList<ControllerElementIdentifier> ElementIdentifiers { get { return _elementIdentifiers.AsReadOnly(); } }

        internal Joystick(int id, string name, Guid hardwareTypeGuid, List<ControllerElementIdentifier> elementIdentifiers)
            : base(id, name, ControllerType.Joystick)
        {
            this.hardwareTypeGuid = hardwareTypeGuid;
            _elementIdentifiers = elementIdentifiers;
        }

        /// <summary>
        /// _extensions is never filled, so this always returns null, whereas Rewired gives the
        /// extension for pads that have one, such as a DualShock 4.
        /// </summary>
        public T GetExtension<T>() where T : ControllerExtension
        {
            foreach (ControllerExtension extension in _extensions)
                if (extension is T)
                    return (T)extension;
            return null;
        }

        /// <summary>No joystick input reaches the stand-in, so no button goes down.</summary>
        public bool GetButtonDownById(int elementIdentifierId)
        {
            return false;
        }

        /// <summary>No vibration.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration) { }

        internal override string GetElementName(int elementIdentifierId)
        {
            ControllerElementIdentifier e = _elementIdentifiers.Find(x => x.id == elementIdentifierId);
            return e != null ? e.name : string.Empty;
        }

        internal override ControllerElementType GetElementType(int elementIdentifierId)
        {
            ControllerElementIdentifier e = _elementIdentifiers.Find(x => x.id == elementIdentifierId);
            return e != null ? e.elementType : ControllerElementType.Button;
        }
    }

    public class ControllerElementIdentifier
    {
        public int id { get; private set; }
        public string name { get; private set; }
        public ControllerElementType elementType { get; private set; }

        public ControllerElementIdentifier(int id, string name, ControllerElementType elementType)
        {
            this.id = id;
            this.name = name;
            this.elementType = elementType;
        }
    }
}
