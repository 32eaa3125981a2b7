/*
 * Tests for EventEngine: eligibility from day range, time of day, flags and probability, Apply's
 * effects and one-shot consumption, food decay, and character deadlines. Check takes a roll
 * function, and NoRoll throws if it is called, so tests that pass NoRoll also prove that no roll
 * was drawn.
 */
using System;
using System.Collections.Generic;
using Bralara.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bralara.Tests.Core
{
    public class EventEngineTests
    {
        /// <summary>
        /// Throws if called, so any test passing it fails if the engine draws a roll.
        /// </summary>
        static readonly Func<int, int> NoRoll = _ => throw new InvalidOperationException("roll spent");

        /// <summary>
        /// Builds an event with id "ev", using empty conditions and effects unless others are
        /// given.
        /// </summary>
        static EventDef Ev(EventConditions c = null, EventEffects e = null) =>
            new EventDef { id = "ev", conditions = c ?? new EventConditions(), effects = e ?? new EventEffects() };

        /// <summary>
        /// dayRange is compared with DaysRemaining, and both bounds are inclusive: with a range of
        /// 3..5, both 3 and 5 pass. A null bound leaves that side open.
        /// </summary>
        [Theory]
        [InlineData(3, 3, 5, true)]
        [InlineData(5, 3, 5, true)]
        [InlineData(2, 3, 5, false)]
        [InlineData(6, 3, 5, false)]
        [InlineData(99, 3, null, true)]
        [InlineData(0, null, 5, true)]
        public void Check_DayRangeIsInclusiveOnDaysRemaining(int remaining, int? min, int? max, bool eligible)
        {
            var state = new GameState();
            state.Time.DaysRemaining = remaining;
            var ev = Ev(new EventConditions { dayRange = new DayRange { min = min, max = max } });

            Assert.Equal(eligible, EventEngine.IsEligible(ev, state));
        }

        /// <summary>
        /// The from/to window includes its start and excludes its end: 08:00–10:00 accepts minute
        /// 480 but rejects 600. When from is later than to, the window wraps past midnight:
        /// 23:00–01:59 accepts 1380 and 118 but rejects 119 and 1379.
        /// </summary>
        [Theory]
        [InlineData("\"day\"", 720, true)]
        [InlineData("\"day\"", 1080, false)]
        [InlineData("\"night\"", 359, true)]
        [InlineData("\"night\"", 360, false)]
        [InlineData("\"dusk\"", 720, true)]
        [InlineData("null", 720, true)]
        [InlineData("{\"from\":\"08:00\",\"to\":\"10:00\"}", 480, true)]
        [InlineData("{\"from\":\"08:00\",\"to\":\"10:00\"}", 600, false)]
        [InlineData("{\"from\":\"08:00\",\"to\":\"10:00\"}", 479, false)]
        [InlineData("{\"from\":\"23:00\",\"to\":\"01:59\"}", 1380, true)]
        [InlineData("{\"from\":\"23:00\",\"to\":\"01:59\"}", 118, true)]
        [InlineData("{\"from\":\"23:00\",\"to\":\"01:59\"}", 119, false)]
        [InlineData("{\"from\":\"23:00\",\"to\":\"01:59\"}", 1379, false)]
        public void Check_TimeOfDay(string json, int minute, bool eligible)
        {
            var state = new GameState();
            state.Time.MinuteOfDay = minute;
            var ev = Ev(new EventConditions { timeOfDay = JToken.Parse(json) });

            Assert.Equal(eligible, EventEngine.IsEligible(ev, state));
        }

        [Fact]
        public void Check_MissingFlagFailsBeforeTheRollIsSpent()
        {
            var state = new GameState();
            var ev = Ev(new EventConditions { requiredFlags = new List<string> { "a", "b" }, probability = 30 });
            state.Flags.Add("a");

            // Flag "b" is missing, and the result is ConditionNotMet while NoRoll is never called,
            // so flags are checked before the probability roll.
            Assert.Equal(Eligibility.ConditionNotMet, EventEngine.Check(ev, state, NoRoll));

            state.Flags.Add("b");
            Assert.Equal(Eligibility.Eligible, EventEngine.Check(ev, state, _ => 29));
        }

        [Fact]
        public void Check_FailedRollIsNotConsumedAndIsEligibleSkipsTheRoll()
        {
            var state = new GameState();
            var ev = Ev(new EventConditions { probability = 30 });
            int asked = 0;

            // The roll is asked for a bound of 100. Returning 30 against probability 30 fails, and
            // 29 passes, so a pass needs a roll below the probability. A failed roll leaves
            // ConsumedMarks unchanged, and IsEligible ignores probability.
            Assert.Equal(Eligibility.ProbabilityFailed, EventEngine.Check(ev, state, n => { asked = n; return 30; }));
            Assert.Equal(100, asked);
            Assert.Empty(state.ConsumedMarks);
            Assert.True(EventEngine.IsEligible(ev, state));
            Assert.Equal(Eligibility.Eligible, EventEngine.Check(ev, state, _ => 29));
        }

        [Fact]
        public void Apply_ConsumesEvenABareEventSoItNeverFiresAgain()
        {
            var state = new GameState();
            var ev = new EventDef { id = "bare", conditions = null, effects = null };

            // Null conditions and null effects are eligible with no roll. Apply returns no battle
            // but still consumes the event, so the next Check reports ConditionNotMet.
            Assert.Equal(Eligibility.Eligible, EventEngine.Check(ev, state, NoRoll));
            Assert.Null(EventEngine.Apply(ev, state));
            Assert.Equal(Eligibility.ConditionNotMet, EventEngine.Check(ev, state, NoRoll));
        }

        [Fact]
        public void Apply_GivesEveryEffectAndReturnsTheBattle()
        {
            var state = new GameState { FoodGauge = 2f };
            state.Items["potion"] = 1;
            var ev = Ev(e: new EventEffects
            {
                setFlags = new List<string> { "met_maria" },
                recruit = "maria",
                hakobito = "ralph",
                items = new List<ItemGrant> { new ItemGrant { id = "potion", count = 2 }, new ItemGrant { id = "key" } },
                food = 1.5f,
                battle = "grp_wolves",
            });

            // Apply returns the battle group id. recruit makes maria Rescued and adds her to the
            // party, and item counts add to what is held (1 + 2 = 3). The key grant has no count,
            // so it gives 1.
            Assert.Equal("grp_wolves", EventEngine.Apply(ev, state));

            Assert.Contains("ev", state.ConsumedMarks);
            Assert.Contains("met_maria", state.Flags);
            Assert.Equal(CharacterStatus.Rescued, state.GetStatus("maria"));
            Assert.Equal(new[] { "hero", "maria" }, state.Party);
            Assert.Equal(CharacterStatus.Hakobito, state.GetStatus("ralph"));
            Assert.Equal(3, state.Items["potion"]);
            Assert.Equal(1, state.Items["key"]);
            Assert.Equal(3.5f, state.FoodGauge);
        }

        [Theory]
        [InlineData(4.5f, 2f, 5f)]
        [InlineData(1f, -3f, 0f)]
        public void Apply_ClampsFoodAndReturnsNoBattle(float start, float food, float expected)
        {
            var state = new GameState { FoodGauge = start };

            // Food is clamped: 4.5 + 2 caps at 5, and 1 − 3 floors at 0. An empty battle string
            // returns null.
            Assert.Null(EventEngine.Apply(Ev(e: new EventEffects { food = food, battle = "" }), state));
            Assert.Equal(expected, state.FoodGauge);
        }

        /// <summary>
        /// With the default config, a party of one over 720 minutes ends at 4.5. A party of three
        /// over 300 minutes ends at 4.6875, and a party of four over a very long time bottoms out
        /// at 0.
        /// </summary>
        [Theory]
        [InlineData(1, 720f, 4.5f)]
        [InlineData(3, 300f, 4.6875f)]
        [InlineData(4, 100000f, 0f)]
        public void ApplyFoodDecay_ScalesWithPartySize(int partySize, float minutes, float expected)
        {
            var state = new GameState();
            // The loop starts at 1 because the party already holds the hero.
            for (int i = 1; i < partySize; i++) state.Party.Add("m" + i);

            EventEngine.ApplyFoodDecay(state, new EconomyConfig(), minutes);

            Assert.Equal(expected, state.FoodGauge, 4);
        }

        [Fact]
        public void CheckDeadline_PastTheDeadlineMakesHakobitoAndReturnsTheName()
        {
            var state = new GameState();
            state.Characters["maria"] = CharacterStatus.Appeared;
            state.Time.DaysRemaining = 3;
            // A deadline of day 3 at 12:00 means DaysRemaining 3 and minute 720, so minute 719 is
            // still in time.
            state.Time.MinuteOfDay = 719;
            var ch = new CharacterDef { id = "maria", name = "Maria", deadline = new Deadline { day = 3, time = "12:00" } };

            Assert.Null(EventEngine.CheckDeadline(ch, state));
            Assert.Equal(CharacterStatus.Appeared, state.GetStatus("maria"));

            state.Time.Advance(1);
            // One more minute reaches 720 and the deadline is hit: maria becomes Hakobito, and the
            // display name is returned rather than the id.
            Assert.Equal("Maria", EventEngine.CheckDeadline(ch, state));
            Assert.Equal(CharacterStatus.Hakobito, state.GetStatus("maria"));
            // A character with no deadline never expires.
            Assert.Null(EventEngine.CheckDeadline(new CharacterDef { id = "x", name = "X" }, state));
        }

        [Theory]
        [InlineData(CharacterStatus.Rescued)]
        [InlineData(CharacterStatus.Hakobito)]
        [InlineData(CharacterStatus.Departed)]
        public void CheckDeadline_RescuedHakobitoAndDepartedNeverExpire(CharacterStatus status)
        {
            // Even with DaysRemaining at 0, these statuses stay as they are and no name is
            // returned.
            var state = new GameState();
            state.Characters["maria"] = status;
            state.Time.DaysRemaining = 0;
            var ch = new CharacterDef { id = "maria", name = "Maria", deadline = new Deadline { day = 3, time = "12:00" } };

            Assert.Null(EventEngine.CheckDeadline(ch, state));
            Assert.Equal(status, state.GetStatus("maria"));
        }
    }
}
