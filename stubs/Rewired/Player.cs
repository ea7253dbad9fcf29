// Stands in for Rewired's Player: action N's value is the engine stand-in's Input axis N (a button is held while it is not 0); the one map is the keyboard's, binding action N to the element (axis) N; no joystick map is loaded.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public sealed class Player
    {
        private sealed class ActionState
        {
            public int frame = -1;
            public float value, before;
        }

        private readonly Dictionary<string, ActionState> _actions = new Dictionary<string, ActionState>();

        public ControllerSet controllers { get; } = new ControllerSet();

        public float GetAxis(string actionName) => Read(actionName).value;
        public bool GetButton(string actionName) => Read(actionName).value != 0f;

        public bool GetButtonDown(string actionName)
        {
            var s = Read(actionName);
            return s.value != 0f && s.before == 0f;
        }

        public bool GetButtonUp(string actionName)
        {
            var s = Read(actionName);
            return s.value == 0f && s.before != 0f;
        }

        /// <summary>Reads the action now; 'before' is its value as last read in an earlier frame.</summary>
        private ActionState Read(string actionName)
        {
            if (!_actions.TryGetValue(actionName, out var s))
                _actions[actionName] = s = new ActionState();
            if (s.frame != Time.frameCount)
            {
                s.before = s.value;
                s.frame = Time.frameCount;
            }
            s.value = Input.GetAxis(actionName);
            return s;
        }

        public sealed class ControllerSet
        {
            public IList<Joystick> Joysticks { get; } = new List<Joystick>();
            public MapSet maps { get; } = new MapSet();
        }

        public sealed class MapSet
        {
            /// <summary>The keyboard's map, the one map loaded.</summary>
            public IEnumerable<ControllerMap> GetAllMaps() => new[] { new ControllerMap { enabled = true } };

            /// <summary>The keyboard's element of the action: the Input axis of the same name.</summary>
            public ActionElementMap GetFirstElementMapWithAction(string actionName, bool skipDisabledMaps) =>
                new ActionElementMap { elementType = ControllerElementType.Button, elementIdentifierName = actionName };

            public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps) => null;

            public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName, bool skipDisabledMaps) => new ActionElementMap[0];

            public void SetMapsEnabled(bool state, int categoryId) { }
        }
    }

    public sealed class Joystick { }

    public sealed class ControllerMap
    {
        public bool enabled { get; set; }

        /// <summary>The action's element: the Input axis of the same name, read as a button's positive end.</summary>
        public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName, bool skipDisabledMaps) =>
            new[] { new ActionElementMap { elementType = ControllerElementType.Button, axisContribution = Pole.Positive, elementIdentifierName = actionName } };
    }

    public sealed class ActionElementMap
    {
        public ControllerElementType elementType { get; set; }
        public Pole axisContribution { get; set; }
        public string elementIdentifierName { get; set; }
        public bool invert { get; set; }
    }

    public enum ControllerType { Joystick }

    public enum ControllerElementType { Axis, Button }

    public enum Pole { Positive, Negative }
}
