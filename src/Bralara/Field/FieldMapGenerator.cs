/*
 * Builds field geometry under this object's transform. Area blocks come either from a hard-coded
 * coordinate table or from a grid of 0.4-unit cells, and both paths funnel into CreateArea, which
 * picks a prefab and hands it the centre and size. Invisible box colliders fence the field, three
 * flat cubes form the ground, and buildings follow fixed layouts chosen by a variant number. Every
 * drawn cube gets its own material through SetColor.
 */
using UnityEngine;

namespace Bralara.Field
{
    /// <summary>
    /// レイアウトテーブルの数値から、フィールドの建物区画と市街区画を生成する。
    /// 外周の壁・地面・区画内の建物配置を作る処理も持つ。
    /// </summary>
    public class FieldMapGenerator : MonoBehaviour
    {
        private static readonly Color GroundColor = new Color(0.9f, 0.87f, 0.82f);
        private static readonly Color BuildingColor = Color.white;

        // 一般の市街区画外枠の枠色。
        private static readonly Color FrameColor = new Color(0.68f, 0.68f, 0.68f);

        // レイアウトテーブルから作る区画をここで実体化する。
        [SerializeField] private BuildingArea _buildingAreaLargePrefab;
        [SerializeField] private BuildingArea _buildingAreaMediumPrefab;
        [SerializeField] private BuildingArea _buildingAreaSmallPrefab;
        [SerializeField] private TownArea _townAreaPrefab;

        private const int Cols = 8;
        private const int Rows = 4;
        private const float BlockSize = 6.96f;
        private const float RoadWidth = 1.6704f;
        private const float Spacing = 8.6304f;

        private void Start() { }

        /// <summary>
        /// 指定の建物区画と市街区画を、レイアウトテーブルの数値で配置する。
        /// </summary>
        private void GenerateSpecifiedAreas()
        {
            // テーブルの座標を原点中心に寄せるためのずらし量。
            const float originX = 21.7f;
            const float originZ = 9.3f;

            // Each call subtracts the shift from the table values. For example, the first entry
            // becomes centre (-18.6, -6.2) with an 11.2 by 11.2 footprint, which CreateArea turns
            // into a large building block.
            CreateArea(3.1f - originX, 3.1f - originZ, 11.2f, 11.2f, AreaType.Building);
            CreateArea(40.3f - originX, 15.5f - originZ, 11.2f, 11.2f, AreaType.Building);
            CreateArea(40.3f - originX, 0f - originZ, 11.2f, 5f, AreaType.Building);
            CreateArea(27.9f - originX, 12.4f - originZ, 11.2f, 5f, AreaType.Building);
            CreateArea(9.3f - originX, 18.6f - originZ, 11.2f, 5f, AreaType.Building);
            CreateArea(18.6f - originX, 9.3f - originZ, 5f, 11.2f, AreaType.Building);
            CreateArea(12.4f - originX, 6.2f - originZ, 5f, 5f, AreaType.Building);
            CreateArea(24.8f - originX, 6.2f - originZ, 5f, 5f, AreaType.Building);
            CreateArea(43.4f - originX, 6.2f - originZ, 5f, 5f, AreaType.Building);
            CreateArea(24.8f - originX, 18.6f - originZ, 5f, 5f, AreaType.Building);
            // Town entries use the same shifted table but always go to the town prefab, whatever
            // their size.
            CreateArea(15.5f - originX, 0f - originZ, 11.2f, 5f, AreaType.Town);
            CreateArea(24.8f - originX, 0f - originZ, 5f, 5f, AreaType.Town);
            CreateArea(31f - originX, 3.1f - originZ, 5f, 11.2f, AreaType.Town);
            CreateArea(37.2f - originX, 6.2f - originZ, 5f, 5f, AreaType.Town);
            CreateArea(0f - originX, 15.5f - originZ, 5f, 11.2f, AreaType.Town);
            CreateArea(6.2f - originX, 12.4f - originZ, 5f, 5f, AreaType.Town);
            CreateArea(12.4f - originX, 12.4f - originZ, 5f, 5f, AreaType.Town);
            CreateArea(18.6f - originX, 18.6f - originZ, 5f, 5f, AreaType.Town);
            CreateArea(31f - originX, 18.6f - originZ, 5f, 5f, AreaType.Town);
        }

