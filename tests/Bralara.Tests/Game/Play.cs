using System;
using System.IO;
using System.Reflection;
using Bralara.Core;
using UnityEngine;
using Xunit;

namespace Bralara.Tests.Game
{
    /// <summary>
    /// The main game on a PlayerSession with small data of its own: a weak enemy (1 HP, drops a
    /// herb and food) and a strong one (one hit takes 57-61 HP), B1F with both, B2F the last floor,
    /// B1F an escape floor.
    /// </summary>
    static class Play
    {
        public const string TwoFloors = @"{ ""totalFloors"": 2, ""escapeFloors"": [1], ""enemiesPerFloor"": 2,
            ""fallenHp"": 60, ""fallenAtk"": 30, ""fallenDef"": 0,
            ""floorBands"": [ { ""minFloor"": 1, ""maxFloor"": 1, ""groups"": [""grp_weak"", ""grp_strong""] },
                              { ""minFloor"": 2, ""maxFloor"": 2, ""groups"": [""grp_strong""] } ] }";

        public static PlayerSession Session(string economy = null, string dungeon = TwoFloors)
        {
            var s = new PlayerSession();
            s.WriteData("Characters/characters.json", @"[
                { ""id"": ""maria"", ""name"": ""マリア"", ""deadline"": { ""day"": 10, ""time"": ""18:30"" } },
                { ""id"": ""ralph"", ""name"": ""ラルフ"" }, { ""id"": ""nino"", ""name"": ""ニノ"" } ]");
            s.WriteData("Enemies/enemies.json", @"{ ""enemies"": [
                { ""id"": ""rat"", ""name"": ""ネズミ"", ""hp"": 1, ""atk"": 0, ""foodAmount"": 0.5, ""foodChance"": 100,
                  ""drops"": [ { ""id"": ""herb"", ""count"": 1, ""chance"": 100 } ] },
                { ""id"": ""ogre"", ""name"": ""オーガ"", ""hp"": 999, ""atk"": 60, ""def"": 99 } ],
                ""groups"": { ""grp_weak"": [""rat""], ""grp_strong"": [""ogre""] } }");
            s.WriteData("Items/items.json", @"[ { ""id"": ""herb"", ""name"": ""薬草"", ""heal"": 30 } ]");
            s.WriteData("Config/dungeon.json", dungeon);
            if (economy != null) s.WriteData("Config/economy.json", economy);
            return s;
        }

        public static string SaveFile(PlayerSession s) => Path.Combine(s.SaveDir, "bralara_save.json");

        /// <summary>Writes a save, as the game writes it, for the game to resume from.</summary>
        public static GameState Save(PlayerSession s, int chapter, Action<GameState> edit = null)
        {
            var state = new GameState { Chapter = chapter };
            edit?.Invoke(state);
            SaveSystem.Save(state, SaveFile(s));
            return state;
        }

        /// <summary>Holds d/a, then w/s, at the player's 5 units a second.</summary>
        public static void Walk(this PlayerSession s, float dx, float dz)
        {
            if (dx != 0f) s.Player.Hold(dx > 0f ? "d" : "a", Math.Abs(dx) / 5f);
            if (dz != 0f) s.Player.Hold(dz > 0f ? "w" : "s", Math.Abs(dz) / 5f);
        }

        /// <summary>Runs frames until the screen shows the text (at most the given seconds) and returns the screen.</summary>
        public static string Await(this PlayerSession s, string text, float seconds = 3f)
        {
            for (float t = 0f; t < seconds && !s.Player.Screen().Contains(text); t += 0.1f) s.Player.Wait(0.1f);
            Assert.Contains(text, s.Player.Screen());
            return s.Player.Screen();
        }

        /// <summary>Clicks, then lets a scene the click loads start.</summary>
        public static void Choose(this PlayerSession s, string label)
        {
            Assert.True(s.Player.Click(label), "no button " + label);
            s.Player.Wait(0.1f);
        }

        /// <summary>From B0F: walks onto the hub pad and dives to B1F.</summary>
        public static void Dive(this PlayerSession s)
        {
            s.Walk(0f, 7.5f);
            s.Choose("潜る");
        }

        public static string Where(this PlayerSession s, string name) => s.Player.Where(name)?.ToString();

        /// <summary>
        /// Adds a component the way a scene's loader does: fields set first, Awake once the object
        /// is active.
        /// </summary>
        public static T Place<T>(GameObject go, params (string field, object value)[] fields) where T : Component
        {
            go.SetActive(false);
            var c = go.AddComponent<T>();
            foreach (var (field, value) in fields)
                typeof(T).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, value);
            go.SetActive(true);
            return c;
        }
    }
}
