/*
 * A world marker that, while armed, grows in with an overshooting scale, bobs and pulses its icon,
 * ring and light, and raises Touched when the current player enters its trigger radius. SetArmed
 * shows or hides the GameObject and restarts the grow-in only when it changes from off to on.
 * Consume simply disarms it. A second Touched needs the player to first leave past the radius plus
 * RearmMargin, so standing on the edge does not fire it again and again. Awake records the base
 * scales, height and light intensity that Update animates from.
 */
using System;
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    public sealed class DemoEventMark : MonoBehaviour
    {
        [SerializeField] private string id;
        [SerializeField] private Transform icon;
        [SerializeField] private Transform ring;
        [SerializeField] private Transform iconLookAt;
        [SerializeField] private AudioClip appearClip;
        [SerializeField] private Light glowLight;
        [SerializeField] private float triggerRadius = 1.7f;

        public string Id => id;
        public bool Armed { get; private set; }
        public event Action<DemoEventMark> Touched;

        /// <summary>
        /// Starts at 1 so a mark that has never been armed in play mode shows at full size with no
        /// grow-in.
        /// </summary>
        private float _appear = 1f;
        const float RearmMargin = 0.5f;
        private bool _inside;
        private float _iconBaseY;
        private Vector3 _ringBaseScale;
        private Vector3 _iconBaseScale;
        private float _lightBase;

        const float AppearTime = 0.5f;

        /// <summary>
        /// Back-ease-out over _appear from 0 to 1. At t=0 it gives 1 - 2.70158 + 1.70158 = 0. At
        /// t=0.5 it gives 1 - 0.3377 + 0.4254 ≈ 1.088, an overshoot. At t=1 it settles at 1.
        /// </summary>
        private float AppearScale()
        {
            if (_appear >= 1f) return 1f;
            float t = _appear;
            float s = 1.70158f;
            float u = s + 1f;
            return 1f + u * Mathf.Pow(t - 1f, 3f) + s * Mathf.Pow(t - 1f, 2f);
        }

        private void Awake()
        {
            if (icon != null) { _iconBaseY = icon.localPosition.y; _iconBaseScale = icon.localScale; }
            if (ring != null) _ringBaseScale = ring.localScale;
            if (glowLight != null) _lightBase = glowLight.intensity;
        }

        public void Configure(string markId)
        {
            id = markId;
        }

        public void SetArmed(bool on)
        {
            bool justArmed = on && !Armed;
            Armed = on;
            // Clearing _inside means a player already standing on the mark when it is armed
            // triggers it on the next Update.
            _inside = false;
            gameObject.SetActive(on);
            // The grow-in and sound start only in play mode and only on an off-to-on change, so
            // arming an armed mark again does not replay them.
            if (justArmed && Application.isPlaying)
            {
                _appear = 0f;
                DemoSfx.Play(appearClip, 0.45f, 0.88f);
            }
        }

        public void Consume()
        {
            SetArmed(false);
        }

        private void Update()
        {
            float t = Time.time;
            if (_appear < 1f) _appear = Mathf.Min(1f, _appear + Time.deltaTime / AppearTime);
            float scale = AppearScale();
            if (icon != null)
            {
                icon.localPosition = new Vector3(
                    icon.localPosition.x,
                    _iconBaseY + Mathf.Sin(t * 2.6f) * 0.12f,
                    icon.localPosition.z);
                // AppearScale is 0 at the start of the grow-in, so the floor keeps the scale just
                // above zero.
                icon.localScale = _iconBaseScale * Mathf.Max(0.001f, scale);

                var cam = Camera.main;
                // Copies the camera rotation so the icon always faces the camera.
                if (cam != null) icon.rotation = cam.transform.rotation;
            }
            if (ring != null)
                ring.localScale = _ringBaseScale * (1f + Mathf.Sin(t * 2.5f) * 0.14f) * Mathf.Max(0.001f, scale);
            if (glowLight != null)
                glowLight.intensity = _lightBase * Mathf.Clamp01(_appear * 1.5f);

            if (!Armed) return;
            var player = DemoPlayer.Current;
            if (player == null) return;
            var toP = player.transform.position - transform.position;
            // Distance is measured on the XZ plane only, so height differences are ignored.
            float dist = new Vector2(toP.x, toP.z).magnitude;
            if (!_inside && dist < triggerRadius)
            {
                _inside = true;
                // _inside is set even when the player is locked, so a locked player must walk out
                // and back in after unlocking to trigger the mark.
                if (!player.Locked) Touched?.Invoke(this);
            }
            else if (_inside && dist > triggerRadius + RearmMargin)
            {
                _inside = false;
            }
        }
    }
}
