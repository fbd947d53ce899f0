// Stand-in for the Unity engine: Input System actions bound to a control path such as "<Keyboard>/escape",
// and the frame start that fires them. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction : IDisposable
    {
        readonly ButtonControl control;
        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; internal set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null,
            string processors = null, string expectedControlType = null)
        {
            this.name = name; this.type = type; control = Resolve(binding);
        }

        public void Enable() { if (enabled) return; enabled = true; InputSystem.enabledActions.Add(this); }
        public void Disable() { if (!enabled) return; enabled = false; InputSystem.enabledActions.Remove(this); }
        public void Dispose() => Disable();

        internal void Fire()
        {
            if (control == null || !(control.wasPressedThisFrame || type == InputActionType.PassThrough && control.wasReleasedThisFrame)) return;
            try { performed?.Invoke(new CallbackContext(this, control)); } catch (Exception error) { Debug.LogException(error); }
        }

        // "<Device>/control": the keyboard's and the mouse's buttons of the stand-in; any other path binds nothing.
        static ButtonControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path.IndexOf('/') < 0) return null;
            string device = path.Substring(0, path.IndexOf('/')).Trim('<', '>', ' ').ToLowerInvariant();
            string part = path.Substring(path.IndexOf('/') + 1).Trim().ToLowerInvariant();
            Keyboard k = Keyboard.current; Mouse m = Mouse.current;
            if (device == "keyboard")
                return part switch
                {
                    "escape" => k.escapeKey, "enter" or "return" => k.enterKey, "space" => k.spaceKey, "leftarrow" => k.leftArrowKey,
                    "rightarrow" => k.rightArrowKey, "uparrow" => k.upArrowKey, "downarrow" => k.downArrowKey, _ => null
                };
            if (device == "mouse" || device == "pointer")
                return part switch { "leftbutton" or "press" => m.leftButton, "rightbutton" => m.rightButton, "middlebutton" => m.middleButton, _ => null };
            return null;
        }

        public readonly struct CallbackContext
        {
            readonly ButtonControl control;
            internal CallbackContext(InputAction action, ButtonControl control) { this.action = action; this.control = control; }
            public InputAction action { get; }
        }
    }

    public static class InputSystem
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        // Called by the core at the start of every frame, after Time.frameCount has moved on.
        internal static void BeginFrame()
        {
            foreach (InputAction action in enabledActions.ToArray()) if (action.enabled) action.Fire();
        }

        // Called by the core's Engine.UnloadAll: every button up, the pointer at (0, 0), no enabled action.
        internal static void ResetDevices()
        {
            Mouse.current.Reset(); Keyboard.current.Reset(); EventSystems.EventSystem.ForgetRaycast();
            foreach (InputAction action in enabledActions) action.enabled = false;
            enabledActions.Clear();
        }
    }
}
