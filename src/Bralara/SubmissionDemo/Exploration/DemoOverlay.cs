/*
 * Drives a full-screen fade plus title, subtitle, hint and caption texts over the scene. FadeTo is
 * the shared coroutine that lerps the fade image's alpha and then runs a callback. The controls
 * screen, the end screen and the public fade calls all build on it. The controls screen and the
 * end screen wait for player input before running their callback. Waits and fades use unscaled
 * time, so they keep working while the game is paused. References come in through Configure and
 * ConfigureEndVisuals, and each use checks them for null.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    public sealed class DemoOverlay : MonoBehaviour
    {
        [SerializeField] private Image fade;
        [SerializeField] private Text title;
        [SerializeField] private Text subtitle;
        [SerializeField] private Text hint;
        [SerializeField] private Text caption;
        [SerializeField] private Image plate;
        [SerializeField] private Image portrait;
        [SerializeField] private RectTransform cards;
        [SerializeField] private Text plateBody;

        /// <summary>
        /// None hides the plate. LostF shows the plate with the portrait. Saved shows the plate
        /// with the card row.
        /// </summary>
        public enum EndVisual { None, LostF, Saved }

        public void Configure(Image fadeImage, Text titleText, Text subtitleText, Text hintText, Text captionText)
        {
            fade = fadeImage;
            title = titleText;
            subtitle = subtitleText;
            hint = hintText;
            caption = captionText;
        }

        public void ConfigureEndVisuals(Image plateImage, Image portraitImage, RectTransform cardRow, Text body)
        {
            plate = plateImage;
            portrait = portraitImage;
            cards = cardRow;
            plateBody = body;
            SetVisual(EndVisual.None);
        }

        private void SetVisual(EndVisual v)
        {
            if (plate != null) plate.gameObject.SetActive(v != EndVisual.None);
            if (portrait != null) portrait.gameObject.SetActive(v == EndVisual.LostF);
            if (cards != null) cards.gameObject.SetActive(v == EndVisual.Saved);
            if (plateBody != null) plateBody.gameObject.SetActive(v != EndVisual.None);
        }

        private void Awake()
        {
            SetTexts("", "", "");
            if (caption != null) caption.text = "";
        }

        /// <summary>
        /// Held so that a new caption can stop the previous one's fade.
        /// </summary>
        private Coroutine _captionRoutine;

        private void SetTexts(string t, string s, string h)
        {
            if (title != null) title.text = t;
            if (subtitle != null) subtitle.text = s;
            if (hint != null) hint.text = h;
        }

        public void FadeFromBlack(float duration)
        {
            // Passing from = 1 makes the fade start fully opaque, whatever the current alpha.
            StartCoroutine(FadeTo(0f, duration, 1f, null));
        }

        public void ShowControls(Action then)
        {
            StartCoroutine(ControlsRoutine(then));
        }

        private IEnumerator ControlsRoutine(Action then)
        {
            if (fade != null)
            {
                // Makes the fade opaque and lets it catch clicks, so the scene behind cannot be
                // used.
                fade.color = new Color(0.035f, 0.063f, 0.110f, 1f);
                fade.raycastTarget = true;
            }
            var texts = new[] { title, subtitle, hint };
            // Records the layout of the three texts so it can be restored after the temporary
            // controls layout.
            var savedPos = new Vector2[3];
            var savedSize = new Vector2[3];
            var savedAlign = new TextAnchor[3];
            var savedFont = new int[3];
            for (int i = 0; i < 3; i++)
            {
                if (texts[i] != null)
                {
                    var r = texts[i].rectTransform;
                    savedPos[i] = r.anchoredPosition;
                    savedSize[i] = r.sizeDelta;
                    savedAlign[i] = texts[i].alignment;
                    savedFont[i] = texts[i].fontSize;
                }
            }
            PlaceText(title, 330, 120, 56);
            PlaceText(subtitle, 470, 80, 36);
            PlaceText(hint, 720, 60, 26);
            SetTexts("移動　W A S D ／ 矢印キー", "決定　Enter　　　　選択画面へ　Esc", "どれかキーを押すと、はじまります");
            // Waits one frame so a press made in the frame this routine started does not count as
            // the answer.
            yield return null;
            while (true)
            {
                var kb = Keyboard.current;
                var gp = Gamepad.current;
                var ms = Mouse.current;
                // Escape is left out, so it does not start the game from this screen.
                bool useKey = kb != null && kb.anyKey.wasPressedThisFrame && !kb.escapeKey.wasPressedThisFrame;
                bool useGp = gp != null && (gp.buttonSouth.wasPressedThisFrame || gp.startButton.wasPressedThisFrame);
                bool useMs = ms != null && ms.leftButton.wasPressedThisFrame;
                if (useKey || useGp || useMs) break;
                yield return null;
            }
            float ft = 0f;
            var cols = new[] { title, subtitle, hint };
            var start = new Color[3];
            for (int i = 0; i < 3; i++) start[i] = cols[i] != null ? cols[i].color : Color.white;
            while (ft < 0.3f)
            {
                ft += Time.unscaledDeltaTime;
                for (int i = 0; i < 3; i++)
                    if (cols[i] != null) cols[i].color = new Color(start[i].r, start[i].g, start[i].b, start[i].a * (1f - ft / 0.3f));
                yield return null;
            }
            SetTexts("", "", "");
            // Puts the colors back after clearing the texts, so later texts show at full alpha.
            for (int i = 0; i < 3; i++) if (cols[i] != null) cols[i].color = start[i];
            for (int i = 0; i < 3; i++)
            {
                if (texts[i] != null)
                {
                    var r = texts[i].rectTransform;
                    r.anchoredPosition = savedPos[i];
                    r.sizeDelta = savedSize[i];
                    texts[i].alignment = savedAlign[i];
                    texts[i].fontSize = savedFont[i];
                }
            }
            // Fades out from fully opaque over 0.9 s, then runs the callback.
            yield return FadeTo(0f, 0.9f, 1f, null);
            then?.Invoke();
        }

        public void FadeToBlack(float duration, Action then)
        {
            // A from value of -1 tells FadeTo to start from the current alpha.
            StartCoroutine(FadeTo(1f, duration, -1f, then));
        }

        private IEnumerator FadeTo(float target, float duration, float from, Action then)
        {
            if (fade == null)
            {
                // Without a fade image the callback still runs, so chained steps continue.
                then?.Invoke();
                yield break;
            }
            // Clicks are blocked only while fading toward opaque.
            fade.raycastTarget = target > 0.5f;
            float start = from >= 0f ? from : fade.color.a;
            float t = 0f;
            while (t < duration)
            {
                t += Time.unscaledDeltaTime;
                // For example, fading from 1 to 0 over 0.9 s gives alpha 0.5 at t = 0.45.
                float a = Mathf.Lerp(start, target, Mathf.Clamp01(t / duration));
                fade.color = new Color(0.035f, 0.063f, 0.110f, a);
                yield return null;
            }
            // Sets the exact target, which also covers a duration of zero or less, where the loop
            // never runs.
            fade.color = new Color(0.035f, 0.063f, 0.110f, target);
            then?.Invoke();
        }

        public void ShowCaption(string text, float seconds)
        {
            if (caption == null) return;
            if (_captionRoutine != null) StopCoroutine(_captionRoutine);
            _captionRoutine = StartCoroutine(CaptionRoutine(text, seconds));
        }

        private IEnumerator CaptionRoutine(string text, float seconds)
        {
            caption.text = text;
            // Resets alpha to 1 because a caption stopped mid-fade may have left it lower.
            caption.color = new Color(caption.color.r, caption.color.g, caption.color.b, 1f);
            yield return new WaitForSecondsRealtime(seconds);
            float t = 0f;
            while (t < 0.6f)
            {
                t += Time.unscaledDeltaTime;
                caption.color = new Color(caption.color.r, caption.color.g, caption.color.b, 1f - t / 0.6f);
                yield return null;
            }
            caption.text = "";
        }

        public void ShowEnd(string titleText, string subtitleText, string hintText, Action then,
            bool instant = false, Action onRedo = null, EndVisual visual = EndVisual.None)
        {
            StartCoroutine(EndRoutine(titleText, subtitleText, hintText, then, instant, onRedo, visual));
        }

        private static bool ConfirmPressed()
        {
            var kb = Keyboard.current;
            if (kb != null && (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame
                || kb.numpadEnterKey.wasPressedThisFrame || kb.escapeKey.wasPressedThisFrame))
                return true;
            var ms = Mouse.current;
            if (ms != null && ms.leftButton.wasPressedThisFrame) return true;
            var gp = Gamepad.current;
            return gp != null && (gp.buttonSouth.wasPressedThisFrame || gp.startButton.wasPressedThisFrame);
        }

        private static bool RedoPressed()
        {
            var kb = Keyboard.current;
            return kb != null && kb.rKey.wasPressedThisFrame;
        }

        private IEnumerator EndRoutine(string titleText, string subtitleText, string hintText, Action then, bool instant, Action onRedo, EndVisual visual)
        {
            // With a plate visual, the subtitle goes into the plate body and the subtitle line
            // stays empty.
            bool framed = visual != EndVisual.None && plate != null;
            string sub = framed ? "" : subtitleText;
            // Hides the HUD canvas and the ReturnToMenu child, found by name, while the end screen
            // shows.
            var hud = GameObject.Find("HudCanvas");
            if (hud != null) hud.SetActive(false);
            var rtm = transform.Find("ReturnToMenu");
            if (rtm != null) rtm.gameObject.SetActive(false);
            // Instant mode shows the texts first and then fades quickly in 0.15 s. Otherwise a 0.7
            // s fade finishes before the texts appear.
            if (instant)
            {
                SetTexts(titleText, sub, "");
                yield return FadeTo(1f, 0.15f, -1f, null);
            }
            else
            {
                yield return FadeTo(1f, 0.7f, -1f, null);
                SetTexts(titleText, sub, "");
            }
            SetVisual(framed ? visual : EndVisual.None);
            if (framed && plateBody != null) plateBody.text = subtitleText;
            // A pause before the hint appears and input is read.
            yield return new WaitForSecondsRealtime(instant ? 0.5f : 1.2f);
            if (hint != null) hint.text = framed ? "" : hintText;
            // Skips a frame so a press from the frame the hint appears is not read.
            yield return null;
            while (true)
            {
                // Redo is checked before confirm and takes the place of the then callback. R only
                // works when onRedo is given.
                if (onRedo != null && RedoPressed()) { onRedo(); yield break; }
                if (ConfirmPressed()) break;
                yield return null;
            }
            then?.Invoke();
        }

        /// <summary>
        /// y is measured downward from the top. The text is placed at x 160 with width 1600 and
        /// centered.
        /// </summary>
        internal static void PlaceText(Text tx, float y, float h, int font)
        {
            if (tx == null) return;
            var r = tx.rectTransform;
            r.anchoredPosition = new Vector2(160, -y);
            r.sizeDelta = new Vector2(1600, h);
            tx.alignment = TextAnchor.MiddleCenter;
            tx.fontSize = font;
        }
    }
}
