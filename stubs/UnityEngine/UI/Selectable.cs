// Stand-in for the Unity engine: Selectable with automatic navigation, Button, Toggle and Slider. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only automatic navigation in this stub: there is no navigation mode, transition or target
    /// graphic, and no select, deselect, enter or exit handling, all of which Unity's Selectable
    /// has.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler
    {
        static readonly List<Selectable> s_Enabled = new List<Selectable>();
        [SerializeField] bool m_Interactable = true;

        // Interactable, and no enabled CanvasGroup above forbids it.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        protected override void OnEnable() { base.OnEnable(); if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        protected override void OnDisable() { s_Enabled.Remove(this); base.OnDisable(); }

        // The nearest interactable Selectable in a direction: the best ratio of distance along the
        // direction to squared distance, measured from this rect's edge to the other's centre.
        public Selectable FindSelectable(Vector3 direction)
        {
            direction = direction.normalized;
            Vector2 local = Quaternion.Inverse(transform.rotation) * direction;
            Vector3 from = transform.TransformPoint(EdgePoint(transform as RectTransform, local));
            float best = float.NegativeInfinity; Selectable pick = null;
            foreach (Selectable other in s_Enabled)
            {
                if (other == this || !other || !other.IsActive() || !other.IsInteractable()) continue;
                Vector3 centre = other.transform is RectTransform r ? (Vector3)r.rect.center : Vector3.zero;
                Vector3 offset = other.transform.TransformPoint(centre) - from;
                float along = Vector3.Dot(direction, offset);
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > best) { best = score; pick = other; }
            }
            return pick;
        }

        static Vector3 EdgePoint(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            return rect.rect.center + Vector2.Scale(rect.rect.size, dir * .5f);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = eventData.moveDir switch
            {
                MoveDirection.Left => FindSelectable(Vector3.left), MoveDirection.Right => FindSelectable(Vector3.right),
                MoveDirection.Up => FindSelectable(Vector3.up), MoveDirection.Down => FindSelectable(Vector3.down), _ => null
            };
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>
    /// This stub has no ToggleGroup, so turning this toggle on never turns another off, unlike
    /// Unity's Toggle in a group.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            ShowMark();
            if (notify) onValueChanged.Invoke(m_IsOn);
        }
        // The checkmark shows through its renderer's alpha, as Unity's toggle transition does.
        void ShowMark() { if (graphic) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f); }
        protected override void OnEnable() { base.OnEnable(); ShowMark(); }

        void Flip() { if (IsActive() && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) => Flip();
    }

    /// <summary>
    /// This stub's slider always runs left to right, with no direction, wholeNumbers or handle,
    /// unlike Unity's Slider.
    /// </summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        [SerializeField] RectTransform m_FillRect;

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public virtual float value { get => m_Value; set => Set(value); }
        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        float stepSize => (maxValue - minValue) * .1f;

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float next = Mathf.Clamp(input, minValue, maxValue);
            if (m_Value == next) return;
            m_Value = next;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(next);
        }

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        // The fill spans its parent from the left edge to the value.
        void UpdateVisuals() { if (m_FillRect) { m_FillRect.anchorMin = Vector2.zero; m_FillRect.anchorMax = new Vector2(normalizedValue, 1f); } }

        bool MayDrag(PointerEventData e) => IsActive() && IsInteractable() && e.button == PointerEventData.InputButton.Left;

        // The value under the pointer: its x as a fraction of the fill's parent rect; none without a fill.
        void UpdateDrag(PointerEventData e)
        {
            RectTransform area = m_FillRect ? m_FillRect.parent as RectTransform : null;
            if (area == null || area.rect.width <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, e.position, null, out Vector2 local)) return;
            normalizedValue = Mathf.Clamp01((local.x - area.rect.x) / area.rect.width);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }
        public virtual void OnDrag(PointerEventData eventData) { if (MayDrag(eventData)) UpdateDrag(eventData); }

        public override void OnMove(AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            if (eventData.moveDir == MoveDirection.Left) Set(value - stepSize);
            else if (eventData.moveDir == MoveDirection.Right) Set(value + stepSize);
            else base.OnMove(eventData);
        }
    }
}
