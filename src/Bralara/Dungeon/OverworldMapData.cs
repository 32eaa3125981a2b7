/*
 * Asset holding a row-major tile grid and the player's start cell. Any cell outside the grid reads
 * as Ocean, and only Ground is walkable.
 */
using UnityEngine;

namespace Bralara.Dungeon
{
    [CreateAssetMenu(fileName = "OverworldMapData", menuName = "Bralara/Overworld Map Data")]
    public class OverworldMapData : ScriptableObject
    {
        public int width = 12;
        public int height = 10;
        public TileType[] tiles;
        public int startX = 5;
        public int startY = 4;

        public TileType GetTile(int x, int y)
        {
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                return TileType.Ocean;
            }
            // Row-major index. With width 12, cell (3, 2) is tiles[27]. The array needs width ×
            // height entries.
            return tiles[y * width + x];
        }

        public bool IsWalkable(int x, int y)
        {
            return GetTile(x, y) == TileType.Ground;
        }
    }
}
