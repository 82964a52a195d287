// Stand-in for the Unity Input System (UnityEngine.InputSystem): devices and their controls. The keyboard and mouse
// are there but idle: the pointer does not move, and nothing is pressed unless the host or a test presses a button
// (ButtonControl.SetPressed) or moves the pointer (Vector2Control.SetValue). A change is seen from the next frame on, as input events are
// processed at the start of a frame; then the actions bound to the control raise their callbacks.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }

        /// <summary>"/Device/control", e.g. "/Mouse/leftButton".</summary>
        public string path
        {
            get { return device == null || device == this ? "/" + name : "/" + device.name + "/" + name; }
        }

        internal abstract bool IsActuated();
        internal abstract object ReadValueAsObject();

        /// <summary>Back to idle (nothing pressed, no value), as a new run of the program finds it.</summary>
        internal virtual void ResetState() { }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();

        internal override object ReadValueAsObject()
        {
            return ReadValue();
        }
    }

    public class InputDevice : InputControl
    {
        private readonly Dictionary<string, InputControl> m_Children = new Dictionary<string, InputControl>();

        internal InputDevice(string layoutName)
        {
            name = layoutName;
            layout = layoutName;
            device = this;
        }

        public string layout { get; }

        /// <summary>The child control of that name; a button control is made the first time a name is asked for.</summary>
        internal InputControl GetChild(string controlName)
        {
            if (!m_Children.TryGetValue(controlName, out InputControl control))
            {
                control = Register(controlName, CreateControl());
            }

            return control;
        }

        protected virtual InputControl CreateControl()
        {
            return new ButtonControl();
        }

        internal T Register<T>(string controlName, T control) where T : InputControl
        {
            control.name = controlName;
            control.device = this;
            m_Children[controlName] = control;
            return control;
        }

        internal override bool IsActuated()
        {
            return false;
        }

        internal override object ReadValueAsObject()
        {
            return null;
        }

        internal override void ResetState()
        {
            foreach (InputControl control in m_Children.Values) control.ResetState();
        }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always this one keyboard in the stub, whereas Unity's Keyboard.current is null while no
        /// keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private Keyboard() : base("Keyboard") { }

        /// <summary>
        /// Only these three keys have properties here; Unity's Keyboard has a property for each
        /// key.
        /// </summary>
        public KeyControl semicolonKey { get { return Key("semicolon"); } }
        public KeyControl rightBracketKey { get { return Key("rightBracket"); } }
        public KeyControl quoteKey { get { return Key("quote"); } }

        protected override InputControl CreateControl()
        {
            return new KeyControl();
        }

        private KeyControl Key(string keyName)
        {
            return (KeyControl)GetChild(keyName);
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Always this one mouse in the stub, whereas Unity's Mouse.current is null while no mouse
        /// is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();

        private Mouse() : base("Mouse")
        {
            position = Register("position", new Vector2Control());
            leftButton = Register("leftButton", new ButtonControl());
        }

        public Vector2Control position { get; }
        public ButtonControl leftButton { get; }
    }

    public static class InputSystem
    {
        // Each layout the stand-in knows, with the layout it is based on.
        private static readonly Dictionary<string, string> s_BaseLayouts = new Dictionary<string, string>
        {
            { "Keyboard", null },
            { "Mouse", "Pointer" },
            { "Pointer", null }
        };

        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();

        // The engine's reset destroys the assets the enabled actions belong to, and leaves the devices idle.
        static InputSystem()
        {
            EngineLoop.OnReset += s_EnabledActions.Clear;
            EngineLoop.OnReset += Keyboard.current.ResetState;
            EngineLoop.OnReset += Mouse.current.ResetState;
        }

        /// <summary>
        /// Only Keyboard, Mouse and Pointer have a base layout in this stub, so any other layout
        /// matches only its own name (for example "Touchscreen" against "Pointer" gives false),
        /// while Unity looks the name up in its full layout registry.
        /// </summary>
        public static bool IsFirstLayoutBasedOnSecond(string firstLayoutName, string secondLayoutName)
        {
            string layout = firstLayoutName;
            while (layout != null)
            {
                if (string.Equals(layout, secondLayoutName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (!s_BaseLayouts.TryGetValue(layout, out layout))
                {
                    break;
                }
            }

            return false;
        }

        internal static InputDevice FindDevice(string layout)
        {
            if (string.Equals(layout, "Keyboard", System.StringComparison.OrdinalIgnoreCase)) return Keyboard.current;
            if (string.Equals(layout, "Mouse", System.StringComparison.OrdinalIgnoreCase)) return Mouse.current;
            return null;
        }

        internal static void OnControlChanged(InputControl control)
        {
            foreach (InputAction action in s_EnabledActions.ToArray())
            {
                action.OnControlChanged(control);
            }
        }
    }

    public static class InputControlPath
    {
        public enum HumanReadableStringOptions
        {
            None = 0,
            OmitDevice = 2
        }

        /// <summary>"&lt;Mouse&gt;/leftButton" reads "Left Button [Mouse]", or "Left Button" with OmitDevice.</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }

            string[] parts = path.TrimStart('/').Split('/');
            string deviceName = parts[0].Trim('<', '>');
            var words = new System.Text.StringBuilder();
            for (int p = 1; p < parts.Length; p++)
            {
                string part = parts[p];
                for (int i = 0; i < part.Length; i++)
                {
                    char c = part[i];
                    if (i == 0 || char.IsUpper(c))
                    {
                        if (words.Length > 0) words.Append(' ');
                        c = char.ToUpperInvariant(c);
                    }

                    words.Append(c);
                }
            }

            if ((options & HumanReadableStringOptions.OmitDevice) == 0 && parts.Length > 1)
            {
                words.Append(" [").Append(deviceName).Append(']');
            }

            return words.ToString();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        private bool m_Pressed;
        private bool m_Previous;
        private int m_ChangeFrame;

        public bool isPressed
        {
            // A plain on/off flag in this stub, whereas Unity counts a button as pressed by
            // comparing its value against a press point.
            get { return Time.frameCount >= m_ChangeFrame ? m_Pressed : m_Previous; }
        }

        public bool wasPressedThisFrame
        {
            get { return m_Pressed && !m_Previous && Time.frameCount == m_ChangeFrame; }
        }

        public bool wasReleasedThisFrame
        {
            get { return !m_Pressed && m_Previous && Time.frameCount == m_ChangeFrame; }
        }

        /// <summary>Presses or releases the button (for the host or a test: there is no device).</summary>
        public void SetPressed(bool pressed)
        {
            if (pressed == m_Pressed)
            {
                return;
            }

            m_Previous = m_Pressed;
            m_Pressed = pressed;
            int changeFrame = m_ChangeFrame = Time.frameCount + 1;
            EngineLoop.AddPending(() =>
            {
                if (Time.frameCount < changeFrame) return false;
                InputSystem.OnControlChanged(this);
                return true;
            });
        }

        public override float ReadValue()
        {
            return isPressed ? 1f : 0f;
        }

        internal override bool IsActuated()
        {
            return isPressed;
        }

        internal override void ResetState()
        {
            m_Pressed = m_Previous = false;
            m_ChangeFrame = 0;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl<Vector2>
    {
        private Vector2 m_Value;
        private Vector2 m_Previous;
        private int m_ChangeFrame;

        /// <summary>Sets the control's value (for the host or a test: there is no device), seen from the next frame.</summary>
        public void SetValue(Vector2 value)
        {
            if (value == m_Value)
            {
                return;
            }

            m_Previous = ReadValue();
            m_Value = value;
            int changeFrame = m_ChangeFrame = Time.frameCount + 1;
            EngineLoop.AddPending(() =>
            {
                if (Time.frameCount < changeFrame) return false;
                InputSystem.OnControlChanged(this);
                return true;
            });
        }

        public override Vector2 ReadValue()
        {
            return Time.frameCount >= m_ChangeFrame ? m_Value : m_Previous;
        }

        internal override bool IsActuated()
        {
            return ReadValue() != Vector2.zero;
        }

        internal override void ResetState()
        {
            m_Value = m_Previous = Vector2.zero;
            m_ChangeFrame = 0;
        }
    }
}
