/*
 * Builds one DataStore from fixed JSON paths under a data root. Every definition ends up in a
 * dictionary keyed by its id. Any file that is not there is skipped, so its dictionary stays empty
 * or its config keeps the default object. After loading, InitializeCharacters seeds a GameState
 * with the starting status of each character that the state does not already know.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Bralara.Core
{
    /// <summary>
    /// JSON コンテンツ定義のロード。ファイル不在は無視する。
    /// </summary>
    public class DataStore
    {
        /// <summary>enemies.json は配列直下ではなく {"enemies":[...],"groups":{...}} のラッパー形式。</summary>
        private class EnemyFile
        {
            /// <summary>
            /// enemies.json is a wrapper object, so it cannot go through LoadList. The group map
            /// keeps every group's list of enemy ids under the group key.
            /// </summary>
            public List<EnemyDef> enemies = new List<EnemyDef>();
            public Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
        }

        public Dictionary<string, EventDef> Events = new Dictionary<string, EventDef>();
        public Dictionary<string, CharacterDef> Characters = new Dictionary<string, CharacterDef>();
        public Dictionary<string, EnemyDef> Enemies = new Dictionary<string, EnemyDef>();
        public Dictionary<string, List<string>> EnemyGroups = new Dictionary<string, List<string>>();
        public Dictionary<string, ItemDef> ItemDefs = new Dictionary<string, ItemDef>();
        public EconomyConfig Economy = new EconomyConfig();
        public DungeonConfig Dungeon = new DungeonConfig();

        /// <summary>DataRootパス配下の Events/ Characters/ Enemies/ Items/ Config/ を一律ロードする。</summary>
        public static DataStore LoadAll(string dataRoot)
        {
            var store = new DataStore();

            foreach (var ev in LoadList<EventDef>(Path.Combine(dataRoot, "Events", "events.json")))
            {
                // Entries with the same id overwrite one another, so the last one in the file
                // wins. The same holds for every dictionary filled below.
                store.Events[ev.id] = ev;
            }
            foreach (var ch in LoadList<CharacterDef>(Path.Combine(dataRoot, "Characters", "characters.json")))
            {
                store.Characters[ch.id] = ch;
            }

            string enemyPath = Path.Combine(dataRoot, "Enemies", "enemies.json");
            if (File.Exists(enemyPath))
            {
                var file = JsonConvert.DeserializeObject<EnemyFile>(File.ReadAllText(enemyPath));
                foreach (var en in file.enemies)
                {
                    store.Enemies[en.id] = en;
                }
                foreach (var kv in file.groups)
                {
                    // The deserialized list is stored as is, so EnemyGroups shares that list
                    // instance.
                    store.EnemyGroups[kv.Key] = kv.Value;
                }
            }

            foreach (var it in LoadList<ItemDef>(Path.Combine(dataRoot, "Items", "items.json")))
            {
                store.ItemDefs[it.id] = it;
            }

            string econPath = Path.Combine(dataRoot, "Config", "economy.json");
            if (File.Exists(econPath))
            {
                // The whole object is replaced. Keys left out of the file still take their
                // field-initializer defaults, because the deserializer builds a fresh
                // EconomyConfig.
                store.Economy = JsonConvert.DeserializeObject<EconomyConfig>(File.ReadAllText(econPath));
            }

            string dungeonPath = Path.Combine(dataRoot, "Config", "dungeon.json");
            if (File.Exists(dungeonPath))
            {
                // Lists given in the file replace their defaults instead of being added to them.
                store.Dungeon = JsonConvert.DeserializeObject<DungeonConfig>(File.ReadAllText(dungeonPath),
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }

            return store;
        }

        private static List<T> LoadList<T>(string path)
        {
            if (!File.Exists(path))
            {
                return new List<T>();
            }
            // Returns an empty list both when the file is missing and when its content
            // deserializes to null, so the callers can loop without checking.
            return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path)) ?? new List<T>();
        }

        /// <summary>
        /// 開始時: characters.json の初期状態を GameState に反映する("NotAppeared" 指定以外は「登場済み」スタート)。
        /// </summary>
        public void InitializeCharacters(GameState state)
        {
            // Only characters the state has no entry for are added. A state that already records a
            // status, such as a loaded save, keeps it.
            foreach (var ch in Characters.Values)
            {
                if (!state.Characters.ContainsKey(ch.id))
                {
                    state.Characters[ch.id] = ch.initialStatus == "NotAppeared"
                        ? CharacterStatus.NotAppeared
                        : CharacterStatus.Appeared;
                }
            }
        }
    }
}
