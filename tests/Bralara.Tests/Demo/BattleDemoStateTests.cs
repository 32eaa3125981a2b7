/*
 * Tests the battle demo's rules on BattleDemoState alone, with no scene. Each PlayRound yields the
 * player's strike, the companion's and the enemy's, in that order, and the companion's rate climbs
 * by 20. Honne lines follow until a Conversion at 100 turns the companion into a target. After
 * that, Strike is the only way to act. Refused actions must throw and leave every counter as it
 * was. DamageOf holds the Hakobito rule that only water deals full damage.
 */
using System;
using System.Linq;
using Bralara.SubmissionDemo.Battle;
using Xunit;

namespace Bralara.Tests.Demo
{
    public class BattleDemoStateTests
    {
        /// <summary>
        /// Five water rounds take the companion's rate from 0 to 100, so this returns an already
        /// converted state.
        /// </summary>
        static BattleDemoState Converted()
        {
            var state = new BattleDemoState();
            for (int i = 0; i < 5; i++) state.PlayRound(state.Weapons[0], state.Enemy);
            return state;
        }

        [Fact]
        public void PlayRound_OrdersEvents_HonneOncePerThreshold_ConvertsAt100()
        {
            var state = new BattleDemoState();
            // The event list of each round, kept per round so both the order and the per-round
            // extras can be checked. Rounds 2 to 4 end in Honne and round 5 ends in Conversion
            // instead.
            var kinds = Enumerable.Range(0, 5).Select(_ => state.PlayRound(state.Weapons[0], state.Enemy)).ToList();

            Assert.Equal(new[]
            {
                "PlayerAttack AllyAttack EnemyAttack",
                "PlayerAttack AllyAttack EnemyAttack Honne",
                "PlayerAttack AllyAttack EnemyAttack Honne",
                "PlayerAttack AllyAttack EnemyAttack Honne",
                "PlayerAttack AllyAttack EnemyAttack Conversion",
            }, kinds.Select(r => string.Join(" ", r.Select(e => e.Kind))));
            Assert.Equal(BattleDemoRules.HonneLines, kinds.SelectMany(r => r).Where(e => e.Kind == BattleEventKind.Honne).Select(e => e.Line));
            var enemyAttack = kinds[1][2];
            // The enemy's attack event in round 2 carries the rate step from 20 to 40.
            Assert.Equal((20, 40), (enemyAttack.RateBefore, enemyAttack.RateAfter));
            // Water hits the Hakobito enemy for 15, while the companion's own blow deals 1.
            Assert.Equal((15, 1), (kinds[0][0].Damage, kinds[0][1].Damage));
            // 5 rounds: water 15 and the companion's 1 each round; 2 SP each from both.
            Assert.Equal((20, 10, 10, 100), (state.Enemy.Hp, state.Protagonist.Sp, state.BoyF.Sp, state.BoyF.Rate));
            // After conversion the companion leaves the allies and joins the targets after the
            // enemy, still at his full 60 HP.
            Assert.Equal(new[] { state.Protagonist }, state.Allies);
            Assert.Equal(new[] { state.Enemy, state.BoyF }, state.Targets);
            Assert.Equal((Faction.Enemy, true, 60, 60), (state.BoyF.Faction, state.BoyF.IsHakobito, state.BoyF.Hp, state.BoyF.MaxHp));
        }

        [Fact]
        public void PlayRound_CompanionAttacksOnlyWhileHeHasSp()
        {
            var state = new BattleDemoState();
            // His attack costs 2 SP, so 3 SP pays for only one round. That leaves him 1 SP and no
            // AllyAttack in round two.
            state.BoyF.Sp = 3;

            Assert.Contains(state.PlayRound(state.Weapons[0], state.Enemy), e => e.Kind == BattleEventKind.AllyAttack);
            Assert.DoesNotContain(state.PlayRound(state.Weapons[0], state.Enemy), e => e.Kind == BattleEventKind.AllyAttack);
            Assert.Equal(1, state.BoyF.Sp);
            // Round one takes 15 + 1 from the enemy, round two only water's 15.
            Assert.Equal(100 - 16 - 15, state.Enemy.Hp);
        }

        [Fact]
        public void Strike_AfterConversion_TakesTheHakobitoRuleOnTheCompanion()
        {
            var state = Converted();

            // Against the converted Hakobito companion, water deals 15 and the katana 1, so 60 −
            // 15 − 1 = 44. SP falls from 10 to 4: 2 for water and so 4 for the katana.
            var water = state.Strike(state.Weapons[0], state.BoyF);
            var katana = state.Strike(state.Weapons[1], state.BoyF);

            Assert.Equal((BattleEventKind.Strike, 15, 1), (water.Kind, water.Damage, katana.Damage));
            Assert.Equal(44, state.BoyF.Hp);
            Assert.Equal(4, state.Protagonist.Sp);
        }

        [Fact]
        public void Refusals_LeaveTheStateUntouched()
        {
            var state = new BattleDemoState();
            // 3 SP is below the katana's cost, and Strike is refused before conversion. Neither
            // call may move the round, SP, enemy HP or rate.
            state.Protagonist.Sp = 3;
            Assert.Equal("SP不足", Assert.Throws<InvalidOperationException>(() => state.PlayRound(state.Weapons[1], state.Enemy)).Message);
            Assert.Throws<InvalidOperationException>(() => state.Strike(state.Weapons[0], state.Enemy));
            Assert.Equal((0, 3, 100, 0), (state.Round, state.Protagonist.Sp, state.Enemy.Hp, state.BoyF.Rate));

            var converted = Converted();
            // Once converted, PlayRound is refused, Strike on an ally is refused, and a katana
            // strike with 3 SP is refused. The round stays at 5 and the companion keeps 60 HP.
            Assert.Throws<InvalidOperationException>(() => converted.PlayRound(converted.Weapons[0], converted.Enemy));
            Assert.Throws<InvalidOperationException>(() => converted.Strike(converted.Weapons[0], converted.Protagonist));
            converted.Protagonist.Sp = 3;
            Assert.Throws<InvalidOperationException>(() => converted.Strike(converted.Weapons[1], converted.BoyF));
            Assert.Equal((5, 3, 60), (converted.Round, converted.Protagonist.Sp, converted.BoyF.Hp));
        }

        [Theory]
        [InlineData(false, WeaponAttribute.None, 40)]
        [InlineData(true, WeaponAttribute.Water, 40)]
        [InlineData(true, WeaponAttribute.None, 1)]
        public void DamageOf_HakobitoTakesFullOnlyFromWater(bool hakobito, WeaponAttribute attribute, int damage)
        {
            // A non-Hakobito takes the base 40 whatever the attribute. A Hakobito takes 40 only
            // from water and 1 otherwise.
            Assert.Equal(damage, BattleDemoState.DamageOf(40, attribute, new Combatant { IsHakobito = hakobito }));
        }
    }
}
