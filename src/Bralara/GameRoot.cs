/*
 * Creates one persistent controller before the first scene loads, except when the starting scene
 * is a demo scene. It loads the data tables and either the saved state or a fresh one, then
 * attaches the dialogue, result and menu overlays to itself. Scene changes go through its public
 * methods, which set the time phase and store return points or a pending spawn before loading a
 * scene. OnSceneLoaded then adds the battle or dungeon manager, or places the field player at the
 * pending spawn. Each frame Update advances the clock and applies food decay; in chapter 1 it also
 * checks deadlines and shows the result overlay once. OnGUI draws the status box and timed
 * notices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bralara.Battle;
using Bralara.Core;
using Bralara.Dungeon;
using Bralara.Field;
using Bralara.SubmissionDemo;
using Bralara.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
 
namespace Bralara
{
    /// <summary>
    /// ゲーム全体の司令塔。
    /// どのシーンから起動しても自分を生成し、DontDestroyOnLoad で生き続ける。
    /// シーン遷移は必ずここを経由する（フィールド↔建物）。
    /// </summary>
    public class GameRoot : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance in Awake. State and Data dereference it, so reading them
        /// before that Awake has run throws a NullReferenceException.
        /// </summary>
        public static GameRoot Instance { get; private set; }
        public static GameState State => Instance._state;
        public static DataStore Data => Instance._data;
        public static string SavePath => Path.Combine(Application.persistentDataPath, "bralara_save.json");

        private GameState _state;
        private DataStore _data;
        /// <summary>
        /// Position to place the field player at after the next scene load. ApplyPendingSpawn
        /// clears it once it has been used.
        /// </summary>
        private Vector3? _pendingSpawn;
        /// <summary>
        /// Consumed by the next load that is neither the battle nor the dungeon scene. That load
        /// takes the spawn position from the BaseEntrance found in the new scene.
        /// </summary>
        private bool _spawnAtBase;
        /// <summary>
        /// Only Start reads this, to decide whether to leave the starting scene.
        /// </summary>
        private bool _loadedFromSave;
        /// <summary>
        /// Keeps the result overlay from being shown again every frame once the days run out.
        /// RestartGame resets it and EnterChapter2 sets it.
        /// </summary>
        private bool _resultShown;

        // 画面表示する一時メッセージ
        private readonly List<(string text, float until)> _notices = new List<(string, float)>();

        // ================================================================
        // 自動生成
        // ================================================================
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Bootstrap()
        {
            // Because this runs BeforeSceneLoad, the active scene is the one the game starts in. A
            // demo scene gets no GameRoot at all.
            if (DemoNavigation.IsDemoScene(SceneManager.GetActiveScene().path))
                return;
            // An existing instance survives scene loads, so a second bootstrap does nothing.
            if (Instance != null) return;
            var go = new GameObject("GameRoot");
            go.AddComponent<GameRoot>();
        }

        private void Awake()
        {
            // A duplicate destroys itself and returns early. This keeps a second copy from loading
            // the save again or subscribing to sceneLoaded.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);

            // ウィンドウが非アクティブでも進行を止めない
            Application.runInBackground = true;

            // Data tables are read from a folder under Application.dataPath, not from the save
            // location.
            _data = DataStore.LoadAll(Path.Combine(Application.dataPath, "_Project", "Data"));

            // A null result means no save was loaded. In that case a new state starts with the
            // economy's initialDays.
            _state = SaveSystem.TryLoad(SavePath);
            if (_state != null)
            {
                _loadedFromSave = true;
            }
            else
            {
                _state = new GameState();
                _state.Time.DaysRemaining = _data.Economy.initialDays;
            }
            // Runs for both loaded and new states, so character setup happens after the state
            // source is chosen.
            _data.InitializeCharacters(_state);

            // The overlays live on this DontDestroyOnLoad object, so they persist across scene
            // loads. Their own Awake sets their static Instance.
            gameObject.AddComponent<DialogueOverlay>();
            gameObject.AddComponent<ResultOverlay>();
            gameObject.AddComponent<FullScreenMenu>();
            // Only the instance that registered this handler removes it, in OnDestroy.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void Start()
        {
            // A new game stays in whatever scene it started in. Only a loaded save triggers a
            // scene change here.
            if (!_loadedFromSave) return;
            Notify("記録から再開した。");
            // Chapter 2 and later drop the saved run and resume at the dungeon entrance. Chapter 1
            // resumes at the base.
            if (_state.Chapter >= 2)
            {
                // ダンジョンは入口から再開する
                _state.DungeonRun = null;
                _state.Time.Phase = TimePhase.Indoor;
                SceneManager.LoadScene("DungeonScene");
            }
            else
            {
                ReturnToBase();
            }
        }

        public void RestartGame()
        {
            // Mirrors the fresh-state path of Awake after deleting the save file.
            SaveSystem.Delete(SavePath);
            _state = new GameState();
            _state.Time.DaysRemaining = _data.Economy.initialDays;
            _data.InitializeCharacters(_state);
            _resultShown = false;
            ResultOverlay.Instance.Hide();
            // An overlay may have left timeScale at 0, so it is forced back to normal speed before
            // the town loads.
            Time.timeScale = 1f;
            _state.Time.Phase = TimePhase.Field;
            SceneManager.LoadScene("ParaisoTownScene");
        }

        private void OnDestroy()
        {
            if (Instance == this)
                SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // ================================================================
        // 時間進行・デッドライン監視（第1章）
        // ================================================================
        private void Update()
        {
            // Tick returns how much game time advanced this frame. Food decay and deadline checks
            // run only when that amount is positive.
            float delta = _state.Time.Tick(Time.deltaTime);
            if (delta > 0f)
            {
                EventEngine.ApplyFoodDecay(_state, _data.Economy, delta);
                if (_state.Chapter == 1) CheckDeadlines();
            }
            // Checked every frame, independently of the tick. The flag makes the overlay appear
            // only once.
            if (!_resultShown && _state.Chapter == 1 && _state.Time.DaysRemaining <= 0)
            {
                _resultShown = true;
                ResultOverlay.Instance.Show();
            }
        }

        // ================================================================
        // 日数イベント（第1章専用。第2章に日数ゲージは存在しない）
        // ================================================================

        private void CheckDeadlines()
        {
            // CheckDeadline returns a name to announce, or null when there is nothing to report
            // for that character.
            foreach (var def in _data.Characters.Values)
            {
                string name = EventEngine.CheckDeadline(def, _state);
                if (name != null)
                    Notify($"{name} がハコビトになってしまった…");
            }
        }

        public void Notify(string text)
        {
            // Expiry uses unscaled time, so notices still disappear after five seconds while an
            // overlay holds timeScale at 0.
            _notices.Add((text, Time.unscaledTime + 5f));
        }

        // ================================================================
        // シーン遷移
        // ================================================================

        public void EnterBuilding(string sceneName, Vector3 returnPos)
        {
            // Records the current scene and the given position so that ExitBuilding can return
            // there.
            _state.BuildingReturn = MakeReturnPoint(returnPos);
            _state.Time.Phase = TimePhase.Indoor;
            SceneManager.LoadScene(sceneName);
        }

        public void ExitBuilding()
        {
            var rp = _state.BuildingReturn;
            // Without a stored return point the call does nothing and the player stays in the
            // building.
            if (rp == null) return;
            _state.Time.Phase = TimePhase.Field;
            // The spawn is applied by OnSceneLoaded after the return scene finishes loading.
            _pendingSpawn = new Vector3(rp.X, rp.Y, rp.Z);
            SceneManager.LoadScene(rp.SceneName);
        }

        public void StartBattle(string enemyGroupId, string sourceSymbolId, Vector3 playerPos)
        {
            // Records the scene the battle starts from. The party is copied into a new list, so
            // later changes to _state.Party do not alter the request.
            _state.FieldReturn = MakeReturnPoint(playerPos);
            _state.PendingBattle = new BattleRequest
            {
                EnemyGroupId = enemyGroupId,
                PlayerParty = new List<string>(_state.Party),
                SourceSymbolId = sourceSymbolId
            };
            _state.Time.Phase = TimePhase.Battle;
            SceneManager.LoadScene("BattleScene");
        }

        public void EndBattle(BattleResult result)
        {
            _state.LastBattleResult = result;
            // The request is taken and cleared first, so every outcome leaves no pending battle.
            var req = _state.PendingBattle;
            _state.PendingBattle = null;

            if (result.Outcome == BattleOutcome.Lose)
            {
                // 全滅時は帰還地点を捨てて運び出される
                _state.FieldReturn = null;
                _state.BuildingReturn = null;
                if (_state.DungeonRun != null)
                {
                    // ダンジョン内なら入口へ戻す
                    DungeonSystem.ApplyWipe(_state, _data.Economy);
                    _state.Time.Phase = TimePhase.Indoor;
                    Notify("……気がつくと、入口まで運び出されていた。(6時間経過)");
                    SceneManager.LoadScene("DungeonScene");
                }
                else
                {
                    BaseCamp.ApplyDefeatPenalty(_state, _data.Economy);
                    _state.Time.Phase = TimePhase.Field;
                    Notify("……気がつくと、拠点まで運ばれていた。(6時間経過)");
                    ReturnToBase();
                }
                return;
            }

            // HP is clamped to the range 1..max, so a battle that was not lost never leaves HP at
            // 0. For example, HP 10 with delta -15 and max 30 becomes 1.
            _state.PlayerHp = Mathf.Clamp(_state.PlayerHp + result.PlayerHpDelta, 1, _state.PlayerMaxHp);
            if (result.Outcome == BattleOutcome.Win)
            {
                // With no pending request, for example when EndBattle runs without StartBattle, no
                // defeat is recorded.
                string defeatedKey = req?.SourceSymbolId;
                if (!string.IsNullOrEmpty(defeatedKey))
                {
                    if (_state.DungeonRun != null)
                    {
                        // Inside a dungeon the key is stored on the run. A key carrying
                        // FallenSpawnPrefix also passes the rest of the key, after the prefix, to
                        // DefeatFallen.
                        _state.DungeonRun.DefeatedSpawns.Add(defeatedKey);
                        if (defeatedKey.StartsWith(DungeonSystem.FallenSpawnPrefix))
                            DungeonSystem.DefeatFallen(_state,
                                defeatedKey.Substring(DungeonSystem.FallenSpawnPrefix.Length));
                    }
                    else
                    {
                        // Outside a dungeon the symbol is stored with the game minute of its
                        // defeat.
                        _state.DefeatedSymbols[defeatedKey] = _state.Time.TotalMinutes;
                    }
                }
                LootSystem.Apply(_state, result.ItemsGained, result.FoodGained);
                foreach (var g in result.ItemsGained)
                {
                    // Falls back to the raw item id when ItemDefs has no entry for it.
                    string name = _data.ItemDefs.TryGetValue(g.id, out var def) ? def.name : g.id;
                    Notify($"{name} ×{g.count} を手に入れた");
                }
                if (result.FoodGained > 0)
                    Notify($"食料 +{result.FoodGained:0.##}");
            }

            var back = _state.FieldReturn;
            // Any return scene other than the town counts as the Indoor phase. With no return
            // point the phase is still set, but no scene is loaded.
            _state.Time.Phase = (back != null && back.SceneName != "ParaisoTownScene") ? TimePhase.Indoor : TimePhase.Field;
            if (back != null)
            {
                _pendingSpawn = new Vector3(back.X, back.Y, back.Z);
                SceneManager.LoadScene(back.SceneName);
            }
        }

        public void ExitTo(string sceneName, Vector3 position)
        {
            // The town is the only scene treated as the Field phase; every other destination
            // counts as Indoor.
            _state.Time.Phase = sceneName == "ParaisoTownScene" ? TimePhase.Field : TimePhase.Indoor;
            _pendingSpawn = position;
            SceneManager.LoadScene(sceneName);
        }

        /// <summary>第1章の拠点へ戻る共通処理</summary>
        public void ReturnToBase()
        {
            _state.Time.Phase = TimePhase.Field;
            // OnSceneLoaded resolves this flag against the BaseEntrance in the loaded town.
            _spawnAtBase = true;
            SceneManager.LoadScene("ParaisoTownScene");
        }

        // ================================================================
        // 章ジャンプ → 第2章（ダンジョン）
        // ================================================================

        public void EnterChapter2()
        {
            ResultOverlay.Instance.Hide();
            // Setting the flag and clearing the run means chapter 2 always starts with no overlay
            // and a fresh dungeon run.
            _resultShown = true;
            _state.Chapter = 2;
            _state.DungeonRun = null;
            _state.Time.Phase = TimePhase.Indoor;
            Notify("遺されたダンジョンの入口に立った。");
            SceneManager.LoadScene("DungeonScene");
        }

        /// <summary>第2章の進行中に、別フロアへスポーンさせるために同シーンを組み直す</summary>
        public void ReloadDungeon()
        {
            _state.Time.Phase = TimePhase.Indoor;
            SceneManager.LoadScene("DungeonScene");
        }

        private ReturnPoint MakeReturnPoint(Vector3 pos)
        {
            // The scene name comes from the active scene at call time, so this must run before
            // LoadScene switches scenes.
            return new ReturnPoint
            {
                SceneName = SceneManager.GetActiveScene().name,
                X = pos.x,
                Y = pos.y,
                Z = pos.z
            };
        }

        // ================================================================
        // シーン読み込み後の配置
        // ================================================================

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // The battle scene gets a new BattleManager and the dungeon scene a new
            // DungeonFloorManager on every load; for both the pending spawn is left untouched.
            if (scene.name == "BattleScene")
            {
                new GameObject("BattleRoot").AddComponent<BattleManager>();
                return;
            }

            if (scene.name == "DungeonScene")
            {
                new GameObject("DungeonRoot").AddComponent<DungeonFloorManager>();
                return;
            }

            // The base entrance replaces any earlier pending spawn. If no BaseEntrance is found,
            // an earlier pending spawn is used instead.
            if (_spawnAtBase)
            {
                _spawnAtBase = false;
                var baseEntrance = UnityEngine.Object.FindFirstObjectByType<BaseEntrance>();
                if (baseEntrance != null)
                    _pendingSpawn = baseEntrance.transform.position;
            }

            if (_pendingSpawn.HasValue)
            {
                // If no player is found, the spawn stays pending so that a later ApplyPendingSpawn
                // call can still place the player.
                var player = UnityEngine.Object.FindFirstObjectByType<FieldPlayerController>();
                if (player != null)
                    ApplyPendingSpawn(player);
            }
        }

        /// <summary>
        /// 指定位置へプレイヤーを置く。地面に届くならその上に載せる。
        /// </summary>
        public void ApplyPendingSpawn(FieldPlayerController player)
        {
            // Does nothing when no spawn is pending, so repeated calls after the first are
            // harmless.
            if (!_pendingSpawn.HasValue || player == null) return;

            // 移動はキャラクターコントローラを無効化してから行う
            var cc = player.GetComponent<CharacterController>();
            Vector3 dest = _pendingSpawn.Value;

            // 指定位置の真上から下方向にレイで足場を探す（トリガーは無視）
            if (Physics.Raycast(dest + Vector3.up * 5f, Vector3.down, out var hit, 30f, -1, QueryTriggerInteraction.Ignore))
            {
                // For example, a controller height of 2 at scale 1 gives a half height of 1, so
                // the player ends up 1.02 above the hit point. Without a controller, 0.8 is used.
                float halfHeight = cc != null ? cc.height * player.transform.localScale.y * 0.5f : 0.8f;
                dest.y = hit.point.y + halfHeight + 0.02f;
            }

            // An enabled CharacterController can override a direct transform write, so the
            // controller is switched off around the teleport.
            if (cc != null) cc.enabled = false;
            player.transform.position = dest;
            if (cc != null) cc.enabled = true;
            // Cleared so that the next scene load does not move the player again.
            _pendingSpawn = null;
        }

        // ================================================================
        // 常時表示HUD
        // ================================================================

        private void OnGUI()
        {
            var st = _state;
            // This is searched on every OnGUI call, which happens several times per frame.
            bool hasClock = FindFirstObjectByType<GameTimeManager>() != null;

            var lines = new List<string>();
            // 時計HUDがあるときは日付・時刻をここには出さない（二重表示を防ぐ）
            if (!hasClock)
            {
                // Chapter 2 shows floor 0 when there is no active run.
                lines.Add(st.Chapter >= 2
                    ? $"第二章  B{st.DungeonRun?.CurrentFloor ?? 0}F  {st.Time.Hour:D2}:{st.Time.Minute:D2}"
                    : $"残り {st.Time.DaysRemaining} 日  {st.Time.Hour:D2}:{st.Time.Minute:D2} {(st.Time.IsNight ? "🌙" : "☀")}");
            }
            lines.Add($"HP {st.PlayerHp}/{st.PlayerMaxHp}   食料 {FoodBar(st.FoodGauge)} {st.FoodGauge:F1}");
            lines.Add(st.Chapter >= 2
                ? $"仲間 {st.Party.Count}人   到達 B{st.MaxDepthReached}F   倒れた仲間 {st.FallenAtFloor.Count}人"
                : $"仲間 {st.Party.Count}人   救出 {st.RescueCount}/{_data.Economy.clearRescueCount}人");

            // The box moves down to y 76 when the clock HUD is present, leaving room for it.
            int y0 = hasClock ? 76 : 8;
            var r = new Rect(8, y0, 300, 22 * lines.Count + 10);
            GUI.Box(r, "");
            for (int i = 0; i < lines.Count; i++)
                GUI.Label(new Rect(16, y0 + 4 + 22 * i, 290, 22), lines[i]);

            // Expired notices are pruned before drawing. The rest stack downward 28 pixels apart,
            // centred on the screen.
            _notices.RemoveAll(n => Time.unscaledTime > n.until);
            for (int i = 0; i < _notices.Count; i++)
            {
                var pos = new Rect(Screen.width / 2f - 220, 40 + 28 * i, 440, 26);
                GUI.Box(pos, "");
                var style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
                GUI.Label(pos, _notices[i].text, style);
            }
        }

        private static string FoodBar(float gauge)
        {
            // Uses five slots. For example, 2.7 gives two full squares, a half marker and two
            // empty squares. Max keeps the empty count from going negative when the gauge is above
            // 5.
            int full = Mathf.FloorToInt(gauge);
            bool half = gauge - full >= 0.5f;
            return new string('■', full) + (half ? "▲" : "") + new string('□', Mathf.Max(0, 5 - full - (half ? 1 : 0)));
        }
    }
}
