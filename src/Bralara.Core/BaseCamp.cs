/*
 * Handles the three base-camp outcomes: sleeping, the penalty for a defeat, and a companion
 * leaving when food runs out. Sleep and ApplyDefeatPenalty both advance the clock by a fixed
 * number of minutes and then charge food decay for that same span through
 * EventEngine.ApplyFoodDecay. They differ only in how they restore HP. CheckDeparture reads the
 * food gauge and the party, then changes one character's status through GameState.TrySetStatus,
 * which also takes that character out of Party.
 */
using System;
using System.Linq;

namespace Bralara.Core
{
    /// <summary>ベースキャンプ: 就寝 / 敗北ペナルティ / 自然脱落。</summary>
    public static class BaseCamp
    {
        public const float SleepHours = 5f;
        public const float DefeatPenaltyHours = 6f;

        public static void Sleep(GameState state, EconomyConfig eco)
        {
            // Hours are converted to minutes because both Time.Advance and the food decay take
            // minutes. With default economy values and a party of three, 300 minutes costs 0.3125
            // of the 0–5 gauge.
            float m = SleepHours * 60f;
            state.Time.Advance(m);
            EventEngine.ApplyFoodDecay(state, eco, m);
            // The decay is charged first, and HP is then refilled to the maximum.
            state.PlayerHp = state.PlayerMaxHp;
        }

        public static void ApplyDefeatPenalty(GameState state, EconomyConfig eco)
        {
            float m = DefeatPenaltyHours * 60f;
            state.Time.Advance(m);
            EventEngine.ApplyFoodDecay(state, eco, m);
            // Integer division halves max HP, so 100 gives 50. The floor of 1 keeps a max HP of 1
            // from leaving the player at 0.
            state.PlayerHp = Math.Max(1, state.PlayerMaxHp / 2);
        }

        /// <summary>
        /// 自然脱落判定。食料ゲージが0で、救出済みの同行NPCがいる場合、
        /// 大人キャラを優先してランダムに選んで脱落(Departed)させる。
        /// 戻り値は脱落したキャラID(脱落なしならnull)。
        /// </summary>
        public static string CheckDeparture(GameState state, DataStore data, Func<int, int> rng)
        {
            // The gauge is clamped to 0–5, so in practice only an exactly empty gauge reaches the
            // departure roll.
            if (state.FoodGauge > 0f)
            {
                return null;
            }
            var surviving = state.Party
                .Where(id => id != "hero" && state.GetStatus(id) == CharacterStatus.Rescued)
                .ToList();
            if (surviving.Count == 0)
            {
                return null;
            }
            // A party member with no entry in data.Characters counts as not adult, so it is only
            // picked when no known adult is present.
            var adults = surviving.Where(id => data.Characters.TryGetValue(id, out var c) && c.isAdult).ToList();
            var pool = adults.Count > 0 ? adults : surviving;
            // rng receives the pool size and must return an index from 0 to pool.Count − 1. A
            // Rescued character may become Departed, and TrySetStatus also removes them from
            // Party.
            string departing = pool[rng(pool.Count)];
            state.TrySetStatus(departing, CharacterStatus.Departed);
            return departing;
        }
    }
}
