/*
 * Plays the axe through the player's typed commands. A swing across a trunk takes a hit off the
 * tree's count, and felling the tree drops a dry log; the tree regrows within seconds. The
 * upgrades refuse to unlock outside a live night or out of order. An unlocked upgrade comes back
 * after a restart, but not in training.
 */
using NUnit.Framework;
using UnityEngine;
using ElraNix.Fuel;
using ElraNix.Tools;

namespace ElraNix.Tests
{
    public sealed class AxeTests : NightPlayTest
    {
        /// <summary>
        /// First match of the type, inactive objects included; with none in the scene, First
        /// throws.
        /// </summary>
        static AxeProgression Axe => Find<AxeProgression>();
        static ChoppableTree Tree(int n) => Named<ChoppableTree>("Tree " + n);

        [Test] public void TheAxeSwungThroughATrunkCountsHitsDownAndFellsTheTreeForADryLog()
        {
            BeginNight();
            // Grabs the grip and presses, brings the blade left of the trunk over half a second
            // and lets it settle, then sweeps right across in 0.4 s. A tree starts at three hits
            // (see the regrown check below), so one hit leaves 2.
            Play("point Axe grip", "down", "mouse 828 827 0.5", "wait 0.6", "mouse 1092 827 0.4", "wait 0.1");
            Assert.That(Shown("Tool hint"), Is.EqualTo("Попадание · осталось ударов: 2"));
            // Sounds clears what was printed, so the next call returns only the sounds of this
            // chop.
            Play("up"); Sounds(); Chop("Tree 2");
            Assert.That(Tree(2).Phase, Is.Not.EqualTo(TreePhase.Standing));
            Assert.That(Sounds(), Is.SupersetOf(new[] { "AxeHit", "TreeFall", "Delivery" }));
            Assert.That(Loose(FuelKind.DryLog), Is.Not.Null, "a dry log on the belt");
            Wait(3);
            Assert.That(Tree(2).Phase, Is.EqualTo(TreePhase.Standing), "regrown");
            Assert.That(Tree(2).HitsLeft, Is.EqualTo(3));
        }

        [Test] public void AxeUnlocksAreRefusedOutsideALiveNightAndTheEmberOneNeedsTheTreeFirst()
        {
            Assert.That(Axe.UnlockTreeUpgrade(), Is.False, "at the home menu the run is paused");
            BeginNight();
            Run.SetTraining(true);
            Assert.That(Axe.UnlockTreeUpgrade(), Is.False, "training");
            Run.SetTraining(false); Run.SetPaused(true);
            Assert.That(Axe.UnlockTreeUpgrade(), Is.False, "paused");
            Run.SetPaused(false);
            Assert.That(Axe.UnlockEmberUpgrade(), Is.False, "ember before tree");
            Fire.AddHeat(-100);
            Assert.That(Axe.UnlockTreeUpgrade(), Is.False, "the night is lost");
            Assert.That(Axe.Level, Is.EqualTo(1));
            // Both keys are read with 0 as default, so a zero sum means no refused unlock was
            // saved.
            Assert.That(PlayerPrefs.GetInt(AxeProgression.TreeKey, 0) + PlayerPrefs.GetInt(AxeProgression.EmberKey, 0), Is.Zero);
        }

        [Test] public void TheEmberUpgradeAfterTheTreeGivesOneHitTreesAndIsKeptAcrossStarts()
        {
            BeginNight();
            // The && requires the first call to succeed and the second to fail, so the same
            // upgrade unlocks only once.
            Assert.That(Axe.UnlockTreeUpgrade() && !Axe.UnlockTreeUpgrade(), Is.True, "once only");
            Assert.That(Axe.UnlockEmberUpgrade(), Is.True);
            Assert.That(Tree(3).HitsLeft, Is.EqualTo(1));
            // Restart keeps PlayerPrefs, so the level comes back as 3: level 1 plus the two
            // upgrades.
            Restart(); Play("click Играть");
            Assert.That(Axe.Level, Is.EqualTo(3));
            Assert.That(Tree(3).HitsLeft, Is.EqualTo(1));
            // A tenth of a second of frames lets the trees take the hit count of the level that
            // training uses.
            Run.SetTraining(true); Wait(.1f);
            Assert.That(Tree(3).HitsLeft, Is.EqualTo(3), "training shows level I");
        }
    }
}
