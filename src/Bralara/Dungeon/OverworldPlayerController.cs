/*
 * Moves a square marker one cell per key press on an OverworldMap. It starts at the map data's
 * start cell and takes a step only when the target cell is Ground. The world position is always
 * recomputed from the grid coordinates times TileSize, on the same layout the map uses for its
 * tiles.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bralara.Dungeon
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class OverworldPlayerController : MonoBehaviour
    {
        [SerializeField]
        private OverworldMap overworldMap;

        private int _gridX;
        private int _gridY;

        private static readonly Color PlayerColor = new Color(0.2f, 0.4f, 1f); // 青

        private void Start()
        {
            if (overworldMap == null)
            {
                Debug.LogError("[Player] overworldMap が未設定です！");
                return;
            }

            _gridX = overworldMap.MapData.startX;
            _gridY = overworldMap.MapData.startY;
            Debug.Log($"[Player] Start: グリッド位置 ({_gridX}, {_gridY})");

            SpriteRenderer renderer = GetComponent<SpriteRenderer>();
            renderer.sprite = CreateSquareSprite();
            renderer.color = PlayerColor;
            renderer.sortingOrder = 1;
            // 0.8 of a tile leaves a rim of the tile under the player visible.
            transform.localScale = Vector3.one * overworldMap.TileSize * 0.8f;

            UpdatePosition();
        }

        private void Update()
        {
            var keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }

            int deltaX = 0;
            int deltaY = 0;

            // A later key in this sequence overrides an earlier one on the same axis, so W and S
            // together give -1. Keys on both axes combine, so W and D together target (x+1, y+1).
            if (keyboard.wKey.wasPressedThisFrame || keyboard.upArrowKey.wasPressedThisFrame)
            {
                deltaY = 1;
                Debug.Log("[Player] W/Up 押された");
            }
            if (keyboard.sKey.wasPressedThisFrame || keyboard.downArrowKey.wasPressedThisFrame)
            {
                deltaY = -1;
                Debug.Log("[Player] S/Down 押された");
            }
            if (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame)
            {
                deltaX = -1;
                Debug.Log("[Player] A/Left 押された");
            }
            if (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame)
            {
                deltaX = 1;
                Debug.Log("[Player] D/Right 押された");
            }

            if (deltaX == 0 && deltaY == 0)
            {
                return;
            }

            int newX = _gridX + deltaX;
            int newY = _gridY + deltaY;

            // Only the destination cell is tested, so a diagonal step is allowed whenever its
            // target is Ground.
            if (overworldMap.MapData.IsWalkable(newX, newY))
            {
                _gridX = newX;
                _gridY = newY;
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            float tileSize = overworldMap.TileSize;
            // z -0.1 sits just in front of the tiles at z 0, alongside sortingOrder 1.
            transform.position = new Vector3(_gridX * tileSize, _gridY * tileSize, -0.1f);
        }

        // 単色の正方形スプライトを生成
        private static Sprite CreateSquareSprite()
        {
            // Same 1×1 white sprite as the map's tiles, tinted by the renderer's colour.
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();

            return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
        }
    }
}
