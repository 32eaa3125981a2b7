/*
 * Builds and updates the exploration HUD from UI objects supplied by Configure or the inspector.
 * It shows a row of party cards laid out from slot styles, a clock dial with digital time and a
 * rotating hand, an objective panel, an expired-deadline label and a timed toast. The clock keeps
 * its own hour in _hour, and SetClock, SetClockRested and AdvanceMinutes all change it and then
 * redraw through RefreshClock. AddMember creates cards at runtime under partyRoot and keeps them
 * in _cards. Clear destroys them together and stops running pops and the toast. Most calls skip
 * their work when the matching reference is null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 探索シーンのHUD。
    /// 　パーティは加入順にスロットのカードを並べる。
    /// 　時計・目的・期限・通知の表示も受け持つ。
    /// </summary>
    public sealed class DemoPartyHud : MonoBehaviour
    {
        private static readonly Color Paper = new Color32(247, 232, 202, 255);
        private static readonly Color Ink = new Color32(15, 27, 46, 255);
        private static readonly Color Accent = new Color32(240, 96, 25, 255);
        private static readonly Color Warn = new Color32(232, 48, 40, 255);
        private static readonly Color NumberCream = new Color32(232, 196, 156, 255);

        [SerializeField]
        private RectTransform partyRoot;
        [SerializeField]
        private Image dial;
        [SerializeField]
        private Sprite dialBefore;
        [SerializeField]
        private Sprite dialAfter;
        [SerializeField]
        private Sprite dialRested;
        [SerializeField]
        private Text timeText;
        [SerializeField]
        private RectTransform clockHand;
        [SerializeField]
        private Text remainingText;
        [SerializeField]
        private Text objectiveText;
        [SerializeField]
        private Text deadlineText;
        [SerializeField]
        private Text toastText;
        [SerializeField]
        private Font font;
        [SerializeField]
        private Font heavyFont;
        [SerializeField]
        private float hudScale = 0.5f;
        [SerializeField]
        private List<PartyCardStyle> slots = new List<PartyCardStyle>();

        /// <summary>
        /// Cards currently on screen, in the order they were added; AddMember measures their right
        /// edges to size partyRoot.
        /// </summary>
        private readonly List<RectTransform> _cards = new List<RectTransform>();
        /// <summary>
        /// Handle of the running toast routine, kept so a new toast can cancel the previous one
        /// before its hide step.
        /// </summary>
        private Coroutine _toast;
        /// <summary>
        /// Hour of day as a fraction, e.g. 14.5 is 14:30; AdvanceMinutes wraps it into the range 0
        /// to 24, while the setters store the value as given.
        /// </summary>
        private float _hour = 14.5f;

        public int Count => _cards.Count;

        /// <summary>探索シーンが組んだUIを受け取る。</summary>
        public void Configure(RectTransform party, float scale, List<PartyCardStyle> cardSlots, Image dialImage, Sprite before, Sprite after, Text time, RectTransform hand,
            Text objective, Text deadline, Text toast, Font regular, Font heavy, Sprite rested = null)
        {
            // rested may be null; SetClockRested then keeps whatever dial sprite is already
            // showing.
            dialRested = rested;
            partyRoot = party;
            hudScale = scale;
            slots = cardSlots;
            dial = dialImage;
            dialBefore = before;
            dialAfter = after;
            timeText = time;
            clockHand = hand;
            objectiveText = objective;
            deadlineText = deadline;
            toastText = toast;
            font = regular;
            heavyFont = heavy;
        }

        /// <summary>期限切れの表示を出し入れする。</summary>
        public void SetDeadlineExpired(bool expired)
        {
            if (deadlineText != null)
            {
                // The label is visible only while expired, so passing false hides it.
                deadlineText.gameObject.SetActive(expired);
            }
        }

        /// <summary>
        /// Replaces the hour outright without wrapping, picks the before or after dial sprite, then
        /// redraws the time and the hand.
        /// </summary>
        public void SetClock(bool afterDeadline, float hour)
        {
            _hour = hour;
            if (dial != null)
            {
                dial.sprite = afterDeadline ? dialAfter : dialBefore;
            }
            RefreshClock();
        }

        /// <summary>拠点で休んだ後の文字盤にして時刻を合わせる。</summary>
        public void SetClockRested(float hour)
        {
            _hour = hour;
            if (dial != null && dialRested != null)
            {
                dial.sprite = dialRested;
            }
            RefreshClock();
        }

        /// <summary>現在の時刻（時）。</summary>
        public float Hour => _hour;

        /// <summary>分単位で時計を進める。</summary>
        public void AdvanceMinutes(float minutes)
        {
            // Converts minutes to hours and wraps past midnight: 23.9 plus 12 minutes gives 24.1,
            // which Repeat turns into 0.1, shown as 00:06.
            _hour = Mathf.Repeat(_hour + minutes / 60f, 24f);
            RefreshClock();
        }

        private void RefreshClock()
        {
            // Splits the fractional hour: 14.5 gives hh 14 and mm floor(0.5*60) = 30, drawn as
            // 14:30; flooring drops leftover seconds instead of rounding up.
            int hh = Mathf.FloorToInt(_hour);
            int mm = Mathf.FloorToInt((_hour - hh) * 60f);
            if (timeText != null)
            {
                timeText.text = $"{hh:00}:{mm:00}";
            }
            if (clockHand != null)
            {
                // 1時間15度ずつ右回りに回す（6時で180度、18時で0度）。
                float h = Mathf.Repeat(_hour, 24f);
                // Worked example: at 14.5 the first branch gives 180 - (8.5/12)*180 = 52.5; at 3.0
                // the second branch uses 27 - 18 = 9 and gives -135, the same as 225. The branches
                // meet at 6 (180 and -180) and at 18 (0), so the hand never jumps.
                float angle = h >= 6f && h < 18f
                    ? 180f - ((h - 6f) / 12f) * 180f
                    : -(((h < 6f ? h + 24f : h) - 18f) / 12f) * 180f;
                clockHand.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
        }

        public void SetObjective(string text)
        {
            if (objectiveText == null)
            {
                return;
            }
            objectiveText.text = text;
            // Null or empty text hides the whole parent panel, so no empty box stays on screen;
            // the label is expected to sit inside a panel object.
            objectiveText.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }

        public void Toast(string text, float seconds)
        {
            if (toastText == null)
            {
                return;
            }
            // Stopping the old routine keeps its pending hide from closing the panel while the new
            // toast is showing.
            if (_toast != null)
            {
                StopCoroutine(_toast);
            }
            _toast = StartCoroutine(ToastRoutine(text, seconds));
        }

        private System.Collections.IEnumerator ToastRoutine(string text, float seconds)
        {
            GameObject panel = toastText.transform.parent.gameObject;
            panel.SetActive(true);
            toastText.text = text;
            // A real-time wait keeps the toast on screen for the same duration even when the time
            // scale changes.
            yield return new WaitForSecondsRealtime(seconds);
            panel.SetActive(false);
        }

        public void Clear()
        {
            foreach (RectTransform card in _cards)
            {
                // The null check skips cards whose objects have already been destroyed.
                if (card != null)
                {
                    Destroy(card.gameObject);
                }
            }
            _cards.Clear();
            // Stops the pops still running on the destroyed cards, and prevents a pending toast
            // from reactivating or hiding the panel after the HUD has been reset.
            StopAllCoroutines();
            if (toastText != null)
            {
                // Hides the toast panel immediately, because the stopped toast routine will no
                // longer do it.
                toastText.transform.parent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// スロットの画像とオフセットを使ってカードを置く。
        /// </summary>
        public void AddMember(int slotIndex, int rate, bool animate)
        {
            // Out-of-range indices are ignored without adding a card.
            if (slotIndex < 0 || slotIndex >= slots.Count)
            {
                return;
            }
            PartyCardStyle slot = slots[slotIndex];
            float scale = hudScale;
            GameObject go = new GameObject("Card_" + slot.memberName, typeof(RectTransform));
            RectTransform card = go.GetComponent<RectTransform>();
            card.SetParent(partyRoot, false);
            card.anchorMin = card.anchorMax = new Vector2(0f, 1f);
            card.pivot = new Vector2(0f, 1f);
            // boxOffset is measured from the top-left of partyRoot with y pointing downward, hence
            // the negated y. Offset and size are both multiplied by hudScale, so 0.5 turns a
            // 200-wide box into 100.
            card.anchoredPosition = new Vector2(slot.boxOffset.x * scale, -slot.boxOffset.y * scale);
            card.sizeDelta = slot.boxSize * scale;
            Img(card, "Card", slot.card, Vector2.zero, slot.boxSize * scale);
            _cards.Add(card);
            // 全体の幅に合わせて右寄せで並べ直す。
            float total = 0f;
            foreach (RectTransform c in _cards)
            {
                // The width is the furthest right edge, not a sum: with cards at x 0 and x 100,
                // each 90 wide, the total is 190.
                total = Mathf.Max(total, c.anchoredPosition.x + c.sizeDelta.x);
            }
            partyRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, total);
            // Moves the root left by its width plus 24, so the row grows leftward as cards are
            // added; a total of 190 gives x = -214.
            partyRoot.anchoredPosition = new Vector2(-24f - total, partyRoot.anchoredPosition.y);
            if (animate)
            {
                StartCoroutine(Pop(card));
            }
        }

        /// <summary>加入時：ポンと膨らんで元に戻り、明るい色の光が消えていく。</summary>
        private System.Collections.IEnumerator Pop(RectTransform card)
        {
            // The flash is added after the card image, so it draws over it; with a null sprite the
            // Image draws a plain colored rectangle.
            Image flash = Img(card, "Flash", null, Vector2.zero, card.sizeDelta);
            flash.color = new Color(1f, 0.93f, 0.8f, 0.85f);
            const float sec = 0.4f;
            float t = 0f;
            while (t < sec)
            {
                // Unscaled time keeps the 0.4 s pop running even when the time scale is zero.
                t += Time.unscaledDeltaTime;
                float u = Mathf.Clamp01(t / sec);
                // Quadratic ease-out: at u 0.5, e is 0.75, so the scale is already 1.045, three
                // quarters of the way back from 1.18 to 1.
                float e = 1f - (1f - u) * (1f - u);
                card.localScale = Vector3.one * Mathf.Lerp(1.18f, 1f, e);
                flash.color = new Color(1f, 0.93f, 0.8f, 0.85f * (1f - u));
                yield return null;
            }
            card.localScale = Vector3.one;
            Destroy(flash.gameObject);
        }

        /// <summary>文字が読めるよう、濃いドロップ影を付ける。</summary>
        private static void HardShadow(Text t, float d)
        {
            Shadow s = t.gameObject.AddComponent<Shadow>();
            s.effectColor = new Color32(17, 22, 36, 230);
            s.effectDistance = new Vector2(d, -d);
        }

        internal static RectTransform Rect(Transform parent, string name, float x, float y, float w, float h)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            r.anchorMin = r.anchorMax = new Vector2(0f, 1f);
            r.pivot = new Vector2(0f, 1f);
            // y is negated so callers pass distances measured downward from the parent's top-left
            // corner.
            r.anchoredPosition = new Vector2(x, -y);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }

        internal static Image Img(Transform parent, string name, Sprite sprite, Vector2 pos, Vector2 size)
        {
            RectTransform r = Rect(parent, name, pos.x, pos.y, size.x, size.y);
            Image i = r.gameObject.AddComponent<Image>();
            i.sprite = sprite;
            // Not a raycast target, so these images never block clicks on UI beneath them.
            i.raycastTarget = false;
            // With preserveAspect off, the sprite stretches to the given size.
            i.preserveAspect = false;
            return i;
        }

        private Text Label(Transform parent, string name, string value, float x, float y, float w, float h, int size,
            Color color, TextAnchor anchor, bool heavy)
        {
            RectTransform r = Rect(parent, name, x, y, w, h);
            Text t = r.gameObject.AddComponent<Text>();
            t.font = heavy && heavyFont != null ? heavyFont : font;
            t.text = value;
            t.fontSize = size;
            t.color = color;
            t.alignment = anchor;
            t.raycastTarget = false;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            return t;
        }
    }
}
