/*
 * Draws one combatant on screen. Bind and Refresh copy the name and HP ratio from a Combatant, and
 * LateUpdate animates the figure every frame. Idle breathing and sway come from unscaled time plus
 * a per-instance seed. On top of that, LateUpdate applies _scale, _offset, _tint and _dim, which
 * HitReact, Lunge, Appear and SetDim write. Those coroutines advance on scaled Time.deltaTime, so
 * they pause at timeScale 0 while the idle motion keeps going. Popup instead moves its own text
 * object directly.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Battle
{
    /// <summary>
    /// 絵 1 人分。味方・敵どちらに置いても同じものを使う。
    /// </summary>
    public sealed class EnemyUnitView : MonoBehaviour
    {
        public Image figure;
        public Image shadow;
        public GameObject hpRoot;
        public Image hpFill;
        public Image cursor;
        public TMP_Text popup;
        public Button selectButton;
        public TMP_Text nameText;

        [Header("立ち姿")]
        public float breathAmount = 0.011f;
        public float breathPeriod = 3.6f;
        public float swayDegrees = 0.8f;
        public float swayPeriod = 5.3f;

        /// <summary>
        /// _home is the resting position; each frame _offset is added to it.
        /// </summary>
        Vector2 _home;
        float _seed;
        bool _homeSet;
        Vector2 _offset;
        float _scale = 1f;
        float _dim = 1f;
        Color _tint = Color.white;

        public Combatant Bound { get; private set; }

        public void Bind(Combatant c)
        {
            Bound = c;
            if (nameText != null) nameText.text = c.Name;
            Refresh();
        }

        public void Refresh()
        {
            if (Bound == null) return;
            hpRoot.SetActive(Bound.HasHp);
            // Example: 45/60 gives a fill of 0.75. Without HP, the bar is hidden and the fill is
            // 0.
            hpFill.fillAmount = Bound.HasHp ? (float)Bound.Hp / Bound.MaxHp : 0f;
        }

        public void ShowCursor(bool on)
        {
            cursor.gameObject.SetActive(on);
        }

        void OnEnable()
        {
            // Home is captured only on the first enable, so a later enable cannot record a
            // displaced position as home.
            if (!_homeSet && figure != null)
            {
                _home = figure.rectTransform.anchoredPosition;
                // A random 0–10 s phase keeps several units from breathing in step.
                _seed = UnityEngine.Random.value * 10f;
                _homeSet = true;
            }
        }

        // 立ち姿の呼吸と揺れ。位置と色は演出のずれ・色味をここで重ねる。
        void LateUpdate()
        {
            if (figure == null) return;
            float time = Time.unscaledTime + _seed;
            float breath = Mathf.Sin(time * Mathf.PI * 2f / breathPeriod);
            // The weights 0.6 and 0.4 sum to 1, so the tilt never exceeds ±swayDegrees.
            float sway = Mathf.Sin(time * Mathf.PI * 2f / swayPeriod) * 0.6f
                       + Mathf.Sin(time * Mathf.PI * 2f / (swayPeriod * 1.7f) + 1.3f) * 0.4f;
            var rt = figure.rectTransform;
            // At a breath peak with the defaults, y scale is 1.011 and x scale is about 0.996,
            // then multiplied by _scale.
            rt.localScale = new Vector3(1f - breath * breathAmount * 0.35f, 1f + breath * breathAmount, 1f) * _scale;
            rt.localRotation = Quaternion.Euler(0f, 0f, sway * swayDegrees);
            // Scale, position and tint are applied every frame from _scale, _offset and _tint, so
            // the coroutines only set those fields and never touch the transform directly.
            rt.anchoredPosition = _home + _offset;
            // Multiplying a Color by a float also scales alpha, so alpha is restored from _tint.
            // Dimming darkens the figure without fading it.
            var color = _tint * _dim;
            color.a = _tint.a;
            figure.color = color;
        }

        /// <summary>被弾の揺れ。strong は大きく弾かれて青みがかる。</summary>
        public IEnumerator HitReact(bool strong)
        {
            float push = strong ? 26f : 7f;
            float seconds = strong ? 0.34f : 0.2f;
            Color tint = strong ? new Color(0.72f, 0.88f, 1f) : Color.white;
            float t = 0f;
            while (t < seconds)
            {
                t += Time.deltaTime;
                float k = t / seconds;
                // The kick rises and falls during the first third of the duration and is 0
                // afterwards. Example: at k=1/6 it reaches 1, giving the full push of 26 or 7.
                float kick = Mathf.Sin(Mathf.Min(1f, k * 3f) * Mathf.PI);
                // The random shake shrinks linearly to 0 by the end, with vertical shake at half
                // strength.
                float shake = (1f - k) * (strong ? 4f : 2f);
                _offset = new Vector2(
                    push * kick + UnityEngine.Random.Range(-shake, shake),
                    UnityEngine.Random.Range(-shake, shake) * 0.5f);
                // The tint eases back to white on k², so the strong blue lingers early and then
                // clears quickly.
                _tint = Color.Lerp(tint, Color.white, k * k);
                yield return null;
            }
            // Resetting here ensures the last frame does not leave a leftover offset or tint.
            _offset = Vector2.zero;
            _tint = Color.white;
        }

        /// <summary>dir へ踏み込んで戻る。踏み込み切ったところで onImpact を呼ぶ。</summary>
        public IEnumerator Lunge(Vector2 dir, float seconds, Action onImpact)
        {
            float t = 0f;
            bool fired = false;
            while (t < seconds)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / seconds);
                // The first 35% of the time moves out to dir and the remaining 65% returns. With
                // 0.4 s, full reach comes at 0.14 s.
                float reach = k < 0.35f
                    ? Mathf.SmoothStep(0f, 1f, k / 0.35f)
                    : 1f - Mathf.SmoothStep(0f, 1f, (k - 0.35f) / 0.65f);
                _offset = dir * reach;
                // onImpact fires exactly once, on the first frame at or past 35%. It still fires
                // if one long frame jumps k straight to 1. If seconds ≤ 0 the loop never runs and
                // onImpact is not called.
                if (!fired && k >= 0.35f)
                {
                    fired = true;
                    onImpact?.Invoke();
                }
                yield return null;
            }
            _offset = Vector2.zero;
        }

        /// <summary>少し大きい所から縮みながら現れる。影も一緒に濃くなる。</summary>
        public IEnumerator Appear(float seconds)
        {
            // The shadow's original color is saved so its alpha can be faded in and then restored
            // exactly.
            Color shadowColor = shadow != null ? shadow.color : Color.white;
            float t = 0f;
            while (t < seconds)
            {
                t += Time.deltaTime;
                float k = Mathf.SmoothStep(0f, 1f, t / seconds);
                _tint = new Color(1f, 1f, 1f, k);
                // Scale shrinks from 1.12 to 1. SmoothStep clamps t/seconds, so the last frame
                // ends exactly at 1 and _scale needs no reset.
                _scale = Mathf.Lerp(1.12f, 1f, k);
                if (shadow != null)
                {
                    shadow.color = new Color(shadowColor.r, shadowColor.g, shadowColor.b, shadowColor.a * k);
                }
                yield return null;
            }
            _tint = Color.white;
            if (shadow != null) shadow.color = shadowColor;
        }

        /// <summary>
        /// k multiplies the RGB every frame until it is set again, for example 0.5 for half
        /// brightness.
        /// </summary>
        public void SetDim(float k)
        {
            _dim = k;
        }

        /// <summary>数値などを頭上に出し、跳ねてから浮き上がりつつ消える。</summary>
        public IEnumerator Popup(string text, Color color, float seconds)
        {
            popup.text = text;
            popup.color = color;
            popup.gameObject.SetActive(true);
            var rt = popup.rectTransform;
            Vector2 start = rt.anchoredPosition;
            float t = 0f;
            while (t < seconds)
            {
                t += Time.deltaTime;
                float k = t / seconds;
                // The popup bounces during the first 18%, peaking at 1.35 scale at k=0.09.
                float scale = k < 0.18f ? 1f + 0.35f * Mathf.Sin(k / 0.18f * Mathf.PI) : 1f;
                rt.localScale = Vector3.one * scale;
                rt.anchoredPosition = start + Vector2.up * Mathf.SmoothStep(0f, 30f, k);
                // Alpha is 1 until 70% of the time, then fades linearly to 0.
                popup.alpha = k > 0.7f ? 1f - (k - 0.7f) / 0.3f : 1f;
                yield return null;
            }
            popup.gameObject.SetActive(false);
            // Position, scale and alpha are restored so the next popup starts from the same place.
            rt.anchoredPosition = start;
            rt.localScale = Vector3.one;
            popup.alpha = 1f;
        }
    }
}
