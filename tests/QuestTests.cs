/*
 * Play-mode checks of quests and the axe upgrades they grant. On night one, a ten-tree quest runs,
 * and a traveler takes a burning log. On night two, a drying quest and an ember quest run. Rewards
 * are heat plus fuel placed on the belt. The last two tests fill the belt first to check that fuel
 * rewards stay pending until the belt has room. BeginSecondNight sets the unlock key and the axe
 * tree key in PlayerPrefs before Restart.
 */
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fuel;
using ElraNix.Tools;

namespace ElraNix.Tests
{
    public sealed class QuestTests : NightPlayTest
    {
        static FuelBurnSystem Burn => Find<FuelBurnSystem>();
        /// <summary>Fills the belt's return lane with dry logs until it refuses one.</summary>
        static void FillBelt() { while (Belt.TryAddQuestReward(FuelKind.DryLog)) { } }
        /// <summary>Starts night 2 from the home card, as a player whose first night was won with the tree quest.</summary>
        static void BeginSecondNight()
        {
            PlayerPrefs.SetInt(NightCampaign.UnlockedKey, 2); PlayerPrefs.SetInt(AxeProgression.TreeKey, 1); PlayerPrefs.Save();
            Restart(); Play("click Ночь 2", "click Начать вторую ночь", "wait 0.5");
        }

        [Test] public void TenFelledTreesCompleteTheTreeQuestDeliverItsLogAndUpgradeTheAxe()
        {
            BeginNight();
            Assert.That(Shown("Tree quest counter"), Is.EqualTo("0/10"));
            // Issued(false) is compared with log counts and Issued(true) with paper counts.
            // Baselines are taken first so only new items count.
            int felled = 0, logs = Issued(false);
            // Counting each tree's Chopped event makes the expected log total follow the trees
            // actually felled.
            foreach (var tree in Find<TreeChoppingQuest>().trees) tree.Chopped += () => felled++;
            ChopTenTrees(); Wait(1);
            Assert.That(Shown("Tree quest counter"), Is.EqualTo("10/10"));
            Assert.That(Shown("Tree quest text"), Is.EqualTo("Выполнено · +20 жара"));
            Assert.That(Shown("Tree quest reward"), Is.EqualTo("Топор II · полено доставлено"));
            Assert.That(Issued(false) - logs, Is.EqualTo(felled + 1), "a log for each tree and one for the quest");
            Assert.That(new[] { Shown("Event title"), Shown("Night") }, Is.EqualTo(new[] { "Топор улучшен · уровень II", "Ночь 1 · топор II · 2 удара" }));
            // After the upgrade, a fresh tree needs 2 hits, as the night line also shows.
            Assert.That(Named<ChoppableTree>("Tree 4").HitsLeft, Is.EqualTo(2), "fewer hits for a fresh tree");
        }

        [Test] public void ABurningLogInTheTravelersBasketBringsALogAndAPaper()
        {
            // The log chopped at 44 s is lit in the fire. By 50.5 s the traveler is asking for
            // help, and handing over the burning log brings a dry log and a paper.
            BeginNight(); Until(44); Chop("Tree 2");
            var log = Loose(FuelKind.DryLog); Drag(log.name, "Campfire"); Until(50.5f);
            Assert.That(Shown("Traveler title"), Is.EqualTo("Путник просит помощи"));
            Assert.That(Burn.IsLitInFire(log), Is.True);
            int papers = Issued(true), logs = Issued(false); Sounds(); Drag(log.name, "Basket");
            Assert.That(Sounds(), Does.Contain("LogDrop"));
            Wait(.5f);
            Assert.That(Shown("Traveler title"), Is.EqualTo("Путник согрет"));
            Assert.That(Shown("Traveler reward"), Is.EqualTo("Награда доставлена на ленту"));
            Assert.That(new[] { Issued(false) - logs, Issued(true) - papers }, Is.EqualTo(new[] { 1, 1 }), "a dry log and a paper");
        }