        /// <summary>建物区画または市街区画を中心・大きさを指定して置く。
        /// 建物区画は短辺・長辺から小/中/大のプレハブを選ぶ。</summary>
        private void CreateArea(float cx, float cz, float w, float d, AreaType type)
        {
            if (type == AreaType.Building)
            {
                // Only the side lengths decide the prefab. 5×5 gives small; 11.2×5 or 5×11.2 gives
                // medium, because the short side is at most 5 and the long side exceeds it;
                // 11.2×11.2 gives large.
                float shortSide = Mathf.Min(w, d);
                float longSide = Mathf.Max(w, d);

                BuildingArea prefab;
                if (shortSide <= 5 && longSide <= 5)
                {
                    prefab = _buildingAreaSmallPrefab;
                }
                else if (shortSide <= 5)
                {
                    prefab = _buildingAreaMediumPrefab;
                }
                else
                {
                    prefab = _buildingAreaLargePrefab;
                }
                // Both branches parent the new area to this transform and pass the centre and size
                // through unchanged.
                var areaObj = Object.Instantiate(prefab, transform);
                areaObj.Initialize(cx, cz, w, d);
            }
            else
            {
                var areaObj = Object.Instantiate(_townAreaPrefab, transform);
                areaObj.Initialize(cx, cz, w, d);
            }
        }

        // 格子の列・行から区画を置く（北西の隅を起点に、行は南へ進む）。
        private void PlaceArea(int col, int row, int colSpan, int rowSpan,
            AreaType type)
        {
            const float originX = -19.495f;
            const float originZ = 19.495f;
            const float cell = 0.4f;

            // The grid origin is the north-west corner: x grows east with col and z shrinks south
            // with row. Example: col 10, row 5, spans 4×2 give w 1.6 and d 0.8, centre x
            // -19.495+4+0.8 = -14.695 and z 19.495-2-0.4 = 17.095.
            float w = colSpan * cell;
            float d = rowSpan * cell;
            float x0 = originX + col * cell + w * 0.5f;
            float z0 = originZ - row * cell - d * 0.5f;

            CreateArea(x0, z0, w, d, type);
        }

        /// <summary>
        /// Encloses a 50.8 by 26 rectangle centred on the origin with 6-unit-high walls. Each wall
        /// is pushed outward by half its thickness, so its inner face sits exactly on the boundary.
        /// </summary>
        private void GenerateBoundaryWalls()
        {
            const float halfWidth = 25.4f;
            const float halfDepth = 13f;
            const float wallHeight = 6f;
            const float wallThickness = 1f;

            var walls = new GameObject("BoundaryWalls");
            // East and west walls span 28 in z, 26 plus one thickness at each end, so they cover
            // the corners beyond the 50.8-long north and south walls.
            walls.transform.SetParent(transform, false);

            //   東の壁
            AddWall(walls.transform, new Vector3(halfWidth + wallThickness * 0.5f, wallHeight * 0.5f, 0f),
                new Vector3(wallThickness, wallHeight, halfDepth * 2f + wallThickness * 2f));

            //   西の壁
            AddWall(walls.transform, new Vector3(-halfWidth - wallThickness * 0.5f, wallHeight * 0.5f, 0f),
                new Vector3(wallThickness, wallHeight, halfDepth * 2f + wallThickness * 2f));

            //   北の壁
            AddWall(walls.transform, new Vector3(0f, wallHeight * 0.5f, halfDepth + wallThickness * 0.5f),
                new Vector3(halfWidth * 2f, wallHeight, wallThickness));

            //   南の壁
            AddWall(walls.transform, new Vector3(0f, wallHeight * 0.5f, -halfDepth - wallThickness * 0.5f),
                new Vector3(halfWidth * 2f, wallHeight, wallThickness));
        }

        private void AddWall(Transform parent, Vector3 pos, Vector3 size)
        {
            var wall = new GameObject("Wall");
            wall.transform.SetParent(parent, false);
            // Assigned as a world position after parenting, so wall positions are absolute and
            // ignore any offset of this generator's transform.
            wall.transform.position = pos;
            // Only a BoxCollider is added and no renderer, so the walls block movement without
            // being drawn.
            wall.AddComponent<BoxCollider>().size = size;
        }

        /// <summary>地面を北・中・南の3枚に分けて敷く。</summary>
        private void GenerateGround()
        {
            // 1. 北側
            var topPlot = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Each ground slab is 0.5 thick and centred at y -0.25, so its top face lies at y 0;
            // the three slabs differ only in position and footprint.
            topPlot.name = "Ground_Top";
            topPlot.transform.SetParent(transform, false);
            topPlot.transform.localPosition = new Vector3(-0.005f, -0.25f, 10.585f);
            topPlot.transform.localScale = new Vector3(38.98f, 0.5f, 17.82f);
            SetColor(topPlot, GroundColor);

            // 2. 中央
            var middlePlot = GameObject.CreatePrimitive(PrimitiveType.Cube);
            middlePlot.name = "Ground_Middle";
            middlePlot.transform.SetParent(transform, false);
            middlePlot.transform.localPosition = new Vector3(0.662f, -0.25f, -1.39f);
            middlePlot.transform.localScale = new Vector3(33.41f, 0.5f, 6.13f);
            SetColor(middlePlot, GroundColor);

            // 3. 南側
            var bottomPlot = GameObject.CreatePrimitive(PrimitiveType.Cube);
            bottomPlot.name = "Ground_Bottom";
            bottomPlot.transform.SetParent(transform, false);
            bottomPlot.transform.localPosition = new Vector3(0.105f, -0.25f, -11.415f);
            bottomPlot.transform.localScale = new Vector3(38.98f, 0.5f, 13.92f);
            SetColor(bottomPlot, GroundColor);
        }

