using System;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;

namespace ElraNix.Tests
{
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

    public sealed class EventTests : NightPlayTest
    {
        [Test] public void AGustIsAnnouncedFiveSecondsAheadThenTakesHeatAndThrowsAnEmber()
        {
            BeginNight(); Until(38.1f);
            Assert.That(Shown("Event title"), Is.EqualTo("Порыв ветра через 5 с"));
            Until(42.9f); float heat = Fire.Heat; Sounds(); Wait(.2f);
            Assert.That(Shown("Event title"), Is.EqualTo("Порыв ветра"));
            Assert.That(heat - Fire.Heat, Is.InRange(11f, 14f), "the first gust takes 12");
            Assert.That(Sounds(), Does.Contain("EmberPop"));
            Assert.That(Ember(1).IsLive, Is.True);
        }

        [Test] public void AnEmberCarriedIntoTheFireGivesHeatAndOneLeftAloneGoesOut()
        {
            BeginNight(); Until(24.5f);
            Assert.That(Shown("Event title"), Is.EqualTo("Тлеющий уголёк · 8 с"));
            Until(32.1f);
            Assert.That(Ember(1).IsLive, Is.False, "gone 9 s after it flew out");
            Until(45.5f); float heat = Fire.Heat; Sounds(); Rescue();
            Assert.That(Fire.Heat - heat, Is.InRange(6f, 9f), "+8 less the cold of the carry");
            Assert.That(Sounds(), Does.Contain("EmberReturn"));
            Wait(.5f);
            Assert.That(Shown("Event title"), Is.EqualTo("Уголёк возвращён · +8 жара"));
        }

        [Test] public void GustsHitOnTimeWithTheirDamageAndEmbersWaitForAFreeOne()
        {
            BeginNight(); Advance(37.9f);
            Assert.That(Events.WarningActive, Is.False);
            Advance(38.05f);
            Assert.That(Events.WarningActive, Is.True, "warned 5 s ahead");
            Assert.That(Events.SpawnedCount, Is.EqualTo(1), "the ember of 23 s");
            Fire.AddHeat(100); Events.AdvanceAt(170);
            Assert.That(Fire.Heat, Is.EqualTo(100 - 12 - 16 - 20).Within(.001f), "each of the three gusts in one long step");
            Assert.That(Events.GustCount, Is.EqualTo(3));
            Assert.That(Events.SpawnedCount, Is.EqualTo(6), "five embers in the pool: the sixth thrown at once is lost");
            Ember(1).Hide(); Events.AdvanceAt(171);
            Assert.That(Events.SpawnedCount, Is.EqualTo(6), "a lost ember is not thrown later");

            Fire.ResetFire(); Advance(42.9f); Fire.AddHeat(10 - Fire.Heat); Run.AdvanceRun(.2f);
            Assert.That(Run.Outcome, Is.EqualTo(NightOutcome.Lost), "the gust put the fire out");
            Assert.That(Events.SpawnedCount, Is.EqualTo(1), "no ember from a gust that ends the night");
        }

        [Test] public void AnEmberCanBeTakenOnlyOnceLandedAndGoesOutAfterNineSecondsEvenWhenHeld()
        {
            BeginNight(); Advance(22.9f);
            Assert.That(Events.SpawnedCount, Is.Zero);
            Advance(23.1f);
            Assert.That(Ember(1).IsLive && !Ember(1).CanPick, Is.True, "flying");
            Advance(23.8f);
            Vector2 at = Camera.main.WorldToScreenPoint(Ember(1).transform.position);
            Events.HandlePointer(at, true, false, true);
            Assert.That(Events.Held, Is.EqualTo(Ember(1)));
            Assert.That(Find<FuelDragController>().ExternalInputBlocked, Is.True);
            Advance(31.9f);
            Assert.That(Ember(1).IsLive, Is.True);
            Advance(32.1f);
            Assert.That(Ember(1).IsLive || Events.Held, Is.False, "out after 9 s, and the hold ends");
            Assert.That(Find<FuelDragController>().ExternalInputBlocked, Is.False);
            Advance(64.1f);
            Assert.That(Events.SpawnedCount, Is.EqualTo(3), "23 s, the gust at 43 s and 64 s");
        }
    }
}
