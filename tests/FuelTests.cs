/*
 * Play-mode checks of the fuel loop. The belt delivers paper and carries harvested logs on a
 * return lane. Dragging fuel onto the campfire takes one of three slots. Each fuel kind has its
 * own burn rule, and wet logs cool the fire once and dry only from heat. Refused drops snap back
 * or go back to the belt. Tests drive input through Play and Drag scripts or call the conveyor and
 * burn system directly, then compare HUD texts, slot indices and heat.
 */
using System.Linq;
using ElraNix.Fire;
using ElraNix.Fuel;
using NUnit.Framework;
using UnityEngine;

namespace ElraNix.Tests
{
    public sealed class FuelTests : CampTest
    {
        /// <summary>
        /// SlotIndex counts from 0 while the HUD labels slots from 1, hence the +1. Fuel outside
        /// the fire has index -1.
        /// </summary>
        static string SlotStatus(FuelItem item) => Shown("Slot " + (item.SlotIndex + 1) + " status");

        [Test] public void PaperDraggedIntoTheFireTakesASlotAndBurnsAtOnce()
        {
            var fire = Find<FireController>(); var paper = Named<FuelItem>("Paper 1");
            BeginNight();
            Play("wait 3", "point Paper 1");
            Assert.That(Shown("Instruction"), Is.EqualTo("Бумага: +16 сразу, затем +6/с · горит 4 с"));
            Play("down", "point Campfire 0.3");
            Assert.That(Shown("Instruction"), Is.EqualTo("Бумага — отпусти, чтобы положить"));
            // Heat is sampled while the paper hovers over the fire and before release, so the +16
            // checked next is the paper's instant heat. The 0.3 tolerance absorbs cold lost during
            // the drop.
            float heat = fire.Heat;
            Play("up");
            Assert.That(paper.SlotIndex, Is.InRange(0, 2));
            Assert.That(fire.Heat, Is.EqualTo(heat + 16).Within(.3f));
            Assert.That(new[] { Shown("Slot " + (paper.SlotIndex + 1) + " title"), SlotStatus(paper), Shown("Instruction") },
                Is.EqualTo(new[] { "Бумага", "горит · 4 с", "Бумага в костре (1 / 3)" }));
            // Paper burns for 4 s, so 4.1 s later it is inactive and all three slots read free
            // again.
            Play("wait 4.1");
            Assert.That(paper.gameObject.activeSelf, Is.False, "burnt up");
            Assert.That(Shown("Slot 1 status") + Shown("Slot 2 status") + Shown("Slot 3 status"), Is.EqualTo("свободносвободносвободно"));
        }

        [Test] public void ThreePapersStartOnTheBeltAndOneMoreComesEverySevenSeconds()
        {
            var conveyor = Find<FuelConveyor>(); var drag = Find<FuelDragController>();
            BeginNight();
            // Items count as on the belt only while their GameObject is active. Burnt, consumed
            // and fallen items are inactive.
            FuelItem[] OnBelt() => drag.Items.Where(i => i.gameObject.activeSelf).ToArray();
            Assert.That(OnBelt().Select(i => i.Kind), Is.EqualTo(new[] { FuelKind.Paper, FuelKind.Paper, FuelKind.Paper }));
            Assert.That(Shown("Delivery"), Is.EqualTo("Бумага через 7 с"));
            var first = OnBelt()[0]; float x = first.transform.position.x;
            Play("wait 6");
            Assert.That(Shown("Delivery"), Is.EqualTo("Бумага через 1 с"));
            // The belt carries fuel toward -x at 0.32 units per second, so 6 s move the first
            // paper 0.32 × 6 = 1.92 units.
            Assert.That(first.transform.position.x, Is.EqualTo(x - .32f * 6).Within(.05f), "fuel rides the belt");
            Sounds(); Play("wait 1");
            Assert.That(OnBelt().Length, Is.EqualTo(4));
            Assert.That(Sounds(), Does.Contain("Delivery"));
            // With four papers on the belt, 2 more seconds carry one past the end. Missed becomes
            // 1 and three papers remain.
            Play("wait 2");
            Assert.That(conveyor.MissedCount, Is.EqualTo(1), "the third paper fell off the end");
            Assert.That(OnBelt().Length, Is.EqualTo(3));
        }

