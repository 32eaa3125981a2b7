using UnityEngine;

namespace Bralara.Dungeon
{
    /// <summary>
    /// Kind of ground one dungeon cell holds.
    /// </summary>
    public enum TileType
    {
        Ocean,      // 海
        Ground,     // 地面
        Building,   // 建物
    }
}
