namespace Bralara.SubmissionDemo.Battle
{
    public enum Faction
    {
        Ally,
        Enemy
    }

    /// <summary>戦闘イベントの種類。</summary>
    public enum BattleEventKind
    {
        /// <summary>
        /// Player, ally and enemy attacks are kept as separate kinds.
        /// </summary>
        PlayerAttack,
        AllyAttack,
        EnemyAttack,
        Honne,
        Conversion,
        Strike
    }
}
