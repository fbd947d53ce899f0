/*
 * Play-mode checks of the camp menus. The home card holds the run paused while music tracks play
 * in turn. Settings write volume and fullscreen choices to PlayerPrefs and read them back,
 * clamped, after a restart. The tests also cover the first-night tutorial and its replay, pausing
 * by button or Escape, and exit. Clicks and keys are scripted, then on-screen texts, run state and
 * stored keys are compared. Settle waits 0.3 s so a card's fade has finished before its texts are
 * read.
 */
using System.Linq;
using ElraNix.Audio;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.Tests
{
    public sealed class MenuTests : CampTest
    {
        /// <summary>
        /// The home and pause cards share these three labels, so Home reads either one.
        /// </summary>
        static string[] Home => new[] { Shown("Subtitle"), Shown("Play label"), Shown("Exit label") };
        static void Settle() => Play("wait 0.3");

        [Test] public void TheHomeMenuHoldsTheNightWhileTheMusicTracksPlayInTurn()
        {
            // The wait spans two lengths of the current clip plus one second, so two track changes
            // pass and three themes have started in order.
            Play("wait " + (2 * Find<BackgroundMusic>().Source.clip.length + 1));
            Assert.That(Home, Is.EqualTo(new[] { "Сохрани огонь до рассвета", "Играть", "Выход" }));
            Assert.That(new[] { Run.Paused, Run.Elapsed == 0, Find<FireController>().Heat == 80 }, Is.All.True, "the run waits");
            Assert.That(Sounds().Where(s => s.StartsWith("Night theme")), Is.EqualTo(new[] { "Night theme 1", "Night theme 2", "Night theme 3" }));
        }

        [Test] public void SettingsChangeTheVolumesAndComeBackOnTheNextStart()
        {
            Play("click Настройки"); Settle();
            Assert.That(new[] { Shown("Music value"), Shown("Effects value") }, Is.EqualTo(new[] { "60%", "100%" }));
            // One left-key press takes music from 60% to 40%, and the click on the effects slider
            // sets 50%. The fullscreen click turns it off.
            Play("click Music volume", "key left", "click Effects volume", "click Fullscreen", "click Назад"); Settle();
            Assert.That(Shown("Play label"), Is.EqualTo("Играть"), "Назад returns home");
            Assert.That(Find<BackgroundMusic>().Source.volume, Is.EqualTo(.4f).Within(1e-4));
            Assert.That(Find<CampWeatherPresentation>().effectsVolume, Is.EqualTo(.5f).Within(1e-4));
            // Fullscreen is stored as 0 and read with a default of 1, so false here means the
            // stored value is 0.
            Assert.That(new[] { Screen.fullScreen, PlayerPrefs.GetInt(CampMenuController.FullscreenKey, 1) == 1 }, Is.All.False);
            Assert.That(Named<Slider>("Music volume").fillRect.anchorMax.x, Is.EqualTo(.4f).Within(1e-4), "the fill shows it");
            // After Restart, all three settings must come back from PlayerPrefs: the value texts,
            // the toggle and the applied music Volume.
            Restart(); Play("click Настройки"); Settle();
            Assert.That(new[] { Shown("Music value"), Shown("Effects value") }, Is.EqualTo(new[] { "40%", "50%" }));
            Assert.That(Named<Toggle>("Fullscreen").isOn || Screen.fullScreen, Is.False);
            Assert.That(Find<BackgroundMusic>().Volume, Is.EqualTo(.4f).Within(1e-4));
        }

        [Test] public void StoredVolumesOutOfRangeComeBackClamped()
        {
            // The stored values 1.7 and −2 lie outside 0–1. They come back as 100% and 0% in the
            // labels and in the applied volumes.
            PlayerPrefs.SetFloat(CampMenuController.MusicKey, 1.7f); PlayerPrefs.SetFloat(CampMenuController.EffectsKey, -2f); PlayerPrefs.Save();
            Restart(); Play("click Настройки"); Settle();
            Assert.That(new[] { Shown("Music value"), Shown("Effects value") }, Is.EqualTo(new[] { "100%", "0%" }));
            Assert.That(new[] { Find<BackgroundMusic>().Volume, Find<CampWeatherPresentation>().effectsVolume }, Is.EqualTo(new[] { 1f, 0f }));
        }

        [Test] public void TheFirstNightTutorialTeachesTheAxeAndTheDryLogThenStartsAFreshNight()
        {
            Play("click Играть"); Settle();
            Assert.That(Shown("Tutorial title"), Is.EqualTo("Не дай костру погаснуть"));
            // Chopping Tree 2 completes the axe step. The next step needs a dry log, so paper is
            // refused and keeps SlotIndex −1.
            Play("click Показать как"); Chop("Tree 2");
            Assert.That(Shown("Tutorial title"), Is.EqualTo("Подбрось добытое полено"));
            Drag("Paper 1", "Campfire"); Settle();
            Assert.That(Shown("Tutorial text"), Does.StartWith("Для этого шага нужно подсвеченное сухое полено"));
            Assert.That(Named<FuelItem>("Paper 1").SlotIndex, Is.EqualTo(-1), "paper refused");
            // The log is chosen by kind, as any active dry log, rather than by name.
            Drag(Find<FuelDragController>().Items.First(i => i.gameObject.activeSelf && i.Kind == FuelKind.DryLog).name, "Campfire"); Settle();
            Assert.That(new[] { Shown("Tutorial title"), Shown("Tutorial next label") }, Is.EqualTo(new[] { "Дождь намочит дрова", "Начать ночь" }));
            Assert.That(Run.Elapsed, Is.Zero, "the clock waits while learning");
            // The start button begins a fresh night: the clock reads 02:59 after 1 s, no slot is
            // occupied and the seen flag is 1.
            Play("click Начать ночь", "wait 1");
            Assert.That(new[] { Shown("Tutorial title"), Shown("Clock") }, Is.EqualTo(new[] { null, "02:59" }));
            Assert.That(Find<FuelDragController>().OccupiedCount, Is.Zero, "a fresh night");
            Assert.That(PlayerPrefs.GetInt(CampTutorial.SeenKey), Is.EqualTo(1));
        }

        [Test] public void TheTutorialIsSkippedOnNightTwoStopsTimeAndCanBeReplayed()
        {
            // Unlocking night 2 in PlayerPrefs before Restart makes the night picker offer it.
            // Starting it shows no tutorial.
            PlayerPrefs.SetInt(NightCampaign.UnlockedKey, 2); PlayerPrefs.Save(); Restart();
            Play("click Ночь 2", "click Начать вторую ночь", "wait 1");
            Assert.That(new[] { Shown("Tutorial title"), Shown("Clock") }, Is.EqualTo(new[] { null, "02:59" }), "no tutorial on night 2");
            // Replaying night 1 and choosing to be shown runs the tutorial with time held at 0 and
            // heat at its start value of 80.
            Play("key escape", "click В главное меню", "click Ночь 1", "click Начать первую ночь", "click Показать как", "wait 2");
            Assert.That(Shown("Tutorial title"), Is.EqualTo("Возьми топор"));
            Assert.That(new[] { Run.Elapsed, Find<FireController>().Heat }, Is.EqualTo(new[] { 0f, 80f }), "time does not run");
            // Skipping counts as done, so night 1 then starts without the tutorial. Only the
            // replay button on night 2's card brings it back, and it switches the campaign to
            // night 1.
            Play("click Пропустить", "wait 1", "key escape", "click В главное меню", "click Начать первую ночь"); Settle();
            Assert.That(Shown("Tutorial title"), Is.Null, "not shown again once done");
            Play("key escape", "click В главное меню", "click Ночь 2", "click Повторить обучение"); Settle();
            Assert.That(Shown("Tutorial title"), Is.EqualTo("Не дай костру погаснуть"));
            Assert.That(Find<NightCampaign>().CurrentNight, Is.EqualTo(1));
        }

        [Test] public void PauseAndEscapeHoldTheNightUntilResumedAndExitQuits()
        {
            // The pause card shows the night number and buttons to resume or go home. After 3 s
            // paused, resuming and waiting 1 s still shows 02:59.
            BeginNight(); Play("click Пауза", "wait 3"); Settle();
            Assert.That(Home, Is.EqualTo(new[] { "Пауза · ночь 1", "Продолжить", "В главное меню" }));
            Play("key escape", "wait 1");
            Assert.That(Shown("Clock"), Is.EqualTo("02:59"), "the pause held the clock");
            // A second Escape pauses again. Right after it the card is still fading in, and after
            // Settle the run is paused with the clock hidden.
            Play("key escape");
            Assert.That(Named<CampWindowMotion>("Home card").Alpha, Is.LessThan(.5f), "the card fades in again");
            Settle();
            Assert.That(new[] { Run.Paused, Shown("Clock") == null }, Is.All.True);
            Play("click В главное меню"); Settle();
            Assert.That(Home, Is.EqualTo(new[] { "Сохрани огонь до рассвета", "Играть", "Выход" }));
            Play("click Выход");
            Assert.That(Engine.QuitRequested, Is.True);
        }

        [Test] public void EscapeLeavesSettingsResumesOnlyAStartedNightAndEndsAFinishedOne()
        {
            // With no run started, Escape keeps the home card and offers nothing to resume.
            Play("key escape"); Settle();
            Assert.That(new[] { Run.Paused, Shown("Play label") == "Играть" }, Is.All.True, "nothing to resume");
            Play("click Настройки", "key escape"); Settle();
            Assert.That(new[] { Shown("Settings title"), Shown("Play label") }, Is.EqualTo(new[] { null, "Играть" }));
            BeginNight(); Play("key escape", "click Настройки", "key escape"); Settle();
            Assert.That(Shown("Play label"), Is.EqualTo("Продолжить"), "back to the pause card");
            // After the fire is driven below zero, Escape goes home instead of pausing. The
            // outcome returns to Playing and HasRun becomes false.
            Play("key escape"); Find<FireController>().AddHeat(-100); Play("key escape"); Settle();
            Assert.That(new[] { Run.Outcome == NightOutcome.Playing, Find<CampMenuController>().HasRun, Shown("Play label") == "Играть" }, Is.EqualTo(new[] { true, false, true }), "a lost night goes home");
            Play("click Играть"); Find<FireController>().AddHeat(-100); Play("click Пауза"); Settle();
            Assert.That(Shown("Play label"), Is.EqualTo("Играть"), "the pause button too");
        }
    }
}
