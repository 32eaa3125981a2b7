using UnityEngine;

namespace Bralara.Field
{
    public class BuildingArea : MonoBehaviour
    {
        private static readonly Color BuildingColor = Color.white;

        /// <summary>
        /// The plot is split into cells of about 5 units, and each cell gets one building inset 0.6
        /// from its edges, so a 5x5 plot holds one building and an 11.2x11.2 plot holds four.
        /// </summary>
        public void Initialize(float cx, float cz, float w, float d)
        {
            gameObject.name = $"BuildingArea_{cx}_{cz}";
            Vector3 center = new Vector3(cx, 0f, cz);

            // 区画内に入れないようにする不可視の当たり判定。
            var zoneBlock = new GameObject("ZoneBlocker");
            zoneBlock.transform.SetParent(transform, false);
            zoneBlock.transform.position = center + new Vector3(0f, 2.5f, 0f);
            var zoneBlocker = zoneBlock.AddComponent<BoxCollider>();
            zoneBlocker.size = new Vector3(w, 5f, d);

            // 区画を格子に分け、ひとマスに 1 棟ずつ建てる。
            int cols = Mathf.Max(1, Mathf.RoundToInt(w / 5f));
            int rows = Mathf.Max(1, Mathf.RoundToInt(d / 5f));
            float cellW = w / cols;
            float cellD = d / rows;
            for (int x = 0; x < cols; x++)
            {
                for (int z = 0; z < rows; z++)
                {
                    float height = Random.Range(2f, 4f);
                    var building = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    building.name = "Building";
                    building.transform.SetParent(transform, false);
                    // The base rests on y=0, as in the field generator's layouts.
                    building.transform.position = new Vector3(
                        cx - w * 0.5f + cellW * (x + 0.5f), height * 0.5f, cz - d * 0.5f + cellD * (z + 0.5f));
                    building.transform.localScale = new Vector3(cellW - 1.2f, height, cellD - 1.2f);
                    TownArea.SetColor(building, BuildingColor);
                }
            }
        }
    }
}
