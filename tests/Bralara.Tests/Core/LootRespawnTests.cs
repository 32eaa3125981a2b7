/*
 * Tests for LootSystem, which rolls drops and food from defeated enemies and applies them to the
 * state, and for RespawnSystem's per-symbol defeat timer.
 */
using System.Collections.Generic;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class LootRespawnTests
    {
        [Fact]
        public void Roll_MergesDropsByIdAndRollsFoodOnlyWhereItCanDrop()
        {
            // Each roll asks for a bound of 100, and all four values are consumed. The first
            // enemy's food roll of 49 beats 50, its potion passes the default chance of 100 with
            // 99, and its herb fails with 30 against a chance of 30. The third enemy's potion
            // takes the 0. The third enemy's food draws no roll because foodChance is unset, and
            // the null enemy and the null drop list draw none either.
            var rolls = new Queue<int>(new[] { 49, 99, 30, 0 });
            var enemies = new[]
            {
                new EnemyDef
                {
                    foodAmount = 1.5f, foodChance = 50,
                    drops = { new DropDef { id = "potion" }, new DropDef { id = "herb", chance = 30 } },
                },
                null,
                new EnemyDef { foodAmount = 2f, drops = { new DropDef { id = "potion", count = 2 } } },
                new EnemyDef { drops = null },
            };

            var (items, food) = LootSystem.Roll(enemies, n => { Assert.Equal(100, n); return rolls.Dequeue(); });

            Assert.Empty(rolls);
            Assert.Equal(1.5f, food);
            var potion = Assert.Single(items);
            // Both potion drops merge into one entry: 1 + 2 = 3.
            Assert.Equal(("potion", 3), (potion.id, potion.count));
        }

        [Fact]
        public void Apply_AddsItemsAndCapsFoodAtFive()
        {
            // Items add to the stock (1 + 3 = 4), and food 4.5 + 2 is capped at 5.
            var state = new GameState { FoodGauge = 4.5f };
            state.Items["potion"] = 1;

            LootSystem.Apply(state, new List<ItemGrant> { new ItemGrant { id = "potion", count = 3 } }, 2f);

            Assert.Equal(4, state.Items["potion"]);
            Assert.Equal(5f, state.FoodGauge);
        }

        [Fact]
        public void IsStillDefeated_UntilRespawnHoursPass_ThenTheEntryIsRemoved()
        {
            var state = new GameState();
            // The symbol was defeated at minute 100, and 2 respawn hours make 120 minutes, so it
            // stays defeated until minute 220.
            state.DefeatedSymbols["slime1"] = 100f;

            state.Time.Advance(219);
            // At minute 219 it is still defeated, and the entry is kept.
            Assert.True(RespawnSystem.IsStillDefeated(state, "slime1", 2f));
            Assert.True(state.DefeatedSymbols.ContainsKey("slime1"));

            state.Time.Advance(1);
            // At minute 220 it counts as respawned and the entry is removed, so later checks also
            // return false.
            Assert.False(RespawnSystem.IsStillDefeated(state, "slime1", 2f));
            Assert.Empty(state.DefeatedSymbols);
            Assert.False(RespawnSystem.IsStillDefeated(state, "slime1", 2f));
        }
    }
}
