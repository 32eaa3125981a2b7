/*
 * Plays the battle demo through its scene with key presses, reading the text screen and the active
 * scene. Play presses the keys and then samples the screen over 450 zero-length waits, so
 * short-lived toasts and partly typed lines are still caught. Water and Katana are the key
 * sequences that pick each weapon against the default target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Bralara.SubmissionDemo.Battle;

namespace Bralara.Tests.Demo
{
    /// <summary>The battle demo played from DemoBattleScene with the keyboard, as the player does.</summary>
    public class BattleDemoTests
    {
        /// <summary>Presses the keys, then gathers every line shown over the next 15 s (a round with its toast).</summary>
        static HashSet<string> Play(PlayerSession s, params string[] keys)
        {
            foreach (var key in keys) s.Player.Press(key);
            var shown = new HashSet<string>();
            for (int i = 0; i < 450; i++)
            {
                s.Player.Wait(0f);
                // A set, so a line counts once however many steps it stays on screen.
                shown.UnionWith(s.Player.Screen().Split('\n'));
            }
            return shown;
        }

        static readonly string[] Water = { "enter", "enter", "enter" };
        static readonly string[] Katana = { "enter", "downArrow", "enter", "enter" };

        [Fact]
        public void Weapons_WaterHitsTheHakobitoFor15_KatanaFor1_AndOneWithoutSpIsNotChosen()
        {
            using var s = new PlayerSession();
            s.Player.Start("DemoBattleScene");

            Assert.Contains("15", Play(s, Water));
            // One water round leaves the enemy at 100 − 15 − 1 = 84 and both fighters at 20 − 2 =
            // 18 SP.
            Assert.Contains("round=1 allies=[主人公,少年F] enemies=[ハコビト(84/100)] sp=18 spF=18 rateF=20", s.Player.Screen());
            // Four katana rounds cost 2 HP each (1 from the katana, 1 from the companion), so 84
            // becomes 76. They cost 4 SP each, so 18 becomes 2. Five rounds in all bring the rate
            // to 100, which lists the companion among the enemies.
            for (int i = 0; i < 4; i++) Play(s, Katana);
            Assert.Contains("enemies=[ハコビト(76/100),少年F(60/60)] sp=2 ", s.Player.Screen());

            s.Player.Press("enter");
            // With 2 SP the katana cannot be chosen. It stays on screen after an attempt, and
            // escape leaves for the select scene.
            Assert.False(s.Player.Click("日本刀"));
            s.Player.Press("downArrow");
            s.Player.Press("enter");
            Assert.Contains("日本刀", s.Player.Screen());
            s.Player.Press("escape");
            Assert.Equal("DemoSelectScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Rounds_RaiseTheRateBy20_ShowEachHonneLineTypedOut_AndConvertAt100()
        {
            using var s = new PlayerSession();
            s.Player.Start("DemoBattleScene");

            for (int round = 1; round <= 5; round++)
            {
                var shown = Play(s, Water);
                // Round r shows the rate going from 20(r − 1) to 20r, with the companion's SP at
                // 20 − 2r.
                Assert.Contains($"仲間化率 {20 * round - 20}% → {20 * round}%", shown);
                Assert.Contains($"spF={20 - 2 * round} rateF={20 * round}", s.Player.Screen());
                for (int i = 0; i < 3; i++)
                {
                    string line = BattleDemoRules.HonneLines[i];
                    // Honne line i shows only in round i + 2. Its first five characters also show
                    // on their own, because the line is typed out over time.
                    Assert.Equal(round == i + 2, shown.Contains(line));
                    if (round == i + 2) Assert.Contains(line.Substring(0, 5), shown);
                }
            }
            Assert.Contains("round=5 allies=[主人公] enemies=[ハコビト(20/100),少年F(60/60)]", s.Player.Screen());
        }

        [Fact]
        public void AfterConversion_OneStrikeOnTheCompanion_ThenBackAtTheSelectionScreen()
        {
            using var s = new PlayerSession();
            s.Player.Start("DemoBattleScene");
            for (int i = 0; i < 5; i++) Play(s, Water);

            var shown = Play(s, "enter", "downArrow", "enter", "rightArrow", "enter");

            // The keys pick the katana, move the target right to the companion and strike. He
            // takes 1 (60 to 59), SP drops from 10 to 6, and the demo object is gone once the
            // select scene is back.
            Assert.Contains("round=5 allies=[主人公] enemies=[ハコビト(20/100),少年F(59/60)] sp=6 spF=10 rateF=100", shown);
            Assert.Equal("DemoSelectScene", SceneManager.GetActiveScene().name);
            Assert.Null(GameObject.Find("BattleDemo"));
        }
    }
}
