/*
 * A chapter-result overlay drawn with IMGUI while open. Show freezes the game by saving timeScale
 * and setting it to 0, and Hide restores the saved value. OnGUI draws the rescue count against the
 * goal read from GameRoot, plus two buttons that hand control back to GameRoot.
 */
using Bralara.Core;
using UnityEngine;

namespace Bralara.UI
{
    /// <summary>
    /// 第1章の結果画面。日数が尽きたら救出した人数を見せ、第2章へ進むか、はじめからにするかを選ばせる。
    /// 表示中はtimeScale=0。
    /// </summary>
    public class ResultOverlay : MonoBehaviour
    {
        private float _prevTimeScale = 1f;
        public static ResultOverlay Instance { get; private set; }
        /// <summary>
        /// False when no overlay has woken yet, so callers can ask without checking Instance first.
        /// </summary>
        public static bool IsOpen => Instance != null && Instance._open;

        private bool _open;

        private void Awake() => Instance = this;

        public void Show()
        {
            // A second Show returns early, so the saved scale is never overwritten with 0.
            if (_open) return;
            _open = true;
            _prevTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }

        public void Hide()
        {
            // Hiding a closed overlay does nothing and does not touch timeScale.
            if (!_open) return;
            _open = false;
            Time.timeScale = _prevTimeScale;
        }

        /// <summary>
        /// OnGUI still runs at timeScale 0, so the buttons keep working while the game is frozen.
        /// </summary>
        private void OnGUI()
        {
            if (!_open) return;
            var state = GameRoot.State;
            int goal = GameRoot.Data.Economy.clearRescueCount;

            var prev = GUI.color;
            GUI.color = new Color(0, 0, 0, 0.88f);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
            GUI.color = prev;

            // At most 560 wide, leaving 30 spare on each side: a 500-pixel-wide screen gives 440.
            int w = Mathf.Min(560, Screen.width - 60);
            var box = new Rect((Screen.width - w) / 2f, Screen.height / 2f - 150, w, 300);
            GUI.Box(box, "");
            var titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleCenter };
            var bodyStyle = new GUIStyle(GUI.skin.label) { fontSize = 15, alignment = TextAnchor.MiddleCenter };
            GUI.Label(new Rect(box.x, box.y + 12, w, 28), "― 第1章 結果 ―", titleStyle);
            GUI.Label(new Rect(box.x, box.y + 60, w, 28), $"救出 {state.RescueCount}/{goal}人", bodyStyle);
            // Reaching the goal exactly counts as success: 5 rescued with a goal of 5 shows the
            // success line.
            GUI.Label(new Rect(box.x, box.y + 92, w, 28),
                state.RescueCount >= goal ? "期限までに、みんなを救い出した。" : "期限が尽きた。", bodyStyle);

            // With else-if, a click on the first button skips the second button for that GUI
            // event.
            if (GUI.Button(new Rect(box.x + 40, box.y + 160, w - 80, 40), "第2章へ"))
                GameRoot.Instance.EnterChapter2();
            else if (GUI.Button(new Rect(box.x + 40, box.y + 208, w - 80, 40), "はじめから"))
                GameRoot.Instance.RestartGame();
        }
    }
}
