/*
 * The weapon menu. Show gives each weapon in the state one row and hides spare rows, rewires click
 * handlers, builds wrapped vertical navigation with back last, and highlights the first entry.
 * SelectionRelay sends selections into Highlight. Focus and Update keep the EventSystem's
 * selection on the highlighted item until Hide.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 武器の一覧。戻るは一覧の最後に並ぶ。
    /// </summary>
    public sealed class WeaponListView : MonoBehaviour
    {
        /// <summary>
        /// Only as many weapons as there are rows can be shown.
        /// </summary>
        public WeaponRowView[] rows;
        public Button backButton;
        public Image backPlate;
        public Sprite backIdle;
        public Sprite backSelected;
        public TMPro.TMP_Text backText;

        Selectable _current;
        bool _ownsFocus;
        /// <summary>
        /// Set on each Show; the single listener added in Awake calls whatever is stored here.
        /// </summary>
        Action _onBack;

        /// <summary>選択が動いたとき（カーソルが動いた音を鳴らす）。</summary>
        public Action onMoved;

        void Awake()
        {
            foreach (var r in rows)
            {
                SelectionRelay.Attach(r.button.gameObject,
                    _ => Highlight(r.button));
            }
            SelectionRelay.Attach(backButton.gameObject,
                _ => Highlight(backButton));
            // Added once here, so repeated Show calls change only _onBack and never stack back
            // listeners.
            backButton.onClick.AddListener(() => _onBack?.Invoke());
        }

        /// <summary>
        /// 中身を差し替えて表示する。戻るを押したときの動きは onBack で渡す。
        /// </summary>
        public void Show(BattleDemoState state, Action<Weapon> onChoose, Action onBack)
        {
            _onBack = onBack;
            gameObject.SetActive(true);
            var order = new System.Collections.Generic.List<Selectable>();
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // Rows beyond the weapon count are hidden and left out of navigation.
                bool used = i < state.Weapons.Count;
                row.gameObject.SetActive(used);
                if (!used) continue;
                var weapon = state.Weapons[i];
                row.Bind(weapon, state.CanUse(weapon));
                // Clearing first keeps a reused row from firing an earlier Show's weapon as well.
                row.button.onClick.RemoveAllListeners();
                // weapon is declared inside the loop, so each row's lambda keeps its own weapon.
                row.button.onClick.AddListener(() => onChoose(weapon));
                order.Add(row.button);
            }
            order.Add(backButton);

            // Example: with 2 weapons the order is [w0, w1, back]. Up from w0 wraps to back, and
            // Down from back goes to w0.
            for (int i = 0; i < order.Count; i++)
            {
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                nav.selectOnUp = order[(i + order.Count - 1) % order.Count];
                nav.selectOnDown = order[(i + 1) % order.Count];
                order[i].navigation = nav;
            }
            // This starts on the first weapon, or on back when there are no weapons. Because the
            // object is already active, a previous different _current also plays the move sound.
            Highlight(order[0]);
        }

        public void Highlight(Selectable target)
        {
            // 開いている間だけ音を鳴らす。
            if (_current != null && _current != target && gameObject.activeInHierarchy)
            {
                onMoved?.Invoke();
            }
            _current = target;
            foreach (var r in rows)
            {
                r.SetHighlight(r.button == target);
            }
            bool onBack = target == backButton;
            backPlate.sprite = onBack ? backSelected : backIdle;
            backText.color = onBack ? WeaponRowView.Cream : WeaponRowView.Muted;
        }

        public void Focus()
        {
            _ownsFocus = true;
            // Ownership is set even when nothing has been highlighted yet, so Update keeps
            // retrying.
            if (_current != null)
            {
                EventSystem.current?.SetSelectedGameObject(_current.gameObject);
            }
        }

        void Update()
        {
            // Unlike the command menu, this check ignores interactability; only Hide stops it.
            if (_ownsFocus && EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == null)
            {
                Focus();
            }
        }

        public void Hide()
        {
            _ownsFocus = false;
            gameObject.SetActive(false);
        }
    }
}