        [Test] public void PaperLightsAtAnyHeatButALogWaitsForHeat35()
        {
            var fire = Find<FireController>(); var burn = Find<FuelBurnSystem>();
            BeginNight();
            Find<FuelConveyor>().TryAddHarvestedLog();
            FuelItem paper = Named<FuelItem>("Paper 1"), log = Named<FuelItem>("Log 1");
            // AddHeat(target - Heat) sets heat to exactly the target. Here 10 is enough for paper
            // but below a log's threshold of 35.
            fire.AddHeat(10 - fire.Heat);
            Drag("Paper 1", "Campfire");
            Assert.That(burn.StateOf(paper), Is.EqualTo(FuelBurnState.Burning));
            Assert.That(burn.PlacementWarning(paper), Is.Empty);
            Play("point Log 1", "down", "point Campfire 0.3");
            Assert.That(Shown("Instruction"), Is.EqualTo("Не разгорится: нужен жар ≥ 35"));
            Play("up", "wait 1");
            Assert.That(burn.StateOf(log), Is.EqualTo(FuelBurnState.WaitingForHeat));
            Assert.That(SlotStatus(log), Is.EqualTo("нужен жар ≥ 35"));
            // A dry log burns for 9 s. Below 35 heat its remaining time stays at 9, and one second
            // after heat reaches 35 it reads 8.
            Assert.That(burn.RemainingSeconds(log), Is.EqualTo(9f), "a log below 35 does not burn");
            fire.AddHeat(35 - fire.Heat); Play("wait 1");
            Assert.That(burn.StateOf(log), Is.EqualTo(FuelBurnState.Burning));
            Assert.That(burn.RemainingSeconds(log), Is.EqualTo(8f).Within(.05f));
        }

        [Test] public void AWetLogCoolsTheFireOnceAndDriesOnlyFromHeat45()
        {
            var fire = Find<FireController>(); var burn = Find<FuelBurnSystem>();
            BeginNight();
            Find<FuelConveyor>().TryAddHarvestedLog();
            var log = Named<FuelItem>("Log 1"); burn.MakeWet(log);
            // A wet log takes 12 heat, so at 12 the warning is that the fire will go out. At 44
            // the fire survives, but 44 − 12 = 32 stays below the 45 needed to dry.
            fire.AddHeat(12 - fire.Heat);
            Assert.That(burn.PlacementWarning(log), Is.EqualTo("Опасно: мокрое полено погасит огонь!"));
            fire.AddHeat(44 - fire.Heat);
            Assert.That(burn.PlacementWarning(log), Is.EqualTo("Не высохнет: после охлаждения нужен жар ≥ 45"));
            Play("point Log 1", "down", "point Campfire 0.3");
            float heat = fire.Heat;
            Play("up");
            Assert.That(fire.Heat, Is.EqualTo(heat - 12).Within(.1f));
            Play("wait 1");
            Assert.That(SlotStatus(log), Is.EqualTo("нужен жар ≥ 45"));
            Assert.That(burn.DriedSeconds(log), Is.Zero);
            // Raised to 60, heat is 57.5 a second later. That is the 2.5/s night cold alone, with
            // no second loss of 12 from the log.
            fire.AddHeat(60 - fire.Heat); Play("wait 1");
            Assert.That(fire.Heat, Is.EqualTo(57.5f).Within(.1f), "it cools the fire only once");
            Assert.That(burn.StateOf(log), Is.EqualTo(FuelBurnState.Drying));
            Assert.That(burn.DriedSeconds(log), Is.EqualTo(1f).Within(.02f));
            // After one second of drying, the next 3.1 s finish the drying, and the slot shows the
            // log burning with 30 s left.
            Play("wait 3.1");
            Assert.That(SlotStatus(log), Is.EqualTo("горит · 30 с"));
        }

