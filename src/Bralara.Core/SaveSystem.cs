/*
 * Converts game state to and from a flat save record, stored as indented JSON through
 * Newtonsoft.Json. Capture copies each collection into a new one and writes character statuses as
 * enum names. Restore reverses this and sets the clock fields once the state is built. TryLoad
 * returns null for a missing file, a null deserialization result or any exception, so a caller can
 * treat null as having no usable save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Bralara.Core
{
    public static class SaveSystem
    {
        public static SaveData Capture(GameState s) => new SaveData
        {
            playerHp = s.PlayerHp,               playerMaxHp = s.PlayerMaxHp,
            daysRemaining = s.Time.DaysRemaining, minuteOfDay = s.Time.MinuteOfDay,
            totalMinutes = s.Time.TotalMinutes,   foodGauge = s.FoodGauge,
            items = new Dictionary<string, int>(s.Items),
            party = new List<string>(s.Party),
            characters = s.Characters.ToDictionary(kv => kv.Key, kv => kv.Value.ToString()),
            flags = s.Flags.ToList(),
            consumedMarks = s.ConsumedMarks.ToList(),
            defeatedSymbols = new Dictionary<string, float>(s.DefeatedSymbols),
            chapter = s.Chapter,
            maxDepthReached = s.MaxDepthReached,
            fallenAtFloor = new Dictionary<string, int>(s.FallenAtFloor),
        };

        public static GameState Restore(SaveData d)
        {
            var s = new GameState
            {
                PlayerHp = d.playerHp, PlayerMaxHp = d.playerMaxHp, FoodGauge = d.foodGauge,
                Items = new Dictionary<string, int>(d.items),
                Party = new List<string>(d.party),
                Flags = new HashSet<string>(d.flags),
                ConsumedMarks = new HashSet<string>(d.consumedMarks),
                DefeatedSymbols = new Dictionary<string, float>(d.defeatedSymbols),
                Chapter = d.chapter,
                MaxDepthReached = d.maxDepthReached,
                FallenAtFloor = d.fallenAtFloor != null
                    ? new Dictionary<string, int>(d.fallenAtFloor)
                    : new Dictionary<string, int>(),
            };
            // These are set on the Time object of the constructed state rather than in the
            // initializer.
            s.Time.DaysRemaining = d.daysRemaining;
            s.Time.MinuteOfDay = d.minuteOfDay;
            s.Time.TotalMinutes = d.totalMinutes;
            // Status names that no longer parse as CharacterStatus are skipped, so those
            // characters are left out of the restored map.
            foreach (var kv in d.characters)
                if (Enum.TryParse(kv.Value, out CharacterStatus st)) s.Characters[kv.Key] = st;
            return s;
        }

        public static void Save(GameState s, string path) =>
            File.WriteAllText(path, JsonConvert.SerializeObject(Capture(s),
                Formatting.Indented));

        public static GameState TryLoad(string path) {
            if (!File.Exists(path)) return null;
            try {
                var d = JsonConvert.DeserializeObject<SaveData>(File.ReadAllText(path));
                return d == null ? null : Restore(d);
            } catch { return null; }
        }

        /// <summary>
        /// Deleting a file that does not exist does nothing.
        /// </summary>
        public static void Delete(string path) { if (File.Exists(path)) File.Delete(path); }
    }
}
