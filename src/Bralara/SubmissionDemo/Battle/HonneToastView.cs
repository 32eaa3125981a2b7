/*
 * Shows one line in a speech bubble. The coroutine sizes the body to the text, moves it to the
 * anchor, fades in, reveals characters using TypewriterClock, holds, fades out and deactivates
 * itself. Characters are revealed through maxVisibleCharacters. The caller must run Show to
 * completion, or the bubble stays active.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 本音の台詞を吹き出しで出す。1 文字ずつ現れ、しばらく残してから消える。
    /// </summary>
    public sealed class HonneToastView : MonoBehaviour
    {
        public TMP_Text text;
        public RectTransform body;
        public CanvasGroup group;
        public float charsPerSecond = 22f;

        /// <param name="onChar">声の字が現れるたびに呼ぶ</param>
        /// <param name="instant">true なら 1 文字ずつ出さず一度に出す</param>
        /// <param name="cpsOverride">正の値なら charsPerSecond の代わりに使う</param>
        public IEnumerator Show(string line, RectTransform anchor, float holdSeconds,
                                Action onChar = null, bool instant = false, float cpsOverride = -1f)
        {
            text.text = line;
            text.maxVisibleCharacters = 0;
            // The mesh is updated now so that preferredHeight and textInfo reflect the new line
            // before sizing.
            text.ForceMeshUpdate();
            // The height is the text height plus 30, with a minimum of 74.
            body.sizeDelta = new Vector2(body.sizeDelta.x, Mathf.Max(74f, text.preferredHeight + 30f));
            body.position = anchor.position;
            gameObject.SetActive(true);

            group.alpha = 0f;
            float t = 0f;
            float fadeIn = instant ? 0.1f : 0.16f;
            while (t < fadeIn)
            {
                t += Time.deltaTime;
                group.alpha = t / fadeIn;
                yield return null;
            }
            group.alpha = 1f;

            // TMP's character count can differ from the string length, which is why the count is
            // taken with Min below.
            int total = text.textInfo.characterCount;
            if (instant) text.maxVisibleCharacters = total;
            // An empty string makes the clock Done at once, so the reveal loop is skipped in
            // instant mode.
            var clock = new TypewriterClock(instant ? "" : line,
                cpsOverride > 0f ? cpsOverride : charsPerSecond);
            while (!clock.Done)
            {
                if (clock.Step(Time.deltaTime) > 0)
                {
                    text.maxVisibleCharacters = Mathf.Min(total, clock.Shown);
                    // onChar fires at most once per frame even if several characters appeared, and
                    // only when the newest character is voiced.
                    if (clock.LastIsVoiced) onChar?.Invoke();
                }
                yield return null;
            }
            text.maxVisibleCharacters = total;

            // WaitForSeconds uses scaled time, so the hold stretches or pauses with timeScale.
            yield return new WaitForSeconds(holdSeconds);

            t = 0f;
            while (t < 0.25f)
            {
                t += Time.deltaTime;
                group.alpha = 1f - t / 0.25f;
                yield return null;
            }
            gameObject.SetActive(false);
        }
    }
}
