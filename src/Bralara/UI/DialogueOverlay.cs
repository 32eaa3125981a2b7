/*
 * Shows a list of script lines one at a time and pauses the game while doing so. Show stores the
 * lines and sets timeScale to 0, saving the previous value the first time. Update advances on
 * Space, Enter, E or a left click; after the last line, Close restores the scale and runs the
 * completion callback. OnGUI draws the current line. IsOpen is true while the lines list is set.
 */
using System;
using System.Collections.Generic;
using Bralara.Core;
using UnityEngine;
using UnityEngine.InputSystem;
 
namespace Bralara.UI
{
    /// <summary>
    /// スクリプトの台詞を小窓イベントウィンドウで順に表示する共通UI。
    /// Show中はtimeScale=0で現在のシーンを背後に止める。
    /// </summary>
    public class DialogueOverlay : MonoBehaviour
    {
        private float _prevTimeScale = 1f;
        public static DialogueOverlay Instance { get; private set; }
        public static bool IsOpen => Instance != null && Instance._lines != null;

        private List<ScriptLine> _lines;
        private int _index;
        private Action _onComplete;

        private void Awake() => Instance = this;

        public void Show(List<ScriptLine> lines, Action onComplete)
        {
            // A null or empty list runs the callback at once, without pausing.
            if (lines == null || lines.Count == 0)
            {
                onComplete?.Invoke();
                return;
            }
            // The scale is restored on Close. Calling Show while open replaces the callback and
            // keeps the scale saved when the dialogue opened.
            if (_lines == null) _prevTimeScale = Time.timeScale;
            _lines = lines;
            _index = 0;
            _onComplete = onComplete;
            Time.timeScale = 0f;
        }

        private void Update()
        {
            if (_lines == null) return;
            var kb = Keyboard.current;
            var mouse = Mouse.current;
            bool advance = (kb != null && (kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame
                                           || kb.eKey.wasPressedThisFrame))
                           || (mouse != null && mouse.leftButton.wasPressedThisFrame);
            if (!advance) return;
            _index++;
            if (_index >= _lines.Count) Close();
        }

        private void Close()
        {
            // The callback is cleared before it is invoked, so the callback can call Show again.
            // That new Show then saves the scale that was just restored.
            _lines = null;
            Time.timeScale = _prevTimeScale;
            var cb = _onComplete;
            _onComplete = null;
            cb?.Invoke();
        }

        private void OnGUI()
        {
            if (_lines == null) return;
            var line = _lines[_index];

            // The width is capped at 760 and kept 20 pixels inside each screen edge.
            int w = Mathf.Min(760, Screen.width - 40);
            var box = new Rect((Screen.width - w) / 2f, Screen.height - 170, w, 150);
            GUI.Box(box, "");
            GUI.Label(new Rect(box.x + 16, box.y + 10, w - 32, 24), "【" + line.speaker + "】");
            var style = new GUIStyle(GUI.skin.label) { wordWrap = true, fontSize = 15 };
            GUI.Label(new Rect(box.x + 16, box.y + 38, w - 32, 80), line.text, style);
            var hint = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.LowerRight, fontSize = 11 };
            GUI.Label(new Rect(box.x + 16, box.y + 118, w - 32, 20),
                $"({_index + 1}/{_lines.Count})  Space/クリックで進む", hint);
        }
    }
}
