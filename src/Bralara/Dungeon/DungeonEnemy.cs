/*
 * A visible dungeon enemy that sways side to side around its starting point and, on contact,
 * starts the battle for its spawn and group. If it carries a character id, a two-line dialogue
 * naming that character plays first, and the battle starts from the dialogue's completion
 * callback. Init supplies the ids before any contact.
 */
using System.Collections.Generic;
using Bralara.Core;
using Bralara.Field;
using Bralara.UI;
using UnityEngine;

namespace Bralara.Dungeon
{
    /// <summary>ダンジョン内の見える敵。触れると対応するスポットの戦闘を始める。
    /// 倒れた仲間(ハコビト)の場合は、会話を挟んでから戦闘に入る。</summary>
    public class DungeonEnemy : ProximityTrigger
    {
        private string _spawnId;
        private string _groupId;
        private string _characterId;
        private Vector3 _origin;

        public void Init(string spawnId, string groupId, string characterId)
        {
            _spawnId = spawnId;
            _groupId = groupId;
            _characterId = characterId;
        }

        private void Start()
        {
            // Captured once at Start, so the sway is centred on where the object stood on its
            // first frame.
            _origin = transform.position;
        }

        protected override void Update()
        {
            base.Update();
            // 初期位置を中心に左右へ往復する。
            float swing = Mathf.PingPong(Time.time * 0.8f, 2f) - 1f; // -1..1
            // PingPong goes 0→2→0 every 5 seconds, so after the -1 shift and the 1.2 factor the
            // enemy drifts up to 1.2 units either side on x.
            transform.position = _origin + Vector3.right * (swing * 1.2f);
        }

        protected override void OnPlayerTouch(FieldPlayerController player)
        {
            // base.Update has already set the inside flag, so a touch in the first second is
            // dropped until the player leaves and comes back.
            if (Time.timeSinceLevelLoad < 1f) return;
            var playerPos = player.transform.position;

            if (string.IsNullOrEmpty(_characterId))
            {
                GameRoot.Instance.StartBattle(_groupId, _spawnId, playerPos);
                return;
            }

            string memberName = GameRoot.Data.Characters.TryGetValue(_characterId, out var def)
                ? def.name : _characterId;
            var lines = new List<ScriptLine>
            {
                new ScriptLine { speaker = "―", text = $"{memberName} だったものが、ゆっくりとこちらを向いた。" },
                new ScriptLine { speaker = $"{memberName}(ハコビト)", text = "……はこぶの……てつだって……" }
            };
            DialogueOverlay.Instance.Show(lines, () =>
                GameRoot.Instance.StartBattle(_groupId, _spawnId, playerPos));
        }
    }
}
