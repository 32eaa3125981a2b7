/*
 * Animates a layered portrait image with idle sway, breathing, a wind-up inhale and brace, a punch
 * jolt and random blinks. Configure assigns itself as driver of each LivePortraitImage. Offset
 * turns the current timers into a displacement for one point given its normalized height and
 * distances. LateUpdate advances all timers on unscaled time, runs the blink, and marks the
 * visible images' vertices dirty so they rebuild every frame. A blink fades the alpha of the
 * closed-eye sprite, which lies over the whole body. Blinking only runs once SetClosedSprite has
 * given a sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    public sealed class DemoLivePortrait : MonoBehaviour
    {
        [SerializeField] private LivePortraitImage body;
        [SerializeField] private LivePortraitImage blink;
        [SerializeField] private RectTransform blinkMask;
        [SerializeField] private LivePortraitImage blinkLower;
        [SerializeField] private RectTransform blinkMaskLower;
        [SerializeField] private LivePortraitImage blinkLash;
        [SerializeField] private RectTransform blinkMaskLash;

        [Header("揺れ")]
        [SerializeField] private float swayAmplitude = 0.0065f;
        [SerializeField] private float swayPeriod = 3.1f;
        [SerializeField] private float swayPeriod2 = 5.3f;
        [SerializeField] private float swayLag = 1.2f;

        [Header("呼吸")]
        [SerializeField] private float breathAmplitude = 0.0045f;
        [SerializeField] private float breathPeriod = 3.1f;

        [Header("まばたき")]
        [SerializeField] private Vector2 blinkInterval = new Vector2(3.5f, 7f);
        [SerializeField] private float blinkClose = 0.06f;
        [SerializeField] private float blinkHold = 0.04f;
        [SerializeField] private float blinkOpen = 0.1f;
        [SerializeField] private float doubleBlinkRate = 0.08f;
        private Rect _eyeBox = new Rect(0.20f, 0.220f, 0.20f, 0.070f);
        const float LashTop = 0.003f;
        const float LashHeight = 0.012f;
        const float UpperShare = 0.78f;

        private float _time;
        private float _phase;
        private float _nextBlink;
        /// <summary>
        /// A negative value means no blink is in progress and _nextBlink is counting down.
        /// </summary>
        private float _blinkStart = -1f;
        private bool _doubleBlink;

        private float _punch;
        private float _punchAmount;
        const float PunchDuration = 0.18f;

        private float _inhale;
        private float _inhaleTotal;
        private float _brace;
        private float _braceTotal;
        public const float InhaleTime = 0.25f;
        public const float BraceTime = 0.2f;

        public void Configure(LivePortraitImage bodyImage, LivePortraitImage blinkImage, RectTransform mask, LivePortraitImage lowerImage, RectTransform lowerMask, LivePortraitImage lashImage, RectTransform lashMask)
        {
            body = bodyImage;
            blink = blinkImage;
            blinkMask = mask;
            blinkLower = lowerImage;
            blinkMaskLower = lowerMask;
            blinkLash = lashImage;
            blinkMaskLash = lashMask;
            if (body != null) body.driver = this;
            if (blink != null) blink.driver = this;
            if (blinkLower != null) blinkLower.driver = this;
            if (blinkLash != null) blinkLash.driver = this;
            // A random phase keeps several portraits from swaying and breathing in step. The first
            // blink comes 0.6 to 1.8 s after Configure.
            _phase = UnityEngine.Random.value * Mathf.PI * 2f;
            _nextBlink = UnityEngine.Random.Range(0.6f, 1.8f);
        }

        public void SetClosedSprite(Sprite closed, Sprite lid, Rect eyeBox)
        {
            if (blink == null) return;
            blink.sprite = closed;
            // With a null sprite the blink layer is disabled, and UpdateBlink then never runs.
            blink.enabled = closed != null;
            var c = blink.color; c.a = 1f; blink.color = c;
            if (blinkLower != null) blinkLower.enabled = false;
            if (blinkLash != null) blinkLash.enabled = false;
            _eyeBox = eyeBox;
            // Cancels any blink in progress and shows the eyes open.
            _blinkStart = -1f;
            SetLid(0f);
        }

        public void SetTint(Color tint)
        {
            if (blink == null) return;
            // Keeps the current alpha, because the blink animation controls it.
            tint.a = blink.color.a;
            blink.color = tint;
        }

        private void SetLid(float lid)
        {
            if (blinkMask == null || blink == null) return;
            // The mask's parent must be a RectTransform, or the cast throws. The mask is stretched
            // over the whole parent and the closed sprite is sized to match, so the lid value only
            // sets the overlay alpha. The lower and lash masks are collapsed to zero height.
            Vector2 size = ((RectTransform)blinkMask.parent).rect.size;
            SetBox(blinkMask, 0f, 1f, 0f, 1f);
            Fit(blink.rectTransform, size, 0f, 0f, 0f);
            var color = blink.color;
            color.a = Mathf.SmoothStep(0f, 1f, lid);
            blink.color = color;
            if (blinkMaskLash != null) SetBox(blinkMaskLash, 0f, 0f, 0f, 0f);
            if (blinkMaskLower != null) SetBox(blinkMaskLower, 0f, 0f, 0f, 0f);
        }

        /// <summary>
        /// top and bottom are fractions measured down from the top edge. For example, top 0.2 and
        /// bottom 0.3 give anchor Y values 0.7 to 0.8.
        /// </summary>
        static void SetBox(RectTransform box, float x0, float x1, float top, float bottom)
        {
            box.anchorMin = new Vector2(x0, 1f - bottom);
            box.anchorMax = new Vector2(x1, 1f - top);
            box.offsetMin = box.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Pins the image by its top-left corner and shifts it left by boxX of its width, so the
        /// point at boxX lines up with the box's left edge.
        /// </summary>
        static void Fit(RectTransform r, Vector2 size, float boxX, float boxTop, float shiftY)
        {
            r.anchorMin = r.anchorMax = new Vector2(0f, 1f);
            r.pivot = new Vector2(0f, 1f);
            r.sizeDelta = size;
            r.anchoredPosition = new Vector2(-boxX * size.x, boxTop * size.y + shiftY);
        }

        /// <summary>
        /// Restarts a 0.18 s jolt. In Offset it rises and falls as sin(π·remaining fraction), and
        /// it moves each point in proportion to its distance from the center and from the bottom.
        /// </summary>
        public void Punch(float amount)
        {
            _punch = PunchDuration;
            _punchAmount = amount;
        }

        /// <summary>
        /// Sets up a 0.25 s inhale followed by a 0.2 s brace. LateUpdate only counts the brace down
        /// once the inhale has finished.
        /// </summary>
        public void Windup()
        {
            _inhale = _inhaleTotal = InhaleTime;
            _brace = _braceTotal = BraceTime;
        }

        public void Offset(float ny, float xFromCenter, float yFromBottom, float height,
            out float dx, out float dy)
        {
            // The sway weight is zero below ny 0.08 and is squared so higher points sway more. For
            // example, ny 0.54 gives 0.5, then 0.25.
            float swayWeight = Mathf.Clamp01((ny - 0.08f) / 0.92f);
            swayWeight *= swayWeight;
            float t = _time * Mathf.PI * 2f;
            // Two sines with different periods give an irregular sway. Subtracting ny·swayLag
            // makes higher points trail lower ones.
            float sway = 0.6f * Mathf.Sin(t / swayPeriod + _phase - ny * swayLag)
                + 0.5f * Mathf.Sin(t / swayPeriod2 + _phase * 1.7f - ny * swayLag * 0.6f);
            dx = height * swayAmplitude * sway * swayWeight;

            // breathe cycles between 0 and 1. During the inhale, surge rises from 1 toward 3. The
            // smoothstep limits breathing to points above ny 0.35, reaching full effect at 0.75.
            float breathe = 0.5f - 0.5f * Mathf.Cos(t / breathPeriod + _phase * 0.3f);
            float surge = 1f;
            if (_inhale > 0f) surge = 1f + 2f * Mathf.Sin((1f - _inhale / _inhaleTotal) * Mathf.PI * 0.5f);
            dy = height * breathAmplitude * breathe * surge * Mathf.SmoothStep(0f, 1f, (ny - 0.35f) / 0.4f);

            // The brace comes only after the inhale and pulls points down by up to 2% of their
            // height above the bottom.
            if (_inhale <= 0f && _brace > 0f)
            {
                float b = 1f - _brace / _braceTotal;
                dy -= yFromBottom * 0.02f * Mathf.SmoothStep(0f, 1f, b);
            }

            if (_punch > 0f)
            {
                float env = _punch / PunchDuration;
                float jolt = _punchAmount * Mathf.Sin(env * Mathf.PI);
                dx += xFromCenter * jolt;
                dy += yFromBottom * jolt;
            }
        }

        private void LateUpdate()
        {
            // Unscaled time keeps the portrait animating when the time scale is 0.
            float dt = Time.unscaledDeltaTime;
            _time += dt;
            if (_punch > 0f) _punch -= dt;
            if (_inhale > 0f) _inhale -= dt; else if (_brace > 0f) _brace -= dt;

            UpdateBlink(dt);

            if (body != null && body.enabled) body.SetVerticesDirty();
            if (blink != null && blink.enabled) blink.SetVerticesDirty();
        }

        private void UpdateBlink(float dt)
        {
            if (blink == null || !blink.enabled || blink.sprite == null) return;
            // Counts down to the next blink. When it is due, the blink is stamped with the current
            // time and a doubleBlinkRate chance of a quick second blink is rolled.
            if (_blinkStart < 0f)
            {
                _nextBlink -= dt;
                if (_nextBlink > 0f) return;
                _blinkStart = _time;
                _doubleBlink = UnityEngine.Random.value < doubleBlinkRate;
            }
            float e = _time - _blinkStart;
            float lid;
            // The lid closes quadratically, holds, then opens on a smoothstep. With the defaults
            // it is closed at 0.06 s, starts opening at 0.10 s and is open again at 0.20 s.
            if (e < blinkClose)
            {
                float v = e / blinkClose;
                lid = v * v;
            }
            else if (e < blinkClose + blinkHold)
            {
                lid = 1f;
            }
            else if (e < blinkClose + blinkHold + blinkOpen)
            {
                float v = (e - blinkClose - blinkHold) / blinkOpen;
                lid = 1f - Mathf.SmoothStep(0f, 1f, v);
            }
            else
            {
                lid = 0f;
                _blinkStart = -1f;
                // A double blink follows 0.22 s later. Otherwise the next blink waits a random
                // time within blinkInterval.
                _nextBlink = _doubleBlink ? 0.22f : UnityEngine.Random.Range(blinkInterval.x, blinkInterval.y);
                _doubleBlink = false;
            }
            SetLid(lid);
        }
    }
}
