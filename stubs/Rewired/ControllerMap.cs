// Stand-in for Rewired's controller maps (ControllerMap, KeyboardMap, JoystickMap, ActionElementMap, ElementAssignment): real bindings that can be changed and saved to / read from XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace Rewired
{
    public abstract class ControllerMap
    {
        static int s_nextId;

        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();
        internal Controller controller;

        public int id { get; private set; }
        public int categoryId { get; private set; }
        public int layoutId { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public abstract ControllerType controllerType { get; }
        public int controllerId { get { return controller != null ? controller.id : 0; } }
        public IList<ActionElementMap> AllMaps { get { return elementMaps.AsReadOnly(); } }

        protected ControllerMap(int categoryId, int layoutId)
        {
            id = s_nextId++;
            this.categoryId = categoryId;
            this.layoutId = layoutId;
            name = string.Empty;
            enabled = true;
        }

        public bool ContainsAction(int actionId)
        {
            return elementMaps.Exists(m => m.actionId == actionId);
        }

        public ActionElementMap GetFirstButtonMapWithAction(int actionId)
        {
            return elementMaps.Find(m => m.actionId == actionId && m.elementType == ControllerElementType.Button);
        }

        public ActionElementMap GetFirstButtonMapMatch(Predicate<ActionElementMap> predicate)
        {
            return elementMaps.Find(m => m.elementType == ControllerElementType.Button && predicate(m));
        }

        /// <summary>
        /// Changes the element map whose id is assignment.elementMapId, or adds a new one when the
        /// assignment names none (or an unknown one).
        /// </summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment assignment)
        {
            ActionElementMap map = elementMaps.Find(m => m.id == assignment.elementMapId);
            if (map == null)
            {
                map = new ActionElementMap(this);
                elementMaps.Add(map);
            }
            map.actionId = assignment.actionId;
            map.elementIdentifierId = assignment.elementIdentifierId;
            map.axisContribution = assignment.axisContribution;
            return true;
        }

        internal string GetElementName(int elementIdentifierId)
        {
            if (controller != null)
                return controller.GetElementName(elementIdentifierId);
            return controllerType == ControllerType.Keyboard ? ((UnityEngine.KeyCode)elementIdentifierId).ToString() : string.Empty;
        }

        internal ControllerElementType GetElementType(int elementIdentifierId)
        {
            return controller != null ? controller.GetElementType(elementIdentifierId) : ControllerElementType.Button;
        }

        /// <summary>A copy of this map (with new ids) for the given controller.</summary>
        internal ControllerMap CopyFor(Controller target)
        {
            ControllerMap copy = Create(controllerType, categoryId, layoutId);
            copy.name = name;
            copy.enabled = enabled;
            copy.controller = target;
            foreach (ActionElementMap m in elementMaps)
                copy.elementMaps.Add(new ActionElementMap(copy) { actionId = m.actionId, elementIdentifierId = m.elementIdentifierId, axisContribution = m.axisContribution });
            return copy;
        }

        public string ToXmlString()
        {
            XElement root = new XElement("ControllerMap",
                new XAttribute("controllerType", controllerType),
                new XAttribute("categoryId", categoryId),
                new XAttribute("layoutId", layoutId),
                new XAttribute("name", name ?? string.Empty),
                new XAttribute("enabled", enabled));
            foreach (ActionElementMap m in elementMaps)
                root.Add(new XElement("ActionElementMap",
                    new XAttribute("actionId", m.actionId),
                    new XAttribute("elementIdentifierId", m.elementIdentifierId),
                    new XAttribute("axisContribution", m.axisContribution)));
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Reads a map written by ToXmlString; null when the text is not such a map of that type.</summary>
        internal static ControllerMap FromXml(ControllerType type, string xml)
        {
            XElement root;
            try { root = XElement.Parse(xml); }
            catch (System.Xml.XmlException) { return null; }
            if (root.Name != "ControllerMap" || (string)root.Attribute("controllerType") != type.ToString())
                return null;
            ControllerMap map = Create(type, ReadInt(root, "categoryId"), ReadInt(root, "layoutId"));
            map.name = (string)root.Attribute("name") ?? string.Empty;
            map.enabled = (string)root.Attribute("enabled") != "false" && (string)root.Attribute("enabled") != "False";
            foreach (XElement e in root.Elements("ActionElementMap"))
            {
                Pole pole;
                Enum.TryParse((string)e.Attribute("axisContribution"), out pole);
                map.elementMaps.Add(new ActionElementMap(map) { actionId = ReadInt(e, "actionId"), elementIdentifierId = ReadInt(e, "elementIdentifierId"), axisContribution = pole });
            }
            return map;
        }

        static int ReadInt(XElement e, string attribute)
        {
            int value;
            int.TryParse((string)e.Attribute(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        static ControllerMap Create(ControllerType type, int categoryId, int layoutId)
        {
            if (type == ControllerType.Keyboard)
                return new KeyboardMap(categoryId, layoutId);
            if (type == ControllerType.Joystick)
                return new JoystickMap(categoryId, layoutId);
            throw new ArgumentException("Rewired stand-in: no maps for controller type " + type);
        }
    }

    public class KeyboardMap : ControllerMap
    {
        public KeyboardMap(int categoryId, int layoutId) : base(categoryId, layoutId) { }
        public override ControllerType controllerType { get { return ControllerType.Keyboard; } }
    }

    public class JoystickMap : ControllerMap
    {
        public JoystickMap(int categoryId, int layoutId) : base(categoryId, layoutId) { }
        public override ControllerType controllerType { get { return ControllerType.Joystick; } }
    }

    /// <summary>One binding of an action to a controller element in a map.</summary>
    public class ActionElementMap
    {
        static int s_nextId;
        readonly ControllerMap _map;

        public int id { get; private set; }
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public string elementIdentifierName { get { return _map.GetElementName(elementIdentifierId); } }
        public ControllerElementType elementType { get { return _map.GetElementType(elementIdentifierId); } }
        /// <summary>
        /// axisType is derived here from the element type, and axisRange below is fixed at Full,
        /// whereas in Rewired each element map keeps the axis type and range it was assigned, so a
        /// half-axis binding reads as Split with a Positive or Negative range.
        /// </summary>
        public AxisType axisType { get { return elementType == ControllerElementType.Axis ? AxisType.Normal : AxisType.None; } }
        public AxisRange axisRange { get { return AxisRange.Full; } }

        internal ActionElementMap(ControllerMap map)
        {
            id = s_nextId++;
            _map = map;
        }
    }

    public struct ElementAssignment
    {
        public int elementIdentifierId;
        public int actionId;
        public Pole axisContribution;
        public int elementMapId;

        public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution)
            : this(elementIdentifierId, actionId, axisContribution, -1) { }

        public ElementAssignment(int elementIdentifierId, int actionId, Pole axisContribution, int elementMapId)
        {
            this.elementIdentifierId = elementIdentifierId;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.elementMapId = elementMapId;
        }
    }
}
