/*
 * Decides whether an event from the data can fire, applies its effects, and works out the
 * time-based rules that act on GameState. Check tests conditions in a fixed order: consumed mark,
 * days remaining, time of day, flags, and the probability roll last, so rng is only called once
 * everything else has passed. Apply marks the event consumed and then changes flags, character
 * statuses, items and food. It returns the battle group id for the caller to start. ApplyFoodDecay
 * and CheckDeadline are called by the time-advancing code, such as BaseCamp.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Bralara.Core
{
    /// <summary>
    /// イベント条件判定と効果適用。Unityオブジェクト非依存の純C#で、
    /// ランダム性は外部注入(呼び出し側のラムダで吸収、決定論テスト容易にする)。
    /// </summary>
    public static class EventEngine
    {
        /// <summary>充足条件に達していてかつ消費済みでないイベントのみ実行候補。</summary>
        public static bool IsEligible(EventDef ev, GameState state)
        {
            // Passing a null rng skips the probability roll, so an event with a probability can
            // still count as eligible here.
            return Check(ev, state, null) == Eligibility.Eligible;
        }

        /// <summary>
        /// 条件判定。rng 指定時は probability による確率抽選も行い、外れたら ProbabilityFailed を返す
        /// (ConsumedMarks へは記録しないため再抽選可能)。
        /// </summary>
        public static Eligibility Check(EventDef ev, GameState state, Func<int, int> rng)
        {
            // Once Apply has run for an event, the event is never eligible again.
            if (state.ConsumedMarks.Contains(ev.id))
            {
                return Eligibility.ConditionNotMet;
            }

            EventConditions c = ev.conditions;
            if (c == null)
            {
                return Eligibility.Eligible;
            }

            if (c.dayRange != null)
            {
                // With min 3 and max 5, the event is eligible only while 3, 4 or 5 days remain.
                int remaining = state.Time.DaysRemaining;
                if (c.dayRange.min.HasValue && remaining < c.dayRange.min.Value)
                {
                    return Eligibility.ConditionNotMet;
                }
                if (c.dayRange.max.HasValue && remaining > c.dayRange.max.Value)
                {
                    return Eligibility.ConditionNotMet;
                }
            }

            // A JSON null is treated the same as a missing condition.
            if (c.timeOfDay != null && c.timeOfDay.Type != JTokenType.Null && !MatchesTimeOfDay(c.timeOfDay, state.Time))
            {
                return Eligibility.ConditionNotMet;
            }

            if (c.requiredFlags != null)
            {
                foreach (string flag in c.requiredFlags)
                {
                    // Every listed flag must be set. An empty list passes.
                    if (!state.Flags.Contains(flag))
                    {
                        return Eligibility.ConditionNotMet;
                    }
                }
            }

            // rng(100) is expected to return 0–99. With probability 30, rolls 0–29 pass and 30–99
            // return ProbabilityFailed. Nothing is recorded, so a later check rolls again.
            if (rng != null && c.probability.HasValue && c.probability.Value < 100 && rng(100) >= c.probability.Value)
            {
                return Eligibility.ProbabilityFailed;
            }

            return Eligibility.Eligible;
        }

        private static bool MatchesTimeOfDay(JToken tod, TimeSystem time)
        {
            if (tod.Type == JTokenType.String)
            {
                string name = tod.Value<string>();
                if (name == "day")
                {
                    return !time.IsNight;
                }
                if (name == "night")
                {
                    return time.IsNight;
                }
                // A string other than "day" or "night" does not restrict the time.
                return true;
            }
            if (tod.Type == JTokenType.Object)
            {
                int from = TimeSystem.ParseHhmm(tod["from"].Value<string>());
                int to = TimeSystem.ParseHhmm(tod["to"].Value<string>());
                // Fractional minutes are truncated before the comparison.
                int minute = (int)time.MinuteOfDay;
                if (from <= to)
                {
                    // The window includes from but not to. With from 540 and to 600, minute 599
                    // matches and minute 600 does not.
                    return minute >= from && minute < to;
                }
                // 日跨ぎ(例: 24:00-01:59)。
                return minute >= from || minute < to;
            }
            // Token types other than a string or an object do not restrict the time.
            return true;
        }

        /// <summary>
        /// 効果処理。戦闘ありなら battleで指定された敵グループIDを返す
        /// (シーン遷移は呼び出し側で処理)。
        /// </summary>
        public static string Apply(EventDef ev, GameState state)
        {
            // The event is marked consumed before anything else, even when it has no effects, so
            // it cannot fire twice.
            state.ConsumedMarks.Add(ev.id);
            EventEffects e = ev.effects;
            if (e == null)
            {
                return null;
            }

            if (e.setFlags != null)
            {
                foreach (string flag in e.setFlags)
                {
                    state.Flags.Add(flag);
                }
            }

            if (!string.IsNullOrEmpty(e.recruit))
            {
                // A status change that TrySetStatus refuses, such as recruiting someone who is
                // Hakobito, is ignored without an error. A successful recruit also adds the
                // character to Party.
                state.TrySetStatus(e.recruit, CharacterStatus.Rescued);
            }

            if (!string.IsNullOrEmpty(e.hakobito))
            {
                state.TrySetStatus(e.hakobito, CharacterStatus.Hakobito);
            }

            if (e.items != null)
            {
                foreach (ItemGrant grant in e.items)
                {
                    // A grant with a negative count takes items away. If the total reaches 0 or
                    // less, the item is removed.
                    state.AddItem(grant.id, grant.count);
                }
            }

            if (e.food != 0f)
            {
                state.FoodGauge = Math.Clamp(state.FoodGauge + e.food, 0f, GameState.FoodMax);
            }

            // timeCost はここでは時刻を進めない。

            return string.IsNullOrEmpty(e.battle) ? null : e.battle;
        }

        /// <summary>
        /// 食料ゲージ減少: (1 + foodCoefficientPerMember × (パーティ人数 − 1)) × 0.5／(foodHalfNotchHours × 60) × 経過分、
        /// 0〜5 にクランプ。
        /// </summary>
        public static void ApplyFoodDecay(GameState state, EconomyConfig eco, float gameMinutes)
        {
            // A party of four with the default values gives a coefficient of 1.75. With a 12-hour
            // half notch, 60 minutes costs 0.5/720 × 1.75 × 60 ≈ 0.073.
            float coefficient = 1f + eco.foodCoefficientPerMember * (state.Party.Count - 1);
            float notchPerMinute = 0.5f / (eco.foodHalfNotchHours * 60f);
            state.FoodGauge = Math.Clamp(state.FoodGauge - notchPerMinute * coefficient * gameMinutes, 0f, GameState.FoodMax);
        }

        /// <summary>
        /// 期限切れ判定。救出済み・Hakobito 以外のキャラが期限を過ぎていたら Hakobito 化し、
        /// その名前を返す(該当なしなら null)。
        /// </summary>
        public static string CheckDeadline(CharacterDef ch, GameState state)
        {
            if (ch.deadline == null)
            {
                return null;
            }

            // A character with no status entry counts as NotAppeared, so that character can still
            // expire.
            CharacterStatus status = state.GetStatus(ch.id);
            // Characters already Rescued, Hakobito or Departed cannot expire again.
            if (status == CharacterStatus.Rescued || status == CharacterStatus.Hakobito || status == CharacterStatus.Departed)
            {
                return null;
            }

            if (!state.Time.IsPastDeadline(ch.deadline.day, TimeSystem.ParseHhmm(ch.deadline.time)))
            {
                return null;
            }

            // Returns the display name, not the id, so the caller can show it in a message.
            state.TrySetStatus(ch.id, CharacterStatus.Hakobito);
            return ch.name;
        }
    }
}
