// Stand-in for the Unity engine: the player loop. Not a Unity API: the stand-in player and the tests
// drive frames through Engine, which calls the scripts' messages in the order Unity does. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static MonoBehaviour[] ordered; static bool orderDirty = true;
        internal static readonly List<Transform> Roots = new List<Transform>();

        public static bool QuitRequested { get; private set; }
        static bool quitSent;

        internal static IEnumerable<GameObject> GameObjects => gameObjects.Where(g => g.IsAlive).ToArray();
        internal static IEnumerable<T> Live<T>() where T : Component => components.OfType<T>().Where(c => c.IsAlive && c.gameObject.IsAlive).ToArray();

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void Register(Component c)
        {
            components.Add(c);
            if (c is MonoBehaviour b) { behaviours.Add(b); orderDirty = true; }
        }

        /// <summary>Calls every [RuntimeInitializeOnLoadMethod] of the game, those before the scene first.</summary>
        public static void Boot(Assembly game)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, mark: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(p => p.mark != null)
                .OrderBy(p => p.mark.loadType == RuntimeInitializeLoadType.AfterSceneLoad ? 1 : 0).ToArray();
            Application.isPlaying = true;
            foreach (var p in methods) p.method.Invoke(null, null);
        }

        /// <summary>Runs frames of 1/fps seconds until the span of game time has passed or the game quits.</summary>
        public static void Run(float seconds, float fps = 60f)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * fps));
            for (int i = 0; i < frames && !QuitRequested; i++) Frame(1f / fps);
        }

        public static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            InputSystem.InputSystem.BeginFrame();
            RunStarts();
            float frameDelta = Time.deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true; Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour b in Ordered()) if (b.started && b.isActiveAndEnabled) b.Send("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.inFixedTimeStep = false; Time.deltaTime = frameDelta;
            }
            RunStarts();
            foreach (MonoBehaviour b in Ordered()) if (b.started && b.isActiveAndEnabled) b.Send("Update");
            foreach (MonoBehaviour b in Ordered())
                foreach (Coroutine c in b.coroutines.ToArray())
                    if (!c.done && c.startFrame < Time.frameCount && b.IsAlive && b.gameObject.activeInHierarchy && !Step(c)) b.coroutines.Remove(c);
            foreach (MonoBehaviour b in Ordered()) if (b.started && b.isActiveAndEnabled) b.Send("LateUpdate");
            ParticleSystem.SimulateAll(Time.deltaTime);
            AudioSource.AdvanceAll(Time.unscaledDeltaTime);
            Canvas.ForceUpdateCanvases();
            FlushDestroys();
            if (QuitRequested && !quitSent) SendQuit();
        }

        internal static void RequestQuit() => QuitRequested = true;
        /// <summary>Ends the program as Unity does: OnApplicationQuit to every script, prefs saved.</summary>
        public static void Quit() { QuitRequested = true; if (!quitSent) SendQuit(); }
        static void SendQuit()
        {
            quitSent = true;
            foreach (MonoBehaviour b in Ordered()) if (b.IsAlive && b.gameObject.activeInHierarchy) b.Send("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object and resets the clock, the input devices and the quit flag.</summary>
        public static void UnloadAll()
        {
            foreach (Transform root in Roots.ToArray()) if (root) DestroyGameObject(root.gameObject);
            foreach (GameObject go in gameObjects.ToArray()) if (go) DestroyGameObject(go);
            gameObjects.Clear(); components.Clear(); behaviours.Clear(); pendingDestroy.Clear(); Roots.Clear(); orderDirty = true;
            Time.Reset(); Screen.fullScreen = true; InputSystem.InputSystem.ResetDevices(); PlayerPrefs.Reload();
            QuitRequested = quitSent = false;
        }

        static MonoBehaviour[] Ordered()
        {
            if (orderDirty)
            {
                behaviours.RemoveAll(b => b.destroyed);
                ordered = behaviours.Select((b, i) => (b, i)).OrderBy(p => p.b.ExecutionOrder).ThenBy(p => p.i).Select(p => p.b).ToArray();
                orderDirty = false;
            }
            return ordered;
        }
        static void RunStarts()
        {
            foreach (MonoBehaviour b in Ordered())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; b.Send("Start"); }
        }

        internal static bool Step(Coroutine c)
        {
            // The yielded value is never read, so every yield, a WaitForSeconds or a nested
            // coroutine included, resumes on the next frame, whereas Unity waits for what was
            // yielded.
            try { if (!c.done && c.routine.MoveNext()) return true; }
            catch (Exception error) { Debug.LogException(error); }
            c.done = true; return false;
        }

        /// <summary>Wakes a script: Awake once, then OnEnable if it is enabled.</summary>
        internal static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
            if (b.enabledFlag && !b.enableCalled && b.IsAlive && b.gameObject.activeInHierarchy) { b.enableCalled = true; b.Send("OnEnable"); }
        }
        internal static void Disable(MonoBehaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false; b.Send("OnDisable");
        }

        static List<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            var list = new List<GameObject>();
            void Walk(GameObject g) { if (activeOnly && !g.activeSelf && g != go) return; list.Add(g); foreach (Transform c in g.transform.children.ToArray()) Walk(c.gameObject); }
            Walk(go);
            return list;
        }
        /// <summary>A hierarchy that became active: Awake and OnEnable in DefaultExecutionOrder, then hierarchy order.</summary>
        internal static void Activate(GameObject go)
        {
            var objects = Subtree(go, true);
            foreach (Behaviour other in objects.SelectMany(g => g.components.OfType<Behaviour>()).Where(b => !(b is MonoBehaviour)).ToArray())
                if (other.enabledFlag && other.IsAlive) other.EngineEnable();
            var wake = objects.SelectMany(g => g.components.OfType<MonoBehaviour>()).Select((b, i) => (b, i))
                .OrderBy(p => p.b.ExecutionOrder).ThenBy(p => p.i).Select(p => p.b).ToArray();
            foreach (MonoBehaviour b in wake) Wake(b);
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject g in Subtree(go, true))
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour b) { b.StopAllCoroutines(); Disable(b); }
                    else if (c is Behaviour other && other.enabledFlag) other.EngineDisable();
                }
        }

        internal static void ScheduleDestroy(Object value) { if (!pendingDestroy.Contains(value)) pendingDestroy.Add(value); }
        static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object value = pendingDestroy[0]; pendingDestroy.RemoveAt(0);
                if (value is GameObject go) DestroyGameObject(go); else if (value is Component c) DestroyComponent(c);
            }
        }
        internal static void DestroyComponent(Component c)
        {
            if (!c || c is Transform) return;
            if (c is MonoBehaviour b) { b.StopAllCoroutines(); if (b.gameObject.activeInHierarchy) Disable(b); if (b.awoken) b.Send("OnDestroy"); orderDirty = true; }
            else if (c is Behaviour other && other.enabledFlag && c.gameObject.activeInHierarchy) other.EngineDisable();
            c.gameObject.components.Remove(c);
            c.destroyed = true;
            components.Remove(c);
        }
        internal static void DestroyGameObject(GameObject go)
        {
            if (!go) return;
            foreach (Transform child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b) { b.StopAllCoroutines(); if (active) Disable(b); if (b.awoken) b.Send("OnDestroy"); }
                else if (c is Behaviour other && active && other.enabledFlag) other.EngineDisable();
                c.destroyed = true;
            }
            go.transform.SetParentSilently(null);
            Roots.Remove(go.transform);
            go.destroyed = true;
            gameObjects.Remove(go);
            components.RemoveAll(c => c.gameObject == go);
            orderDirty = true;
        }
    }
}
