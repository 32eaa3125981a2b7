/*
 * Moves the player each frame from keyboard or gamepad input through a CharacterController on the
 * XZ plane, adds gravity while airborne, and turns and bobs a separate visual toward the direction
 * of travel. Awake registers the instance in Current, and OnDestroy clears it only if no newer
 * instance has replaced it. Setting Locked zeroes the input, which stops movement, the walk
 * animation and turning, while gravity still applies.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 探索プレイヤーの移動（CharacterController）。
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public sealed class DemoPlayer : MonoBehaviour
    {
        public static DemoPlayer Current { get; private set; }

        [SerializeField]
        private float moveSpeed = 5.5f;
        [SerializeField]
        private float turnSpeed = 14f;
        [SerializeField]
        private Transform visual;
        [SerializeField]
        private Animator animator;

        private CharacterController _cc;
        private float _verticalVelocity;
        private float _visualBaseY;
        private float _walkPhase;

        public bool Locked { get; set; }
        public bool IsMoving { get; private set; }

        private void Awake()
        {
            Current = this;
            _cc = GetComponent<CharacterController>();
            if (visual != null)
            {
                _visualBaseY = visual.localPosition.y;
            }
        }

        private void OnDestroy()
        {
            if (Current == this)
            {
                Current = null;
            }
        }

        /// <summary>キーボード（WASD／矢印）。キー入力が無く、Gamepadが接続されていれば左スティックを使う。</summary>
        private static Vector2 ReadInput()
        {
            Vector2 v = Vector2.zero;
            Keyboard kb = Keyboard.current;
            if (kb != null)
            {
                // Opposite keys cancel out: holding A and D together gives x = 0.
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) v.x += 1f;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) v.x -= 1f;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) v.y += 1f;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) v.y -= 1f;
            }
            Gamepad pad = Gamepad.current;
            // The stick is read only when no key is held, so the keyboard always takes priority.
            if (pad != null && v == Vector2.zero)
            {
                v = pad.leftStick.ReadValue();
            }
            // Diagonal keys give (1,1), which is clamped to length 1 (about 0.71 per axis) so
            // diagonal walking is no faster.
            return Vector2.ClampMagnitude(v, 1f);
        }

        private void Update()
        {
            Vector2 input = Locked ? Vector2.zero : ReadInput();
            // With a 0.01 squared threshold, stick deflections under 0.1 count as not moving for
            // animation, turning and the HUD clock, though they still move the controller
            // slightly.
            IsMoving = input.sqrMagnitude > 0.01f;

            if (_cc.isGrounded)
            {
                // A small constant downward speed while grounded keeps the controller pressed to
                // the ground, so isGrounded stays true on the next Move instead of gravity piling
                // up.
                _verticalVelocity = -1f;
            }
            else
            {
                _verticalVelocity += Physics.gravity.y * Time.deltaTime;
            }

            Vector3 motion = new Vector3(input.x, 0f, input.y) * moveSpeed;
            // Horizontal speed and vertical velocity are both in units per second, so the combined
            // vector is scaled by deltaTime once.
            _cc.Move((new Vector3(motion.x, _verticalVelocity, motion.z)) * Time.deltaTime);

            if (animator != null)
            {
                animator.SetBool("Moving", IsMoving && !Locked);
            }

            if (visual == null)
            {
                return;
            }
            if (IsMoving)
            {
                Quaternion target = Quaternion.LookRotation(new Vector3(input.x, 0f, input.y), Vector3.up);
                // Slerp with turnSpeed*deltaTime eases the turn: at 14 and 60 fps, each frame
                // covers about 23% of the remaining angle.
                visual.rotation = Quaternion.Slerp(visual.rotation, target, turnSpeed * Time.deltaTime);
                // The phase advances 11 radians per second; abs(sin) repeats every pi/11, about
                // 0.29 s, lifting the visual up to 0.07 units.
                _walkPhase += Time.deltaTime * 11f;
                // アニメーターが無いときだけ軽く上下に跳ねさせる。
                visual.localPosition = new Vector3(visual.localPosition.x,
                    _visualBaseY + (animator != null ? 0f : Mathf.Abs(Mathf.Sin(_walkPhase)) * 0.07f), visual.localPosition.z);
            }
            else
            {
                // Resetting the phase makes the next walk start its bob from the ground.
                _walkPhase = 0f;
                // Eases the visual back to its base height instead of snapping it.
                visual.localPosition = new Vector3(visual.localPosition.x,
                    Mathf.Lerp(visual.localPosition.y, _visualBaseY, 10f * Time.deltaTime), visual.localPosition.z);
            }
        }

        /// <summary>会話相手へ体を向ける。</summary>
        public void FaceTowards(Vector3 worldPoint)
        {
            if (visual == null)
            {
                return;
            }
            Vector3 dir = worldPoint - transform.position;
            dir.y = 0f;
            // Skips a target at almost the player's own position, where LookRotation would receive
            // a zero vector.
            if (dir.sqrMagnitude > 0.001f)
            {
                visual.rotation = Quaternion.LookRotation(dir, Vector3.up);
            }
        }
    }
}
