/*
 * Plays the campaign across nights. Only a won first night unlocks the second, which is saved,
 * shown on the home card and starts its own quests. Only a won second night plays the ending,
 * whose caption, buttons and camera move come at set times and whose buttons replay the night or
 * return to the menu. FeedUntilDawn wins by play, with fuel from the belt and chopped trees, while
 * Win skips ahead with AddHeat and AdvanceRun.
 */
using System.Linq;
using ElraNix.Audio;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using ElraNix.UI;
using NUnit.Framework;
using UnityEngine;

namespace ElraNix.Tests
{
    public sealed class CampaignTests : CampTest
    {
        /// <summary>Feeds the fire as a player would, papers and chopped logs from the belt, until the night ends.</summary>
        static void FeedUntilDawn()
        {
            var drag = Find<FuelDragController>();
            while (Run.Outcome == NightOutcome.Playing)
            {
                FuelItem log = Loose(FuelKind.DryLog), paper = Loose(FuelKind.Paper);
                // The first standing tree of the three, or null once all are felled.
                var tree = new[] { "Tree 1", "Tree 2", "Tree 3" }.Select(Named<ChoppableTree>).FirstOrDefault(t => t.Phase == TreePhase.Standing);
                // rain holds while the elapsed seconds modulo 65 lie strictly between 28 and 41,
                // so at 100 s (100 % 65 = 35) no tree is chopped.
                bool free = drag.OccupiedCount < 3, rain = Run.Elapsed % 65 is > 28 and < 41;
                // Order of choice: a dry log while heat is 35 to under 80, else a paper under 60,
                // each needing fewer than 3 occupied slots. Else a chop, when no loose log lies, a
                // tree stands, heat is over 40, rain is off and more than 8 s remain. Else half a
                // second passes.
                if (free && log && Fire.Heat is >= 35 and < 80) Drag(log.name, "Campfire");
                else if (free && paper && Fire.Heat < 60) Drag(paper.name, "Campfire");
                else if (!log && tree && Fire.Heat > 40 && !rain && Run.Remaining > 8) Chop(tree.name);
                else Play("wait 0.5");
            }
        }
        /// <summary>Wins the night at once, keeping the fire up through the public AddHeat.</summary>
        static void Win() { while (Run.Outcome == NightOutcome.Playing) { Fire.AddHeat(100); Run.AdvanceRun(5); } }
        [Test] public void OnlyAWonFirstNightUnlocksTheSecondForGoodAndItsTabsShowOnTheHomeCard()
        {
            var campaign = Find<NightCampaign>();
            BeginNight(); campaign.StartNextNight();
            Assert.That(campaign.CurrentNight, Is.EqualTo(1), "no next night before dawn");
            Fire.AddHeat(-100);
            // The saved value is read with default 1, so a key never written also passes; both
            // must stay 1.
            Assert.That(new[] { campaign.UnlockedNight, PlayerPrefs.GetInt(NightCampaign.UnlockedKey, 1) }, Is.EqualTo(new[] { 1, 1 }), "a lost night unlocks nothing");
            // The restart button starts night 1 over; Win and half a second of frames let the
            // victory card show.
            Play("click Начать заново"); Win(); Play("wait 0.5");
            Assert.That(new[] { Shown("Victory title"), Shown("Next night label") }, Is.EqualTo(new[] { "Рассвет", "Следующая ночь" }));
            Assert.That(new[] { campaign.UnlockedNight, PlayerPrefs.GetInt(NightCampaign.UnlockedKey) }, Is.EqualTo(new[] { 2, 2 }));
            Assert.That(campaign.SelectNight(2), Is.False, "not during a run");
            Play("click Следующая ночь", "wait 1");
            // One second into night 2 the clock reads 02:59 and the drying quest is shown, while
            // the tree quest is not.
            Assert.That(new[] { Shown("Clock"), Shown("Drying quest title"), Shown("Tree quest title") }, Is.EqualTo(new[] { "02:59", "Сушильщик", null }));
            Assert.That(Shown("Night"), Does.StartWith("Ночь 2"));
            Restart(); campaign = Find<NightCampaign>();
            // Restart keeps only PlayerPrefs, so the home card shows both nights from the saved
            // unlock, while the play label still names the first night.
            Assert.That(new[] { Shown("Night 1 label"), Shown("Night 2 label"), Shown("Play label") }, Is.EqualTo(new[] { "Ночь 1", "Ночь 2", "Начать первую ночь" }));
            // Only two nights are unlocked, so night 3 is refused.
            Assert.That(campaign.SelectNight(3), Is.False);
            Play("click Ночь 2", "wait 0.3");
            Assert.That(Shown("Play label"), Is.EqualTo("Начать вторую ночь"));
            Assert.That(new[] { Find<SecondNightQuests>().enabled, Find<TreeChoppingQuest>().enabled, Find<TravelerQuest>().enabled }, Is.EqualTo(new[] { true, false, false }));
            // A stored 7 comes back as 2 nights unlocked, with night 1 current.
            PlayerPrefs.SetInt(NightCampaign.UnlockedKey, 7); PlayerPrefs.Save(); Restart();
            Assert.That(new[] { Find<NightCampaign>().UnlockedNight, Find<NightCampaign>().CurrentNight }, Is.EqualTo(new[] { 2, 1 }));
        }

