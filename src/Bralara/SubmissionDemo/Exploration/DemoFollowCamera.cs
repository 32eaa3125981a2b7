/*
 * Keeps the camera at a fixed offset and pitch from a target. Start snaps it into place, and each
 * LateUpdate then eases it toward the offset. Pitch is applied only in Start.
 */
using UnityEngine;

namespace Bralara.SubmissionDemo.Exploration
{
    public sealed class DemoFollowCamera : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private Vector3 offset = new Vector3(0f, 17f, -12.5f);
        [SerializeField] private float pitch = 54f;
        [SerializeField] private float smooth = 6f;

        public void SetTarget(Transform t) { target = t; }

        private void Start()
        {
            transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
            if (target != null) transform.position = target.position + offset;
        }

        private void LateUpdate()
        {
            if (target == null) return;
            Vector3 desired = target.position + offset;
            // 1 - exp(-smooth·dt) keeps the easing independent of frame rate. With smooth 6 at 60
            // fps the camera covers about 9.5% of the remaining gap each frame.
            transform.position = Vector3.Lerp(
                transform.position,
                desired,
                1f - Mathf.Exp(-smooth * Time.deltaTime));
        }
    }
}
