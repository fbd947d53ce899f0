// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour with their
// messages and coroutines. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        public Transform transform { get; private set; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when code sets a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name, params Type[] types) : this(name, types.Contains(typeof(RectTransform)))
        {
            foreach (Type type in types) if (type != typeof(Transform) && type != typeof(RectTransform)) AddComponent(type);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Roots.Add(transform);
            Engine.Register(this);
            Engine.Register(transform);
        }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            activeSelfFlag = value;
            if (!parentActive) return;
            if (value) Engine.Activate(this); else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type required in new[] { need.m_Type0, need.m_Type1, need.m_Type2 })
                    if (required != null && required != typeof(Transform) && GetComponent(required) == null) AddComponent(required);
            Component made = AddComponentRaw(type);
            if (made is MonoBehaviour behaviour && activeInHierarchy) Engine.Wake(behaviour);
            else if (made is Behaviour other && activeInHierarchy) other.EngineEnable();
            return made;
        }
        internal Component AddComponentRaw(Type type)
        {
            var made = (Component)Activator.CreateInstance(type, true);
            made.gameObject = this;
            components.Add(made);
            Engine.Register(made);
            return made;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && c);
        public T[] GetComponents<T>() => components.Where(c => c is T && c).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T t && c) found.Add(t);
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components) if (c is T item && c) found.Add(item);
            return found.ToArray();
        }

        /// <summary>
        /// Only exact name matches are found; Unity's GameObject.Find also takes a path of names
        /// separated by slashes.
        /// </summary>
        public static GameObject Find(string name) => Engine.GameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        /// <summary>A primitive: a mesh renderer with its own material and the matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                // A Quad gets no collider here, whereas Unity gives the quad primitive a
                // MeshCollider.
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
            }
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject != null ? gameObject.name : base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject == null || !gameObject.activeInHierarchy || destroyed) return;
                if (this is MonoBehaviour b) { if (value) Engine.Wake(b); else Engine.Disable(b); }
                else if (value) EngineEnable(); else EngineDisable();
            }
        }
        public bool isActiveAndEnabled => enabledFlag && gameObject != null && !destroyed && gameObject.activeInHierarchy;
        /// <summary>Engine-side reactions of built-in behaviours to being enabled and disabled.</summary>
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine; internal bool done;
        // A routine runs to its first yield when started; the loop resumes it from the next frame on.
        internal readonly int startFrame = Time.frameCount;
        internal Coroutine(IEnumerator routine) { this.routine = routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableCalled, started;
        internal int executionOrder = int.MinValue;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            // The routine starts even when the object is inactive; Unity refuses to start a
            // coroutine on an inactive GameObject and logs an error.
            if (Engine.Step(coroutine)) coroutines.Add(coroutine);
            return coroutine;
        }
        public void StopCoroutine(Coroutine coroutine) { if (coroutine == null) return; coroutine.done = true; coroutines.Remove(coroutine); }
        public void StopAllCoroutines() { foreach (var c in coroutines) c.done = true; coroutines.Clear(); }

        internal int ExecutionOrder
        {
            get
            {
                if (executionOrder == int.MinValue)
                    executionOrder = GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                return executionOrder;
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo Message(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out var found)) return found;
            MethodInfo method = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && !m.IsAbstract);
            return methods[(type, message)] = method;
        }
        readonly Dictionary<string, Action> calls = new Dictionary<string, Action>();
        /// <summary>Calls a parameterless message if the script has it; an exception is logged, as Unity does.</summary>
        internal void Send(string message)
        {
            if (!calls.TryGetValue(message, out Action call))
            {
                MethodInfo method = Message(GetType(), message);
                call = method == null || method.GetParameters().Length > 0 ? null
                    : method.ReturnType == typeof(void) ? (Action)Delegate.CreateDelegate(typeof(Action), this, method)
                    : () => { if (method.Invoke(this, null) is IEnumerator routine) StartCoroutine(routine); };
                calls[message] = call;
            }
            if (call == null) return;
            try { call(); } catch (Exception error) { Debug.LogException(error); }
        }
        internal void Send<TArg>(string message, TArg argument)
        {
            MethodInfo method = Message(GetType(), message);
            if (method == null) return;
            try { method.Invoke(this, method.GetParameters().Length == 1 ? new object[] { argument } : null); }
            catch (TargetInvocationException error) { Debug.LogException(error.InnerException); }
        }
        /// <summary>
        /// Disabled scripts get no OnCollisionEnter here, but Unity sends collision messages to
        /// disabled MonoBehaviours as well.
        /// </summary>
        internal void SendCollisionEnter(Collision collision) { if (isActiveAndEnabled) Send("OnCollisionEnter", collision); }
    }
}
