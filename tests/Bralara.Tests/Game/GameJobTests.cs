/*
 * Plays the main game from ParaisoTownScene through a session that drives frames, keys, walks and
 * menu choices, asserting on the text screen, the active scene and GameRoot.State. Play.Session
 * can take JSON overrides such as the starting days or the dungeon layout. Play.Save writes a save
 * at a given chapter, optionally edited, before the scene starts. The tests cover boot and resume,
 * the chapter-1 clock, the day-zero result, the dungeon entrance, floors, battles, fallen
 * companions, scene calls, and battles outside the dungeon.
 */
using System.Collections.Generic;
using System.IO;
using Bralara.Core;
using Bralara.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bralara.Tests.Game
{
    /// <summary>The main game's jobs, played from ParaisoTownScene with the player's frames, keys and clicks.</summary>
    public class GameJobTests
    {
        static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void Boot_NewGameShowsTheHud_ASaveResumesByChapter()
        {
            using (var s = Play.Session())
            {
                s.Player.Start("ParaisoTownScene");
                var screen = s.Player.Screen();
                // A new game starts with 10 days at 18:00, full HP and food, and one party member.
                Assert.Contains("残り 10 日  18:00 🌙", screen);
                Assert.Contains("HP 100/100   食料 ■■■■", screen);
                Assert.Contains("仲間 1人   救出 0/4人", screen);
                // The session's save file must be the path GameRoot saves to.
                Assert.Equal(Play.SaveFile(s), GameRoot.SavePath);
            }
            using (var s = Play.Session())
            {
                // A chapter-1 save resumes in the town with its 7 days. A chapter-2 save resumes
                // in the dungeon at B0F, next to the hub pad.
                Play.Save(s, 1, st => st.Time.DaysRemaining = 7);
                s.Player.Start("ParaisoTownScene");
                // ReturnToBase reloaded the town at the end of the first frame.
                Assert.Equal(0f, Time.timeSinceLevelLoad);
                Assert.Contains("記録から再開した。", s.Await("残り 7 日"));
                Assert.Equal("ParaisoTownScene", Scene);
            }
            using (var s = Play.Session())
            {
                Play.Save(s, 2);
                s.Player.Start("ParaisoTownScene");
                s.Player.Wait(0.1f);
                Assert.Contains("記録から再開した。", s.Await("第二章  B0F"));
                Assert.Equal("DungeonScene", Scene);
                Assert.NotNull(s.Where("HubPad"));
            }
        }

        [Fact]
        public void Chapter1Clock_RunsByPhase_StopsUnderAMenu_DecaysFood_PassesDeadlines()
        {
            using var s = Play.Session();
            s.Player.Start("ParaisoTownScene");
            var state = GameRoot.State;
            float start = state.Time.TotalMinutes;

            s.Player.Wait(4f);
            // 4 s in the field adds 24 minutes (6 per second), taking 18:00 to 18:24. Two more
            // seconds reach 18:36, past maria's 18:30, so she turns Hakobito and a notice shows.
            Assert.Equal(24f, state.Time.TotalMinutes - start, 1);
            Assert.True(state.FoodGauge < 5f);
            Assert.Equal(CharacterStatus.Appeared, state.GetStatus("maria"));
            s.Player.Wait(2f);   // past maria's 18:30
            Assert.Equal(CharacterStatus.Hakobito, state.GetStatus("maria"));
            Assert.Contains("マリア がハコビトになってしまった…", s.Player.Screen());

            // An open full-screen menu must hold the clock until it is closed.
            FullScreenMenu.Instance.Show("メニュー", () => "", new List<FullScreenMenu.Option> { new FullScreenMenu.Option { Label = "とじる" } });
            float held = state.Time.TotalMinutes;
            s.Player.Wait(3f);
            Assert.Equal(held, state.Time.TotalMinutes);
            s.Choose("とじる");

            // After leaving for the shop, 4 s adds only 2 minutes, the Indoor rate of 0.5 per
            // second.
            GameRoot.Instance.ExitTo("ShopScene", Vector3.zero);
            s.Player.Wait(0.1f);
            float indoor = state.Time.TotalMinutes;
            s.Player.Wait(4f);
            Assert.Equal(2f, state.Time.TotalMinutes - indoor, 1);
        }

        [Fact]
        public void Result_OpensAtZeroDays_ThenChapter2OrANewGame()
        {
            // With 1 day starting at 18:00, midnight is 360 minutes off, which is 60 s at the
            // field rate of 6 per second.
            const string oneDay = @"{ ""initialDays"": 1 }";
            using (var s = Play.Session(oneDay))
            {
                s.Player.Start("ParaisoTownScene");
                s.Player.Wait(59f);   // one minute of game time before midnight
                Assert.False(ResultOverlay.IsOpen);
                var screen = s.Await("― 第1章 結果 ―");
                Assert.Contains("救出 0/4人", screen);
                Assert.Contains("期限が尽きた。", screen);
                // The result pauses the game with timeScale 0. Choosing chapter 2 opens the
                // dungeon and restores timeScale to 1.
                Assert.Equal(0f, Time.timeScale);

                s.Choose("第2章へ");
                Assert.Equal("DungeonScene", Scene);
                Assert.Contains("第二章  B0F", s.Player.Screen());
                Assert.Equal(1f, Time.timeScale);
            }
            using (var s = Play.Session(oneDay))
            {
                s.Player.Start("ParaisoTownScene");
                s.Player.Wait(61f);
                // A save is written after the result opens, so the next asserts can show that
                // starting over deletes it and restarts at 1 day and 18:00.
                SaveSystem.Save(GameRoot.State, GameRoot.SavePath);

                s.Choose("はじめから");
                Assert.False(File.Exists(GameRoot.SavePath));
                Assert.Equal("ParaisoTownScene", Scene);
                Assert.Contains("残り 1 日  18:00", s.Player.Screen());
                Assert.False(ResultOverlay.IsOpen);
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void DungeonEntrance_SleepRecordQuitAndDive()
        {
            using var s = Play.Session();
            // A chapter-2 save at 40 HP, then a walk onto the entrance pad, which opens its menu.
            Play.Save(s, 2, st => st.PlayerHp = 40);
            s.Player.Start("ParaisoTownScene");
            s.Player.Wait(0.1f);
            s.Walk(0f, 7.5f);
            s.Await("― 遺されたダンジョン・入口(B0F) ―");
            var state = GameRoot.State;
            float before = state.Time.TotalMinutes;

            // Sleeping passes 300 minutes, restores HP to 100 and writes that to the save.
            // Afterwards the cursor rests on the dive option.
            s.Choose("眠る");
            Assert.Equal(before + 300f, state.Time.TotalMinutes, 1);
            Assert.Equal(100, state.PlayerHp);
            Assert.Equal(100, SaveSystem.TryLoad(GameRoot.SavePath).PlayerHp);
            Assert.Contains("[▶ 潜る(B1Fへ)]", s.Player.Screen());
            // The save is deleted first, so its reappearance shows that the record choice alone
            // writes it. Quitting must close the menu and unpause.
            File.Delete(GameRoot.SavePath);
            s.Choose("記録する");
            Assert.True(File.Exists(GameRoot.SavePath));
            s.Choose("やめる");
            Assert.False(FullScreenMenu.IsOpen);
            Assert.Equal(1f, Time.timeScale);

            s.Walk(0f, -2f);   // off the pad and back on
            s.Walk(0f, 2f);
            s.Choose("潜る");
            Assert.Equal(1, state.DungeonRun.CurrentFloor);
            Assert.Contains("第二章  B1F", s.Player.Screen());
        }

        [Fact]
        public void Floors_EnemiesStairsEscapePadAndTheDeepestPoint()
        {
            using var s = Play.Session();
            Play.Save(s, 2);
            s.Player.Start("ParaisoTownScene");
            s.Player.Wait(0.1f);
            s.Dive();
            // B1F has exactly two enemy symbols, e0 and e1.
            Assert.NotNull(s.Where("Enemy_dgn_f1_e0"));
            Assert.NotNull(s.Where("Enemy_dgn_f1_e1"));
            Assert.Null(s.Where("Enemy_dgn_f1_e2"));

            s.Walk(-4.5f, 30f);   // the lane left of both enemies, onto the escape pad
            s.Await("― 脱出ポイント(B1F) ―");
            s.Choose("地上へ戻る");
            // Escaping to the surface ends the run and brings back the town's hub pad.
            Assert.Null(GameRoot.State.DungeonRun);
            Assert.NotNull(s.Where("HubPad"));

            // Two dives through the stairs to B2F's deepest point. The first goes back up and
            // records depth 2. The second starts over, which returns to chapter 1 and deletes the
            // save.
            for (int run = 0; run < 2; run++)
            {
                s.Dive();
                s.Walk(3.5f, 34f);   // the lane right of both enemies, then onto the stairs
                s.Walk(-3.5f, 0f);
                s.Choose("降りる(B2Fへ)");
                Assert.Contains("第二章  B2F", s.Player.Screen());
                // B2F has neither stairs nor an escape pad; only the deepest point leads on.
                Assert.Null(s.Where("Stairs"));
                Assert.Null(s.Where("EscapePad"));
                s.Walk(0.5f, 34f);   // between the two enemies, onto the deepest point
                s.Await("― 最深部(B2F) ―");
                if (run == 0)
                {
                    s.Choose("地上へ戻る");
                    Assert.Null(GameRoot.State.DungeonRun);
                    Assert.Contains("第二章  B0F", s.Player.Screen());
                    Assert.Equal(2, GameRoot.State.MaxDepthReached);
                }
            }
            s.Choose("はじめから");
            Assert.Equal("ParaisoTownScene", Scene);
            Assert.Equal(1, GameRoot.State.Chapter);
            Assert.False(File.Exists(GameRoot.SavePath));
        }

        [Fact]
        public void Battle_FleeThenWinWithLoot_HealThenLoseToTheEntrance()
        {
            using var s = Play.Session();
            Play.Save(s, 2, st => st.PlayerHp = 50);
            s.Player.Start("ParaisoTownScene");
            s.Player.Wait(0.1f);
            s.Dive();
            var state = GameRoot.State;

            s.Walk(-2f, 17f);   // up to B1F's second enemy, from the floor's first group
            // The rat has 1 HP, and with no items the item menu has nothing to offer. Fleeing
            // returns to the same spot with the rat still there.
            Assert.Contains("ネズミ  HP 1/1", s.Await("[にげる]"));
            s.Choose("どうぐ");
            Assert.Contains("使える道具がない", s.Player.Screen());
            s.Choose("もどる");
            s.Choose("にげる");
            s.Player.Wait(2f);
            // Back where it touched; the touch is ignored in the level's first second.
            Assert.Equal("DungeonScene", Scene);
            Assert.NotNull(s.Where("Enemy_dgn_f1_e1"));

            s.Walk(0f, -3f);
            s.Walk(0f, 3f);
            s.Await("[たたかう]");
            s.Choose("たたかう");
            s.Player.Wait(2f);
            var screen = s.Player.Screen();
            // Beating the rat gives one herb and 0.5 food and removes its symbol.
            Assert.Contains("薬草 ×1 を手に入れた", screen);
            Assert.Contains("食料 +0.5", screen);
            Assert.Equal(1, state.Items["herb"]);
            Assert.Null(s.Where("Enemy_dgn_f1_e1"));

            s.Walk(3f, -7f);   // to the first enemy, from the floor's second group
            Assert.Contains("オーガ", s.Await("[どうぐ]"));
            float before = state.Time.TotalMinutes;
            s.Choose("どうぐ");
            s.Choose("薬草 ×1(HP+30)");
            // The herb heals 30, taking 50 HP to 80, and is removed from the items once used up.
            Assert.Contains("薬草 を使った。HPが 30 回復！", s.Player.Screen());
            Assert.Contains("[たたかう]", s.Player.Screen());   // 80 HP outlasts one blow, 50 would not
            Assert.False(state.Items.ContainsKey("herb"));
            s.Choose("たたかう");
            s.Player.Wait(2f);
            // Losing in the dungeon carries the hero to the entrance, ends the run, sets HP to 50
            // and passes six hours (360 to 361 minutes are allowed).
            Assert.Contains("……気がつくと、入口まで運び出されていた。(6時間経過)", s.Player.Screen());
            Assert.Null(state.DungeonRun);
            Assert.Equal(50, state.PlayerHp);
            Assert.InRange(state.Time.TotalMinutes - before, 360f, 361f);
            Assert.NotNull(s.Where("HubPad"));
        }

        [Fact]
        public void Companions_CarryHp_AFallenOneSpeaksAndFights_AFallingOneIsRecorded()
        {
            // Zero enemies per floor, so the only fight on B1F is ralph, recorded as fallen there.
            using var s = Play.Session(dungeon: Play.TwoFloors.Replace(@"""enemiesPerFloor"": 2", @"""enemiesPerFloor"": 0"));
            Play.Save(s, 2, st =>
            {
                st.TrySetStatus("maria", CharacterStatus.Rescued);
                st.TrySetStatus("nino", CharacterStatus.Rescued);
                st.TrySetStatus("ralph", CharacterStatus.Hakobito);
                st.FallenAtFloor["ralph"] = 1;
                st.MaxDepthReached = 1;
            });
            s.Player.Start("ParaisoTownScene");
            s.Player.Wait(0.1f);
            s.Dive();
            var state = GameRoot.State;
            // Ally HP carried through a run lives in the run, so maria enters this fight at 20 of
            // 50.
            state.DungeonRun.AllyHp["maria"] = 20;   // worn down earlier in the run

            s.Walk(-1.5f, 20f);
            Assert.Contains("ラルフ だったものが、ゆっくりとこちらを向いた。", s.Await("【―】"));
            // The fallen companion's talk pauses the game until space and E move it on into the
            // fight.
            Assert.Equal(0f, Time.timeScale);
            s.Player.Press("space");
            Assert.Contains("……はこぶの……てつだって……", s.Await("【ラルフ(ハコビト)】"));
            s.Player.Press("e");
            var screen = s.Await("[たたかう]");
            Assert.Contains("ラルフ(ハコビト)  HP 60/60", screen);
            Assert.Contains("マリア  HP 20/50(自動)", screen);

            UnityEngine.Random.InitState(5);   // its blows fall once on maria, once on nino
            while (s.Player.Screen().Contains("[たたかう]")) s.Choose("たたかう");
            Assert.Contains("勝利した！", s.Player.Screen());
            s.Player.Wait(2f);
            Assert.Contains("マリア が倒れた……もう、動かない。", s.Player.Screen());
            // maria falls on floor 1. She is recorded there, leaves the party, and her Fallen
            // marker appears, while ralph's is gone once beaten. nino survives with partial HP.
            Assert.Equal(new Dictionary<string, int> { ["maria"] = 1 }, state.FallenAtFloor);
            Assert.Equal(new[] { "hero", "nino" }, state.Party);
            Assert.InRange(state.DungeonRun.AllyHp["nino"], 1, 49);
            Assert.Null(s.Where("Fallen_ralph"));
            Assert.NotNull(s.Where("Fallen_maria"));

            var line = new List<ScriptLine> { new ScriptLine { speaker = "―", text = "……" } };
            DialogueOverlay.Instance.Show(line, null);
            DialogueOverlay.Instance.Show(line, null);   // a second Show while one is open
            s.Player.Press("space");
            // One space closes the dialogue and restores timeScale even after the doubled Show.
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SceneCalls_SetThePhaseAndTheReturnOrSpawnPoint()
        {
            using var s = Play.Session();
            s.Player.Start("ParaisoTownScene");
            var state = GameRoot.State;

            GameRoot.Instance.ExitTo("DungeonScene", new Vector3(2f, 1.2f, 5f));
            s.Player.Wait(0.1f);
            // ExitTo sets the Indoor phase and places the player at the given point.
            Assert.Equal(TimePhase.Indoor, state.Time.Phase);
            Assert.Equal("(2.00, 1.20, 5.00)", s.Where("Player"));

            GameRoot.Instance.EnterBuilding("ShopScene", new Vector3(3f, 1.2f, 6f));
            s.Player.Wait(0.1f);
            Assert.Equal(("ShopScene", TimePhase.Indoor), (Scene, state.Time.Phase));
            var back = state.BuildingReturn;
            // EnterBuilding records the scene and point to come back to, and ExitBuilding returns
            // there in the Field phase.
            Assert.Equal(("DungeonScene", 3f, 1.2f, 6f), (back.SceneName, back.X, back.Y, back.Z));

            GameRoot.Instance.ExitBuilding();
            s.Player.Wait(0.1f);
            Assert.Equal(("DungeonScene", TimePhase.Field), (Scene, state.Time.Phase));
            Assert.Equal("(3.00, 1.20, 6.00)", s.Where("Player"));

            // With no return point stored, ExitBuilding leaves the scene as it is.
            state.BuildingReturn = null;
            GameRoot.Instance.ExitBuilding();   // nowhere to return to: stays
            s.Player.Wait(0.1f);
            Assert.Equal("DungeonScene", Scene);

            state.Time.Phase = TimePhase.Indoor;
            GameRoot.Instance.ReturnToBase();
            s.Player.Wait(0.1f);
            // ReturnToBase loads the town and sets Field whatever phase was running.
            Assert.Equal(("ParaisoTownScene", TimePhase.Field), (Scene, state.Time.Phase));
        }

        [Fact]
        public void BattleOutsideTheDungeon_WinMarksTheSymbol_LossCarriesToTheBase()
        {
            using var s = Play.Session();
            s.Player.Start("ParaisoTownScene");
            var state = GameRoot.State;

            GameRoot.Instance.StartBattle("grp_weak", "sym_rat", new Vector3(1f, 0f, 2f));
            s.Player.Wait(0.1f);
            float minutes = state.Time.TotalMinutes;
            s.Player.Wait(1f);   // a battle stops the clock
            // The clock stands still during a battle, so the symbol's defeat is stored under the
            // minute the fight began. Winning also gives a herb.
            Assert.Equal(minutes, state.Time.TotalMinutes);
            s.Choose("たたかう");
            s.Player.Wait(2f);
            Assert.Equal(("ParaisoTownScene", TimePhase.Field), (Scene, state.Time.Phase));
            Assert.Equal(minutes, state.DefeatedSymbols["sym_rat"]);
            Assert.Equal(1, state.Items["herb"]);

            GameRoot.Instance.StartBattle("grp_strong", "sym_ogre", Vector3.zero);
            s.Player.Wait(0.1f);
            minutes = state.Time.TotalMinutes;
            while (s.Player.Screen().Contains("[たたかう]")) s.Choose("たたかう");
            s.Player.Wait(2f);
            Assert.Contains("……気がつくと、拠点まで運ばれていた。(6時間経過)", s.Player.Screen());
            Assert.Equal("ParaisoTownScene", Scene);
            Assert.Equal(50, state.PlayerHp);
            // Losing outside the dungeon carries the hero to the base at 50 HP and passes six
            // hours. It records no symbol and clears the field return point.
            Assert.InRange(state.Time.TotalMinutes - minutes, 360f, 363f);
            Assert.False(state.DefeatedSymbols.ContainsKey("sym_ogre"));
            Assert.Null(state.FieldReturn);

            // Both sides falling in one round counts as a win, which leaves the hero at 1 HP.
            GameRoot.Instance.EndBattle(new BattleResult { Outcome = BattleOutcome.Win, PlayerHpDelta = -500 });
            Assert.Equal(1, state.PlayerHp);
        }
    }
}
