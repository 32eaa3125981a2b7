/*
 * Tests for DungeonSystem. StartRun attaches a run to GameState.DungeonRun, Descend moves it down
 * and raises MaxDepthReached, and EndRun or ApplyWipe detach it. RecordFallen and DefeatFallen
 * manage FallenAtFloor, and static helpers read escape floors and floor bands from a
 * DungeonConfig. Run state lives on the run object, while depth and fallen records live on
 * GameState and outlast runs.
 */
using System;
using System.Collections.Generic;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class DungeonRunTests
    {
        /// <summary>
        /// Marks maria Rescued so that she is in the party before a run starts.
        /// </summary>
        static GameState WithMaria()
        {
            var state = new GameState();
            state.TrySetStatus("maria", CharacterStatus.Rescued);
            return state;
        }

        [Fact]
        public void StartRun_GivesCompanionsFullHpAndDepthOne()
        {
            var state = WithMaria();

            var run = DungeonSystem.StartRun(state);

            Assert.Same(run, state.DungeonRun);
            Assert.Equal(1, run.CurrentFloor);
            // Only the companion gets an AllyHp entry; the hero is not tracked there.
            Assert.Equal(new Dictionary<string, int> { ["maria"] = DungeonSystem.AllyMaxHp }, run.AllyHp);
            Assert.Equal(1, state.MaxDepthReached);
        }

        [Fact]
        public void Descend_KeepsTheDeepestFloorAcrossRuns()
        {
            var state = new GameState();
            DungeonSystem.StartRun(state);
            DungeonSystem.Descend(state);
            DungeonSystem.Descend(state);
            DungeonSystem.EndRun(state);

            Assert.Null(state.DungeonRun);
            // Once EndRun clears the run, Descend has nothing to work on and throws, so a run must
            // be started first.
            Assert.Throws<NullReferenceException>(() => DungeonSystem.Descend(state));

            DungeonSystem.StartRun(state);
            DungeonSystem.Descend(state);
            Assert.Equal(2, state.DungeonRun.CurrentFloor);
            // The new run restarts at floor 1 and reaches floor 2, but MaxDepthReached keeps the 3
            // reached in the earlier run.
            Assert.Equal(3, state.MaxDepthReached);
        }

        [Fact]
        public void RecordFallen_OnceAtTheFloorOfDeath_ThenDefeatFallenClearsIt()
        {
            var state = WithMaria();
            state.MaxDepthReached = 5;
            DungeonSystem.StartRun(state);
            DungeonSystem.Descend(state);

            Assert.True(DungeonSystem.RecordFallen(state, "maria"));
            // The recorded floor is the run's current floor (2), not MaxDepthReached (5).
            Assert.Equal(2, state.FallenAtFloor["maria"]);
            Assert.Equal(CharacterStatus.Hakobito, state.GetStatus("maria"));
            Assert.DoesNotContain("maria", state.Party);
            // Falling makes maria Hakobito, takes her out of the party and drops her AllyHp entry.
            Assert.Empty(state.DungeonRun.AllyHp);

            state.MaxDepthReached = 7;
            // A second call returns false and keeps the first floor, even after MaxDepthReached
            // changes.
            Assert.False(DungeonSystem.RecordFallen(state, "maria"));
            Assert.Equal(2, state.FallenAtFloor["maria"]);

            DungeonSystem.DefeatFallen(state, "maria");
            Assert.Empty(state.FallenAtFloor);
        }

        [Fact]
        public void RecordFallen_WithoutARunRecordsFloorOne()
        {
            var state = WithMaria();

            // With no active run, the fall is recorded at floor 1.
            Assert.True(DungeonSystem.RecordFallen(state, "maria"));
            Assert.Equal(1, state.FallenAtFloor["maria"]);
        }

        [Fact]
        public void ApplyWipe_PenalisesAndDropsTheRunButKeepsDepthAndFallen()
        {
            var state = WithMaria();
            state.Time.MinuteOfDay = 600;
            state.MaxDepthReached = 4;
            state.FallenAtFloor["ralph"] = 3;
            DungeonSystem.StartRun(state);

            // A per-member coefficient of 0 keeps party size from affecting food decay. Six hours
            // then cost one half notch (600 → 960 minutes), and HP is expected at 50, while
            // MaxDepthReached and other fallen records are kept.
            DungeonSystem.ApplyWipe(state, new EconomyConfig { foodHalfNotchHours = 6f, foodCoefficientPerMember = 0f });

            Assert.Null(state.DungeonRun);
            Assert.Equal(960f, state.Time.MinuteOfDay);
            Assert.Equal(4.5f, state.FoodGauge, 4);
            Assert.Equal(50, state.PlayerHp);
            Assert.Equal(4, state.MaxDepthReached);
            Assert.Equal(3, state.FallenAtFloor["ralph"]);
        }

        [Theory]
        [InlineData(5, true)]
        [InlineData(4, false)]
        public void IsEscapeFloor_UsesTheConfiguredList(int floor, bool escape)
        {
            // The default DungeonConfig treats floor 5 as an escape floor but not floor 4.
            Assert.Equal(escape, DungeonSystem.IsEscapeFloor(new DungeonConfig(), floor));
        }

        [Theory]
        [InlineData(1, "a")]
        [InlineData(3, "a")]
        [InlineData(4, "b")]
        [InlineData(6, "")]
        public void GroupsForFloor_TakesTheFirstBandWithGroups(int floor, string expected)
        {
            // The first two bands have no groups (one unset, one null) and are skipped. Floors 1–3
            // take "a" from the third band even though the fourth band also covers 2–3. Floor 4
            // matches only the fourth band, and floor 6 matches none, which gives an empty result.
            var cfg = new DungeonConfig
            {
                floorBands = new List<FloorBand>
                {
                    new FloorBand { minFloor = 1, maxFloor = 3 },
                    new FloorBand { minFloor = 1, maxFloor = 3, groups = null },
                    new FloorBand { minFloor = 1, maxFloor = 3, groups = new List<string> { "a" } },
                    new FloorBand { minFloor = 2, maxFloor = 5, groups = new List<string> { "b" } },
                },
            };

            Assert.Equal(expected, string.Join(",", DungeonSystem.GroupsForFloor(cfg, floor)));
        }

        [Fact]
        public void NullListsMeanNoEscapeFloorsAndNoGroups()
        {
            // Null lists act as empty ones instead of throwing.
            var cfg = new DungeonConfig { escapeFloors = null, floorBands = null };

            Assert.False(DungeonSystem.IsEscapeFloor(cfg, 5));
            Assert.Empty(DungeonSystem.GroupsForFloor(cfg, 1));
        }
    }
}
