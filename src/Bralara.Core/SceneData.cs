/*
 * Small carrier classes that GameState keeps across scene loads. BattleRequest is set before a
 * battle scene, BattleResult is filled when it ends, and ReturnPoint records which scene and
 * position to go back to.
 */
using System.Collections.Generic;

namespace Bralara.Core
{
    /// <summary>シーン遷移を跨ぐデータ受け渡し(復帰位置)。</summary>
    public class ReturnPoint
    {
        public string SceneName;
        public float X;
        public float Y;
        public float Z;
    }

    /// <summary>戦闘(Battle)シーン遷移前にGameState経由で渡すリクエスト。</summary>
    public class BattleRequest
    {
        public string EnemyGroupId;
        /// <summary>
        /// Lets the field scene know which map symbol started the battle, for example so it can
        /// record that symbol once it is beaten.
        /// </summary>
        public string SourceSymbolId;
        public List<string> PlayerParty = new List<string>();
    }

    /// <summary>戦闘(Battle)シーンから戻る際に返す結果。</summary>
    public class BattleResult
    {
        public BattleOutcome Outcome;
        /// <summary>
        /// A change to apply to the player's HP, not an absolute value.
        /// </summary>
        public int PlayerHpDelta;
        public float FoodGained;
        public int TurnsElapsed;
        public List<ItemGrant> ItemsGained = new List<ItemGrant>();
    }
}
