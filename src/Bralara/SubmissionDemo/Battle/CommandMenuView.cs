/*
 * Runs a vertical command menu. SelectionRelay routes every selection, from keys or pointer, into
 * SetSelected, which swaps sprites and reports moves through onMoved. Update eases each entry's
 * scale toward selectedScale or idleScale. While the menu owns focus and is interactable, Update
 * also reselects an entry whenever the EventSystem's selection becomes null. Focus starts that
 * ownership, and SetInteractable(false) or ReleaseFocus ends it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// コマンドの選択肢を並べて持つ。
    /// 選択中は絵を差し替えて少し大きくし、カーソル移動は onMoved で知らせる。
    /// </summary>
    public sealed class CommandMenuView : MonoBehaviour
    {
        /// <summary>
        /// 選択中は枠の絵を差し替え、大きさも 8% 上げる。
        /// </summary>
        public float selectedScale = 1.08f;
        public float idleScale = 1f;
        /// <summary>
        /// This multiplies unscaled delta time to form the per-frame Lerp factor, so scaling still
        /// animates when timeScale is 0. At 60 fps the factor is about 0.23.
        /// </summary>
        public float scaleSpeed = 14f;

        [Serializable]
        public sealed class Entry
        {
            public string id;
            public Button button;
            public Image image;
            public Sprite idle;
            public Sprite selected;
        }

        /// <summary>
        /// Array order sets up and down navigation.
        /// </summary>
        public Entry[] entries;

        /// <summary>
        /// This stays null until the first selection.
        /// </summary>
        string _selectedId;
        bool _interactable;
        bool _ownsFocus;

        public string SelectedId => _selectedId;

        void Awake()
        {
            foreach (var entry in entries)
            {
                // Each lambda captures its own entry, so selecting a button reports that button's
                // id.
                SelectionRelay.Attach(entry.button.gameObject,
                    _ => SetSelected(entry.id));
            }
            // 縦一列。上下の端は輪にして結ぶ。
            for (int i = 0; i < entries.Length; i++)
            {
                var nav = new Navigation { mode = Navigation.Mode.Explicit };
                // The indices wrap around. With 3 entries, Up from index 0 goes to index 2, and
                // Down from the last entry goes to index 0.
                nav.selectOnUp = entries[(i + entries.Length - 1) % entries.Length].button;
                nav.selectOnDown = entries[(i + 1) % entries.Length].button;
                entries[i].button.navigation = nav;
            }
        }

        /// <summary>選択が別の項目へ動いたとき（カーソルが動いた音を鳴らす）。</summary>
        public Action onMoved;

        public void SetSelected(string id)
        {
            // The first selection (from null) and reselecting the same id do not count as moves,
            // so neither plays the cursor sound.
            bool moved = _selectedId != null && _selectedId != id;
            // 選べない間は乗っても音を出さない。
            if (moved && _interactable) onMoved?.Invoke();
            _selectedId = id;
            foreach (var e in entries)
            {
                e.image.sprite = e.id == id ? e.selected : e.idle;
            }
        }

        /// <summary>
        /// 選べない間は押せないだけでなく、選択の取り戻しもやめる。
        /// </summary>
        public void SetInteractable(bool on)
        {
            _interactable = on;
            // Turning the menu off drops focus ownership, so Focus must be called again after
            // turning it back on.
            if (!on) _ownsFocus = false;
            foreach (var e in entries)
            {
                e.button.interactable = on;
            }
        }

        /// <summary>場を畳んだとき、選択の取り戻しを止める。</summary>
        public void ReleaseFocus()
        {
            _ownsFocus = false;
        }

        public void Focus()
        {
            _ownsFocus = true;
            // Falls back to the first entry when nothing is selected or the id is not found.
            var target = Find(_selectedId) ?? entries[0];
            // Selecting the button triggers its SelectionRelay, which calls SetSelected.
            EventSystem.current?.SetSelectedGameObject(target.button.gameObject);
        }

        void Update()
        {
            foreach (var e in entries)
            {
                float want = e.id == _selectedId ? selectedScale : idleScale;
                var rt = e.image.rectTransform;
                rt.localScale = Vector3.Lerp(
                    rt.localScale, Vector3.one * want, Time.unscaledDeltaTime * scaleSpeed);
            }
            // 選択が外れたら取り戻す。
            if (_ownsFocus && _interactable && EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == null)
            {
                // Focus is called again only when no object at all is selected, so a selection
                // elsewhere is left alone.
                Focus();
            }
        }

        /// <summary>
        /// This is a linear search, and the first match wins if ids repeat.
        /// </summary>
        Entry Find(string id)
        {
            foreach (var e in entries)
            {
                if (e.id == id) return e;
            }
            return null;
        }
    }
}
