/*
 * Shows a full-screen list of options and pauses the game while open. Show saves timeScale only on
 * the first open and sets it to 0; Close restores it. Keyboard input moves a wrapping selection,
 * and confirming a choice or clicking a button goes through Select. Select closes first when the
 * option asks for it, then runs the option's callback. The body text comes from a function that is
 * called again on every draw, so it can change while the menu is open.
 */
using System;
using System.Collections.Generic;
using Bralara.Core;
using UnityEngine;
using UnityEngine.InputSystem;
 
namespace Bralara.UI
{
    /// <summary>
    /// 分岐イベント用の全画面メニュー。
    /// 表示中はtimeScale=0。上下キー/WASDで選択、Space/Enterで確定。
    /// </summary>
    public class FullScreenMenu : MonoBehaviour
    {
        public class Option
        {
            public string Label;
            /// <summary>
            /// Called after the menu closes when CloseOnSelect is true, or with the menu still open
            /// when it is false.
            /// </summary>
            public Action OnSelect;
            /// <summary>選択後にメニューを閉じるか（既定: 閉じる）</summary>
            public bool CloseOnSelect = true;
        }

        private float _prevTimeScale = 1f;
        public static FullScreenMenu Instance { get; private set; }
        public static bool IsOpen => Instance != null && Instance._options != null;

        private string _title;
        /// <summary>
        /// Evaluated on each OnGUI call rather than once in Show.
        /// </summary>
        private Func<string> _body;
        private List<Option> _options;
        private int _selected;

        private void Awake() => Instance = this;

        public void Show(string title, Func<string> body, List<Option> options)
        {
            // Reopening replaces the contents and resets the selection but keeps the scale saved
            // at the first open.
            bool alreadyOpen = _options != null;
            _title = title;
            _body = body;
            _options = options;
            _selected = 0;
            if (!alreadyOpen) _prevTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }

        public void Close()
        {
            // Closing an already closed menu does nothing, so the saved scale is restored only
            // once.
            if (_options == null) return;
            _options = null;
            _body = null;
            Time.timeScale = _prevTimeScale;
        }

        private void Update()
        {
            if (_options == null) return;
            var kb = Keyboard.current;
            if (kb == null) return;
            if (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame)
                _selected = (_selected + 1) % _options.Count;
            if (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame)
                _selected = (_selected - 1 + _options.Count) % _options.Count;
            if (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame
                || kb.eKey.wasPressedThisFrame)
                Select(_options[_selected]);
        }

        private void Select(Option opt)
        {
            // Closing before the callback lets the callback open a new menu without that menu
            // being closed right afterwards.
            if (opt.CloseOnSelect) Close();
            opt.OnSelect?.Invoke();
        }

        private void OnGUI()
        {
            if (_options == null) return;

            var prev = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.88f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = prev;

            int w = Mathf.Min(560, Screen.width - 60);
            string bodyText = _body?.Invoke() ?? "";
            // The height grows with body lines and options. For example, 2 body lines and 3
            // options give 120+44+144 = 308.
            int h = 120 + 22 * bodyText.Split('\n').Length + 48 * _options.Count;
            var box = new Rect((Screen.width - w) / 2f, (Screen.height - h) / 2f, w, h);
            GUI.Box(box, "");

            var titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleCenter };
            var bodyStyle = new GUIStyle(GUI.skin.label) { fontSize = 14, wordWrap = true };
            GUI.Label(new Rect(box.x, box.y + 12, w, 28), "― " + _title + " ―", titleStyle);
            GUI.Label(new Rect(box.x + 28, box.y + 48, w - 56, 22 * (bodyText.Split('\n').Length + 1)),
                bodyText, bodyStyle);

            // Buttons start just below the body text and are placed 48 pixels apart.
            float y = box.y + 66 + 22 * bodyText.Split('\n').Length;
            for (int i = 0; i < _options.Count; i++)
            {
                string mark = i == _selected ? "▶ " : "   ";
                if (GUI.Button(new Rect(box.x + 40, y, w - 80, 40), mark + _options[i].Label))
                {
                    Select(_options[i]);
                    // Select may have closed the menu or replaced the options, so the loop stops
                    // rather than reading a changed list.
                    break;
                }
                y += 48;
            }
        }
    }
}
