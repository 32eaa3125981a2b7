/*
 * Base for touch triggers. Each frame it measures horizontal distance and height difference to
 * FieldPlayerController.Current and calls OnPlayerTouch once on entry. It re-arms only after the
 * player moves clearly out, so the trigger does not fire again and again at the edge. Subclasses
 * that override Update call base.Update to keep this working.
 */
using Bralara.UI;
using UnityEngine;

namespace Bralara.Field
{
    /// <summary>プレイヤーが水平距離で一定半径内に入ったときに一度だけ反応する接触判定の基底。
    /// 画面を覆う UI が開いている間は反応しない。半径から少し離れるか高さが外れると再び反応できる。</summary>
    public abstract class ProximityTrigger : MonoBehaviour
    {
        private const float RearmMargin = 0.4f;
        private const float HeightTolerance = 2f;

        [SerializeField] protected float triggerRadius = 1.1f;

        private bool _inside;

        protected abstract void OnPlayerTouch(FieldPlayerController player);

        protected virtual void Update()
        {
            var player = FieldPlayerController.Current;
            if (player == null) return;

            Vector3 delta = player.transform.position - transform.position;
            float horizontal = new Vector2(delta.x, delta.z).magnitude;
            bool heightOk = Mathf.Abs(delta.y) < HeightTolerance;

            if (!_inside && horizontal < triggerRadius && heightOk)
            {
                // Set even when an open overlay blocks the call, so an entry made while UI is open
                // is consumed until the player leaves.
                _inside = true;
                if (!DialogueOverlay.IsOpen && !FullScreenMenu.IsOpen && !ResultOverlay.IsOpen)
                {
                    OnPlayerTouch(player);
                }
            }
            else if (_inside)
            {
                // With the default radius 1.1, firing needs less than 1.1, but re-arming needs
                // more than 1.5 or a height gap of 2 or more.
                if (horizontal > triggerRadius + RearmMargin || !heightOk)
                {
                    _inside = false;
                }
            }
        }
    }
}
