/*
 * Play-mode checks of the night run. The run is a 180 s countdown with rising cold. The fire and
 * run advance in fixed simulation steps, and dawn is a win unless the last step kills the fire.
 * Rain soaks each open log once per shower, and a two-place shelter dries wet logs. Most tests
 * read HUD texts after scripted waits, while the step and rain tests call AdvanceHeat, AdvanceRun
 * and CampRain.Tick directly to control timing exactly.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using NUnit.Framework;
using UnityEngine.UI;
using UnityEngine;

namespace ElraNix.Tests
{
    public sealed class NightTests : CampTest
    {
        [Test] public void TheNightCountsDownGetsColderAndIsLostWhenTheFireDies()
        {
            BeginNight();
            // The night starts at 03:00 with 2.5 heat lost per second. After 31 s the phase has
            // changed and the loss is 2.6.
            Assert.That(new[] { Shown("Clock"), Shown("Phase"), Shown("Cold") }, Is.EqualTo(new[] { "03:00", "Тихая ночь", "Потеря жара: 2.5 /с" }));
            Play("wait 31");
            Assert.That(new[] { Shown("Clock"), Shown("Phase"), Shown("Cold") }, Is.EqualTo(new[] { "02:29", "Холодает", "Потеря жара: 2.6 /с" }));
            // From 80 heat with no fuel, about 2.5 per second empties the fire near 32 s (80 /
            // 2.5), so by 33 s the defeat texts show.
            Play("wait 2");
            string clock = Shown("Clock");
            Assert.That(new[] { Shown("Fire state"), Shown("Defeat title"), Shown("Delivery") }, Is.EqualTo(new[] { "Огонь погас", "Огонь погас", "Ночь не пережита" }));
            Play("wait 2");
            Assert.That(Shown("Clock"), Is.EqualTo(clock), "the clock stops with the fire");
            // Restarting resets the clock and heat to the night's start values.
            Play("click Начать заново");
            Assert.That(new[] { Shown("Clock"), Shown("Heat") }, Is.EqualTo(new[] { "03:00", "80 / 100" }));
            Play("wait 0.2");
            Assert.That(Shown("Defeat title"), Is.Null, "the defeat card has faded out");
        }

        [Test] public void TheFireAndTheNightStepInTwentiethsOfASecondAndStopWhenTheFireDies()
        {
            var fire = Find<FireController>(); var run = Find<NightRunController>();
            BeginNight();
            var fuelSteps = new List<float>(); var runSteps = new List<float>();
            fire.FuelHeatForStep = s => { fuelSteps.Add(s); return 0f; };
            run.SimulationStep += runSteps.Add;
            // Each 0.12 s advance splits into 0.05 + 0.05 + 0.02: no step exceeds 0.05 s and the
            // remainder comes last. The fuel hook sees the fire steps of both calls, six in all.
            fire.AdvanceHeat(.12f); run.AdvanceRun(.12f);
            Assert.That(runSteps, Is.EqualTo(new[] { .05f, .05f, .02f }).Within(1e-5));
            Assert.That(fuelSteps, Is.EqualTo(new[] { .05f, .05f, .02f, .05f, .05f, .02f }).Within(1e-5));
            fuelSteps.Clear();
            // Heat 0.2 at 2.5/s lasts 0.08 s. The fire dies inside the second 0.05 s step, the
            // rest of the second is not stepped and the run is lost.
            fire.AddHeat(.2f - fire.Heat); fire.AdvanceHeat(1f);
            Assert.That(fuelSteps.Count, Is.EqualTo(2), "heat .2 runs out on the second step and stepping ends there");
            Assert.That(run.Outcome, Is.EqualTo(NightOutcome.Lost));
        }

        [Test] public void DawnEndsTheNightAtExactly180SecondsUnlessTheLastStepPutsTheFireOut()
        {
            var fire = Find<FireController>(); var run = Find<NightRunController>(); var conveyor = Find<FuelConveyor>();
            BeginNight();
            for (int night = 0; night < 2; night++)
            {
                // The run stops 0.03 s short of dawn using steps of at most 5 s, with heat topped
                // up before each step so the fire lasts.
                while (run.Remaining > .031f) { fire.AddHeat(100); run.AdvanceRun(Mathf.Min(5f, run.Remaining - .03f)); }
                Assert.That(run.Outcome, Is.EqualTo(NightOutcome.Playing));
                // On the first pass, heat of 0.01 cannot outlast the final 0.03 s step, so the
                // night is lost at dawn. The second pass, after ResetFire, ends with heat 50 and
                // is won.
                fire.AddHeat((night == 0 ? .01f : 50f) - fire.Heat);
                run.AdvanceRun(run.Remaining);
                if (night == 0)
                {
                    Assert.That(run.Outcome, Is.EqualTo(NightOutcome.Lost), "the fire went out on the night's last step");
                    fire.ResetFire();
                }
            }
            Assert.That(run.Outcome, Is.EqualTo(NightOutcome.Won));
            // When the final step equals the remaining time, Elapsed lands on exactly 180.
            Assert.That(run.Elapsed, Is.EqualTo(180f));
            Play("wait 1");
            // The expected victory line is built from the live heat, rounded up, and the
            // conveyor's own counts.
            Assert.That(Shown("Victory stats"), Is.EqualTo("Ночь 1: 03:00   •   Жар: " + Mathf.CeilToInt(fire.Heat) + " / 100 / Доставлено: "
                + conveyor.DeliveredCount + "   •   Пропущено: " + conveyor.MissedCount));
            Assert.That(Shown("Delivery"), Is.EqualTo("Огонь сохранён"));
        }

        /// <summary>Feeds the papers on the belt at 20 s, chops dry logs and waits until 32.5 s.</summary>
        FuelItem[] ChopLogsBeforeTheRain()
        {
            var run = Find<NightRunController>(); var drag = Find<FuelDragController>();
            BeginNight(); Play("wait 20");
            // The papers are copied into an array before dragging, because feeding them changes
            // which items are active.
            foreach (var paper in drag.Items.Where(i => i.gameObject.activeSelf && i.Kind == FuelKind.Paper).Take(3).ToArray()) Drag(paper.name, "Campfire");
            Chop("Tree 2");
            // The dry logs are captured now so the rain tests can check these same objects after
            // the shower.
            var logs = drag.Items.Where(i => i.gameObject.activeSelf && i.Kind == FuelKind.DryLog).ToArray();
            // The wait is computed from the elapsed time so the test stops at exactly 32.5 s
            // however long the drags took. The invariant format keeps a dot decimal in the script.
            Play("wait " + (32.5f - run.Elapsed).ToString("0.###", CultureInfo.InvariantCulture));
            return logs;
        }

        [Test] public void RainWarnsThreeSecondsAheadAndSoaksTheLogsOnTheBelt()
        {
            var logs = ChopLogsBeforeTheRain();
            Assert.That(Shown("Event title"), Is.EqualTo("Дождь через 3 с"));
            Assert.That(logs.Select(l => l.Kind), Is.Not.Empty.And.All.EqualTo(FuelKind.DryLog));
            Sounds(); Play("wait 3");
            Assert.That(Shown("Event title"), Is.EqualTo("Короткий дождь · 6 с"));
            Assert.That(logs.Select(l => l.Kind), Is.All.EqualTo(FuelKind.WetLog));
            Assert.That(Sounds(), Does.Contain("Short rain"));
            // The shower lasts 6 s, so rain is over after waiting that long.
            Play("wait 6");
            Assert.That(Find<CampRain>().Active, Is.False, "a shower lasts 6 s");
        }

        [Test] public void AWetLogUnderTheShelterDriesInFiveSeconds()
        {
            var log = ChopLogsBeforeTheRain()[0];
            // At 32.5 s the logs are still dry, so the shelter refuses them. After the 3 s wait
            // the shower has soaked them and the same drag is accepted.
            Drag(log.name, "Shelter");
            Assert.That(log.InShelter, Is.False, "a dry log is refused");
            Assert.That(Named<Text>("Instruction").text, Is.EqualTo("Под навес нужны мокрые поленья"));
            Play("wait 3");
            Drag(log.name, "Shelter");
            Assert.That(Named<Text>("Instruction").text, Is.EqualTo("Полено под навесом · сушка займёт 5 секунд"));
            Assert.That(Shown("Shelter places"), Is.EqualTo("1. сохнет · 5 с / 2. свободно"));
            // Drying takes 5 s: the log is still wet at 4.9 s and dry at 5.1 s.
            Play("wait 4.9");
            Assert.That(log.Kind, Is.EqualTo(FuelKind.WetLog));
            Play("wait 0.2");
            Assert.That(Shown("Shelter places"), Is.EqualTo("1. сухое · забери / 2. свободно"));
            Assert.That(log.Kind, Is.EqualTo(FuelKind.DryLog));
        }

        [Test] public void RainSoaksEachOpenLogOncePerShowerButNeverPaperOrAShelteredLog()
        {
            var conveyor = Find<FuelConveyor>(); var burn = Find<FuelBurnSystem>(); var rain = Find<CampRain>(); var drag = Find<FuelDragController>();
            BeginNight();
            conveyor.TryAddHarvestedLog(); conveyor.TryAddHarvestedLog();
            FuelItem open = Named<FuelItem>("Log 1"), kept = Named<FuelItem>("Log 2"), paper = Named<FuelItem>("Paper 1");
            burn.MakeWet(kept); Find<DryingShelter>().TryStore(kept);
            // Ticks at 35 and 36 belong to one shower. The open log is soaked once (WetVersion 1),
            // the sheltered log keeps the 1 from MakeWet, and paper stays at 0.
            rain.Tick(35); rain.Tick(36);
            Assert.That(new[] { open.WetVersion, kept.WetVersion, paper.WetVersion }, Is.EqualTo(new[] { 1, 1, 0 }));
            Assert.That(new[] { open.Kind, paper.Kind }, Is.EqualTo(new[] { FuelKind.WetLog, FuelKind.Paper }));
            // While held up by the pointer, the stored log counts as out in the rain, so the tick
            // soaks it again.
            Play("point Log 2", "down"); rain.Tick(37); Play("up");
            Assert.That(kept.WetVersion, Is.EqualTo(2), "a log held over the shelter is in the rain");
            // Log 1 is consumed and then harvested again as a dry log. The same shower soaks it
            // once more, while the held log, already soaked in this shower, stays at 2.
            drag.Consume(open); conveyor.TryAddHarvestedLog();
            Assert.That(open.Kind, Is.EqualTo(FuelKind.DryLog), "Log 1 came back as a new log");
            rain.Tick(38);
            Assert.That(new[] { open.Kind, kept.Kind }, Is.EqualTo(new[] { FuelKind.WetLog, FuelKind.WetLog }));
            Assert.That(new[] { open.WetVersion, kept.WetVersion }, Is.EqualTo(new[] { 1, 2 }));
            // A tick at 100 falls in a later shower, so the open log is soaked a second time.
            rain.Tick(100);
            Assert.That(open.WetVersion, Is.EqualTo(2), "the next shower soaks it again");
        }

        [Test] public void ShelterDryingRestartsWhenTheLogIsSoakedAgain()
        {
            var conveyor = Find<FuelConveyor>(); var burn = Find<FuelBurnSystem>(); var shelter = Find<DryingShelter>();
            BeginNight();
            for (int i = 0; i < 3; i++) { conveyor.TryAddHarvestedLog(); burn.MakeWet(Named<FuelItem>("Log " + (i + 1))); }
            // After 2 s in place 0, lifting Log 1 and dropping it back leaves its drying progress
            // unchanged.
            Drag("Log 1", "Shelter"); Play("wait 2");
            float progress = shelter.ProgressAt(0);
            Drag("Log 1", "Shelter");
            Assert.That(shelter.ProgressAt(0), Is.EqualTo(progress).Within(.01f), "put back unchanged, it keeps its progress");
            Assert.That(new[] { shelter.TryStore(Named<FuelItem>("Log 2")), shelter.TryStore(Named<FuelItem>("Log 3")) }, Is.EqualTo(new[] { true, false }), "two places");
            // Soaking the stored log restarts drying. One second later the progress is 0.2, which
            // is 1 s of 5.
            burn.MakeWet(Named<FuelItem>("Log 1")); Play("wait 1");
            Assert.That(shelter.ProgressAt(0), Is.EqualTo(.2f).Within(.01f), "soaked again, it starts over");
            // Log 1 leaves place 0 for the fire. Log 2, lifted from place 1 and dropped back,
            // stays in place 1 with its progress rather than moving to the free place 0.
            Drag("Log 1", "Campfire"); progress = shelter.ProgressAt(1); Drag("Log 2", "Shelter");
            Assert.That(new[] { shelter.ItemAt(0), shelter.ItemAt(1) }, Is.EqualTo(new[] { null, Named<FuelItem>("Log 2") }), "put back from place 2, it stays there");
            Assert.That(shelter.ProgressAt(1), Is.EqualTo(progress).Within(.01f));
        }
    }
}
