/*
 * Draws the map data as a grid of flat-coloured sprites at Start, with one child object per cell,
 * placed at its grid coordinates times tileSize. The player controller reads MapData and TileSize
 * so its grid positions line up with these tiles.
 */
using UnityEngine;

namespace Bralara.Dungeon
{
    public class OverworldMap : MonoBehaviour
    {
        /// <summary>
        /// GenerateMap reads this without a null check, so the asset must be assigned.
        /// </summary>
        [SerializeField]
        private OverworldMapData mapData;

        [SerializeField]
        private float tileSize = 1f;

        public OverworldMapData MapData => mapData;
        public float TileSize => tileSize;

        // タイルタイプに対応する色
        private static readonly Color ColorOcean = new Color(0.53f, 0.81f, 0.98f);    // 空色
        private static readonly Color ColorGround = new Color(0.95f, 0.95f, 0.95f);   // 白
        private static readonly Color ColorBuilding = new Color(0.65f, 0.65f, 0.65f); // グレー

        private void Start()
        {
            GenerateMap();
        }

        private void GenerateMap()
        {
            for (int y = 0; y < mapData.height; y++)
            {
                for (int x = 0; x < mapData.width; x++)
                {
                    TileType tile = mapData.GetTile(x, y);
                    // Unknown tile values are drawn as ocean, which matches GetTile's result
                    // outside the grid.
                    Color color = tile switch
                    {
                        TileType.Ocean => ColorOcean,
                        TileType.Ground => ColorGround,
                        TileType.Building => ColorBuilding,
                        _ => ColorOcean,
                    };

                    CreateTile(x, y, color);
                }
            }
        }

        private void CreateTile(int x, int y, Color color)
        {
            GameObject tileObj = new GameObject($"Tile_{x}_{y}");
            tileObj.transform.SetParent(transform, false);
            // Row y grows upward, so row 0 is the bottom of the map.
            tileObj.transform.localPosition = new Vector3(x * tileSize, y * tileSize, 0f);

            SpriteRenderer renderer = tileObj.AddComponent<SpriteRenderer>();
            // Each tile gets its own 1×1 texture and sprite.
            renderer.sprite = CreateSquareSprite();
            renderer.color = color;
            renderer.sortingOrder = 0;

            // At 1 pixel per unit the sprite is one unit wide, so scaling by tileSize makes
            // neighbouring tiles meet edge to edge.
            tileObj.transform.localScale = Vector3.one * tileSize;
        }

        // 単色の正方形スプライトを生成
        private static Sprite CreateSquareSprite()
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            // The centre pivot centres each tile on its grid position, where the player is also
            // placed.
            return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        }
    }
}
