/*
 * Checks the TimeSystem clock: ticking at a rate set by the phase, wrapping minutes into days,
 * sleeping, comparing against a deadline, and parsing HH:MM text. Every test builds its own
 * TimeSystem, so the tests share no state.
 */
using System;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class TimeSystemTests
    {
        [Theory]
        [InlineData(TimePhase.Field, 60f)]
        [InlineData(TimePhase.Indoor, 5f)]
        [InlineData(TimePhase.Battle, 0f)]
        [InlineData(TimePhase.Paused, 0f)]
        public void Tick_RunsAtThePhaseRate(TimePhase phase, float minutes)
        {
            // A tick of 10 must give 60 minutes in Field (6 per unit) and 5 in Indoor (0.5 per
            // unit). Battle and Paused must hold the clock.
            var time = new TimeSystem { Phase = phase, MinuteOfDay = 600 };

            Assert.Equal(minutes, time.Tick(10f));
            Assert.Equal(600 + minutes, time.MinuteOfDay);
            Assert.Equal(minutes, time.TotalMinutes);
        }

        [Fact]
        public void Advance_WrapsAcrossSeveralDays()
        {
            var time = new TimeSystem();

            // From the default start, 2000 minutes must land on minute 200 with 8 days left. This
            // fits a start of 1080 (18:00) with 10 days: 1080 + 2000 = 3080, which crosses
            // midnight twice, and 3080 − 2 × 1440 = 200.
            time.Advance(2000);

            Assert.Equal(200f, time.MinuteOfDay);
            Assert.Equal(8, time.DaysRemaining);
            Assert.Equal(2000f, time.TotalMinutes);
        }

        [Fact]
        public void Sleep_TakesFiveHoursIntoTheNextDay()
        {
            var time = new TimeSystem { MinuteOfDay = 22 * 60 };

            // From 22:00 (1320), five hours is 300 minutes, reaching 1620. That wraps to 180
            // (03:00) and uses one day, so 10 days becomes 9.
            time.Sleep();

            Assert.Equal(180f, time.MinuteOfDay);
            Assert.Equal(9, time.DaysRemaining);
            Assert.Equal(300f, time.TotalMinutes);
        }

        [Theory]
        [InlineData(2, 0, true)]
        [InlineData(4, 1439, false)]
        [InlineData(3, 720, true)]
        [InlineData(3, 719, false)]
        public void IsPastDeadline_ComparesDayThenMinute(int daysRemaining, int minute, bool past)
        {
            // The deadline (3, 720) means noon with 3 days left. Fewer days left is past and more
            // is not. On the same day, minute 720 already counts as past but 719 does not.
            var time = new TimeSystem { DaysRemaining = daysRemaining, MinuteOfDay = minute };

            Assert.Equal(past, time.IsPastDeadline(3, 720));
        }

        [Theory]
        [InlineData("07:30", 450)]
        [InlineData("0:05", 5)]
        [InlineData("24:00", 1440)]
        public void ParseHhmm_GivesMinutes(string text, int minutes)
        {
            // Hours are not capped at 23, so 24:00 gives 1440, and a one-digit hour is accepted.
            Assert.Equal(minutes, TimeSystem.ParseHhmm(text));
        }

        [Theory]
        [InlineData("0730")]
        [InlineData("ab:cd")]
        public void ParseHhmm_ThrowsOnBadText(string text)
        {
            // Text without a colon, or with non-digits, must throw; any exception type passes.
            Assert.ThrowsAny<Exception>(() => TimeSystem.ParseHhmm(text));
        }
    }
}
