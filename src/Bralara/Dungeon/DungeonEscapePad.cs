/*
 * A mid-dungeon escape point. Touching it opens a menu titled with the current floor: returning
 * ends the run, notifies the player and reloads the dungeon, while the other option has an empty
 * action and leaves the run state untouched.
 */
using System.Collections.Generic;
using Bralara.Core;
using Bralara.Field;
using Bralara.UI;

namespace Bralara.Dungeon
{
    /// <summary>ダンジョン途中の脱出ポイント。踏むと地上へ戻るか先へ進むかを選ばせる。</summary>
    public class DungeonEscapePad : ProximityTrigger
    {
        protected override void OnPlayerTouch(FieldPlayerController player)
        {
            var state = GameRoot.State;

            var menu = FullScreenMenu.Instance;
            string title = $"脱出ポイント(B{state.DungeonRun.CurrentFloor}F)";
            string Body() =>
                "昇降機がまだ動いている。地上へ戻れそうだ。\n" +
                "(次に潜るときは、また入口からになる)";

            menu.Show(title, Body, new List<FullScreenMenu.Option>
            {
                new FullScreenMenu.Option
                {
                    Label = "地上へ戻る(B0F)",
                    OnSelect = () =>
                    {
                        // EndRun receives the shared state before ReloadDungeon, so the reload
                        // happens only after the run has been closed.
                        DungeonSystem.EndRun(state);
                        GameRoot.Instance.Notify("地上へ戻った。");
                        GameRoot.Instance.ReloadDungeon();
                    }
                },
                new FullScreenMenu.Option
                {
                    Label = "先へ進む",
                    OnSelect = () => { }
                }
            });
        }
    }
}
