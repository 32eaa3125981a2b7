/*
 * Bobs an object up and down around its starting position and spins it around its local Y axis at
 * a constant rate.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    public sealed class DemoHover : MonoBehaviour
    {
        [SerializeField] private float amplitude = 0.35f;
        [SerializeField] private float speed = 1.2f;
        [SerializeField] private float spin = 12f;
        private Vector3 _base;
        private float _phase;

        private void Start()
        {
            _base = transform.position;
            // A random phase of about 0 to 2π keeps several hovering objects from moving in step.
            _phase = UnityEngine.Random.value * 6.28f;
        }

        private void Update()
        {
            // Position is rebuilt from _base every frame, so any other movement of this transform
            // is overwritten.
            transform.position = _base + Vector3.up * Mathf.Sin(Time.time * speed + _phase) * amplitude;
            transform.Rotate(0f, spin * Time.deltaTime, 0f, Space.Self);
        }
    }
}
