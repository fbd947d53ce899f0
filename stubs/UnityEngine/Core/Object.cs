// Stand-in for the Unity engine: Object, the base of everything the engine owns, with Unity's null
// semantics for destroyed objects, Destroy, Instantiate and FindObjectsByType. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int nextId;
        readonly int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;
        internal bool IsAlive => !destroyed;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public static implicit operator bool(Object value) => !ReferenceEquals(value, null) && !value.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a, bLive = b;
            if (!aLive || !bLive) return !aLive && !bLive;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Objects of the scene go at the end of the frame; others are marked at once.</summary>
        public static void Destroy(Object value, float delay = 0f)
        {
            if (!value) return;
            // The delay is ignored here: scene objects go at the end of the current frame and
            // anything else is marked destroyed at once, unlike Unity, which waits delay seconds
            // and defers every destruction until after the current update loop.
            if (value is GameObject || value is Component) Engine.ScheduleDestroy(value);
            else value.destroyed = true;
        }
        public static void DestroyImmediate(Object value)
        {
            if (!value) return;
            if (value is GameObject go) Engine.DestroyGameObject(go);
            else if (value is Component c) Engine.DestroyComponent(c);
            else value.destroyed = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
                return Engine.GameObjects.Where(g => inactive == FindObjectsInactive.Include || g.activeInHierarchy).Cast<T>().ToArray();
            return Engine.Live<Component>().Where(c => c is T && (inactive == FindObjectsInactive.Include || c.gameObject.activeInHierarchy)).Cast<T>().ToArray();
        }
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sort);

        /// <summary>
        /// Copies the whole hierarchy with its components' fields. References into the original
        /// hierarchy point into the copy; others are shared. The copy wakes once it is built and
        /// placed, if it is then active.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate takes a GameObject or a Component");
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform, s = source.transform;
            if (parent != null) t.SetParentSilently(parent);
            if (worldPositionStays || parent == null) { t.position = s.position; t.rotation = s.rotation; }
            copy.activeSelfFlag = source.activeSelf;
            if (copy.activeInHierarchy) Engine.Activate(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform);
            copy.activeSelfFlag = false;
            copy.tag = source.tag; copy.layer = source.layer;
            map[source] = copy; map[source.transform] = copy.transform;
            copy.transform.CopyPose(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component made = copy.AddComponentRaw(c.GetType());
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParentSilently(copy.transform);
                childCopy.activeSelfFlag = child.gameObject.activeSelf;
            }
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> copyFields = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] FieldsToCopy(Type type)
        {
            if (copyFields.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return copyFields[type] = list.ToArray();
        }
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            // Every instance field declared below the engine base types is copied, public or
            // private, serialized or not, unlike Unity, whose Instantiate copies only serialized
            // fields.
            foreach (FieldInfo field in FieldsToCopy(from.GetType()))
                field.SetValue(to, Remap(field.GetValue(from), map));
        }
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            // Arrays of engine objects get a fresh copy, but other arrays and lists are shared by
            // reference, unlike Unity, which gives the clone its own copy of serialized arrays and
            // lists.
            return value;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var made = (ScriptableObject)Activator.CreateInstance(type, true);
            made.name = "";
            return made;
        }
    }

    public static class Debug
    {
        public static void LogException(Exception error) => Console.Error.WriteLine("Exception: " + error);
    }
}