        /// <summary>
        /// 区画の中心を基準に、番号ごとの固定配置で建物を置く（0〜4、それ以外は既定の配置）。
        /// </summary>
        private void PlaceBuildings(Transform parent, Vector3 center, int variant)
        {
            // Variant 2 places two boxes and every other layout places three. Any value outside 0
            // to 4, negatives included, falls to the default layout.
            switch (variant)
            {
                case 0:
                    // Each offset's y is half the box height (1.1 for 2.2, 1.5 for 3.0), so every
                    // box stands on y 0.
                    AddBuilding(parent, center, new Vector3(-1.2f, 1.1f, 1.2f), new Vector3(2.5f, 2.2f, 2.5f));
                    AddBuilding(parent, center, new Vector3(0.8f, 1.5f, 0.8f), new Vector3(1.8f, 3.0f, 1.8f));
                    AddBuilding(parent, center, new Vector3(-0.5f, 0.9f, -1.0f), new Vector3(3.0f, 1.8f, 1.8f));
                    break;
                case 1:
                    AddBuilding(parent, center, new Vector3(-0.8f, 1.25f, 1.0f), new Vector3(2.2f, 2.5f, 2.2f));
                    AddBuilding(parent, center, new Vector3(1.0f, 1.0f, 0.5f), new Vector3(1.8f, 2.0f, 2.8f));
                    AddBuilding(parent, center, new Vector3(0.2f, 0.85f, -1.2f), new Vector3(3.5f, 1.7f, 1.5f));
                    break;
                case 2:
                    AddBuilding(parent, center, new Vector3(0.5f, 1.35f, 1.2f), new Vector3(3.0f, 2.7f, 2.0f));
                    AddBuilding(parent, center, new Vector3(-1.0f, 1.0f, -0.5f), new Vector3(2.0f, 2.0f, 3.0f));
                    break;
                case 3:
                    AddBuilding(parent, center, new Vector3(-0.5f, 1.5f, 0.8f), new Vector3(2.8f, 3.0f, 2.2f));
                    AddBuilding(parent, center, new Vector3(1.2f, 1.0f, -0.3f), new Vector3(1.8f, 2.0f, 2.5f));
                    AddBuilding(parent, center, new Vector3(-1.2f, 0.9f, -1.0f), new Vector3(2.0f, 1.8f, 2.0f));
                    break;
                case 4:
                    AddBuilding(parent, center, new Vector3(0.0f, 1.2f, 0.5f), new Vector3(3.5f, 2.4f, 2.5f));
                    AddBuilding(parent, center, new Vector3(-1.0f, 0.9f, -1.2f), new Vector3(2.0f, 1.8f, 1.8f));
                    AddBuilding(parent, center, new Vector3(1.2f, 1.1f, -0.8f), new Vector3(1.8f, 2.2f, 2.2f));
                    break;
                default:
                    AddBuilding(parent, center, new Vector3(-0.8f, 1.4f, 0.8f), new Vector3(2.5f, 2.8f, 2.0f));
                    AddBuilding(parent, center, new Vector3(0.8f, 1.0f, 0.5f), new Vector3(1.8f, 2.0f, 2.8f));
                    AddBuilding(parent, center, new Vector3(-0.3f, 0.95f, -1.0f), new Vector3(3.0f, 1.9f, 1.8f));
                    break;
            }
        }

        private void AddBuilding(Transform parent, Vector3 center, Vector3 localOffset, Vector3 scale)
        {
            var building = GameObject.CreatePrimitive(PrimitiveType.Cube);
            building.name = "Building";
            building.transform.SetParent(parent, false);
            // Placed in world space after parenting: x and z are centre plus offset, while y comes
            // from the offset alone, so center.y has no effect.
            building.transform.position = new Vector3(
                center.x + localOffset.x,
                localOffset.y,
                center.z + localOffset.z
            );
            // Scale is local, so any scale on the parent multiplies it.
            building.transform.localScale = scale;
            SetColor(building, BuildingColor);
        }

        private void SetColor(GameObject go, Color color)
        {
            // Objects without a MeshRenderer keep their existing look.
            var renderer = go.GetComponent<MeshRenderer>();
            if (renderer == null) return;
            // Shader.Find returns null for a shader that isn't available, so Standard is the
            // fallback when URP Lit is absent.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null) shader = Shader.Find("Standard");
            var mat = new Material(shader);
            // Both properties are set so the colour shows whether the shader reads URP's
            // _BaseColor or Standard's main colour.
            mat.SetColor("_BaseColor", color);
            mat.color = color;
            // Each call creates a new material, so every object ends up with its own instance.
            renderer.material = mat;
        }
    }
}
