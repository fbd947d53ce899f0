// Stand-in for the Unity engine: the EventSystem, which runs the input module on its object; the Input
// System's UI input module (pointer press, release, click and drag over the topmost UI graphic of the
// canvases with a GraphicRaycaster; submit and move from the keyboard to the selected object); the
// handler interfaces, the event data and ExecuteEvents. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public GameObject selectedObject
        {
            get => m_EventSystem ? m_EventSystem.currentSelectedGameObject : null;
            set { if (m_EventSystem) m_EventSystem.SetSelectedGameObject(value); }
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only Left exists in this stub; Unity's InputButton also has Right and Middle, so no
        /// other button can reach a handler here.
        /// </summary>
        public enum InputButton { Left }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerClick { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool eligibleForClick { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove((AxisEventData)d);

        // The components of an active object that implement T; a Behaviour only while active and enabled.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var found = new List<T>();
            if (target == null || !target.activeInHierarchy) return found;
            foreach (Component c in target.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) found.Add(handler);
            return found;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            foreach (T handler in handlers)
                try { functor(handler, eventData); } catch (Exception error) { Debug.LogException(error); }
            return handlers.Count > 0;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, functor)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject target) where T : IEventSystemHandler => Handlers<T>(target).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>The EventSystem on the same object calls Process once a frame while the module is enabled.</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        public static EventSystem current { get => s_Current ? s_Current : null; set => s_Current = value; }

        GameObject selected;
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => selected;
        BaseInputModule Module => GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);

        protected override void OnEnable() { base.OnEnable(); if (current == null) current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; base.OnDisable(); }

        /// <summary>
        /// This stub only stores the object, unlike Unity, which also sends deselect to the
        /// previous object and select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selection) => selected = selection;

        public bool IsPointerOverGameObject() => Module != null && Mouse.current != null && Raycast(Mouse.current.position.ReadValue()) != null;

        // The topmost raycast target under a screen point: root canvases with a GraphicRaycaster, each drawn
        // depth first, so the last hit is on top. As Unity's input module, the UI is raycast once per
        // frame for a pointer position: later asks in the same frame at the same point get that answer.
        static int castFrame = -1; static Vector2 castPoint; static Graphic castHit;
        internal static void ForgetRaycast() { castFrame = -1; castHit = null; }
        internal static Graphic Raycast(Vector2 screenPoint)
        {
            if (castFrame == Time.frameCount && castPoint.x == screenPoint.x && castPoint.y == screenPoint.y && (castHit == null || castHit.isActiveAndEnabled)) return castHit;
            castFrame = Time.frameCount; castPoint = screenPoint;
            return castHit = Cast(screenPoint);
        }
        static Graphic Cast(Vector2 screenPoint)
        {
            Graphic top = null;
            // Across canvases the last one walked wins, without Unity's ordering of raycast
            // results by sorting layer, sorting order and depth.
            foreach (Canvas canvas in Engine.Live<Canvas>().Where(c => c.isActiveAndEnabled && c.isRootCanvas
                && c.GetComponents<GraphicRaycaster>().Any(g => g.isActiveAndEnabled)))
            {
                Ray ray = RectTransformUtility.OverlayRay(screenPoint);
                Transform t = canvas.transform;
                // Graphics that face away from the ray are still hit here, unlike Unity's
                // GraphicRaycaster, which skips reversed graphics by default.
                Walk(t, t.TransformPoint(Vector3.zero), t.TransformVector(Vector3.right), t.TransformVector(Vector3.up), t.TransformVector(Vector3.forward), ray, ref top);
            }
            return top;
        }

        // Depth first with each node's local-to-world map (origin and axes) carried down from its parent,
        // as Transform.TransformPoint composes it.
        static void Walk(Transform node, Vector3 o, Vector3 ax, Vector3 ay, Vector3 az, Ray ray, ref Graphic top)
        {
            Graphic[] graphics = node.GetComponents<Graphic>();
            if (graphics.Length > 0 && node is RectTransform rect && Hit(o, ax, ay, ray, out Vector2 local) && rect.rect.Contains(local))
                foreach (Graphic graphic in graphics) if (Passes(graphic)) top = graphic;
            for (int i = 0; i < node.childCount; i++)
            {
                Transform c = node.GetChild(i);
                if (!c.gameObject.activeSelf) continue;
                Vector3 p = c.localPosition, s = c.localScale; Quaternion q = c.localRotation;
                Vector3 Map(Vector3 v) => ax * v.x + ay * v.y + az * v.z;
                Walk(c, o + Map(p), Map(q * new Vector3(s.x, 0f, 0f)), Map(q * new Vector3(0f, s.y, 0f)), Map(q * new Vector3(0f, 0f, s.z)), ray, ref top);
            }
        }

        // Where the ray meets the node's z = 0 plane, in the node's local x, y (ahead of the ray only).
        static bool Hit(Vector3 o, Vector3 ax, Vector3 ay, Ray ray, out Vector2 local)
        {
            local = default;
            Vector3 back = -ray.direction, b = ray.origin - o, c12 = Vector3.Cross(ay, back);
            float det = Vector3.Dot(ax, c12);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float distance = Vector3.Dot(ax, Vector3.Cross(ay, b)) / det;
            local = new Vector2(Vector3.Dot(b, c12) / det, Vector3.Dot(ax, Vector3.Cross(b, back)) / det);
            return distance > 0f;
        }

        // Alpha does not matter, as in Unity; the enabled CanvasGroups above must block raycasts.
        static bool Passes(Graphic graphic)
        {
            if (!graphic.enabled || !graphic.raycastTarget) return false;
            // Every CanvasGroup up to the root counts in this stub, unlike Unity, which stops
            // climbing past a group with ignoreParentGroups set.
            for (Transform t = graphic.transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.blocksRaycasts) return false;
            return true;
        }

        protected virtual void Update() { if (current == this) Module?.Process(); }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Lets the EventSystem raycast the graphics of the canvas it sits on.</summary>
    public class GraphicRaycaster : EventSystems.UIBehaviour { }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;

    /// <summary>Sends the keyboard's moves and submits to the selected object and the mouse's left button to the UI under it.</summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        PointerEventData pointer;
        GameObject upTarget;

        protected override void OnDisable() { pointer = null; upTarget = null; base.OnDisable(); }

        /// <summary>
        /// Only the mouse's left button is read, and no pointer enter, exit, begin drag, end drag,
        /// drop or scroll events are sent, all of which Unity's module sends.
        /// </summary>
        public override void Process()
        {
            EventSystem system = eventSystem; GameObject selected = system.currentSelectedGameObject;
            Keyboard keys = Keyboard.current;
            // Only a fresh press of an arrow key or Enter counts in this stub, unlike Unity's
            // module, which reads its move and submit actions and repeats a held move.
            if (system.sendNavigationEvents && keys != null && selected != null)
            {
                var axis = new AxisEventData(system);
                if (keys.leftArrowKey.wasPressedThisFrame) axis.moveDir = MoveDirection.Left;
                else if (keys.rightArrowKey.wasPressedThisFrame) axis.moveDir = MoveDirection.Right;
                else if (keys.upArrowKey.wasPressedThisFrame) axis.moveDir = MoveDirection.Up;
                else if (keys.downArrowKey.wasPressedThisFrame) axis.moveDir = MoveDirection.Down;
                if (axis.moveDir != MoveDirection.None) ExecuteEvents.Execute(selected, axis, ExecuteEvents.moveHandler);
                if (keys.enterKey.wasPressedThisFrame && selected != null)
                    ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.submitHandler);
            }
            ProcessPointer();
        }

        void ProcessPointer()
        {
            Mouse mouse = Mouse.current;
            if (mouse == null) return;
            Vector2 position = mouse.position.ReadValue();
            PointerEventData e = pointer ??= new PointerEventData(eventSystem) { position = position };
            e.button = PointerEventData.InputButton.Left;
            e.delta = position - e.position; e.position = position;
            Graphic hit = EventSystem.Raycast(position);
            GameObject over = hit ? hit.gameObject : null;
            if (mouse.leftButton.wasPressedThisFrame) Press(e, over);
            if (mouse.leftButton.wasReleasedThisFrame) Release(e, over);
            // Any movement drags at once in this stub, unlike Unity, which waits until the pointer
            // passes the EventSystem's drag threshold and sends begin drag first.
            if (mouse.leftButton.isPressed && !mouse.leftButton.wasPressedThisFrame && e.pointerDrag != null && e.delta.sqrMagnitude > 0f)
                ExecuteEvents.Execute(e.pointerDrag, e, ExecuteEvents.dragHandler);
        }

        void Press(PointerEventData e, GameObject over)
        {
            e.eligibleForClick = true; e.delta = Vector2.zero;
            // A press away from the selected object's hierarchy drops the selection; a Selectable pressed
            // selects itself in its OnPointerDown.
            Selectable pressed = over ? over.GetComponentInParent<Selectable>() : null;
            if ((pressed ? pressed.gameObject : null) != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            ExecuteEvents.ExecuteHierarchy(over, e, ExecuteEvents.pointerDownHandler);
            e.pointerClick = click;
            e.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            upTarget = ExecuteEvents.GetEventHandler<IPointerUpHandler>(over);
        }

        void Release(PointerEventData e, GameObject over)
        {
            ExecuteEvents.Execute(upTarget, e, ExecuteEvents.pointerUpHandler);
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (e.pointerClick != null && e.pointerClick == click && e.eligibleForClick)
                ExecuteEvents.Execute(e.pointerClick, e, ExecuteEvents.pointerClickHandler);
            e.eligibleForClick = false; e.pointerDrag = null; upTarget = null;
        }
    }
}
