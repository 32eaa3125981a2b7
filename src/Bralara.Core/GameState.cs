/*
 * The single object holding all game state, shared by the engine classes and passed from scene to
 * scene. It holds HP, clock, food, items, party, character statuses, flags, consumed events,
 * dungeon progress, and hand-off fields for changing scenes. Party and Characters are kept in step
 * only through TrySetStatus, which enforces the allowed status changes and adds or removes party
 * members as it goes. AddItem keeps item counts positive by dropping any entry that reaches zero
 * or less.
 */
using System.Collections.Generic;
using System.Linq;

namespace Bralara.Core
{
    /// <summary>
    /// ゲーム全体の状態。同行NPCはフラグ個別管理ではなくパーティ配列で一本化する。
    /// 食料ゲージは 0-5 の連続値。
    /// </summary>
    public class GameState
    {
        public const float FoodMax = 5f;

        public int PlayerHp = 100;
        public int PlayerMaxHp = 100;
        public TimeSystem Time = new TimeSystem();
        /// <summary>
        /// The gauge starts full, and every code path shown clamps it to 0–FoodMax.
        /// </summary>
        public float FoodGauge = FoodMax;

        /// <summary>アイテムID → 個数。</summary>
        public Dictionary<string, int> Items = new Dictionary<string, int>();

        /// <summary>同行NPC(主人公 "hero" が先頭)。</summary>
        public List<string> Party = new List<string> { "hero" };

        /// <summary>キャラクター状態辞書: characterId → CharacterStatus。未登録=NotAppeared として扱う。</summary>
        public Dictionary<string, CharacterStatus> Characters = new Dictionary<string, CharacterStatus>();

        /// <summary>フラグ集合(完全一致キー)。</summary>
        public HashSet<string> Flags = new HashSet<string>();

        /// <summary>消費済みイベントID集合(再発火防止)。</summary>
        public HashSet<string> ConsumedMarks = new HashSet<string>();

        /// <summary>撃破シンボルのID → 撃破時の TotalMinutes(再出現判定用)。</summary>
        public Dictionary<string, float> DefeatedSymbols = new Dictionary<string, float>();

        /// <summary>現在の章。</summary>
        public int Chapter = 1;

        // --- 探索迷宮 永続データ: 最深到達フロアと、キャラごとの死亡フロア。
        public int MaxDepthReached;
        /// <summary>
        /// Maps a character id to the floor where that character died. RecordFallen adds entries
        /// and DefeatFallen removes them.
        /// </summary>
        public Dictionary<string, int> FallenAtFloor = new Dictionary<string, int>();

        /// <summary>やり直し可能セッションの揮発データ(任意瞬間に破棄・再生成可能)。</summary>
        public DungeonRun DungeonRun;

        // --- シーン遷移を跨ぐデータ受け渡し用のフィールド ---
        public BattleRequest PendingBattle;
        public BattleResult LastBattleResult;
        public ReturnPoint FieldReturn;
        public ReturnPoint BuildingReturn;

        /// <summary>救われた(確定パーティ)人数。</summary>
        public int RescueCount => Characters.Count(kv => kv.Value == CharacterStatus.Rescued);

        public void AddItem(string itemId, int count)
        {
            // A missing item counts as 0, so TryGetValue's result is not needed.
            Items.TryGetValue(itemId, out int current);
            int next = current + count;
            // Zero and negative totals are removed instead of stored. For example, 2 plus −3
            // deletes the entry.
            if (next <= 0)
            {
                Items.Remove(itemId);
            }
            else
            {
                Items[itemId] = next;
            }
        }

        public CharacterStatus GetStatus(string characterId)
        {
            return Characters.TryGetValue(characterId, out var s) ? s : CharacterStatus.NotAppeared;
        }

        /// <summary>
        /// キャラクター状態を変更する。Hakobito・Departed(去る)からの変更は禁止、
        /// Rescued からは Departed / Hakobito への変更のみ許可する。
        /// </summary>
        public bool TrySetStatus(string characterId, CharacterStatus next)
        {
            CharacterStatus cur = GetStatus(characterId);
            // Hakobito and Departed are final states. Every later change is refused.
            if (cur == CharacterStatus.Hakobito || cur == CharacterStatus.Departed)
            {
                return false;
            }
            // A Rescued character can only go on to Departed or Hakobito. Setting Rescued again
            // returns false.
            if (cur == CharacterStatus.Rescued && next != CharacterStatus.Departed && next != CharacterStatus.Hakobito)
            {
                return false;
            }

            Characters[characterId] = next;
            // Party membership follows the status. Becoming Rescued adds the character once, and
            // becoming Departed or Hakobito removes them.
            if (next == CharacterStatus.Rescued && !Party.Contains(characterId))
            {
                Party.Add(characterId);
            }
            if ((next == CharacterStatus.Departed || next == CharacterStatus.Hakobito) && Party.Contains(characterId))
            {
                Party.Remove(characterId);
            }
            return true;
        }
    }
}
