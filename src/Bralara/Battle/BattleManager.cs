/*
 * Runs one turn-based battle scene. Start builds the allies from the game state and the enemies
 * from the pending request, and OnGUI then draws the panels and command buttons every frame. A
 * fight or item command resolves the player's action, lets each living companion and enemy act,
 * then checks for a win or loss; fleeing ends the battle at once. Finish rolls loot on a win and
 * schedules Return 1.6 seconds later, which writes companion HP back to the dungeon run and passes
 * a BattleResult to GameRoot. The _finished flag blocks a second finish and hides the commands.
 */
using System.Collections.Generic;
using System.Linq;
using Bralara.Core;
using UnityEngine;

namespace Bralara.Battle
{
    /// <summary>
    /// ターン制バトルの実行。終了時は結果とドロップを返す。
    /// </summary>
    public class BattleManager : MonoBehaviour
    {
        /// <summary>
        /// Per-battle fighter state. Attack clamps Hp at 0, so Alive turns false exactly when a hit
        /// brings Hp to 0.
        /// </summary>
        private class Combatant
        {
            public string Name;
            public string CharacterId;   // 戦闘後のHP同期用(主人公はnull)
            public int Hp, MaxHp, Atk, Def;
            public bool IsPlayer;
            public bool Alive => Hp > 0;
        }

        private readonly List<Combatant> _allies = new List<Combatant>();
        private readonly List<Combatant> _enemies = new List<Combatant>();
        /// <summary>
        /// Filled only for regular enemy groups. The fallen-companion enemy and the default enemy
        /// add nothing here, so they contribute nothing to the list passed to LootSystem.Roll.
        /// </summary>
        private readonly List<EnemyDef> _enemyDefs = new List<EnemyDef>();
        private readonly List<string> _log = new List<string>();
        private int _turns;
        /// <summary>
        /// Return reports Player.Hp minus this value. For example, starting at 40 and ending at 25
        /// gives a delta of -15.
        /// </summary>
        private int _playerStartHp;
        private bool _finished;
        private bool _itemMenuOpen;
        /// <summary>
        /// Holds the outcome from Finish until the delayed Return call reads it.
        /// </summary>
        private BattleOutcome _pendingOutcome;
        private List<ItemGrant> _loot = new List<ItemGrant>();
        private float _foodLoot;

        /// <summary>
        /// Start adds the player first, so index 0 is always the player and companions fill the
        /// rest. AlliesAndEnemiesAct relies on this through Skip(1).
        /// </summary>
        private Combatant Player => _allies[0];

        private void Start()
        {
            var state = GameRoot.State;
            // With no pending request, the street group is used with a copy of the current party.
            var req = state.PendingBattle ?? new BattleRequest
            {
                EnemyGroupId = "grp_street",
                PlayerParty = new List<string>(state.Party),
            };

            // 味方(主人公は現在HPを引き継ぐ。仲間はダンジョン状態から)
            _playerStartHp = state.PlayerHp;
            _allies.Add(new Combatant
            {
                Name = "主人公",
                Hp = state.PlayerHp,
                MaxHp = state.PlayerMaxHp,
                Atk = 12, Def = 3,
                IsPlayer = true,
            });
            var run = state.DungeonRun;
            // The hero id is skipped because the player combatant was added above. A companion
            // with no dungeon run, or with no entry in AllyHp, starts at full
            // DungeonSystem.AllyMaxHp.
            foreach (var m in req.PlayerParty.Where(p => p != "hero"))
            {
                string name = GameRoot.Data.Characters.TryGetValue(m, out var cd) ? cd.name : m;
                int hpCur = run != null && run.AllyHp.TryGetValue(m, out var h) ? h : DungeonSystem.AllyMaxHp;
                _allies.Add(new Combatant
                {
                    Name = name, CharacterId = m,
                    Hp = hpCur, MaxHp = DungeonSystem.AllyMaxHp, Atk = 8, Def = 2,
                });
            }

            // 敵(ハコビト or 倒れた仲間)
            if (req.EnemyGroupId != null && req.EnemyGroupId.StartsWith(DungeonSystem.FallenGroupPrefix))
            {
                // The text after the prefix is the companion's id. It is used for the display name
                // when character data has it, while the stats come from the dungeon config.
                string fid = req.EnemyGroupId.Substring(DungeonSystem.FallenGroupPrefix.Length);
                var dc = GameRoot.Data.Dungeon;
                string fname = GameRoot.Data.Characters.TryGetValue(fid, out var fcd) ? fcd.name : fid;
                _enemies.Add(new Combatant
                {
                    Name = fname + "(ハコビト)",
                    Hp = dc.fallenHp, MaxHp = dc.fallenHp, Atk = dc.fallenAtk, Def = dc.fallenDef,
                });
            }
            else if (GameRoot.Data.EnemyGroups.TryGetValue(req.EnemyGroupId, out var enemyIds))
            {
                foreach (var eId in enemyIds)
                {
                    // Enemy ids that have no definition are skipped without any message.
                    if (!GameRoot.Data.Enemies.TryGetValue(eId, out var def)) continue;
                    _enemyDefs.Add(def);
                    _enemies.Add(new Combatant
                    {
                        Name = def.name, Hp = def.hp, MaxHp = def.hp,
                        Atk = def.atk, Def = def.def,
                    });
                }
            }
            // Guarantees at least one enemy if the group was unknown or every id in it was
            // missing.
            if (_enemies.Count == 0)
            {
                _enemies.Add(new Combatant { Name = "ハコビト", Hp = 30, MaxHp = 30, Atk = 6, Def = 1 });
            }

            Log("敵が現れた！");
        }

