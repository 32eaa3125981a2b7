/*
 * Tests for GameState's status transitions, the party changes they cause, and item counting.
 * TrySetStatus reports whether the change was accepted, and party membership follows the status it
 * sets.
 */
using System.Collections.Generic;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class GameStateTests
    {
        /// <summary>
        /// Hakobito and Departed cannot be left, and Rescued cannot go back to Appeared but may
        /// become Departed or Hakobito. A character can also go straight from NotAppeared to
        /// Hakobito.
        /// </summary>
        [Theory]
        [InlineData(CharacterStatus.Hakobito, CharacterStatus.Appeared, false)]
        [InlineData(CharacterStatus.Departed, CharacterStatus.Rescued, false)]
        [InlineData(CharacterStatus.Rescued, CharacterStatus.Appeared, false)]
        [InlineData(CharacterStatus.Rescued, CharacterStatus.Departed, true)]
        [InlineData(CharacterStatus.Rescued, CharacterStatus.Hakobito, true)]
        [InlineData(CharacterStatus.NotAppeared, CharacterStatus.Hakobito, true)]
        public void TrySetStatus_KeepsFinalStatusesAndLimitsRescued(CharacterStatus from, CharacterStatus to, bool ok)
        {
            var state = new GameState();
            state.Characters["a"] = from;

            Assert.Equal(ok, state.TrySetStatus("a", to));
            Assert.Equal(ok ? to : from, state.GetStatus("a"));
        }

        [Fact]
        public void TrySetStatus_RescuedJoinsOnce_HakobitoAndDepartedLeave()
        {
            var state = new GameState();
            // "a" is already in the party before being rescued, yet it must end up listed only
            // once.
            state.Party.Add("a");

            Assert.True(state.TrySetStatus("a", CharacterStatus.Rescued));
            Assert.True(state.TrySetStatus("b", CharacterStatus.Rescued));
            // Rescuing "b" a second time returns false.
            Assert.False(state.TrySetStatus("b", CharacterStatus.Rescued));
            Assert.Equal(new[] { "hero", "a", "b" }, state.Party);

            // Hakobito and Departed both remove the character from the party; the hero stays.
            state.TrySetStatus("a", CharacterStatus.Hakobito);
            state.TrySetStatus("b", CharacterStatus.Departed);
            Assert.Equal(new[] { "hero" }, state.Party);
        }

        /// <summary>
        /// An entry that reaches zero or below is removed rather than kept, so 2 − 3 gives no entry
        /// instead of −1.
        /// </summary>
        [Theory]
        [InlineData(0, 2, 2)]
        [InlineData(2, -1, 1)]
        [InlineData(2, -2, 0)]
        [InlineData(2, -3, 0)]
        public void AddItem_RemovesTheEntryAtZeroOrBelow(int start, int add, int expected)
        {
            var state = new GameState();
            if (start > 0) state.Items["potion"] = start;

            state.AddItem("potion", add);

            Assert.Equal(expected, state.Items.GetValueOrDefault("potion"));
            Assert.Equal(expected > 0, state.Items.ContainsKey("potion"));
        }
    }
}
