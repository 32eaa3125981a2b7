/*
 * Pulses the object's scale around its Awake size; with the defaults it swings between 0.82 and
 * 1.18 times that size, one cycle about every 2.5 seconds.
 */
using UnityEngine;

namespace Bralara.Field
{
    /// <summary>マーカーのスケールを周期的に脈動させる。</summary>
    public class MarkGlow : MonoBehaviour
    {
        [SerializeField] private float speed = 2.5f;
        [SerializeField] private float amplitude = 0.18f;

        private Vector3 _baseScale;

        private void Awake() => _baseScale = transform.localScale;

        private void Update()
        {
            var pulse = 1f + Mathf.Sin(Time.time * speed) * amplitude;
            transform.localScale = _baseScale * pulse;
        }
    }
}