        private void Log(string msg)
        {
            _log.Add(msg);
            // Keeps only the newest 8 messages by dropping the oldest. OnGUI sizes the log box
            // from this count.
            if (_log.Count > 8) _log.RemoveAt(0);
        }

        private static int Damage(Combatant from, Combatant to)
        {
            // Integer Random.Range excludes its max, so the roll is -2..2. For example, Atk 12
            // against Def 3 gives 12 - 1 + roll, which is 9 to 13. The floor of 1 means every hit
            // lands for some damage.
            int raw = from.Atk - to.Def / 2 + Random.Range(-2, 3);
            return Mathf.Max(1, raw);
        }

        private void CommandFight()
        {
            var target = _enemies.FirstOrDefault(e => e.Alive);
            // With no living enemy, the command returns without spending a round.
            if (target == null) return;
            Attack(Player, target);
            // Order is the player, then the companions, then the enemies, then the end check.
            // Enemies still act in a round where the player dies mid-round.
            AlliesAndEnemiesAct();
            EndRoundCheck();
        }

        private void CommandItem(ItemDef item)
        {
            // Removes one of the item through a negative AddItem. Healing is capped at MaxHp, so
            // 25/40 with heal 30 ends at 40. Using an item still costs the round.
            GameRoot.State.AddItem(item.id, -1);
            Player.Hp = Mathf.Min(Player.MaxHp, Player.Hp + item.heal);
            Log($"{item.name} を使った。HPが {item.heal} 回復！");
            _itemMenuOpen = false;
            AlliesAndEnemiesAct();
            EndRoundCheck();
        }

        private void CommandFlee()
        {
            Log("うまく逃げ切れた！");
            // Fleeing always succeeds and skips the enemies' turn, and it does not increase
            // _turns.
            Finish(BattleOutcome.Fled);
        }

        private void Attack(Combatant from, Combatant to)
        {
            int dmg = Damage(from, to);
            to.Hp = Mathf.Max(0, to.Hp - dmg);
            Log($"{from.Name} の攻撃！ {to.Name} に {dmg} ダメージ"
                + (to.Alive ? "" : $"。{to.Name} を倒した！"));
        }

        private void AlliesAndEnemiesAct()
        {
            // 仲間の攻撃
            foreach (var ally in _allies.Skip(1).Where(a => a.Alive))
            {
                var target = _enemies.FirstOrDefault(e => e.Alive);
                if (target == null) break;
                Attack(ally, target);
            }
            // 敵の番
            foreach (var en in _enemies.Where(e => e.Alive))
            {
                // The living list is rebuilt for each enemy, so an ally killed earlier in the same
                // round is never targeted again. The target is picked uniformly, and the player
                // can be picked.
                var alive = _allies.Where(a => a.Alive).ToList();
                if (alive.Count == 0) break;
                var target = alive[Random.Range(0, alive.Count)];
                Attack(en, target);
            }
            // Counts rounds in which the others acted, meaning fight and item commands.
            _turns++;
        }

        private void EndRoundCheck()
        {
            // A loss depends only on the player: the battle continues while the player lives, even
            // after every companion has fallen.
            if (_enemies.All(e => !e.Alive))
            {
                Finish(BattleOutcome.Win);
            }
            else if (!Player.Alive)
            {
                Finish(BattleOutcome.Lose);
            }
        }

        private void Finish(BattleOutcome outcome)
        {
            // Stops a second call from rolling loot again or scheduling a second Return.
            if (_finished) return;
            _finished = true;

            if (outcome == BattleOutcome.Win)
            {
                Log("勝利した！");
                // Passes only the regular enemies' definitions, plus a random source that returns
                // 0..n-1.
                var (items, food) = LootSystem.Roll(_enemyDefs, n => Random.Range(0, n));
                _loot = items;
                _foodLoot = food;
                foreach (var g in items)
                {
                    string nm = GameRoot.Data.ItemDefs.TryGetValue(g.id, out var def) ? def.name : g.id;
                    Log($"{nm} ×{g.count} を手に入れた！");
                }
                if (food > 0) Log($"食料を見つけた！(+{food:0.##})");
            }
            else if (outcome == BattleOutcome.Lose)
            {
                Log("全滅してしまった…");
            }

            // During the 1.6 s delay, OnGUI still draws the panels and log but hides the commands
            // because _finished is already set.
            Invoke(nameof(Return), 1.6f);
            _pendingOutcome = outcome;
        }

