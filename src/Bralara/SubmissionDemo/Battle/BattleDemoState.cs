/*
 * Holds the state of one battle, meaning the combatants, weapons and round count, and resolves
 * turns into lists of BattleEvent in the order they happened. The constructor builds a fixed
 * roster: Protagonist and BoyF in Allies, Enemy in Enemies, and two weapons. PlayRound is used
 * until BoyF's Rate reaches 100; at that point Convert moves BoyF into Enemies, and from then on
 * only Strike is accepted. Each of the two methods throws if it is called in the wrong phase.
 * _heard lives as long as the instance, so each threshold line can appear only once per battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 戦闘 1 つ分の状態と、1 ターンを実際に解決する処理。
    /// 画面（BattleDemoManager）にも Input にも依存しない。
    ///
    /// 解決順は題材の一次資料どおり。
    ///   プレイヤー行動 → SP足りれば仲間の自動攻撃 → 敵の攻撃 → 本音 → 100%なら敵化
    /// </summary>
    public sealed class BattleDemoState
    {
        /// <summary>
        /// These three are held directly so that PlayRound can act on them whichever list they are
        /// in.
        /// </summary>
        public Combatant Protagonist { get; }
        public Combatant BoyF { get; }
        public Combatant Enemy { get; }

        /// <summary>
        /// List membership changes only in Convert, which moves BoyF from Allies to the end of
        /// Enemies.
        /// </summary>
        public List<Combatant> Allies { get; } = new List<Combatant>();
        public List<Combatant> Enemies { get; } = new List<Combatant>();
        public List<Weapon> Weapons { get; } = new List<Weapon>();

        /// <summary>
        /// Only PlayRound increments this; Strike turns do not count as rounds.
        /// </summary>
        public int Round { get; private set; }
        /// <summary>
        /// This is derived from Faction, which Convert sets. It decides whether PlayRound or Strike
        /// is allowed.
        /// </summary>
        public bool BoyFConverted => BoyF.Faction == Faction.Enemy;

        // 本音の台詞は、閾値をまたぐたびに一度だけ出す。
        readonly HashSet<int> _heard = new HashSet<int>();

        public BattleDemoState()
        {
            // Weapon SP comes from here. With 20 SP, the protagonist can fire the water gun ten
            // times, or the katana five times.
            Protagonist = new Combatant
            {
                Id = "hero",
                Name = "主人公",
                Faction = Faction.Ally,
                IsProtagonist = true,
                Sp = 20,
                MaxSp = 20,
            };
            // BoyF pays a fixed 2 SP per automatic attack, so 20 SP covers ten rounds.
            BoyF = new Combatant
            {
                Id = "boy_f",
                Name = "少年F",
                Faction = Faction.Ally,
                AutoPower = 10,
                Sp = 20,
                MaxSp = 20,
            };
            // IsHakobito makes DamageOf reduce every non-water hit on this enemy to 1.
            Enemy = new Combatant
            {
                Id = "hakobito",
                Name = "ハコビト",
                Faction = Faction.Enemy,
                IsHakobito = true,
                Hp = 100,
                MaxHp = 100,
                AutoPower = 10,
            };

            Allies.Add(Protagonist);
            Allies.Add(BoyF);
            Enemies.Add(Enemy);

            // List order is the row order that WeaponListView shows.
            Weapons.Add(new Weapon
            {
                Id = "water_gun",
                Name = "水鉄砲",
                Attribute = WeaponAttribute.Water,
                Power = 15,
                SpCost = 2,
            });
            Weapons.Add(new Weapon
            {
                Id = "katana",
                Name = "日本刀",
                Attribute = WeaponAttribute.None,
                Power = 40,
                SpCost = 4,
            });
        }

        /// <summary>
        /// After conversion, BoyF is in Enemies and so becomes a target.
        /// </summary>
        public IEnumerable<Combatant> Targets => Enemies;

        /// <summary>
        /// Only the protagonist's SP is checked, and equality passes: 4 SP can still pay for the
        /// katana, leaving 0.
        /// </summary>
        public bool CanUse(Weapon weapon) => Protagonist.Sp >= weapon.SpCost;

        /// <summary>
        /// 与ダメージ。
        ///   ・ハコビト以外、または水属性武器 … 威力そのまま
        ///   ・ハコビトに水属性以外 … 1
        /// </summary>
        public static int DamageOf(int power, WeaponAttribute attribute,
                                   Combatant target)
        {
            // Example: the katana (40) against a Hakobito deals 1, while the water gun (15) deals
            // 15. A target that is not a Hakobito takes full power from either weapon.
            if (!target.IsHakobito || attribute == WeaponAttribute.Water)
            {
                return power;
            }
            return 1;
        }

        /// <summary>
        /// 攻略中のターン。プレイヤーが選んだ 1 発が起点。
        /// 戻り値は起きた順の出来事の並び。
        /// </summary>
        public List<BattleEvent> PlayRound(Weapon weapon, Combatant target)
        {
            // All checks run before any mutation, so a throw leaves Round, SP and HP unchanged.
            if (weapon == null || target == null) throw new ArgumentNullException();
            if (!CanUse(weapon)) throw new InvalidOperationException("SP不足");
            if (BoyFConverted)
            {
                throw new InvalidOperationException("敵化後の攻撃実行は今回の範囲外");
            }

            var events = new List<BattleEvent>();
            Round++;

            // ─ プレイヤー行動 ─
            Protagonist.Sp -= weapon.SpCost;
            // With the water gun each round, the enemy loses 15 plus BoyF's 1, which is 16 per
            // round. Conversion comes after five rounds, so the enemy is left on 100 - 80 = 20.
            int dmg = DamageOf(weapon.Power, weapon.Attribute, target);
            // Damage is clamped so HP never drops below 0.
            target.Hp = Math.Max(0, target.Hp - dmg);
            events.Add(new BattleEvent
            {
                Kind = BattleEventKind.PlayerAttack,
                Actor = Protagonist,
                Target = target,
                Weapon = weapon,
                Damage = dmg,
            });

            // ─ 少年F の行動（SP足りれば自動） ─
            if (BoyF.Sp >= 2)
            {
                // The ally attack always hits Enemy, not the player's chosen target. Its AutoPower
                // of 10 with no attribute becomes 1 against the Hakobito.
                BoyF.Sp -= 2;
                int allyDmg = DamageOf(BoyF.AutoPower, WeaponAttribute.None, Enemy);
                Enemy.Hp = Math.Max(0, Enemy.Hp - allyDmg);
                events.Add(new BattleEvent
                {
                    Kind = BattleEventKind.AllyAttack,
                    Actor = BoyF,
                    Target = Enemy,
                    Damage = allyDmg,
                });
            }

            // ─ 敵の行動（仲間化率 +20%） ─
            int before = BoyF.Rate;
            // before is captured first so the threshold loop can tell which values were crossed.
            // Rate goes 0, 20, 40, 60, 80, 100, and the clamp keeps it at 100. The event reports
            // Enemy.AutoPower as damage, but BoyF's HP is not reduced.
            BoyF.Rate = Math.Min(100, BoyF.Rate + 20);
            events.Add(new BattleEvent
            {
                Kind = BattleEventKind.EnemyAttack,
                Actor = Enemy,
                Target = BoyF,
                Damage = Enemy.AutoPower,
                RateBefore = before,
                RateAfter = BoyF.Rate,
            });

            // ─ 本音（閾値をまたいだ台詞だけ） ─
            for (int i = 0; i < BattleDemoRules.HonneThresholds.Length; i++)
            {
                // Thresholds and HonneLines share the index i, so HonneLines must have at least as
                // many entries.
                int t = BattleDemoRules.HonneThresholds[i];
                // The check fires only when this round moved Rate from below t to at least t.
                // _heard.Add returns false for a threshold already heard, which blocks repeats.
                if (before < t && BoyF.Rate >= t && _heard.Add(t))
                {
                    events.Add(new BattleEvent
                    {
                        Kind = BattleEventKind.Honne,
                        Actor = BoyF,
                        Line = BattleDemoRules.HonneLines[i],
                        RateAfter = BoyF.Rate,
                    });
                }
            }

            // ─ 100% で敵化 ─
            if (BoyF.Rate >= 100)
            {
                // The conversion event is appended last, after any honne lines from the same
                // round.
                events.Add(Convert());
            }
            return events;
        }

        /// <summary>
        /// 敵化後の主人公の一発。
        /// 少年F の行動・本音・敵の反撃は発生しない。
        /// </summary>
        public BattleEvent Strike(Weapon weapon, Combatant target)
        {
            if (weapon == null || target == null) throw new ArgumentNullException();
            // The phase check runs before the SP check, so the phase error takes priority.
            if (!BoyFConverted) throw new InvalidOperationException("敵化前は PlayRound を使う");
            if (!CanUse(weapon)) throw new InvalidOperationException("SP不足");
            // Only targets currently in Enemies are accepted, which includes BoyF after
            // conversion.
            if (!Enemies.Contains(target))
            {
                throw new InvalidOperationException("敵側にいない対象");
            }

            // Nothing else happens on this turn: no Round increment, no ally action, no Rate
            // change.
            Protagonist.Sp -= weapon.SpCost;
            int dmg = DamageOf(weapon.Power, weapon.Attribute, target);
            target.Hp = Math.Max(0, target.Hp - dmg);
            return new BattleEvent
            {
                Kind = BattleEventKind.Strike,
                Actor = Protagonist,
                Target = target,
                Weapon = weapon,
                Damage = dmg,
            };
        }

        /// <summary>
        /// IsHakobito makes DamageOf treat the converted BoyF like Enemy. His 60 HP takes four
        /// water gun shots (15 each), or sixty katana hits. Rate is left at its value.
        /// </summary>
        BattleEvent Convert()
        {
            BoyF.Faction = Faction.Enemy;
            BoyF.IsHakobito = true;
            BoyF.MaxHp = 60;
            BoyF.Hp = 60;
            Allies.Remove(BoyF);
            Enemies.Add(BoyF);
            return new BattleEvent
            {
                Kind = BattleEventKind.Conversion,
                Actor = BoyF,
                Line = string.Join("\n\n", BattleDemoRules.ConversionLines),
                RateAfter = BoyF.Rate,
            };
        }

        /// <summary>
        /// Example after two water gun rounds: sp=20-2-2=16, spF=20-4=16, rateF=40, round=2. Enemy
        /// HP is shown in the enemies list only when HasHp is true.
        /// </summary>
        public string Summary()
        {
            string allies = string.Join(",", Allies.Select(a => a.Name));
            string enemies = string.Join(",", Enemies.Select(e =>
                e.Name + (e.HasHp ? $"({e.Hp}/{e.MaxHp})" : "")));
            return $"round={Round} allies=[{allies}] " +
                   $"enemies=[{enemies}] " +
                   $"sp={Protagonist.Sp} spF={BoyF.Sp} rateF={BoyF.Rate}";
        }
    }
}
