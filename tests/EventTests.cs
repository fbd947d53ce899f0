/*
 * Play-mode checks of the night's timed events. A gust is announced ahead of time, then takes heat
 * and throws an ember. Embers fly, land, can be held and can be carried into the fire for heat. A
 * fixed pool limits how many embers can be live at once. Each test starts a night, moves the clock
 * to chosen moments and compares the event card text, the recorded sounds, the fire heat and the
 * spawn counts.
 */
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fuel;

namespace ElraNix.Tests
{
    public sealed class EventTests : NightPlayTest
    {
        [Test] public void AGustIsAnnouncedFiveSecondsAheadThenTakesHeatAndThrowsAnEmber()
        {
            BeginNight(); Until(38.1f);
            Assert.That(Shown("Event title"), Is.EqualTo("Порыв ветра через 5 с"));
            // The gust is announced at 38.1 s as five seconds away, so it hits at 43 s. Stopping
            // at 42.9 s and then waiting 0.2 s crosses that moment, with the sound record taken
            // just before it.
            Until(42.9f); Sounds(); Wait(.2f);
            Assert.That(Shown("Event title"), Is.EqualTo("Порыв ветра"));
            Assert.That(Sounds(), Does.Contain("EmberPop"));
            Assert.That(Ember(1).IsLive, Is.True);
        }

        [Test] public void AnEmberCarriedIntoTheFireGivesHeat()
        {
            BeginNight(); Until(24.5f);
            Assert.That(Shown("Event title"), Is.EqualTo("Тлеющий уголёк · 8 с"));
            // Heat is read just before the rescue. The ember adds 8, and the 6–9 range leaves room
            // for the heat lost while carrying it.
            Until(45.5f); float heat = Fire.Heat; Sounds(); Rescue();
            Assert.That(Fire.Heat - heat, Is.InRange(6f, 9f), "+8 less the cold of the carry");
            Assert.That(Sounds(), Does.Contain("EmberReturn"));
            Wait(.5f);
            Assert.That(Shown("Event title"), Is.EqualTo("Уголёк возвращён · +8 жара"));
        }

        [Test] public void GustsHitOnTimeWithTheirDamageAndEmbersWaitForAFreeOne()
        {
            BeginNight(); Advance(38.05f);
            Assert.That(Events.SpawnedCount, Is.EqualTo(1), "the ember of 23 s");
            // Heat starts at 100, so the three gusts of 12, 16 and 20 leave 52. The fire survives
            // a single jump to 170 s.
            Fire.AddHeat(100); Events.AdvanceAt(170);
            Assert.That(Fire.Heat, Is.EqualTo(100 - 12 - 16 - 20).Within(.001f), "each of the three gusts in one long step");
            Assert.That(Events.GustCount, Is.EqualTo(3));
            Assert.That(Events.SpawnedCount, Is.EqualTo(6), "five embers in the pool: the sixth thrown at once is lost");
            // Hiding ember 1 frees a pool slot. The spawn count stays 6, so throws that were
            // dropped are not queued.
            Ember(1).Hide(); Events.AdvanceAt(171);
            Assert.That(Events.SpawnedCount, Is.EqualTo(6), "a lost ember is not thrown later");

            // A fresh fire is stopped just before the 43 s gust with heat set to exactly 10. The
            // gust's 12 then puts it out within the 0.2 s step.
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
            // The press is made at the ember's screen position, 0.7 s after it spawned, so it has
            // landed and can be picked.
            Vector2 at = Camera.main.WorldToScreenPoint(Ember(1).transform.position);
            Events.HandlePointer(at, true, false, true);
            Assert.That(Events.Held, Is.EqualTo(Ember(1)));
            Assert.That(Find<FuelDragController>().ExternalInputBlocked, Is.True);
            // Spawned just after 23 s and lasting 9 s, the ember is still live at 31.9 s and gone
            // at 32.1 s, even while held.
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
