/*
 * Tests for BaseCamp's sleep, defeat penalty and food-zero departures. Each test builds a fresh
 * GameState and EconomyConfig, calls one static BaseCamp method, and checks the time, food, HP,
 * status and party changes that result. The departure test calls CheckDeparture several times
 * against the same state, so each call sees the status changes made by the call before it.
 */
using System.Collections.Generic;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class BaseCampTests
    {
        [Fact]
        public void Sleep_TakesFiveHoursDecaysFoodAndFillsHp()
        {
            var state = new GameState { PlayerHp = 7, FoodGauge = 1f };
            state.Time.MinuteOfDay = 600;

            // With foodHalfNotchHours at 5, the five-hour sleep costs exactly half a notch: 600 +
            // 300 = 900 minutes, and food 1 − 0.5 = 0.5. HP is expected at 100 even though only
            // PlayerHp was set.
            BaseCamp.Sleep(state, new EconomyConfig { foodHalfNotchHours = 5f });

            Assert.Equal(900f, state.Time.MinuteOfDay);
            Assert.Equal(0.5f, state.FoodGauge, 4);
            Assert.Equal(100, state.PlayerHp);
        }

        [Theory]
        [InlineData(101, 50)]
        [InlineData(1, 1)]
        public void ApplyDefeatPenalty_TakesSixHoursAndLeavesHalfHp(int maxHp, int hp)
        {
            var state = new GameState { PlayerMaxHp = maxHp, PlayerHp = 0 };
            state.Time.MinuteOfDay = 600;

            // Six hours at foodHalfNotchHours 6 is one half notch, so time goes 600 → 960.
            // FoodGauge is never set here, so 4.5 is half a notch below the state's starting
            // value. A max HP of 101 halves down to 50, while a max of 1 would halve to 0 but is
            // expected to stay at 1.
            BaseCamp.ApplyDefeatPenalty(state, new EconomyConfig { foodHalfNotchHours = 6f });

            Assert.Equal(960f, state.Time.MinuteOfDay);
            Assert.Equal(4.5f, state.FoodGauge, 4);
            Assert.Equal(hp, state.PlayerHp);
        }

        [Fact]
        public void CheckDeparture_OnlyAtFoodZero_AdultsFirst_HeroNever()
        {
            var data = new DataStore();
            data.Characters["kid"] = new CharacterDef { id = "kid" };
            data.Characters["adult"] = new CharacterDef { id = "adult", isAdult = true };
            var state = new GameState { FoodGauge = 0.01f };
            state.TrySetStatus("kid", CharacterStatus.Rescued);
            state.TrySetStatus("adult", CharacterStatus.Rescued);
            state.Party.Add("guest");
            var asked = new List<int>();
            // Records every bound the method asks for and always returns 0, so the first candidate
            // in whatever pool is offered gets picked.
            int Rng(int n) { asked.Add(n); return 0; }

            // A food gauge of 0.01 is still above zero, so nobody leaves and no roll is drawn.
            Assert.Null(BaseCamp.CheckDeparture(state, data, Rng));

            state.FoodGauge = 0f;
            // The adult is chosen before the kid even though the kid was rescued first, and the
            // chosen character is marked Departed.
            Assert.Equal("adult", BaseCamp.CheckDeparture(state, data, Rng));
            Assert.Equal(CharacterStatus.Departed, state.GetStatus("adult"));
            Assert.Equal("kid", BaseCamp.CheckDeparture(state, data, Rng));
            Assert.Null(BaseCamp.CheckDeparture(state, data, Rng));
            // The hero and "guest" are never candidates, so the party keeps them after both
            // rescued characters have left.
            Assert.Equal(new[] { "hero", "guest" }, state.Party);
            // Only the two calls that removed someone drew a roll, each over a pool of one. The
            // null results asked for nothing.
            Assert.Equal(new[] { 1, 1 }, asked);
        }
    }
}
