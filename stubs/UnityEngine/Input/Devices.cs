// Stand-in for the Unity engine: the Input System's mouse and keyboard. No hardware is read: the stand-in
// player and the tests set their state between frames through Press, Release and Set. Nothing is drawn.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public sealed class ButtonControl
    {
        int pressedFrame = -1, releasedFrame = -1;
        public string name { get; }
        internal ButtonControl(string name) { this.name = name; }
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;
        // Stand-in controls, not Unity API: the change shows in isPressed at once and in
        // wasPressedThisFrame / wasReleasedThisFrame during the next frame only.
        public void Press() { if (isPressed) return; isPressed = true; pressedFrame = Time.frameCount + 1; }
        public void Release() { if (!isPressed) return; isPressed = false; releasedFrame = Time.frameCount + 1; }
        internal void Reset() { isPressed = false; pressedFrame = releasedFrame = -1; }
    }

    public sealed class Vector2Control
    {
        Vector2 value;
        public Vector2 ReadValue() => value;
        // Stand-in control, not Unity API.
        public void Set(Vector2 position) => value = position;
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key { Enter, Escape, LeftArrow, RightArrow, UpArrow, DownArrow }

    public sealed class Mouse
    {
        public static Mouse current { get; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl("leftButton");
        internal void Reset() { leftButton.Reset(); position.Set(Vector2.zero); }
    }

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl escapeKey { get; } = new ButtonControl("escape");
        public ButtonControl enterKey { get; } = new ButtonControl("enter");
        public ButtonControl leftArrowKey { get; } = new ButtonControl("leftArrow");
        public ButtonControl rightArrowKey { get; } = new ButtonControl("rightArrow");
        public ButtonControl upArrowKey { get; } = new ButtonControl("upArrow");
        public ButtonControl downArrowKey { get; } = new ButtonControl("downArrow");
        public ButtonControl this[Key key] => key switch
        {
            Key.Escape => escapeKey, Key.Enter => enterKey, Key.LeftArrow => leftArrowKey,
            Key.RightArrow => rightArrowKey, Key.UpArrow => upArrowKey, Key.DownArrow => downArrowKey,
            _ => throw new System.ArgumentOutOfRangeException(nameof(key))
        };
        internal ButtonControl[] allKeys => new[] { escapeKey, enterKey, leftArrowKey, rightArrowKey, upArrowKey, downArrowKey };
        internal void Reset() { foreach (var key in allKeys) key.Reset(); }
    }
}
