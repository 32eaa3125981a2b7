/*
 * Tests for DataStore. LoadAll reads JSON files from fixed relative paths under a root directory
 * into lookup dictionaries and config objects, and InitializeCharacters seeds character statuses
 * into a GameState. Each load test writes files into a TempDir and checks both the parsed values
 * and the defaults that stand in for fields the JSON leaves out.
 */
using Bralara.Core;
using Xunit;

namespace Bralara.Tests.Core
{
    public class DataStoreTests
    {
        [Fact]
        public void LoadAll_ReadsEveryFileUnderTheRoot()
        {
            using var dir = new TempDir();
            // Every path is relative to the root given to LoadAll: one subfolder each for events,
            // characters, enemies and items, plus two files under Config.
            dir.Write("Events/events.json", @"[{""id"":""e1"",""conditions"":{""dayRange"":{""min"":3},""timeOfDay"":""night""},
                ""effects"":{""items"":[{""id"":""potion""}],""battle"":""grp_a""}}]");
            dir.Write("Characters/characters.json", @"[{""id"":""maria"",""name"":""Maria"",""isAdult"":true,""deadline"":{""day"":3,""time"":""12:00""}}]");
            // Unlike the other data files, the enemies file is an object: an "enemies" array plus
            // a "groups" map from group id to a list of enemy ids.
            dir.Write("Enemies/enemies.json", @"{""enemies"":[{""id"":""slime"",""hp"":5,""drops"":[{""id"":""gel""}]}],""groups"":{""grp_a"":[""slime"",""slime""]}}");
            dir.Write("Items/items.json", @"[{""id"":""potion"",""name"":""Potion"",""heal"":30}]");
            dir.Write("Config/economy.json", @"{""foodHalfNotchHours"":6}");
            dir.Write("Config/dungeon.json", @"{""totalFloors"":8,""floorBands"":[{""minFloor"":1,""maxFloor"":3,""groups"":[""grp_a""]}]}");

            var data = DataStore.LoadAll(dir.Root);

            var ev = data.Events["e1"];
            Assert.Equal(3, ev.conditions.dayRange.min);
            // timeOfDay stays a raw JSON token, so a plain string has to be cast out of it.
            Assert.Equal("night", (string)ev.conditions.timeOfDay);
            // The item grant in the JSON has no count, yet it reads as 1. Likewise the slime's
            // drop has no chance and reads as 100.
            Assert.Equal(1, ev.effects.items[0].count);
            Assert.Equal("grp_a", ev.effects.battle);
            Assert.True(data.Characters["maria"].isAdult);
            Assert.Equal("12:00", data.Characters["maria"].deadline.time);
            Assert.Equal(5, data.Enemies["slime"].hp);
            Assert.Equal(100, data.Enemies["slime"].drops[0].chance);
            Assert.Equal(new[] { "slime", "slime" }, data.EnemyGroups["grp_a"]);
            Assert.Equal(30, data.ItemDefs["potion"].heal);
            Assert.Equal(6f, data.Economy.foodHalfNotchHours);
            // initialDays is not in economy.json but still reads 10, so fields the file omits keep
            // their defaults.
            Assert.Equal(10, data.Economy.initialDays);
            Assert.Equal(8, data.Dungeon.totalFloors);
            // dungeon.json never mentions escapeFloors, so the default list of [5] survives.
            Assert.Equal(new[] { 5 }, data.Dungeon.escapeFloors);
            Assert.Equal(new[] { "grp_a" }, data.Dungeon.floorBands[0].groups);
        }

        [Fact]
        public void LoadAll_DungeonListsReplaceTheirDefaults()
        {
            using var dir = new TempDir();
            // When the file does supply the list, it replaces the default instead of adding to it,
            // so floor 5 is no longer an escape floor.
            dir.Write("Config/dungeon.json", @"{ ""escapeFloors"": [4, 8] }");

            var cfg = DataStore.LoadAll(dir.Root).Dungeon;

            Assert.Equal(new[] { 4, 8 }, cfg.escapeFloors);
            Assert.False(DungeonSystem.IsEscapeFloor(cfg, 5));
        }

        [Fact]
        public void LoadAll_SkipsMissingFilesAndNullLists()
        {
            using var dir = new TempDir();
            // An events file holding just "null", an enemies file without groups, and missing
            // files all load as empty collections instead of failing.
            dir.Write("Events/events.json", "null");
            dir.Write("Enemies/enemies.json", @"{""enemies"":[{""id"":""slime""}]}");

            var data = DataStore.LoadAll(dir.Root);

            Assert.Empty(data.Events);
            Assert.Empty(data.Characters);
            Assert.Single(data.Enemies);
            Assert.Empty(data.EnemyGroups);
            Assert.Empty(data.ItemDefs);
            // With no config files at all, the economy and dungeon fall back to 12 half-notch
            // hours and 10 floors.
            Assert.Equal(12f, data.Economy.foodHalfNotchHours);
            Assert.Equal(10, data.Dungeon.totalFloors);
        }

        [Fact]
        public void InitializeCharacters_GivesStartingStatusOnlyToNewIds()
        {
            var data = new DataStore();
            data.Characters["a"] = new CharacterDef { id = "a", initialStatus = "NotAppeared" };
            data.Characters["b"] = new CharacterDef { id = "b" };
            data.Characters["c"] = new CharacterDef { id = "c", initialStatus = "Rescued" };
            data.Characters["d"] = new CharacterDef { id = "d", initialStatus = "NotAppeared" };
            var state = new GameState();
            // "d" already has a status before initialization, so its initialStatus must not
            // overwrite it.
            state.Characters["d"] = CharacterStatus.Hakobito;

            // Afterwards "a" keeps NotAppeared, "b" (no initialStatus) gets Appeared, and "c"'s
            // "Rescued" also ends up as Appeared. The party stays hero-only.
            data.InitializeCharacters(state);

            Assert.Equal(CharacterStatus.NotAppeared, state.Characters["a"]);
            Assert.Equal(CharacterStatus.Appeared, state.Characters["b"]);
            Assert.Equal(CharacterStatus.Appeared, state.Characters["c"]);
            Assert.Equal(CharacterStatus.Hakobito, state.Characters["d"]);
            Assert.Equal(new[] { "hero" }, state.Party);
        }
    }
}
