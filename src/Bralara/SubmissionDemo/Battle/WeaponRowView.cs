/*
 * Shows one weapon as a selectable UI row. Bind copies the weapon's name, power and SP cost into
 * the labels. It shows the attribute box only for a non-None attribute, and sets clickability and
 * fading from the caller's usable flag. SetHighlight only stores a flag. Both Bind and
 * SetHighlight finish in Apply, which repaints the plate sprite and every color from that single
 * flag, so highlighting and rebinding can happen in either order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 武器 1 枚：[名前][POWER][水属性箱][SP]。各 TMP ラベルを暗色（#9FAEB5）時／
    /// 強調（クリーム）時で塗り分ける。
    /// </summary>
    public sealed class WeaponRowView : MonoBehaviour
    {
        [Header("操作")]
        public Button button;               // 使用可否に応じて interactable を切り替える

        [Header("背景")]
        public Image plate;                 // 帯状の背景
        public Sprite idle;                 // 未強調時の帯背景
        public Sprite selected;             // 強調時の帯背景
        public CanvasGroup group;           // 使用不可時はアルファを落とす

        [Header("テキスト（未強調時の色 #9FAEB5／強調時 クリーム）")]
        public TMP_Text nameText;           // 名前
        public TMP_Text powerLabel;         // 「POWER」
        public TMP_Text powerValue;         // 攻撃力の数値
        public TMP_Text spLabel;            // 「SP」
        public TMP_Text spValue;            // SP 消費の数値
        public Image elementBox;            // 属性の箱（属性持ちのみ表示・素の武器は非表示）
        public TMP_Text elementText;        // 箱の中の文字

        // 強調／未強調の塗り分け
        public static readonly Color Cream = new Color32(0xF7, 0xE8, 0xCA, 0xFF);    // 強調時の文字色
        public static readonly Color Muted = new Color32(0x9F, 0xAE, 0xB5, 0xFF);    // 未強調時の文字色
        public static readonly Color Navy = new Color32(0x0F, 0x1B, 0x2E, 0xFF);      // 強調時：属性箱の文字（濃い青）
        public static readonly Color Blue = new Color32(0x51, 0xAA, 0xD5, 0xFF);     // 強調時：属性箱の塗り
        public static readonly Color BlueDim = new Color32(0x30, 0x60, 0x78, 0xFF);  // 未強調時：属性箱の塗り
        public static readonly Color ElementTextDim = new Color32(0x8C, 0xAA, 0xB9, 0xFF); // 未強調時：属性箱の文字

        /// <summary>
        /// Starts false, so a newly bound row draws in the muted look until SetHighlight(true) is
        /// called.
        /// </summary>
        bool _on;

        /// <summary>
        /// Holds the weapon from the last Bind so callers can tell which weapon the row shows; it
        /// is null before the first Bind.
        /// </summary>
        public Weapon Bound { get; private set; }

        /// <summary>撃てない（SP 不足）武器は <paramref name="usable"/>=false。</summary>
        public void Bind(Weapon w, bool usable)
        {
            Bound = w;
            nameText.text = w.Name;
            powerValue.text = w.Power.ToString();
            spValue.text = w.SpCost.ToString();
            bool hasAttribute = w.Attribute != WeaponAttribute.None;
            // The box is hidden rather than emptied, and elementText is written only for weapons
            // that have an attribute.
            elementBox.gameObject.SetActive(hasAttribute);
            if (hasAttribute)
            {
                elementText.text = w.AttributeLabel;
            }
            button.interactable = usable;
            // Setting interactable to false blocks clicks, and the CanvasGroup alpha of 0.45 dims
            // the whole row; highlight colors are still applied beneath that fade.
            group.alpha = usable ? 1f : 0.45f;
            // Repainting here keeps whatever highlight state _on already holds across a rebind.
            Apply();
        }

        /// <summary>この行を強調（帯背景＋色）するか。</summary>
        public void SetHighlight(bool on)
        {
            _on = on;
            Apply();
        }

        void Apply()
        {
            plate.sprite = _on ? selected : idle;
            Color c = _on ? Cream : Muted;
            // 文字は暗色（#9FAEB5）/強調時クリームに統一
            nameText.color = c;
            powerLabel.color = c;
            powerValue.color = c;
            spLabel.color = c;
            spValue.color = c;
            // 属性箱：未強調＝暗い青、強調＝明るい青＋濃い青の文字
            elementBox.color = _on ? Blue : BlueDim;
            elementText.color = _on ? Navy : ElementTextDim;
        }
    }
}
