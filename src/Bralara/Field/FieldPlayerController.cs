/*
 * Moves the player with a CharacterController from keyboard input at a fixed speed with gravity.
 * The most recently awakened instance is published as Current, which proximity triggers read each
 * frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.Field
{
    /// <summary>CharacterController 上のプロトタイプ移動(W/A/S/D・矢印、等速・重力あり)。</summary>
    [RequireComponent(typeof(CharacterController))]
    public class FieldPlayerController : MonoBehaviour
    {
        public static FieldPlayerController Current { get; private set; }

        [SerializeField] private float moveSpeed = 5f;
        private CharacterController _cc;
        private float _verticalVelocity;

        private void Awake()
        {
            Current = this;
            _cc = GetComponent<CharacterController>();
        }

        private void OnDestroy()
        {
            // Clears Current only if no later instance has replaced it.
            if (Current == this) Current = null;
        }

        private void Update()
        {
            var kb = Keyboard.current;
            if (kb == null) return;

            float x = 0f;
            float z = 0f;
            // Later checks win: holding D and A gives x -1, and holding W and S gives z -1.
            if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) x = 1f;
            if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) x = -1f;
            if (kb.wKey.isPressed || kb.upArrowKey.isPressed) z = 1f;
            if (kb.sKey.isPressed || kb.downArrowKey.isPressed) z = -1f;

            // 接地中は地面へ押し付け、空中では重力で落下させる。
            if (_cc.isGrounded)
            {
                // A steady small downward push keeps the controller pressed onto the ground, so
                // airborne falling starts from this value rather than from an accumulated speed.
                _verticalVelocity = -1f;
            }
            else
            {
                _verticalVelocity += Physics.gravity.y * Time.deltaTime;
            }

            var move = Vector3.zero;
            if (x != 0f || z != 0f)
            {
                // Normalizing keeps diagonal speed at moveSpeed, e.g. about 3.54 per axis at 5.
                move = new Vector3(x, 0f, z).normalized * moveSpeed;
            }

            _cc.Move(new Vector3(move.x, _verticalVelocity, move.z) * Time.deltaTime);
        }
    }
}