        [Test] public void OnlyAWonSecondNightPlaysTheEndingWhoseButtonsWorkAndKeepItsTimes()
        {
            var ending = Find<CampEnding>();
            BeginNight(); Win();
            Assert.That(ending.Active, Is.False, "not after night 1");
            Play("click Следующая ночь"); Fire.AddHeat(-100);
            Assert.That(ending.Active, Is.False, "not after a loss");
            // This night is won by play rather than by Win; right at dawn neither title nor the
            // clock is shown.
            Play("click Начать заново"); FeedUntilDawn();
            Assert.That(new[] { Shown("Ending title"), Shown("Victory title"), Shown("Clock") }, Is.All.Null);
            Play("wait 3.6");
            // At 3.6 s the ending title is up, but the buttons are not yet.
            Assert.That(new[] { Shown("Ending title"), Shown("Replay label") }, Is.EqualTo(new[] { "Рассвет", null }));
            Assert.That(new[] { Find<BackgroundMusic>().Ducking, Find<CampWeatherPresentation>().CalmMultiplier }, Is.EqualTo(new[] { .2f, 0f }).Within(1e-4), "music and weather calm");
            Play("wait 3");
            Assert.That(new[] { Shown("Replay label"), Shown("Main menu label") }, Is.EqualTo(new[] { "Повторить ночь", "Главное меню" }));
            // The camera starts at z -12.5 (see the replay check), so a value above -12.4 means it
            // has moved more than 0.1 along z.
            Assert.That(Camera.main.transform.position.z, Is.GreaterThan(-12.4f), "the camera has moved");
            Play("click Повторить ночь", "wait 1");
            Assert.That(new[] { Shown("Clock"), Shown("Ending title") }, Is.EqualTo(new[] { "02:59", null }));
            Assert.That(new[] { Camera.main.transform.position.z, Camera.main.fieldOfView }, Is.EqualTo(new[] { -12.5f, 50f }).Within(1e-3));

            // Advance by NaN and by -1 must add nothing: 3.375 s plus the later 0.125 s makes the
            // 3.5 s at which the caption appears.
            Win(); ending.Advance(3.375f); ending.Advance(float.NaN); ending.Advance(-1f);
            Assert.That(new[] { ending.Active, ending.caption.activeSelf }, Is.EqualTo(new[] { true, false }));
            ending.Advance(.125f);
            Assert.That(new[] { ending.caption.activeSelf, ending.actions.activeSelf }, Is.EqualTo(new[] { true, false }), "caption at 3.5 s");
            // At 6.375 s the buttons are still hidden; the next 0.125 s reaches 6.5 s.
            ending.Advance(2.875f);
            Assert.That(ending.actions.activeSelf, Is.False);
            ending.Advance(.125f);
            Assert.That(new[] { ending.actions.activeSelf, ending.Ready }, Is.All.True, "buttons at 6.5 s");
            ending.Advance(.5f);
            // At 7 s the field of view has gone from 50 to 46.5.
            Assert.That(Camera.main.fieldOfView, Is.EqualTo(46.5f).Within(1e-3), "the full move at 7 s");
            Play("click Главное меню", "wait 0.3");
            Assert.That(new[] { ending.Active, ending.caption.activeSelf }, Is.All.False);
            Assert.That(new[] { Shown("Play label"), Shown("Night 2 label") }, Is.EqualTo(new[] { "Начать вторую ночь", "Ночь 2" }));
            // Back at the menu, the camera returns to z -12.5.
            Assert.That(Camera.main.transform.position.z, Is.EqualTo(-12.5f).Within(1e-3));
        }
    }
}
