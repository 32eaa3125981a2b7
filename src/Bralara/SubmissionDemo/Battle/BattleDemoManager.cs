/*
 * Builds the whole battle screen in code at Start, then runs it through callbacks. The command
 * menu opens the weapon list. A weapon choice arms the two unit buttons as targets. A target click
 * runs one turn from BattleDemoState and plays its events as coroutines. Each step locks the one
 * before it, so only one of these takes input at a time. _state and _weapon carry the choice from
 * step to step, and the status line is refreshed from _state.Summary after every turn. Escape or
 * the leave entry goes back to the selection scene through DemoNavigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 戦闘デモの画面。部品をコードで組み、BattleDemoState の 1 ターンを選ばせて、出来事を順に見せる。
    ///   たたかう → 武器 → 対象 → PlayRound。少年F が敵に回ったあとは一発（Strike）で終わり、選択画面へ戻る。
    /// 絵は仮の無地、効果音の素材は空のまま。
    /// </summary>
    public sealed class BattleDemoManager : MonoBehaviour
    {
        /// <summary>
        /// Played only from callbacks: cursor moves in the menu and list, the moment of each hit,
        /// and each spoken toast.
        /// </summary>
        public SfxSet cursorSfx = new SfxSet();
        public SfxSet hitSfx = new SfxSet();
        public SfxSet voiceSfx = new SfxSet();

        /// <summary>
        /// The scene's one battle state: every view is bound to one of its combatants, and each
        /// turn is asked of it.
        /// </summary>
        readonly BattleDemoState _state = new BattleDemoState();
        EnemyUnitView _enemy;
        EnemyUnitView _boyF;
        CommandMenuView _menu;
        WeaponListView _list;
        HonneToastView _toast;
        TMP_Text _status;
        /// <summary>
        /// Set in ChooseWeapon and held until a target is clicked.
        /// </summary>
        Weapon _weapon;

        void Start()
        {
            // An Input System UI module, so keyboard navigation and submit reach the buttons.
            new GameObject("EventSystem", typeof(EventSystem), typeof(InputSystemUIInputModule));
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            // Built inactive, so that each view's Awake and OnEnable run once its fields are set.
            canvas.SetActive(false);
            var root = canvas.transform;
            // New RectTransforms anchor to the parent's centre, so the enemy stands 300 to the
            // right and the boy 300 to the left.
            _enemy = Unit(root, _state.Enemy, 300f);
            _boyF = Unit(root, _state.BoyF, -300f);
            _status = Label(root, "Status", "", new Vector2(0f, 320f), 1000f);

            var menu = Node(root, "CommandMenu", new Vector2(-420f, -240f), new Vector2(240f, 140f));
            _menu = menu.gameObject.AddComponent<CommandMenuView>();
            // Two entries 60 apart; each id also becomes the name of its GameObject.
            _menu.entries = new[]
            {
                Entry(menu, "fight", "たたかう", 30f, OpenWeapons),
                Entry(menu, "leave", "選択画面へ", -30f, Leave),
            };
            _menu.onMoved = () => cursorSfx.Play();

            var list = Node(root, "WeaponList", new Vector2(0f, -220f), new Vector2(560f, 200f));
            // Hidden here, so it stays out of sight when the canvas is switched on at the end of
            // Start.
            list.gameObject.SetActive(false);
            _list = list.gameObject.AddComponent<WeaponListView>();
            // One row per weapon, stepping down 60 from y=60. With three weapons the rows sit at
            // 60, 0 and -60, and the back plate lands at 60 - 3*60 = -120, one step below the last
            // row.
            _list.rows = new WeaponRowView[_state.Weapons.Count];
            for (int i = 0; i < _list.rows.Length; i++) _list.rows[i] = Row(list, 60f - i * 60f);
            _list.backPlate = Img(list, "Back", new Vector2(0f, 60f - _list.rows.Length * 60f), new Vector2(520f, 50f));
            _list.backButton = _list.backPlate.gameObject.AddComponent<Button>();
            _list.backText = Label(_list.backPlate.transform, "Label", "もどる", Vector2.zero, 200f);
            _list.onMoved = () => cursorSfx.Play();

            var toast = Img(root, "HonneToast", Vector2.zero, new Vector2(520f, 74f));
            toast.gameObject.SetActive(false);
            _toast = toast.gameObject.AddComponent<HonneToastView>();
            _toast.body = toast.rectTransform;
            _toast.group = toast.gameObject.AddComponent<CanvasGroup>();
            _toast.text = Label(toast.transform, "Line", "", Vector2.zero, 480f);

            canvas.SetActive(true);
            // Before any turn, the status line shows the starting state.
            _status.text = _state.Summary();
            OpenMenu();
        }

        void Update()
        {
            var kb = Keyboard.current;
            // Escape leaves at any moment, even in the middle of an animation; Leave ignores
            // repeats while a load is pending.
            if (kb != null && kb.escapeKey.wasPressedThisFrame) Leave();
        }

        void Leave()
        {
            // IsLoading stays true from the load call until the scene has loaded, so a second
            // Escape, or the automatic leave after a Strike, can't start another load.
            if (!DemoNavigation.IsLoading) DemoNavigation.ReturnToMenu();
        }

        void OpenMenu()
        {
            _menu.SetInteractable(true);
            _menu.Focus();
        }

        void OpenWeapons()
        {
            // The menu is locked while the list is open. The back callback undoes this by hiding
            // the list and reopening the menu.
            _menu.SetInteractable(false);
            _list.Show(_state, ChooseWeapon, () =>
            {
                _list.Hide();
                OpenMenu();
            });
            _list.Focus();
        }

        /// <summary>武器が決まったら、敵側の対象を左右で選ばせる。</summary>
        void ChooseWeapon(Weapon weapon)
        {
            _weapon = weapon;
            _list.Hide();
            // The target buttons are chained in a ring: left and up go to the previous one, right
            // and down to the next, wrapping at the ends. With two targets, both neighbours of
            // each button are the other one; with one target, they are the button itself.
            var targets = new List<Button>();
            // ViewOf maps every combatant that isn't BoyF to the enemy view.
            foreach (var c in _state.Targets) targets.Add(ViewOf(c).selectButton);
            for (int i = 0; i < targets.Count; i++)
            {
                var prev = targets[(i + targets.Count - 1) % targets.Count];
                var next = targets[(i + 1) % targets.Count];
                targets[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = prev, selectOnUp = prev, selectOnRight = next, selectOnDown = next,
                };
                // Buttons become clickable only here, so no target can be chosen before a weapon.
                targets[i].interactable = true;
            }
            // Focus starts on the first target in _state.Targets order.
            EventSystem.current.SetSelectedGameObject(targets[0].gameObject);
        }

        void ChooseTarget(Combatant target)
        {
            // Both buttons are locked and both cursors hidden before playback, so a second click
            // can't start another turn while events are shown. ChooseWeapon re-enables them for
            // the next turn.
            foreach (var v in new[] { _enemy, _boyF })
            {
                v.selectButton.interactable = false;
                v.ShowCursor(false);
            }
            // Once BoyF has converted, the turn is a single Strike event; otherwise the turn is
            // the list PlayRound returns.
            StartCoroutine(Play(_state.BoyFConverted
                ? new List<BattleEvent> { _state.Strike(_weapon, target) }
                : _state.PlayRound(_weapon, target)));
        }

        /// <summary>出来事を起きた順に見せる。一発（Strike）のあとは選択画面へ戻る。</summary>
        IEnumerator Play(List<BattleEvent> events)
        {
            foreach (var e in events)
            {
                // Each case waits for its animation to finish, so events play strictly one after
                // another.
                switch (e.Kind)
                {
                    // These have no figure to move, so Attack applies the hit at once.
                    case BattleEventKind.PlayerAttack:
                    case BattleEventKind.Strike:
                        yield return Attack(null, e);
                        break;
                    case BattleEventKind.AllyAttack:
                        yield return Attack(_boyF, e);
                        break;
                    case BattleEventKind.EnemyAttack:
                        yield return Attack(_enemy, e);
                        // After an enemy hit, a pink popup over the boy shows e.RateBefore and
                        // e.RateAfter side by side.
                        yield return _boyF.Popup($"仲間化率 {e.RateBefore}% → {e.RateAfter}%",
                            new Color(1f, 0.6f, 0.75f), 0.9f);
                        break;
                    default:
                        // Every other kind is a spoken line, shown as a toast beside the boy's
                        // figure with the voice sound.
                        yield return _toast.Show(e.Line, _boyF.figure.rectTransform, 1.2f, () => voiceSfx.Play());
                        if (e.Kind == BattleEventKind.Conversion)
                        {
                            // 少年F は敵側へ渡り、HP を持って現れ直す。
                            ((RectTransform)_boyF.transform).anchoredPosition = new Vector2(540f, 40f);
                            _boyF.Refresh();
                            yield return _boyF.Appear(0.4f);
                        }
                        break;
                }
            }
            _status.text = _state.Summary();
            // Only the first event decides what comes next. A list that starts with a Strike waits
            // 1.5 s and leaves for the selection screen; any other list reopens the command menu
            // for the next turn.
            if (events[0].Kind != BattleEventKind.Strike)
            {
                OpenMenu();
                yield break;
            }
            yield return new WaitForSeconds(1.5f);
            Leave();
        }

        /// <summary>actor があれば踏み込み、届いたところで相手が弾かれ、ダメージが浮かぶ。</summary>
        IEnumerator Attack(EnemyUnitView actor, BattleEvent e)
        {
            var target = ViewOf(e.Target);
            // The hit itself plays the sound and refreshes the target's view to its new HP. It
            // then starts the recoil and the damage popup on the target's own component, so they
            // run alongside this coroutine instead of holding it.
            Action impact = () =>
            {
                hitSfx.Play();
                target.Refresh();
                // A null weapon counts as not water, since the lifted comparison with null is
                // false.
                target.StartCoroutine(target.HitReact(e.Weapon?.Attribute == WeaponAttribute.Water));
                target.StartCoroutine(target.Popup(e.Damage.ToString(), Color.white, 0.6f));
            };
            if (actor == null) impact();
            else yield return actor.Lunge(new Vector2(actor.Bound.Faction == Faction.Ally ? 60f : -60f, 0f), 0.3f, impact);
            // A fixed 0.7 s pause after every hit keeps events from running together.
            yield return new WaitForSeconds(0.7f);
        }

        EnemyUnitView ViewOf(Combatant c) => c == _state.BoyF ? _boyF : _enemy;

        /// <summary>
        /// Builds one combatant's view in a 200x260 node: the figure, the HP bar above it, the
        /// cursor above the bar, the name below, and a hidden popup. It binds the view to the
        /// combatant last.
        /// </summary>
        EnemyUnitView Unit(Transform parent, Combatant c, float x)
        {
            var root = Node(parent, c.Id, new Vector2(x, 40f), new Vector2(200f, 260f));
            var v = root.gameObject.AddComponent<EnemyUnitView>();
            v.figure = Img(root, "Figure", Vector2.zero, new Vector2(160f, 220f));
            v.hpRoot = Img(root, "Hp", new Vector2(0f, 140f), new Vector2(160f, 12f)).gameObject;
            v.hpFill = Img(v.hpRoot.transform, "Fill", Vector2.zero, new Vector2(160f, 12f));
            v.hpFill.color = WeaponRowView.Blue;
            // A horizontally filled image, so the bar's fill amount can stand for the HP fraction.
            v.hpFill.type = Image.Type.Filled;
            v.hpFill.fillMethod = Image.FillMethod.Horizontal;
            v.cursor = Img(root, "Cursor", new Vector2(0f, 175f), new Vector2(24f, 24f));
            v.cursor.gameObject.SetActive(false);
            v.nameText = Label(root, "Name", "", new Vector2(0f, -150f), 200f);
            v.popup = Label(root, "Popup", "", new Vector2(0f, 100f), 400f);
            v.popup.gameObject.SetActive(false);
            v.selectButton = root.gameObject.AddComponent<Button>();
            v.selectButton.interactable = false;
            // The click captures this unit's combatant, so each button picks its own target.
            v.selectButton.onClick.AddListener(() => ChooseTarget(c));
            // Whichever unit gets selected shows its cursor and the other hides its own. The
            // fields are read when the callback runs, and by then both views are assigned.
            SelectionRelay.Attach(root.gameObject, _ =>
            {
                _enemy.ShowCursor(v == _enemy);
                _boyF.ShowCursor(v == _boyF);
            });
            v.Bind(c);
            return v;
        }

        /// <summary>
        /// A 220x50 plate with a Button and a label; the id names the plate's GameObject.
        /// </summary>
        static CommandMenuView.Entry Entry(Transform parent, string id, string label, float y, UnityAction onClick)
        {
            var image = Img(parent, id, new Vector2(0f, y), new Vector2(220f, 50f));
            var button = image.gameObject.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            Label(image.transform, "Label", label, Vector2.zero, 200f);
            return new CommandMenuView.Entry { id = id, button = button, image = image };
        }

        /// <summary>
        /// One weapon row: a 520x50 plate holding name, power, element box and SP from left to
        /// right, with a CanvasGroup on the plate itself.
        /// </summary>
        static WeaponRowView Row(Transform parent, float y)
        {
            var plate = Img(parent, "Row", new Vector2(0f, y), new Vector2(520f, 50f));
            var r = plate.gameObject.AddComponent<WeaponRowView>();
            r.plate = plate;
            r.button = plate.gameObject.AddComponent<Button>();
            r.group = plate.gameObject.AddComponent<CanvasGroup>();
            r.nameText = Label(plate.transform, "Name", "", new Vector2(-170f, 0f), 160f);
            r.powerLabel = Label(plate.transform, "PowerLabel", "POWER", new Vector2(-30f, 0f), 100f);
            r.powerValue = Label(plate.transform, "Power", "", new Vector2(50f, 0f), 60f);
            r.elementBox = Img(plate.transform, "Element", new Vector2(110f, 0f), new Vector2(36f, 36f));
            r.elementText = Label(r.elementBox.transform, "Text", "", Vector2.zero, 36f);
            r.spLabel = Label(plate.transform, "SpLabel", "SP", new Vector2(170f, 0f), 50f);
            r.spValue = Label(plate.transform, "Sp", "", new Vector2(220f, 0f), 50f);
            return r;
        }

        /// <summary>
        /// Each node keeps centre anchors and pivot, so pos is an offset from the parent's centre.
        /// SetParent with false keeps these local values as given.
        /// </summary>
        static RectTransform Node(Transform parent, string name, Vector2 pos, Vector2 size)
        {
            var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
            return rt;
        }

        static Image Img(Transform parent, string name, Vector2 pos, Vector2 size)
        {
            var image = Node(parent, name, pos, size).gameObject.AddComponent<Image>();
            // Every image starts navy; callers recolour where needed, as with the HP fill.
            image.color = WeaponRowView.Navy;
            return image;
        }

        static TMP_Text Label(Transform parent, string name, string text, Vector2 pos, float width)
        {
            // Labels are always 40 high with 24-point text; only the width varies.
            var label = Node(parent, name, pos, new Vector2(width, 40f)).gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = 24f;
            return label;
        }
    }
}
