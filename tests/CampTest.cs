using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;

namespace ElraNix.Tests
{
    /// <summary>Keeps the tests' PlayerPrefs in a folder of their own.</summary>
    [SetUpFixture]
    public sealed class PrefsFolder
    {
        string folder;
        [OneTimeSetUp] public void Use()
        {
            folder = Path.Combine(Path.GetTempPath(), "elranix-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_DIR", folder);
        }
        [OneTimeTearDown] public void Remove() { if (Directory.Exists(folder)) Directory.Delete(folder, true); }
    }

    /// <summary>
    /// Each test starts the game as the stand-in player does, with cleared PlayerPrefs, drives it with
    /// the player's typed commands and reads what the player prints: the screen and the sounds.
    /// </summary>
    public abstract class CampTest
    {
        StringWriter printed;
        TextWriter console;

        [SetUp] public void StartGame()
        {
            Engine.UnloadAll(); PlayerPrefs.DeleteAll(); PlayerPrefs.Save();
            console = Console.Out; printed = new StringWriter(); Console.SetOut(printed);
            Program.Start();
        }
        [TearDown] public void CloseGame() { Console.SetOut(console); Engine.UnloadAll(); PlayerPrefs.DeleteAll(); PlayerPrefs.Save(); }

        /// <summary>Restarts the program: what was saved comes back, everything else is gone.</summary>
        protected static void Restart() { Engine.Quit(); Engine.UnloadAll(); Program.Start(); }

        protected static void Play(params string[] commands)
        {
            foreach (string command in commands) Assert.That(Program.Command(command), Is.True, command);
        }
        /// <summary>What the screen shows in the text of that name, null when it is not shown.</summary>
        protected static string Shown(string name) =>
            Program.Screen().Where(line => line.StartsWith(name + ": ")).Select(line => line.Substring(name.Length + 2)).FirstOrDefault();
        /// <summary>The sounds started since the last call, in order.</summary>
        protected string[] Sounds()
        {
            string[] sounds = printed.ToString().Split('\n').Where(l => l.StartsWith("♪ ")).Select(l => l.Substring(2).Trim()).ToArray();
            printed.GetStringBuilder().Clear();
            return sounds;
        }

        protected static ElraNix.Core.NightRunController Run => Find<ElraNix.Core.NightRunController>();
        protected static ElraNix.Fire.FireController Fire => Find<ElraNix.Fire.FireController>();
        /// <summary>The loose fuel of that kind nearest the belt's start.</summary>
        protected static ElraNix.Fuel.FuelItem Loose(ElraNix.Fuel.FuelKind kind) => Find<ElraNix.Fuel.FuelDragController>().Items
            .Where(i => i.gameObject.activeSelf && i.SlotIndex < 0 && !i.InShelter && i.Kind == kind).OrderBy(i => -i.transform.position.x).FirstOrDefault();

        protected static T Find<T>() where T : Component => UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First();
        protected static T Named<T>(string name) where T : Component =>
            UnityEngine.Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(c => c.name == name);

        /// <summary>Starts the first night past the tutorial.</summary>
        protected static void BeginNight() => Play("click Играть", "click Пропустить");
        protected static void Drag(string item, string target) => Play("point " + item, "down", "point " + target + " 0.3", "up");

        static string ScreenOf(Vector3 world) { Vector3 s = Camera.main.WorldToScreenPoint(world); return Mathf.RoundToInt(s.x) + " " + Mathf.RoundToInt(s.y); }
        /// <summary>
        /// Takes the axe by its grip and swings it across the line 1 behind the trunk and back, letting it
        /// settle between swings, until the tree falls or the swings run out; then lets go.
        /// </summary>
        protected static void Chop(string tree, int swings = 10)
        {
            var chopped = Named<ElraNix.Tools.ChoppableTree>(tree);
            Vector3 centre = chopped.transform.position; centre.y = 1f; centre.z += 1f;
            Vector3 left = centre + Vector3.left * 2.2f, right = centre + Vector3.right * 2.2f;
            Play("point Axe grip", "down", "mouse " + ScreenOf(left) + " 0.5", "wait 0.6");
            for (int i = 0; i < swings && chopped.Phase == ElraNix.Tools.TreePhase.Standing; i++)
                Play("mouse " + ScreenOf(i % 2 == 0 ? right : left) + " 0.4", "wait 0.6");
            Play("up", "wait 0.5");
        }
    }
}
