/*
 * Builds the demo selection screen at Start: one FullScreenMenu option per label, each starting
 * its section through DemoNavigation.
 */
using System.Collections.Generic;
using Bralara.UI;
using UnityEngine;

namespace Bralara.SubmissionDemo
{
    /// <summary>
    /// 提出用デモの選択画面。区切りを並び順に全画面メニューで出し、選んだ区切りを始める。
    /// 上下キー/WASDで選択、Space/Enterで確定。クリックでも始まる。
    /// </summary>
    public sealed class DemoMenu : MonoBehaviour
    {
        /// <summary>Labels in DemoSection's order, so an index is the section.</summary>
        private static readonly string[] Labels = { "期限前", "期限後", "戦闘" };

        private void Start()
        {
            var options = new List<FullScreenMenu.Option>();
            for (int i = 0; i < Labels.Length; i++)
            {
                // Copied to a local on each pass. Capturing i instead would give every option the
                // value the loop ends on, 3.
                var section = (DemoSection)i;
                options.Add(new FullScreenMenu.Option { Label = Labels[i], OnSelect = () => DemoNavigation.StartSection(section) });
            }
            gameObject.AddComponent<FullScreenMenu>().Show("提出用デモ", () => "↑↓ で選ぶ　Enter で始める", options);
        }
    }
}
