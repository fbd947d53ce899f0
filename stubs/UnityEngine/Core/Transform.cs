// Stand-in for the Unity engine: Transform and RectTransform, local and world poses through the
// parent chain, and the rect layout of the UI. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 storedPosition;
        Quaternion storedRotation = Quaternion.identity;
        Vector3 storedScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public virtual Vector3 localPosition { get => storedPosition; set => storedPosition = value; }
        public Quaternion localRotation { get => storedRotation; set => storedRotation = value.normalized; }
        public Vector3 localScale { get => storedScale; set => storedScale = value; }

        /// <summary>A screen-space canvas at the root of the UI is placed over the screen in pixels.</summary>
        internal virtual bool IsScreenRoot => false;
        internal static Vector3 ScreenCentre => new Vector3(Screen.width * .5f, Screen.height * .5f, 0f);

        public Vector3 position
        {
            get => IsScreenRoot ? ScreenCentre : parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set { if (!IsScreenRoot) localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get => IsScreenRoot ? Quaternion.identity : parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set { if (!IsScreenRoot) localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }
        public Vector3 lossyScale => IsScreenRoot ? Vector3.one : parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 point)
        {
            if (IsScreenRoot) return ScreenCentre + point;
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (IsScreenRoot) return point - ScreenCentre;
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation) { rotation = worldRotation; position = worldPosition; }
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void LookAt(Vector3 target) => LookAt(target, Vector3.up);
        public void LookAt(Vector3 target, Vector3 worldUp) { Vector3 d = target - position; if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp); }

        /// <summary>Reparents; the object and its children wake or sleep when their active state in the hierarchy changes.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position, worldScale = lossyScale; Quaternion worldRotation = rotation;
            SetParentSilently(newParent);
            if (worldPositionStays)
            {
                rotation = worldRotation; position = worldPosition;
                localScale = parentTransform == null ? worldScale : Divide(worldScale, parentTransform.lossyScale);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (nowActive && !wasActive) Engine.Activate(gameObject);
            else if (wasActive && !nowActive) Engine.Deactivate(gameObject);
        }
        internal void SetParentSilently(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this); else Engine.Roots.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this); else Engine.Roots.Add(this);
        }
        internal virtual void CopyPose(Transform source) { storedPosition = source.storedPosition; storedRotation = source.storedRotation; storedScale = source.storedScale; }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }
        IList<Transform> Siblings => parentTransform != null ? parentTransform.children : (IList<Transform>)Engine.Roots;
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            IList<Transform> list = Siblings;
            if (!list.Remove(this)) return;
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f);
        float depth;

        /// <summary>
        /// Any root RectTransform that holds a Canvas is placed over the screen, because the
        /// canvas's render mode is never read, unlike Unity, where a world-space canvas keeps its
        /// own pose.
        /// </summary>
        internal override bool IsScreenRoot => !(parent is RectTransform) && GetComponent<Canvas>() != null;
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

        /// <summary>The rect in local space: the anchors' share of the parent plus sizeDelta, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                if (IsScreenRoot) return new Rect(-Screen.width * .5f, -Screen.height * .5f, Screen.width, Screen.height);
                Vector2 size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }
        Vector2 AnchorReference { get { Rect p = ParentRect; return p.position + Vector2.Scale(p.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot)); } }
        public override Vector3 localPosition
        {
            get { Vector2 xy = AnchorReference + anchoredPosition; return new Vector3(xy.x, xy.y, depth); }
            set { anchoredPosition = (Vector2)value - AnchorReference; depth = value.z; }
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
        internal override void CopyPose(Transform source)
        {
            base.CopyPose(source);
            var r = (RectTransform)source;
            anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta; depth = r.depth;
        }
    }
}
