// Stand-in for the Unity engine: audio clips and sources that keep time without a sound device, and
// PlayerPrefs kept in a file. AudioDevice is the stand-in's own: it tells who starts a clip.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum AudioDataLoadState { Loading, Loaded }

    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        /// <summary>
        /// The stream argument is ignored and every clip keeps all its samples in memory, while in
        /// Unity it marks a clip whose data is streamed.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>The stand-in's audio device: every clip that a source starts is announced here.</summary>
    public static class AudioDevice
    {
        public static event Action<AudioSource> Started;
        internal static void Announce(AudioSource source) => Started?.Invoke(source);
    }

    public sealed class AudioListener : Behaviour
    {
        /// <summary>Nothing in the game pauses the listener.</summary>
        public static bool pause { get; }
    }

    /// <summary>Plays for the clip's length at its pitch, unless it loops.</summary>
    public sealed class AudioSource : Behaviour
    {
        bool playing, paused;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// playOnAwake has no effect here, since AudioSource overrides only EngineDisable and
        /// enabling a source starts nothing; in Unity a source with this set and a clip plays when
        /// it is enabled.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public float volume { get => level; set => level = Mathf.Clamp01(value); }
        float level = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            if (!clip) return;
            playing = true; paused = false; time = 0f;
            AudioDevice.Announce(this);
        }
        public void Stop() { playing = paused = false; time = 0f; }
        internal override void EngineDisable() => Stop();

        internal static void AdvanceAll(float dt)
        {
            foreach (AudioSource source in Engine.Live<AudioSource>())
            {
                if (!source.isPlaying) continue;
                // Pitch is taken as its absolute value, so a negative pitch still moves time
                // forward here, while Unity plays the clip backwards.
                source.time += dt * Mathf.Abs(source.pitch);
                if (!source.clip) { source.Stop(); continue; }
                if (source.time >= source.clip.length)
                {
                    if (source.loop && source.clip.length > 0f) source.time %= source.clip.length;
                    else source.Stop();
                }
            }
        }
    }

    /// <summary>Kept in a file that the next start reads; UNITY_PLAYERPREFS_DIR names its folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_DIR");
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin");
                return Path.Combine(folder, "playerprefs.txt");
            }
        }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static void DeleteAll() => Values.Clear();
        public static void Save()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, Values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }
        /// <summary>Forgets what is in memory, so that the next read comes from the file (a new start).</summary>
        internal static void Reload() => values = null;
    }
}
