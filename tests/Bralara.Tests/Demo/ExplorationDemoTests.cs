/*
 * Plays the exploration demo from the menu with timed key presses, holds and waits, checking the
 * text screen, object positions and the HUD clock. Begin picks a section by its number of
 * downArrow presses and dismisses the controls screen with E. Talk steps a dialogue to its close
 * and waits out the fade. Minutes turns the HUD's hour into minutes. Hold durations decide which
 * mark the player reaches, so changing walk speed or mark placement shifts these tests.
 */
using System.Collections.Generic;
using Bralara.SubmissionDemo;
using Bralara.SubmissionDemo.Exploration;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bralara.Tests.Demo
{
    /// <summary>
    /// The exploration demo played from the selection screen. The marks stand at z = 8: the base at
    /// x = -10, the school (R) at 0, the park (L) at 10; the player starts at the origin.
    /// </summary>
    public class ExplorationDemoTests
    {
        /// <summary>Opens the selection screen, picks the section by keys and leaves the controls screen.</summary>
        static Player.Player Begin(PlayerSession s, int downs)
        {
            var p = s.Player;
            p.Start(DemoNavigation.MenuScene);
            // No downArrow picks the before-deadline section and one picks the after-deadline one,
            // matching the menu order.
            for (int i = 0; i < downs; i++) p.Press("downArrow");
            p.Press("enter");
            p.Wait(0.5f);
            p.Press("e");
            p.Wait(1.5f);
            return p;
        }

        /// <summary>Waits for the talk to open, presses Enter until it closes, then waits for the fade back.</summary>
        static void Talk(Player.Player p)
        {
            p.Wait(1f);
            Assert.True(DemoDialogueView.IsOpen);
            // Capped at 30 presses, so a talk that never closes fails the assert rather than
            // looping forever.
            for (int i = 0; i < 30 && DemoDialogueView.IsOpen; i++)
            {
                p.Press("enter");
                p.Wait(0.5f);
            }
            Assert.False(DemoDialogueView.IsOpen);
            p.Wait(1f);
        }

        /// <summary>
        /// The HUD keeps hours, so this scales by 60 for minute comparisons.
        /// </summary>
        static float Minutes() => Object.FindFirstObjectByType<DemoPartyHud>().Hour * 60f;

        [Fact]
        public void BeforeDeadline_ControlsScreenUntilAKey_ThenWalkingRunsTheClockFaster()
        {
            using var s = new PlayerSession();
            var p = s.Player;
            p.Start(DemoNavigation.MenuScene);
            string menu = p.Screen();
            // The menu lists before, after and battle in that order, with the cursor on the first.
            Assert.True(menu.IndexOf("[▶ 期限前]") < menu.IndexOf("期限後") && menu.IndexOf("期限後") < menu.IndexOf("戦闘"));

            p.Press("enter");
            p.Wait(2f);
            Assert.Contains("どれかキーを押すと、はじまります", p.Screen());
            Assert.Contains("14:30", p.Screen());

            p.Press("e");
            p.Wait(1.5f);
            Assert.DoesNotContain("どれかキー", p.Screen());
            float m = Minutes();
            // Standing for 4 s adds 2 minutes (0.5 per second). Walking for 3 s adds 6 (2 per
            // second, four times faster) and carries the player to x = 16.5.
            p.Wait(4f);
            Assert.Equal(m + 2f, Minutes(), 2);
            p.Hold("rightArrow", 3f);
            Assert.Equal(m + 8f, Minutes(), 2);
            Assert.Equal(16.5f, p.Where("Player").Value.x, 1);
        }

        [Fact]
        public void MarkR_TypedTalkAdvancedByEnter_BoyAJoinsAndTheNextMarksAppear()
        {
            using var s = new PlayerSession();
            var p = Begin(s, 0);
            Assert.Null(p.Where("MarkL"));
            // Holding w for 1.2 s from the origin reaches the school mark (R) straight ahead.
            p.Hold("w", 1.2f);
            p.Wait(1f);
            Assert.True(DemoDialogueView.IsOpen);
            float m = Minutes();
            // The line is typed out: after 0.2 s only the speaker shows. The first enter completes
            // the text and the second moves on to the choice. The clock holds still throughout the
            // talk.
            p.Wait(0.2f);
            Assert.Contains("少年A", p.Screen());
            Assert.DoesNotContain("もう誰もいないよ。", p.Screen());
            p.Press("enter");
            Assert.Contains("……だれ？　学校には、もう誰もいないよ。", p.Screen());
            p.Press("enter");
            p.Wait(0.2f);
            Assert.Contains("［迎えに来た。いっしょに行こう。］", p.Screen());
            Assert.Equal(m, Minutes());

            Talk(p);
            string screen = p.Screen();
            Assert.Contains("少年Aが仲間になった。", screen);
            Assert.Contains("公園前の少年Fに会う　　期限：今日", screen);
            Assert.NotNull(p.Where("Card_少年A"));
            Assert.NotNull(p.Where("MarkL"));
            Assert.NotNull(p.Where("MarkRest"));

            // Adds a BGM source, then opens a second talk from the first one's onDone. The new
            // talk must stay open and the music keep playing.
            var view = Object.FindFirstObjectByType<DemoDialogueView>();
            var bgm = view.gameObject.AddComponent<AudioSource>();
            view.ConfigureLife(null, null, null, null, null, bgm, null, null, null, null, new AudioClip(), null);
            var line = new List<DialogueLineData> { new DialogueLineData { speaker = "少年A", text = "うん" } };
            view.Show(line, () => view.Show(line, null));   // the next talk starts from onDone
            p.Press("enter");
            p.Wait(0.5f);
            p.Press("enter");
            p.Wait(1.5f);
            Assert.True(DemoDialogueView.IsOpen);
            Assert.True(bgm.isPlaying);
        }

        [Fact]
        public void MarkLBeforeTheDeadline_BoyFJoins_TwoEndScreens_ThenTheSelectionScreen()
        {
            using var s = new PlayerSession();
            var p = Begin(s, 0);
            p.Hold("w", 1.2f);
            Talk(p);
            // From the school, 2 s of d walks right to the park mark (L), where boy F joins before
            // the deadline.
            p.Hold("d", 2f);
            Talk(p);
            Assert.NotNull(p.Where("Card_少年F"));
            // Two end screens follow in turn. The second enter returns to the menu with the
            // before-deadline item still selected.
            p.Wait(4f);
            Assert.Contains("少年A、少年F。ふたりが仲間になった。", p.Screen());
            p.Press("enter");
            p.Wait(2.5f);
            Assert.Contains("もし、拠点で休んでいたら", p.Screen());
            p.Press("enter");
            p.Wait(0.2f);
            Assert.Equal(DemoNavigation.MenuScene, SceneManager.GetActiveScene().name);
            Assert.Contains("[▶ 期限前]", p.Screen());
        }

        [Fact]
        public void RestMark_OtherChoiceReminds_ChoiceZeroPassesADay_MarkLIsLost_RRetriesWithTheHandbook()
        {
            using var s = new PlayerSession();
            var p = Begin(s, 0);
            p.Hold("w", 1.2f);
            Talk(p);
            // Holding a walks left to the rest mark at the base. rightArrow takes the other
            // choice, which only reminds of the deadline and passes no time.
            p.Hold("a", 2f);
            p.Wait(2f);
            p.Press("rightArrow");
            p.Press("enter");
            p.Wait(1.5f);
            Assert.Contains("公園へ急ぐ。少年Fの期限は今日。", p.Screen());
            Assert.DoesNotContain("期限切れ", p.Screen());

            // Stepping off and back on reopens the rest mark. Its default choice sleeps to 08:30
            // the next day, which passes boy F's deadline.
            p.Hold("d", 1f);
            p.Hold("a", 1.2f);
            Talk(p);
            p.Wait(2f);
            string screen = p.Screen();
            Assert.Contains("08:30", screen);
            Assert.Contains("期限切れ", screen);
            Assert.Contains("1日が過ぎた。少年Fの期限を過ぎた。", screen);

            // 3.7 s of d crosses the 20 units from the base to the park, where boy F now refuses
            // to join.
            p.Hold("d", 3.7f);
            Talk(p);
            p.Wait(1f);
            Assert.Contains("少年Fは、もう仲間には戻らない。", p.Screen());
            Assert.Null(p.Where("Card_少年F"));
            // R restarts the exploration scene with the handbook note shown and the clock back at
            // 14:30.
            p.Press("r");
            p.Wait(0.5f);
            Assert.Equal(DemoNavigation.ExplorationScene, SceneManager.GetActiveScene().name);
            Assert.Contains("手帳の記録　少年F：期限は1日目。休む前に会う。", p.Screen());
            Assert.Contains("14:30", p.Screen());
        }

        [Fact]
        public void AfterDeadline_StartsAt1640Expired_NoRestMark_AfterEnding_EscReturnsToTheMenu()
        {
            using var s = new PlayerSession();
            var p = Begin(s, 1);
            // The after-deadline section opens at 16:40, already expired, and the base offers no
            // rest mark.
            Assert.Contains("16:40", p.Screen());
            Assert.Contains("期限切れ", p.Screen());
            p.Hold("w", 1.2f);
            Talk(p);
            Assert.Null(p.Where("MarkRest"));
            p.Hold("d", 2f);
            Talk(p);
            p.Wait(1f);
            // Only boy A joins, and enter from the ending goes back to the menu.
            Assert.Contains("パーティ　主人公 ／ 少年A", p.Screen());
            p.Press("enter");
            p.Wait(0.2f);
            Assert.Equal(DemoNavigation.MenuScene, SceneManager.GetActiveScene().name);

            p.Press("enter");
            p.Wait(0.5f);
            p.Press("e");
            p.Wait(1.5f);
            // Reopens the section, then escape must leave it for the menu at once.
            p.Press("escape");
            Assert.Equal(DemoNavigation.MenuScene, SceneManager.GetActiveScene().name);
        }
    }
}