        [Test] public void SecondNightQuestsRewardThreeDriedLogsAndThreeRescuedEmbers()
        {
            BeginSecondNight();
            Assert.That(Shown("Drying quest counter") + Shown("Ember quest counter"), Is.EqualTo("0/30/3"));
            // Embers are rescued at 24 s and 44.2 s. The logs from the three trees chopped at 29 s
            // are soaked by the rain, then taken to the shelter.
            Until(24); Rescue();
            Until(29); for (int i = 1; i <= 3; i++) Chop("Tree " + i);
            Until(44.2f); Rescue();
            for (int i = 0; i < 2; i++) Drag(Loose(FuelKind.WetLog).name, "Shelter");
            Until(51);
            // The shelter has two places, so the first dried log is moved to the fire to make room
            // for the third wet log.
            Drag(Find<DryingShelter>().ItemAt(0).name, "Campfire"); Drag(Loose(FuelKind.WetLog).name, "Shelter");
            Until(57);
            Assert.That(Shown("Drying quest counter"), Is.EqualTo("3/3"));
            Assert.That(Shown("Drying quest text"), Is.EqualTo("Выполнено · +15 жара"));
            Assert.That(Shown("Drying quest reward"), Is.EqualTo("Сухое полено доставлено на ленту"));
            Until(64.8f); Rescue(); Wait(.5f);
            Assert.That(Shown("Ember quest counter"), Is.EqualTo("3/3"));
            Assert.That(Shown("Ember quest reward"), Is.EqualTo("Топор III · бумага доставлена"));
            Assert.That(Find<AxeProgression>().Level, Is.EqualTo(3));
        }

        [Test] public void TreeQuestAndTravelerRewardsWaitForRoomOnTheBelt()
        {
            // requiredTrees is set before BeginNight so one felled tree completes the quest.
            var quest = Find<TreeChoppingQuest>(); quest.requiredTrees = 1;
            BeginNight();
            var tree = Named<ChoppableTree>("Tree 2");
            for (int i = 0; i < 2; i++) { tree.Strike(9, tree.transform.position, Vector3.right); Wait(.3f); }
            // The belt is full before the final strike. The quest's 20 heat arrives at once, while
            // its log stays pending until the belt has moved on.
            FillBelt(); float heat = Fire.Heat; tree.Strike(9, tree.transform.position, Vector3.right);
            Assert.That(Fire.Heat, Is.EqualTo(heat + 20).Within(.001f));
            Assert.That(quest.RewardPending, Is.True, "the belt is full");
            Wait(.1f);
            Assert.That(Shown("Tree quest reward"), Is.EqualTo("Топор II · полено ждёт места"));
            Wait(4);
            Assert.That(quest.RewardPending, Is.False, "delivered once the belt moved on");

            // At 50.5 s a dry log is added, lit and handed over with the belt full. Both rewards
            // wait, and 8 s of belt movement deliver both.
            var traveler = Find<TravelerQuest>(); Advance(50.5f);
            Belt.TryAddQuestReward(FuelKind.DryLog); var log = Loose(FuelKind.DryLog); Drag(log.name, "Campfire"); Wait(.5f);
            FillBelt(); Assert.That(traveler.TryGive(log), Is.True);
            Wait(.1f);
            Assert.That(traveler.RewardsPending && traveler.RewardsDelivered == 0, Is.True);
            Assert.That(Shown("Traveler reward"), Is.EqualTo("Награда ждёт места на ленте"));
            Wait(8);
            Assert.That(traveler.RewardsDelivered, Is.EqualTo(2));
        }

        [Test] public void SecondNightRewardsWaitForRoomOnTheBelt()
        {
            BeginSecondNight();
            // With one ember required, a single rescue completes the ember quest.
            var quests = Find<SecondNightQuests>(); quests.requiredEmbers = 1;
            FillBelt();
            var wet = Find<FuelDragController>().Items.Where(i => i.gameObject.activeSelf && i.Kind == FuelKind.DryLog).Take(3).ToArray();
            float heat = Fire.Heat;
            // MakeWet followed by DryUnderShelter counts three dried logs at once. The drying
            // quest completes with +15 heat, while its log waits because the belt is full.
            foreach (var log in wet) { Burn.MakeWet(log); Burn.DryUnderShelter(log); }
            Assert.That(quests.DryCompleted && !quests.DryLogDelivered, Is.True);
            Assert.That(Fire.Heat, Is.EqualTo(heat + 15).Within(.001f));
            // The belt is refilled just before the 23.9 s rescue, so both papers also wait. After
            // 10 s of belt movement the log and both papers are delivered.
            Advance(23.9f); FillBelt(); Wait(.1f); Rescue();
            Assert.That(quests.EmberCompleted && quests.PapersDelivered == 0, Is.True);
            Wait(.5f);
            Assert.That(Shown("Ember quest reward"), Is.EqualTo("Топор III · бумага ждёт места"));
            Wait(10);
            Assert.That(quests.DryLogDelivered && quests.PapersDelivered == 2, Is.True);
        }
    }
}
