/*
 * Shows the end-of-dungeon summary when the player reaches this point. It collects the fallen
 * party members and builds a title and body text. It then opens a full-screen menu with two
 * options: end the run and reload the dungeon, or restart the game from scratch.
 */
using System.Collections.Generic;
using System.Linq;
using Bralara.Core;
using Bralara.Field;
using Bralara.UI;

namespace Bralara.Dungeon
{
    /// <summary>ダンジョン最深部。到達時の結果を表示し、地上への帰還かデータリセットを選ばせる。</summary>
    public class DungeonDeepestPoint : ProximityTrigger
    {
        protected override void OnPlayerTouch(FieldPlayerController player)
        {
            var state = GameRoot.State;
            var data = GameRoot.Data;

            // Each key of FallenAtFloor is a character id, and an id missing from the character
            // table is shown as the raw id.
            var fallen = state.FallenAtFloor.Keys
                .Select(id => data.Characters.TryGetValue(id, out var def) ? def.name : id)
                .ToList();
            string fallenLine = fallen.Count == 0 ? "―" : string.Join("、", fallen);

            var menu = FullScreenMenu.Instance;
            string title = $"最深部(B{data.Dungeon.totalFloors}F)";
            // Body is passed as a function, so it reads state when it is called, while fallenLine
            // is fixed at touch time.
            string Body() =>
                $"ここが、底だ。\n" +
                $"生きて戻れる仲間 {state.Party.Count - 1}人   倒れた仲間 {state.FallenAtFloor.Count}人: {fallenLine}\n" +
                $"――プロトタイプの検証はここまで。";

            menu.Show(title, Body, new List<FullScreenMenu.Option>
            {
                new FullScreenMenu.Option
                {
                    Label = "地上へ戻る(B0F)",
                    OnSelect = () =>
                    {
                        DungeonSystem.EndRun(state);
                        GameRoot.Instance.Notify("最深部から生還した。");
                        GameRoot.Instance.ReloadDungeon();
                    }
                },
                new FullScreenMenu.Option
                {
                    Label = "はじめから(データリセット)",
                    OnSelect = () => GameRoot.Instance.RestartGame()
                }
            });
        }
    }
}
