/*
 * Checks that a freshly started game shows its home menu text and has no clock yet.
 */
using NUnit.Framework;

namespace ElraNix.Tests
{
    public sealed class StartTests : CampTest
    {
        [Test] public void TheGameStartsAtItsHomeMenu()
        {
            Assert.That(Shown("Subtitle"), Is.EqualTo("Сохрани огонь до рассвета"));
            // Comparing a single array checks the three button labels and their order in one
            // assertion.
            Assert.That(new[] { Shown("Play label"), Shown("Settings label"), Shown("Exit label") }, Is.EqualTo(new[] { "Играть", "Настройки", "Выход" }));
            Assert.That(Shown("Clock"), Is.Null, "the HUD waits behind the menu");
        }
    }
}
