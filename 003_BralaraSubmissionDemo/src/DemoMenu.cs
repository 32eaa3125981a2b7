using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.SubmissionDemo
{
    /// <summary>
    /// 提出用デモの選択画面。区切りを並び順に出し、選んだ区切りを始める。
    /// 上下キー/WASDで選択、Enter/Spaceで決定。クリックでも始まる。
    /// </summary>
    public sealed class DemoMenu : MonoBehaviour
    {
        /// <summary>Labels in DemoSection's order, so an index is the section.</summary>
        private static readonly string[] Labels = { "期限前", "期限後", "戦闘" };

        private int _selected;

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb == null) return;
            if (kb.downArrowKey.wasPressedThisFrame || kb.sKey.wasPressedThisFrame)
                _selected = (_selected + 1) % Labels.Length;
            if (kb.upArrowKey.wasPressedThisFrame || kb.wKey.wasPressedThisFrame)
                _selected = (_selected - 1 + Labels.Length) % Labels.Length;
            if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame)
                DemoNavigation.StartSection((DemoSection)_selected);
        }

        private void OnGUI()
        {
            var style = new GUIStyle(GUI.skin.label) { fontSize = 20, alignment = TextAnchor.MiddleCenter };
            GUI.Label(new Rect(0, Screen.height / 2f - 150, Screen.width, 40), "― 提出用デモ ―", style);
            for (int i = 0; i < Labels.Length; i++)
            {
                string mark = i == _selected ? "▶ " : "   ";
                if (GUI.Button(new Rect((Screen.width - 320) / 2f, Screen.height / 2f - 90 + 56 * i, 320, 44), mark + Labels[i]))
                    DemoNavigation.StartSection((DemoSection)i);
            }
            GUI.Label(new Rect(0, Screen.height / 2f + 90, Screen.width, 30), "↑↓ で選ぶ　Enter で始める", style);
        }
    }
}
