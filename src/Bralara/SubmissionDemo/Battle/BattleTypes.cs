/*
 * Plain data types for a battle: combatants on the ally or enemy side, weapons, and the events
 * that one turn produces. A BattleEvent links an acting Combatant, its target and the Weapon used,
 * and records damage, a rate before and after, and a spoken line. The only logic is two derived
 * properties, HasHp and AttributeLabel.
 */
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
        PlayerAttack,
        AllyAttack,
        EnemyAttack,
        Honne,
        Conversion,
        Strike
    }

    /// <summary>戦闘に立つ 1 人。味方・敵のどちらの側にも置ける。</summary>
    public sealed class Combatant
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Faction Faction { get; set; }
        public bool IsProtagonist { get; set; }
        public bool IsHakobito { get; set; }
        public int Hp { get; set; }
        /// <summary>
        /// HasHp depends only on MaxHp, so a combatant with Hp 0 and MaxHp 30 still reports true,
        /// while MaxHp 0 reports false.
        /// </summary>
        public int MaxHp { get; set; }
        public int Sp { get; set; }
        public int MaxSp { get; set; }
        /// <summary>自動で行動するときの威力。</summary>
        public int AutoPower { get; set; }
        /// <summary>仲間化率（%）。</summary>
        public int Rate { get; set; }

        /// <summary>
        /// Only a combatant with a maximum HP shows an HP bar.
        /// </summary>
        public bool HasHp => MaxHp > 0;
    }

    /// <summary>武器 1 つ。</summary>
    public sealed class Weapon
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public WeaponAttribute Attribute { get; set; }
        public int Power { get; set; }
        public int SpCost { get; set; }

        /// <summary>属性の箱に書く文字。</summary>
        public string AttributeLabel => Attribute == WeaponAttribute.Water ? "水" : "";
    }

    /// <summary>1 ターンの中で起きた出来事 1 つ。</summary>
    public sealed class BattleEvent
    {
        public BattleEventKind Kind { get; set; }
        public Combatant Actor { get; set; }
        public Combatant Target { get; set; }
        public Weapon Weapon { get; set; }
        public int Damage { get; set; }
        /// <summary>
        /// RateBefore and RateAfter hold both ends of a change, for example 20 and 35, so the event
        /// records the size of the shift.
        /// </summary>
        public int RateBefore { get; set; }
        public int RateAfter { get; set; }
        /// <summary>本音・敵化のときの台詞。</summary>
        public string Line { get; set; }
    }
}
