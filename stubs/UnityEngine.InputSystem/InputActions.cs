// Stand-in for the Unity Input System (UnityEngine.InputSystem): actions with their bindings (paths such as
// "<Keyboard>/space", with overrides saved to and loaded from JSON), action maps, the action asset and references.
// An enabled action raises started/performed when a bound control is actuated and canceled when it is released; a
// "2DVector" composite (parts up/down/left/right) reads as the Vector2 of its pressed parts. The UI input module
// sends Submit to the selected object when its submit action is pressed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Unity's enum also has Waiting, between Disabled and Started, so the phases here have other
    /// numeric values.
    /// </summary>
    public enum InputActionPhase
    {
        Disabled,
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public string path { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
        public string overridePath { get; set; }

        public string effectivePath
        {
            get { return overridePath ?? path; }
        }
    }

    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputControl m_Control;
            internal InputActionPhase m_Phase;

            public InputAction action { get { return m_Action; } }
            public InputControl control { get { return m_Control; } }
            public bool performed { get { return m_Phase == InputActionPhase.Performed; } }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                object value = m_Action != null && m_Action.HasComposite ? m_Action.CompositeValue() : m_Control?.ReadValueAsObject();
                return value is TValue typed ? typed : default;
            }
        }

        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        private bool m_Enabled;

        /// <summary>
        /// Unity's constructor takes the action type second and the binding third; here the second
        /// argument is the binding.
        /// </summary>
        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null)
            {
                AddBinding(binding);
            }
        }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Returns nothing here; Unity returns a syntax object for chaining further settings onto
        /// the new binding.
        /// </summary>
        public void AddBinding(string path)
        {
            m_Bindings.Add(new InputBinding { path = path });
        }

        /// <summary>A composite binding ("2DVector"); its parts are added with With(part, path).</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            m_Bindings.Add(new InputBinding { path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        public struct CompositeSyntax
        {
            private readonly InputAction m_Action;

            internal CompositeSyntax(InputAction action)
            {
                m_Action = action;
            }

            public CompositeSyntax With(string name, string binding)
            {
                m_Action.m_Bindings.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }

        internal bool HasComposite
        {
            get { return m_Bindings.Exists(b => b.isComposite); }
        }

        /// <summary>The 2D vector of the composite's pressed parts (normalized, as a digital stick reads).</summary>
        internal Vector2 CompositeValue()
        {
            var value = Vector2.zero;
            foreach (InputBinding binding in m_Bindings)
            {
                if (!binding.isPartOfComposite || !IsPartPressed(binding.effectivePath)) continue;
                switch (binding.name?.ToLowerInvariant())
                {
                    case "up": value.y += 1f; break;
                    case "down": value.y -= 1f; break;
                    case "left": value.x -= 1f; break;
                    case "right": value.x += 1f; break;
                }
            }

            return value.normalized;
        }

        private static bool IsPartPressed(string path)
        {
            InputControl control = ResolveControl(path);
            return control != null && control.IsActuated();
        }

        /// <summary>The control a "&lt;Device&gt;/control" path points at (null for another form or an absent device).</summary>
        private static InputControl ResolveControl(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("<"))
            {
                return null;
            }

            int close = path.IndexOf('>');
            InputDevice device = InputSystem.FindDevice(path.Substring(1, close - 1));
            string controlName = path.Substring(close + 1).TrimStart('/');
            return device != null && controlName.Length > 0 ? device.GetChild(controlName) : null;
        }

        /// <summary>The device controls the bindings point at (controls of absent devices are left out).</summary>
        public IReadOnlyList<InputControl> controls
        {
            get
            {
                var result = new List<InputControl>();
                foreach (InputBinding binding in m_Bindings)
                {
                    InputControl control = ResolveControl(binding.effectivePath);
                    if (control != null && !result.Contains(control)) result.Add(control);
                }

                return result;
            }
        }

        internal bool IsEnabled
        {
            get { return m_Enabled; }
        }

        public void Enable()
        {
            if (!m_Enabled)
            {
                m_Enabled = true;
                InputSystem.s_EnabledActions.Add(this);
            }
        }

        public void Disable()
        {
            if (m_Enabled)
            {
                m_Enabled = false;
                InputSystem.s_EnabledActions.Remove(this);
            }
        }

        public bool IsPressed()
        {
            foreach (InputControl control in controls)
            {
                if (control.IsActuated()) return true;
            }

            return false;
        }

        /// <summary>
        /// Only button controls count here; Unity's action tracks presses of any bound control,
        /// including an axis crossing the press point.
        /// </summary>
        public bool WasPressedThisFrame()
        {
            foreach (InputControl control in controls)
            {
                if (control is Controls.ButtonControl button && button.wasPressedThisFrame) return true;
            }

            return false;
        }

        public bool WasReleasedThisFrame()
        {
            foreach (InputControl control in controls)
            {
                if (control is Controls.ButtonControl button && button.wasReleasedThisFrame) return true;
            }

            return false;
        }

        /// <summary>The value of the first actuated bound control (default when none is).</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Composite bindings are not combined here, and a value of another type is skipped;
            // Unity returns a composite's combined value and throws on a type mismatch.
            foreach (InputControl control in controls)
            {
                if (control.IsActuated() && control.ReadValueAsObject() is TValue value) return value;
            }

            return default;
        }

        internal void OnControlChanged(InputControl control)
        {
            if (!controls.Contains(control))
            {
                return;
            }

            // Called in the frame the change is seen (the input update at its start).
            bool actuated = HasComposite ? CompositeValue() != Vector2.zero : control.IsActuated();
            var context = new CallbackContext { m_Action = this, m_Control = control };
            if (actuated)
            {
                context.m_Phase = InputActionPhase.Started;
                Raise(started, context);
                context.m_Phase = InputActionPhase.Performed;
                Raise(performed, context);
            }
            else
            {
                context.m_Phase = InputActionPhase.Canceled;
                Raise(canceled, context);
            }
        }

        /// <summary>As the input system does, an exception thrown by a callback is logged and the input goes on.</summary>
        static void Raise(Action<CallbackContext> callbacks, CallbackContext context)
        {
            try { callbacks?.Invoke(context); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions { get { return m_Actions; } }

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name, binding) { actionMap = this };
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName)
        {
            return m_Actions.Find(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
        }

        public void Enable()
        {
            foreach (InputAction action in m_Actions) action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in m_Actions) action.Disable();
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            m_ActionMaps.Add(map);
            return map;
        }

        /// <summary>The map of that name, or null (or an exception when asked to throw).</summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched here; Unity also accepts the map's ID.
            InputActionMap map = m_ActionMaps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + this.name + "'");
            }

            return map;
        }

        /// <summary>The overridden bindings as {"bindings":[{"action":"Map/Action","index":0,"path":"..."}]}.</summary>
        public string SaveBindingOverridesAsJson()
        {
            // Entries carry the binding's index here; Unity's JSON names each binding by its id
            // and also saves interactions and processors, so an entry from Unity has no index,
            // reads as -1 on loading and is skipped.
            var bindings = new JArray();
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map.actions)
                {
                    for (int i = 0; i < action.m_Bindings.Count; i++)
                    {
                        if (action.m_Bindings[i].overridePath != null)
                        {
                            bindings.Add(new JObject { ["action"] = map.name + "/" + action.name, ["index"] = i, ["path"] = action.m_Bindings[i].overridePath });
                        }
                    }
                }
            }

            return new JObject { ["bindings"] = bindings }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            if (removeExisting)
            {
                RemoveAllBindingOverrides();
            }

            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            foreach (JToken entry in JObject.Parse(json)["bindings"] ?? new JArray())
            {
                string[] names = ((string)entry["action"] ?? string.Empty).Split('/');
                InputAction action = names.Length == 2 ? FindActionMap(names[0])?.FindAction(names[1]) : null;
                int index = (int?)entry["index"] ?? -1;
                if (action != null && index >= 0 && index < action.m_Bindings.Count)
                {
                    InputBinding binding = action.m_Bindings[index];
                    binding.overridePath = (string)entry["path"];
                    action.m_Bindings[index] = binding;
                }
            }
        }

        public void RemoveAllBindingOverrides()
        {
            foreach (InputActionMap map in m_ActionMaps)
            {
                foreach (InputAction action in map.actions)
                {
                    for (int i = 0; i < action.m_Bindings.Count; i++)
                    {
                        InputBinding binding = action.m_Bindings[i];
                        binding.overridePath = null;
                        action.m_Bindings[i] = binding;
                    }
                }
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }

        public InputAction ToInputAction()
        {
            return action;
        }
    }

    /// <summary>The player's actions and control scheme (the scheme of the devices it was paired with: the default one).</summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;
        public string defaultControlScheme;

        public string currentControlScheme
        {
            // Always the default scheme in this stub; Unity's value follows the devices the player
            // is paired with and changes when the scheme is switched.
            get { return defaultControlScheme; }
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Empty here; Unity's BaseInputModule has the abstract Process that the event system calls
    /// each frame, plus input and raycast helpers.
    /// </summary>
    public abstract class BaseInputModule : UIBehaviour { }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The UI input module: the actions that move, submit and middle-click in the UI (enabled with the module). In the
    /// frame its enabled submit action is pressed, the module of the current event system sends Submit to the selected
    /// object.
    /// </summary>
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule
    {
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference middleClick { get; set; }

        /// <summary>An enabled module enables the actions it is given.</summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            // Nothing here disables these actions when the module is disabled; Unity's module
            // disables on OnDisable the actions it enabled.
            foreach (InputActionReference reference in new[] { move, submit, middleClick })
            {
                if (reference != null && reference.action != null) reference.action.Enable();
            }
        }

        /// <summary>
        /// Only Submit is sent in this stub; Unity's module also moves the selection with the move
        /// action and handles pointers, cancel and the other UI actions.
        /// </summary>
        private void Update()
        {
            var system = UnityEngine.EventSystems.EventSystem.current;
            InputAction action = submit != null ? submit.action : null;
            if (system == null || system.gameObject != gameObject || action == null || !action.IsEnabled || !action.WasPressedThisFrame())
            {
                return;
            }

            GameObject selected = system.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }

            var eventData = new UnityEngine.EventSystems.BaseEventData(system);
            foreach (UnityEngine.EventSystems.ISubmitHandler handler in selected.GetComponents<UnityEngine.EventSystems.ISubmitHandler>())
            {
                if (UnityEngine.EventSystems.EventSystem.IsLive(handler)) handler.OnSubmit(eventData);
            }
        }
    }
}
