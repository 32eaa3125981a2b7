/*
 * When the player touches the pad, it opens the dungeon entrance menu, whose status text is built
 * by a lambda reading GameRoot.State. Diving starts a run and reloads the dungeon scene. Sleeping
 * and saving set CloseOnSelect to false, so the menu stays open after them.
 */
using Bralara.Core;
using Bralara.Field;
using Bralara.UI;

namespace Bralara.Dungeon
{
    /// <summary>
    /// ダンジョン入口。潜る・眠る・記録するを選ぶメニューを出す。
    /// </summary>
    public class DungeonHubPad : ProximityTrigger
    {
        private const float SleepHoursHub = 5f;

        protected override void OnPlayerTouch(FieldPlayerController player)
        {
            // Body text comes from a lambda rather than a fixed string, so it reads the state's
            // HP, food, party, depth and fallen counts when invoked.
            FullScreenMenu.Instance.Show("遺されたダンジョン・入口(B0F)", () =>
            {
                var state = GameRoot.State;
                return $"冷たい風が、下から吹き上げてくる。\n" +
                       $"HP {state.PlayerHp}/{state.PlayerMaxHp}   食料 {state.FoodGauge:F1}   仲間 {state.Party.Count}人\n" +
                       $"到達 B{state.MaxDepthReached}F   倒れた仲間 {state.FallenAtFloor.Count}人";
            }, new System.Collections.Generic.List<FullScreenMenu.Option>
            {
                new FullScreenMenu.Option
                {
                    Label = "潜る(B1Fへ)",
                    OnSelect = () =>
                    {
                        // StartRun comes before ReloadDungeon, so the rebuilt scene finds a run
                        // and builds its current floor instead of the hub.
                        DungeonSystem.StartRun(GameRoot.State);
                        GameRoot.Instance.Notify("B1F に降りた。……ここから先、タダで回復する手段はない。");
                        GameRoot.Instance.ReloadDungeon();
                    }
                },
                new FullScreenMenu.Option
                {
                    Label = $"眠る({SleepHoursHub:0}時間・HP全回復・記録)",
                    CloseOnSelect = false,
                    OnSelect = () =>
                    {
                        // Sleep runs before Save, so the saved record includes the restored HP.
                        BaseCamp.Sleep(GameRoot.State, GameRoot.Data.Economy);
                        SaveSystem.Save(GameRoot.State, GameRoot.SavePath);
                        GameRoot.Instance.Notify("眠った。HPが全回復し、ここまでを記録した。");
                    }
                },
                new FullScreenMenu.Option
                {
                    Label = "記録する(セーブ)",
                    CloseOnSelect = false,
                    OnSelect = () =>
                    {
                        SaveSystem.Save(GameRoot.State, GameRoot.SavePath);
                        GameRoot.Instance.Notify("ここまでを記録した。");
                    }
                },
                new FullScreenMenu.Option { Label = "やめる", OnSelect = () => { } }
            });
        }
    }
}
