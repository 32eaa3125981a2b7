/*
 * Keeps the per-session dungeon progress apart from the lasting progress. DungeonRun holds the
 * current floor, companion HP and cleared spawns, and it lives on GameState.DungeonRun, so it can
 * be dropped and rebuilt at any time. MaxDepthReached and FallenAtFloor stay on GameState.
 * StartRun creates the run, Descend moves it down a floor, and EndRun or ApplyWipe discard it.
 * RecordFallen and DefeatFallen maintain the floor where each fallen companion died. The floor
 * lookups read DungeonConfig and never change any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralara.Core
{
    /// <summary>やり直し可能セッションの揮発データ(GameState.DungeonRun)。任意瞬間に破棄・再生成できる。</summary>
    public class DungeonRun
    {
        /// <summary>
        /// Floors are counted from 1. Descend raises this value, and nothing shown lowers it.
        /// </summary>
        public int CurrentFloor = 1;
        /// <summary>同行者の現フロア残HP(開始時は最大HPで初期化)。</summary>
        public Dictionary<string, int> AllyHp = new Dictionary<string, int>();
        /// <summary>倒した敵スロット("dgn_f{floor}_e{i}")と燃出地(FallenSpawnPrefix + キャラID)のIDを記録する。</summary>
        public HashSet<string> DefeatedSpawns = new HashSet<string>();
    }

    /// <summary>
    /// 探索迷宮の進行ロジック。永続状態はGameStateに集約し、
    /// 本クラスは純粋ロジック(Unityオブジェクト非依存、テスト容易)。
    /// 燃出地=大人一体 / 無限湧き禁止・HP丸戻し禁止=状態保持。
    /// </summary>
    public static class DungeonSystem
    {
        /// <summary>同行者の最大HP(進行中はAllyHp側の現在値を使用)。</summary>
        public const int AllyMaxHp = 50;

        /// <summary>燃出地の戦闘用敵グループIDプレフィックス。</summary>
        public const string FallenGroupPrefix = "grp_fallen:";
        /// <summary>フィールド上のシンボル(燃出地)IDプレフィックス。</summary>
        public const string FallenSpawnPrefix = "fallen:";

        /// <summary>セッション始動: DungeonRunを生成しフロアを初期化する。</summary>
        public static DungeonRun StartRun(GameState state)
        {
            var run = new DungeonRun();
            // Only the companions present at the start get an HP entry. The hero is skipped, and
            // each entry begins at AllyMaxHp.
            foreach (string id in state.Party)
            {
                if (id == "hero")
                {
                    continue;
                }
                run.AllyHp[id] = AllyMaxHp;
            }
            // Assigning the new run replaces any run already in progress, along with its HP and
            // cleared spawns.
            state.DungeonRun = run;
            if (state.MaxDepthReached < 1)
            {
                // Starting a run counts as having reached floor 1, so the lasting depth is never 0
                // once a run has begun.
                state.MaxDepthReached = 1;
            }
            return run;
        }

        /// <summary>階段を降りてフロアを進める。最深到達を更新する。</summary>
        public static void Descend(GameState state)
        {
            // Requires an active run, because state.DungeonRun is dereferenced without a check.
            state.DungeonRun.CurrentFloor++;
            if (state.DungeonRun.CurrentFloor > state.MaxDepthReached)
            {
                state.MaxDepthReached = state.DungeonRun.CurrentFloor;
            }
        }

        /// <summary>
        /// 同行者が死亡: 状態→Hakobito(パーティ除外)。
        /// 死亡フロアを記録して燃出地を生成する(この時点では仲間データから除く)。
        /// </summary>
        public static bool RecordFallen(GameState state, string characterId)
        {
            // A refused status change, for example a character who is already Hakobito or
            // Departed, returns false and leaves FallenAtFloor and AllyHp as they were.
            if (!state.TrySetStatus(characterId, CharacterStatus.Hakobito))
            {
                return false;
            }
            // This stores the floor of death; without an active run it falls back to the deepest
            // floor reached, and a depth of 0 becomes 1.
            state.FallenAtFloor[characterId] = Math.Max(1, state.DungeonRun?.CurrentFloor ?? state.MaxDepthReached);
            // Removes the fallen companion's HP entry from the active run. This does nothing when
            // there is no run.
            state.DungeonRun?.AllyHp.Remove(characterId);
            return true;
        }

        /// <summary>
        /// 燃出地の成仏(戦闘勝利)。FallenAtFloorから該当を除去する。
        /// 呼び出し側が Rescued+パーティ復帰を別途行う。
        /// </summary>
        public static void DefeatFallen(GameState state, string characterId)
        {
            // Only the death-floor entry is removed. The status and party membership are left for
            // the caller.
            state.FallenAtFloor.Remove(characterId);
        }

        /// <summary>帰還(生還) / 任意撤退: DungeonRunを破棄する。</summary>
        public static void EndRun(GameState state)
        {
            state.DungeonRun = null;
        }

        /// <summary>敗北ペナルティ共通処理: 時間6h + 減食 + DungeonRun破棄。</summary>
        public static void ApplyWipe(GameState state, EconomyConfig eco)
        {
            // Runs the base-camp defeat penalty first, which costs 6 hours, food and half of max
            // HP, and then drops the run.
            BaseCamp.ApplyDefeatPenalty(state, eco);
            state.DungeonRun = null;
        }

        /// <summary>節目フロア判定。</summary>
        public static bool IsEscapeFloor(DungeonConfig cfg, int floor)
        {
            // A null escapeFloors list means there are no escape floors at all.
            return cfg.escapeFloors != null && cfg.escapeFloors.Contains(floor);
        }

        /// <summary>
        /// フロアの敵グループプールを解決する。
        /// dungeon.json floorBandsを上から引き、合致がなければ空。
        /// 呼び出し側はここから<b>具体のグループID1つ</b>を抽選して戦闘に渡す。
        /// </summary>
        public static List<string> GroupsForFloor(DungeonConfig cfg, int floor)
        {
            if (cfg.floorBands != null)
            {
                // Bands are checked in order and the first match wins. minFloor and maxFloor are
                // both inclusive. With bands 1–3 and 3–5, floor 3 resolves to the first band. A
                // band with no groups is skipped, and the band's own list is returned, not a copy.
                foreach (var band in cfg.floorBands)
                {
                    if (floor >= band.minFloor && floor <= band.maxFloor && band.groups != null && band.groups.Count > 0)
                    {
                        return band.groups;
                    }
                }
            }
            return new List<string>();
        }
    }
}
