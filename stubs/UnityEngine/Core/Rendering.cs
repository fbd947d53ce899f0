// Stand-in for the Unity engine: rendering objects that keep their state without drawing —
// renderers, materials, property blocks, shaders, lights, line renderers, particle systems,
// textures, sprites and Resources. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        /// <summary>
        /// A shader is made for any name that is asked for, so this never gives null, unlike Unity,
        /// which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name }; return s; }
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { ids[name] = id = ids.Count + 1; names[id] = name; }
            return id;
        }
        internal static string NameOf(int id) => names.TryGetValue(id, out var n) ? n : "#" + id;
    }

    /// <summary>Named colours, as a shader's properties; new materials are lit white.</summary>
    public sealed class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : ""; colors["_BaseColor"] = colors["_Color"] = Color.white; colors["_EmissionColor"] = Color.black; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
        }
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.clear;
        public Color GetColor(int id) => GetColor(Shader.NameOf(id));
        public void SetColor(string property, Color value) => colors[property] = value;
        public void SetColor(int id, Color value) => SetColor(Shader.NameOf(id), value);
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void Clear() => colors.Clear();
        public void SetColor(string property, Color value) => colors[property] = value;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            Clear();
            if (other == null) return;
            foreach (var p in other.colors) colors[p.Key] = p.Value;
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        readonly MaterialPropertyBlock whole = new MaterialPropertyBlock();
        readonly Dictionary<int, MaterialPropertyBlock> perMaterial = new Dictionary<int, MaterialPropertyBlock>();
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { shared = value ? new[] { value } : new Material[0]; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])value.Clone(); instanced = false; } }
        /// <summary>The first use gives this renderer its own copies of its materials.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            shared = shared.Select(m => m ? new Material(m) { name = m.name + " (Instance)" } : m).ToArray();
        }
        public void SetPropertyBlock(MaterialPropertyBlock block) => whole.CopyFrom(block);
        public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex)
        {
            if (!perMaterial.TryGetValue(materialIndex, out var stored)) perMaterial[materialIndex] = stored = new MaterialPropertyBlock();
            stored.CopyFrom(block);
        }
    }
    public sealed class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component { }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        // Nothing draws the line: its widths and space are not kept.
        public float startWidth { set { } }
        public float endWidth { set { } }
        public bool useWorldSpace { set { } }
    }

    public enum LightType { Directional, Point }
    public sealed class Light : Behaviour
    {
        // Only the intensity is read back; nothing lights the scene.
        public LightType type { set { } }
        public Color color { set { } }
        public float intensity { get; set; } = 1f;
        public float range { set { } }
    }

    /// <summary>Nothing is drawn: the scene's ambient light and fog are not kept.</summary>
    public static class RenderSettings
    {
        public static Color ambientLight { set { } }
        public static Color fogColor { set { } }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    /// <summary>Keeps count of live particles: emission by rate while playing, Emit at any time, ageing with game time.</summary>
    public sealed class ParticleSystem : Component
    {
        readonly List<float> lifetimes = new List<float>();
        float emitDebt;
        bool playing, paused;
        internal float rate = 10f;
        internal bool emissionEnabled = true;
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying => playing && !paused;
        internal float startLifetime = 5f;
        internal int maxParticles = 1000;

        /// <summary>
        /// The withChildren argument is ignored in Play, Pause, Stop and Clear: child systems are
        /// left as they are, unlike Unity, where the default of true passes the call on to every
        /// child particle system.
        /// </summary>
        public void Play(bool withChildren = true) { playing = true; paused = false; }
        public void Pause(bool withChildren = true) { if (playing) paused = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting)
        {
            playing = paused = false; emitDebt = 0f;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) lifetimes.Clear();
        }
        public void Clear(bool withChildren = true) => lifetimes.Clear();
        public void Emit(int count) { for (int i = 0; i < count; i++) Add(startLifetime); }
        public void Emit(EmitParams parameters, int count) { for (int i = 0; i < count; i++) Add(parameters.lifetimeSet ? parameters.lifetime : startLifetime); }
        void Add(float lifetime) { if (lifetimes.Count < maxParticles) lifetimes.Add(lifetime); }

        internal static void SimulateAll(float dt)
        {
            foreach (ParticleSystem system in Engine.Live<ParticleSystem>()) if (system.gameObject.activeInHierarchy) system.Simulate(dt);
        }
        void Simulate(float dt)
        {
            if (paused || dt <= 0f) return;
            for (int i = lifetimes.Count - 1; i >= 0; i--) { lifetimes[i] -= dt; if (lifetimes[i] <= 0f) lifetimes.RemoveAt(i); }
            if (!playing || !emissionEnabled) return;
            emitDebt += rate * dt;
            int count = (int)emitDebt; emitDebt -= count;
            Emit(count);
        }

        public struct EmitParams
        {
            // Only the lifetime counts: nothing moves or draws the particles.
            internal float lifetime; internal bool lifetimeSet;
            public Vector3 position { set { } }
            public Vector3 velocity { set { } }
            public float startSize { set { } }
            public float startLifetime { set { lifetime = value; lifetimeSet = true; } }
            public Color startColor { set { } }
        }
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float value) { constant = value; }
            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve(value);
        }
        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get => system.rate; set => system.rate = value.constant; }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "UnityWhite" };
    }
    public sealed class Sprite : Object
    {
        /// <summary>
        /// Nothing sets this, so it is always null in this stub, unlike Unity, where a sprite
        /// always has the texture it was cut from.
        /// </summary>
        public Texture2D texture { get; }
    }

    public sealed class Font : Object { }

    /// <summary>No resources ship with the stand-in: every load finds nothing. Of the engine's built-in
    /// resources it has the runtime font.</summary>
    public static class Resources
    {
        static readonly Font runtimeFont = new Font { name = "LegacyRuntime" };
        public static T Load<T>(string path) where T : Object => null;
        public static T GetBuiltinResource<T>(string path) where T : Object => path == "LegacyRuntime.ttf" ? runtimeFont as T : null;
    }
}