        private void Return()
        {
            var state = GameRoot.State;
            // 仲間の生存HPをダンジョン状態に同期(敗北/逃走でも減ったHPは持ち帰る)。
            // 死亡した仲間は倒れた者として記録する
            if (state.DungeonRun != null)
            {
                // Only companions have a CharacterId. Living ones write their HP back whatever the
                // outcome. Dead ones go to RecordFallen, and a notice appears only when that call
                // returns true.
                foreach (var a in _allies.Where(x => x.CharacterId != null))
                {
                    if (a.Alive)
                    {
                        state.DungeonRun.AllyHp[a.CharacterId] = a.Hp;
                    }
                    else if (DungeonSystem.RecordFallen(state, a.CharacterId))
                    {
                        GameRoot.Instance.Notify($"{a.Name} が倒れた……もう、動かない。");
                    }
                }
            }
            // The player's HP is reported as a delta from the start value and is not written to
            // the state here.
            GameRoot.Instance.EndBattle(new BattleResult
            {
                Outcome = _pendingOutcome,
                PlayerHpDelta = Player.Hp - _playerStartHp,
                ItemsGained = _loot,
                FoodGained = _foodLoot,
                TurnsElapsed = _turns,
            });
        }

        private void OnGUI()
        {
            // The panels are centred at width 500 and stacked from top to bottom. The enemy box
            // grows 24 px per enemy, the ally box starts below it, and the log box sits below
            // that.
            const int panelW = 500;
            int screenW = Screen.width;

            // --- 敵パネル ---
            GUI.Box(new Rect(screenW / 2f - panelW / 2, 40, panelW, 30 + 24 * _enemies.Count), "― 敵 ―");
            for (int i = 0; i < _enemies.Count; i++)
            {
                var e = _enemies[i];
                GUI.Label(new Rect(screenW / 2f - panelW / 2 + 20, 66 + 24 * i, panelW - 40, 22),
                          e.Alive ? $"{e.Name}  HP {e.Hp}/{e.MaxHp}" : $"{e.Name}  ✕");
            }

            // --- 味方パネル ---
            int allyTop = 90 + 24 * _enemies.Count;
            GUI.Box(new Rect(screenW / 2f - panelW / 2, allyTop, panelW, 30 + 24 * _allies.Count), "― 味方 ―");
            for (int i = 0; i < _allies.Count; i++)
            {
                var a = _allies[i];
                GUI.Label(new Rect(screenW / 2f - panelW / 2 + 20, allyTop + 26 + 24 * i, panelW - 40, 22),
                          $"{a.Name}  HP {a.Hp}/{a.MaxHp}" + (a.IsPlayer ? "" : "(自動)"));
            }

            // --- ログ ---
            int logTop = allyTop + 30 + 10 + 24 * _allies.Count;
            GUI.Box(new Rect(screenW / 2f - panelW / 2, logTop, panelW, 26 + 18 * _log.Count), "");
            for (int i = 0; i < _log.Count; i++)
                GUI.Label(new Rect(screenW / 2f - panelW / 2 + 16, logTop + 8 + 18 * i, panelW - 30, 18), _log[i]);

            // Once the battle is finished, only the panels and log remain on screen.
            if (_finished) return;

            // --- コマンド ---
            float btnY = Screen.height - 60;
            if (!_itemMenuOpen)
            {
                if (GUI.Button(new Rect(screenW / 2f - 240, btnY, 150, 40), "たたかう")) CommandFight();
                if (GUI.Button(new Rect(screenW / 2f - 75, btnY, 150, 40), "どうぐ")) _itemMenuOpen = true;
                if (GUI.Button(new Rect(screenW / 2f + 90, btnY, 150, 40), "にげる")) CommandFlee();
            }
            else
            {
                // Lists only owned items that have a definition and a positive heal. Their buttons
                // stack upward from the bottom row, 44 px apart.
                var usable = GameRoot.State.Items
                    .Select(kv => (def: GameRoot.Data.ItemDefs.GetValueOrDefault(kv.Key), count: kv.Value))
                    .Where(x => x.def != null && x.def.heal > 0)
                    .ToList();
                float ty = btnY - 44 * usable.Count - 8;
                foreach (var (def, count) in usable)
                {
                    if (GUI.Button(new Rect(screenW / 2f - 160, ty, 320, 38),
                                   $"{def.name} ×{count}(HP+{def.heal})"))
                    {
                        CommandItem(def);
                        // Stops drawing this frame's menu, which was built from the list as it was
                        // before the item was used.
                        return;
                    }
                    ty += 44;
                }
                // With no usable items, ty equals the start row, so the label sits just above the
                // back button.
                if (usable.Count == 0) GUI.Label(new Rect(screenW / 2f - 160, ty - 30, 320, 24), "使える道具がない");
                if (GUI.Button(new Rect(screenW / 2f - 160, btnY, 320, 38), "もどる")) _itemMenuOpen = false;
            }
        }
    }
}
