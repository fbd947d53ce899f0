/*
 * Play-mode checks of sound and HUD feedback. Each action plays a named cue. The fire and belt
 * loops follow pause and defeat, and the music ducks after the night. The heat bar, fire light,
 * slot icons and event card track the fire. Each test drives a night with scripted drags and
 * waits, then compares component state with the fire's own values.
 */
using System.Linq;
using ElraNix.Audio;
using ElraNix.Fire;
using ElraNix.UI;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.Tests
{
    public sealed class PresentationTests : CampTest
    {
        [Test] public void EachActionPlaysItsSoundAndTheLoopsFollowTheNight()
        {
            var audio = Find<CampAudio>();
            BeginNight();
            Drag("Paper 1", "Campfire");
            Assert.That(Sounds(), Is.SupersetOf(new[] { "UiClick", "ConveyorLoop", "PaperPickup", "PaperIgnite" }));
            Assert.That(audio.fireLoop.isPlaying && audio.beltLoop.isPlaying, Is.True);
            Play("key escape");
            Assert.That(audio.beltLoop.isPlaying, Is.False, "the belt is silent while paused");
            // A minute without fuel kills the fire. The low-heat, fire-out and defeat cues have
            // played, the fire loop stops and the music is ducked to 0.35.
            Play("key escape", "wait 60");
            Assert.That(Sounds(), Is.SupersetOf(new[] { "LowHeat", "FireOut", "Defeat" }));
            Assert.That(audio.fireLoop.isPlaying, Is.False, "a dead fire makes no sound");
            Assert.That(Find<BackgroundMusic>().Ducking, Is.EqualTo(.35f).Within(.01f), "the music ducks after the night");
        }

        [Test] public void TheHudFollowsTheFire()
        {
            var fire = Find<FireController>(); var fill = Named<Image>("Heat fill"); var light = Named<Light>("Fire light");
            BeginNight();
            Drag("Paper 1", "Campfire");
            Assert.That(Shown("Fire state"), Is.EqualTo("Костёр горит"));
            var paperSlot = Named<CampIconGraphic>("Slot " + (Find<ElraNix.Fuel.FuelItem>().SlotIndex + 1) + " icon");
            Assert.That(paperSlot.kind, Is.EqualTo(CampIconKind.Paper));
            float brightLight = light.intensity;
            Play("wait 20");
            // The heat bar is 250 units wide at full heat and scales with NormalizedHeat.
            Assert.That(fill.rectTransform.sizeDelta.x, Is.EqualTo(250f * fire.NormalizedHeat).Within(.01f));
            // The expected state text is picked by the 45-heat threshold, so the check holds on
            // either side of it after 20 s.
            Assert.That(Shown("Fire state"), Is.EqualTo(fire.Heat <= 45f ? "Пламя слабеет" : "Костёр горит"));
            Assert.That(light.intensity, Is.LessThan(brightLight));
            Assert.That(paperSlot.kind, Is.EqualTo(CampIconKind.EmptySlot), "the burnt paper left its slot");
            Play("wait 5");
            Assert.That(Shown("Event title"), Does.StartWith("Тлеющий уголёк"), "the ember thrown at 23 s shows on the event card");
            var card = Named<CampWindowMotion>("Event card");
            Assert.That(card.Alpha, Is.EqualTo(1f), "the card has faded in");
            // A vertex count above zero on both custom graphics shows that their meshes were
            // built.
            Assert.That(new Graphic[] { paperSlot, card.GetComponent<CampPanelGraphic>() }.Select(g => g.vertexCount), Is.All.GreaterThan(0));
            Play("wait 16");
            Assert.That(Shown("Fire state"), Is.EqualTo("Огонь гаснет"));
        }
    }
}
