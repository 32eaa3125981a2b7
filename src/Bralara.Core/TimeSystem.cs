/*
 * Keeps a game clock that turns real seconds into in-game minutes at a rate set by the phase, and
 * takes one off the remaining days at each midnight rollover. Tick, Sleep and direct callers all
 * go through Advance, which keeps MinuteOfDay within a single day.
 */
using System;

namespace Bralara.Core
{
    /// <summary>ゲーム内時間。野外と屋内では速さが違う。仕様 §7.3</summary>
    public class TimeSystem
    {
        public const float FieldMinutesPerRealSecond = 6f;
        public const float IndoorMinutesPerRealSecond = 0.5f;
        public const int TotalMinutesInDay = 24 * 60;
        public const int NightStartMinute = 18 * 60;   // 18:00
        public const int NightEndMinute = 6 * 60;

        public TimePhase Phase;
        public int DaysRemaining = 10;
        public float MinuteOfDay = 18 * 60;
        public float TotalMinutes;

        /// <summary>
        /// Night wraps past midnight, so 18:00 through 05:59 counts and 06:00 does not.
        /// </summary>
        public bool IsNight => MinuteOfDay >= NightStartMinute || MinuteOfDay < NightEndMinute;
        public int Hour => (int)MinuteOfDay / 60;
        public int Minute => (int)MinuteOfDay % 60;

        /// <summary>戦闘・停止中以外で時を進める。実際に進めた分数を返す。</summary>
        public float Tick(float deltaSeconds) {
            if (Phase is TimePhase.Battle or TimePhase.Paused) return 0f;
            float rate = Phase == TimePhase.Field ? FieldMinutesPerRealSecond
                                                  : IndoorMinutesPerRealSecond;
            // For example, 10 real seconds give 60 minutes in Field and 5 indoors.
            float minutes = rate * deltaSeconds;
            Advance(minutes);
            return minutes;
        }

        /// <summary>休憩：時を5時間進める。</summary>
        public void Sleep() => Advance(5 * 60);

        public void Advance(float minutes) {
            MinuteOfDay += minutes;
            TotalMinutes += minutes;
            // The loop handles jumps longer than a day; for example, 23:00 (1380) plus 300 minutes
            // gives 240 (04:00) with one day fewer remaining.
            while (MinuteOfDay >= TotalMinutesInDay) { MinuteOfDay -= TotalMinutesInDay; DaysRemaining--; }
        }

        /// <summary>残り日数 day の時刻 minuteOfDay（分）を現在時刻が過ぎたか。</summary>
        public bool IsPastDeadline(int day, int minuteOfDay) {
            // Fewer days remaining means a later time, so days are compared first and the minute
            // only settles ties.
            if (DaysRemaining < day) return true;
            if (DaysRemaining > day) return false;
            return MinuteOfDay >= minuteOfDay;
        }

        public static int ParseHhmm(string hhmm) {
            var p = hhmm.Split(':');
            // For example, "07:30" gives 450, and a string without a colon throws.
            return int.Parse(p[0]) * 60 + int.Parse(p[1]);
        }
    }
}
