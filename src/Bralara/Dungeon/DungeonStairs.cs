/*
 * When the player touches the stairs, it offers a one-way descent to the next floor. Confirming
 * calls DungeonSystem.Descend, then reloads the dungeon so the scene is rebuilt for the new floor.
 */
using Bralara.Core;
using Bralara.Field;
using Bralara.UI;

namespace Bralara.Dungeon
{
    /// <summary>
    /// 下り階段。次のフロアへ降りる（戻る階段はない）。
    /// </summary>
    public class DungeonStairs : ProximityTrigger
    {
        protected override void OnPlayerTouch(FieldPlayerController player)
        {
            var state = GameRoot.State;
            // Reads DungeonRun directly. Stairs are only built by BuildFloor, which runs only when
            // a run exists.
            int next = state.DungeonRun.CurrentFloor + 1;

            FullScreenMenu.Instance.Show("下り階段", () =>
            {
                return $"B{next}F へ降りる。……戻る階段は、ない。";
            }, new System.Collections.Generic.List<FullScreenMenu.Option>
            {
                new FullScreenMenu.Option
                {
                    Label = $"降りる(B{next}Fへ)",
                    OnSelect = () =>
                    {
                        DungeonSystem.Descend(state);
                        // The message reads CurrentFloor after Descend instead of reusing next.
                        GameRoot.Instance.Notify($"B{state.DungeonRun.CurrentFloor}F に降りた。");
                        GameRoot.Instance.ReloadDungeon();
                    }
                },
                new FullScreenMenu.Option { Label = "やめる", OnSelect = () => { } }
            });
        }
    }
}
