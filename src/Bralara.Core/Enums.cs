namespace Bralara.Core
{
    /// <summary>日誌上イベントの解放判定。仕様 §17.1</summary>
    public enum Eligibility { Eligible, ConditionNotMet, ProbabilityFailed }

    /// <summary>キャラクターの状態。仕様 §18.2</summary>
    public enum CharacterStatus
    {
        /// <summary>
        /// Statuses are saved by name, so renaming a member breaks loading of older saves.
        /// </summary>
        NotAppeared,   // 未登場
        Appeared,      // 登場
        Rescued,       // 救出済み
        Hakobito,      // 運び人
        Departed,      // 出発済み
    }

    /// <summary>時間フェーズ。フェーズごとに経過速度が違う。仕様 §7.3</summary>
    public enum TimePhase { Field, Indoor, Battle, Paused }

    /// <summary>
    /// Outcome of a battle; Fled is distinct from Lose.
    /// </summary>
    public enum BattleOutcome { Win, Lose, Fled }
}