        [Test] public void TheBeltWaitsForAFreeEntryAndRefusesFuelWhenTheReturnLaneIsFull()
        {
            var conveyor = Find<FuelConveyor>();
            BeginNight();
            // Three papers start on the belt, so one full interval makes the delivered count 4.
            conveyor.Advance(conveyor.CurrentInterval);
            Assert.That(conveyor.DeliveredCount, Is.EqualTo(4));
            // With the belt stopped, the new paper still blocks the entry. The next delivery waits
            // with SecondsToDelivery held at 0 rather than stacking a paper.
            conveyor.SpeedMultiplier = 0; conveyor.Advance(conveyor.CurrentInterval);
            Assert.That(new[] { conveyor.DeliveredCount, conveyor.SecondsToDelivery }, Is.EqualTo(new[] { 4f, 0f }), "the new paper still blocks the entry");
            // 3.2 s at normal speed clear the entry. The waiting paper is delivered and the paper
            // at the far end falls off.
            conveyor.SpeedMultiplier = 1; conveyor.Advance(3.2f);
            Assert.That(new[] { conveyor.DeliveredCount, conveyor.MissedCount }, Is.EqualTo(new[] { 5, 1 }));
            for (int i = 0; i < 6; i++)
            {
                Assert.That(conveyor.TryAddHarvestedLog(), Is.True);
                // Logs go on the return lane at z −4.35, 1.12 apart from x 3.1. The sixth log sits
                // at 3.1 − 5.6 = −2.5, and the lane is then full.
                Assert.That(Named<FuelItem>("Log " + (i + 1)).transform.position, Is.EqualTo(new Vector3(3.1f - 1.12f * i, .54f, -4.35f)).Using<Vector3>((a, b) => (a - b).magnitude < .01f));
            }
            // The seventh log and both quest rewards are refused. The delivered count of 11 (5
            // papers plus 6 logs) shows refused items are not counted.
            Assert.That(new[] { conveyor.TryAddHarvestedLog(), conveyor.TryAddQuestReward(FuelKind.Paper), conveyor.TryAddQuestReward(FuelKind.DryLog) }, Is.All.False);
            Assert.That(conveyor.DeliveredCount, Is.EqualTo(11));
        }

        [Test] public void AFullFireRefusesTheBeltTakesFuelBackAndElsewhereItSnapsBack()
        {
            var conveyor = Find<FuelConveyor>(); var drag = Find<FuelDragController>();
            BeginNight();
            conveyor.TryAddHarvestedLog();
            FuelItem log = Named<FuelItem>("Log 1"), paper = Named<FuelItem>("Paper 1"), kept = Named<FuelItem>("Paper 2");
            // Three papers fill all three slots, so the log is refused over the fire and goes back
            // to where it was picked up.
            foreach (string name in new[] { "Paper 1", "Paper 2", "Paper 3" }) Drag(name, "Campfire");
            Play("point Log 1"); Vector3 start = log.transform.position;
            Play("down", "point Campfire 0.3");
            Assert.That(Shown("Instruction"), Is.EqualTo("Костёр заполнен: освободи место, вернув топливо на ленту"));
            Play("up");
            Assert.That(Shown("Instruction"), Is.EqualTo("Костёр заполнен — предмет возвращён"));
            Assert.That((log.transform.position - start).magnitude, Is.LessThan(.02f));
            // Dropping on a tree misses the fire, so the log returns and keeps SlotIndex −1.
            Drag("Log 1", "Tree 2");
            Assert.That(Shown("Instruction"), Is.EqualTo("Мимо костра — предмет возвращён"));
            Assert.That(log.SlotIndex, Is.EqualTo(-1));
            // Dropping a paper from the fire onto the belt frees its slot, leaving two slots
            // occupied. The paper lands on the return lane.
            Drag("Paper 1", "Belt surface");
            Assert.That(Shown("Instruction"), Is.EqualTo("Топливо возвращено на ленту"));
            Assert.That(new[] { paper.SlotIndex, drag.OccupiedCount }, Is.EqualTo(new[] { -1, 2 }));
            Assert.That(paper.transform.position.z, Is.EqualTo(-4.35f).Within(.01f), "on the return lane");
            // Filling the return lane makes the next return refused. The paper keeps its slot and
            // occupancy stays 2.
            while (conveyor.TryAddHarvestedLog()) { }
            int slot = kept.SlotIndex;
            Drag("Paper 2", "Belt surface");
            Assert.That(Shown("Instruction"), Is.EqualTo("На ленте нет места для возврата"));
            Assert.That(new[] { kept.SlotIndex, drag.OccupiedCount }, Is.EqualTo(new[] { slot, 2 }), "a refused return keeps its slot");
        }
    }
}
