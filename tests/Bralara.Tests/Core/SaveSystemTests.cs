/*
 * Tests for SaveSystem: writing a GameState to a JSON file and reading it back, tolerant loading
 * of old or broken files, and deletion. Each test works on a path inside a TempDir.
 */
using System.Collections.Generic;
using System.IO;
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class SaveSystemTests
    {
        [Fact]
        public void SaveThenTryLoad_GivesBackTheSameState()
        {
            using var dir = new TempDir();
            string path = Path.Combine(dir.Root, "save.json");
            var state = new GameState { PlayerHp = 42, PlayerMaxHp = 120, FoodGauge = 2.75f, Chapter = 3, MaxDepthReached = 6 };
            // The fractional advance checks that days remaining, minute of day and total minutes
            // are all restored.
            state.Time.Advance(2000.5f);
            state.Items["potion"] = 4;
            state.TrySetStatus("maria", CharacterStatus.Rescued);
            state.Characters["ralph"] = CharacterStatus.Hakobito;
            state.Flags.Add("met_maria");
            state.ConsumedMarks.Add("ev_intro");
            state.DefeatedSymbols["slime1"] = 1500f;
            state.FallenAtFloor["ralph"] = 4;

            SaveSystem.Save(state, path);
            var back = SaveSystem.TryLoad(path);

            // Statuses are written by name, not as numbers.
            Assert.Contains("\"Hakobito\"", File.ReadAllText(path));
            Assert.Equal((42, 120, 2.75f, 3, 6), (back.PlayerHp, back.PlayerMaxHp, back.FoodGauge, back.Chapter, back.MaxDepthReached));
            Assert.Equal((8, 200.5f, 2000.5f), (back.Time.DaysRemaining, back.Time.MinuteOfDay, back.Time.TotalMinutes));
            Assert.Equal(state.Items, back.Items);
            // maria is back in the party after the load because she was Rescued.
            Assert.Equal(new[] { "hero", "maria" }, back.Party);
            Assert.Equal(state.Characters, back.Characters);
            Assert.Equal(state.Flags, back.Flags);
            Assert.Equal(state.ConsumedMarks, back.ConsumedMarks);
            Assert.Equal(state.DefeatedSymbols, back.DefeatedSymbols);
            Assert.Equal(state.FallenAtFloor, back.FallenAtFloor);
        }

        [Fact]
        public void TryLoad_SkipsUnknownStatusNamesAndToleratesNoFallenFloors()
        {
            using var dir = new TempDir();
            // This older-style file has no fallenAtFloor entry and uses an unknown status name.
            string path = dir.Write("old.json", @"{""items"":{},""party"":[""hero""],""flags"":[],""consumedMarks"":[],
                ""defeatedSymbols"":{},""characters"":{""a"":""Zombie"",""b"":""Rescued""}}");

            var back = SaveSystem.TryLoad(path);

            // The unknown "Zombie" entry is dropped while the rest of the characters still load.
            Assert.Equal(new Dictionary<string, CharacterStatus> { ["b"] = CharacterStatus.Rescued }, back.Characters);
            // A missing fallenAtFloor loads as an empty dictionary, not null.
            Assert.Empty(back.FallenAtFloor);
        }

        /// <summary>
        /// A missing file, truncated JSON, a literal null and a null items map all return null
        /// instead of throwing.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("{\"items\": [")]
        [InlineData("null")]
        [InlineData("{\"items\":null}")]
        public void TryLoad_GivesNullForMissingGarbledOrUnrestorableFiles(string content)
        {
            using var dir = new TempDir();
            string path = Path.Combine(dir.Root, "save.json");
            if (content != null) File.WriteAllText(path, content);

            Assert.Null(SaveSystem.TryLoad(path));
        }

        [Fact]
        public void Delete_RemovesTheFileAndIgnoresAMissingOne()
        {
            using var dir = new TempDir();
            string path = Path.Combine(dir.Root, "save.json");
            SaveSystem.Save(new GameState(), path);

            SaveSystem.Delete(path);
            // Deleting a file that no longer exists does not throw.
            SaveSystem.Delete(path);

            Assert.False(File.Exists(path));
        }
    }
}
