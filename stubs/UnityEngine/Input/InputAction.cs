// Stand-in for the Unity engine: Input System actions bound to the control path "<Keyboard>/escape",
// and the frame start that fires them. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button }

    public sealed class InputAction : IDisposable
    {
        readonly ButtonControl control;
        public bool enabled { get; internal set; }
        public event Action<CallbackContext> performed;

        public InputAction(string name = null, InputActionType type = default, string binding = null) { control = Resolve(binding); }

        public void Enable() { if (enabled) return; enabled = true; InputSystem.enabledActions.Add(this); }
        public void Disable() { if (!enabled) return; enabled = false; InputSystem.enabledActions.Remove(this); }
        public void Dispose() => Disable();

        internal void Fire()
        {
            if (control == null || !control.wasPressedThisFrame) return;
            try { performed?.Invoke(new CallbackContext()); } catch (Exception error) { Debug.LogException(error); }
        }

        // The one control path that the game binds; any other binds nothing.
        static ButtonControl Resolve(string path) => string.Equals(path, "<Keyboard>/escape", StringComparison.OrdinalIgnoreCase) ? Keyboard.current.escapeKey : null;

        public readonly struct CallbackContext { }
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
