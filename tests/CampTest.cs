using System;
using System.IO;
using System.Linq;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fuel;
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

    /// <summary>Night helpers of the axe, event and quest tests.</summary>
    public abstract class NightPlayTest : CampTest
    {
        protected static CampNightEvents Events => Find<CampNightEvents>();
        protected static FuelConveyor Belt => Find<FuelConveyor>();
        static bool Live => Run.Outcome == NightOutcome.Playing && !Run.Paused;
        protected static EscapedEmber Ember(int n) => Named<EscapedEmber>("Ember " + n);
        /// <summary>How many times the pool has put out papers, or logs: each new piece raises its item's Generation.</summary>
        protected static int Issued(bool papers) => Find<FuelDragController>().Items.Where(i => i.TemplateKind == FuelKind.Paper == papers).Sum(i => i.Generation);
        protected static void Wait(float s) => Play(FormattableString.Invariant($"wait {s}"));
        /// <summary>Drags a paper, else a dry log, from the belt into a cooling fire with a free slot.</summary>
        protected static void Feed()
        {
            var fuel = Fire.Heat < 75 && Find<FuelDragController>().OccupiedCount < 3 ? Loose(FuelKind.Paper) ?? (Fire.Heat > 40 ? Loose(FuelKind.DryLog) : null) : null;
            if (fuel) Drag(fuel.name, "Campfire");
        }
        /// <summary>Plays on to that second of the night, feeding the fire as a player would.</summary>
        protected static void Until(float second)
        {
            while (Run.Elapsed < second - .01f && Live) { if (second - Run.Elapsed > .5f) Feed(); Wait(Mathf.Min(1, second - Run.Elapsed)); }
        }
        /// <summary>Runs the night's own steps to that second without frames, keeping the fire up.</summary>
        protected static void Advance(float second)
        {
            while (Run.Elapsed < second - 1e-4f && Live) { Fire.AddHeat(100); Run.AdvanceRun(Mathf.Min(5, second - Run.Elapsed)); }
        }
        /// <summary>Fells trees one after another until the tree quest counts ten, feeding the fire between trees.</summary>
        protected static void ChopTenTrees()
        {
            var quest = Find<TreeChoppingQuest>();
            for (int i = 0; i < 16 && quest.ChoppedCount < 10; i++) { Chop("Tree " + (i % 3 + 1)); Feed(); }
            Assert.That(quest.ChoppedCount, Is.EqualTo(10));
        }
        /// <summary>Carries the ember that rests on the ground into the fire.</summary>
        protected static void Rescue() => Drag(Events.embers.First(e => e.CanPick).name, "Campfire");
    }
}
