/*
 * Fills one town block in a single Initialize call. An invisible box collider keeps the player
 * out, four thin grey strips outline the edge, and 4 to 6 flat white slabs are scattered inside at
 * random, kept apart where possible. Only the blocker keeps a collider; the drawn cubes lose
 * theirs. FieldMapGenerator.CreateArea instantiates this component and passes the centre and size.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bralara.Field
{
    public class TownArea : MonoBehaviour
    {
        private static readonly Color FrameColor = new Color(0.68f, 0.68f, 0.68f);

        public void Initialize(float cx, float cz, float w, float d)
        {
            gameObject.name = $"TownArea_{cx}_{cz}";
            Vector3 center = new Vector3(cx, 0f, cz);

            // 区画内に入れないようにする不可視の当たり判定。
            var zoneBlock = new GameObject("ZoneBlocker");
            zoneBlock.transform.SetParent(transform, false);
            // Raised by half its 5-unit height, so the blocker spans y 0 to 5 over the whole
            // footprint.
            zoneBlock.transform.position = center + new Vector3(0f, 2.5f, 0f);
            var zoneBlocker = zoneBlock.AddComponent<BoxCollider>();
            zoneBlocker.size = new Vector3(w, 5f, d);

            // 区画外周の枠 4 辺（枠色）。
            CreateBox(center + new Vector3(0f, 0.005f, d * 0.5f), new Vector3(w, 0.01f, 0.08f));
            CreateBox(center + new Vector3(0f, 0.005f, -d * 0.5f), new Vector3(w, 0.01f, 0.08f));
            // The east and west strips are 0.16 shorter than d, 0.08 at each end, while the north
            // and south strips run the full width.
            CreateBox(center + new Vector3(-w * 0.5f, 0.005f, 0f), new Vector3(0.08f, 0.01f, d - 0.16f));
            CreateBox(center + new Vector3(w * 0.5f, 0.005f, 0f), new Vector3(0.08f, 0.01f, d - 0.16f));

            // 区画内に 4〜6 個の平たい建物をランダムに置く。
            int count = Random.Range(4, 7);
            var placed = new List<Vector2>();
            for (int i = 0; i < count; i++)
            {
                float pw = Random.Range(0.8f, 2.5f);
                float pd = Random.Range(0.8f, 2f);

                // 既に置いたものと近すぎない位置を数回まで探す。
                float px = 0f, pz = 0f;
                for (int attempt = 0; attempt < 30; attempt++)
                {
                    // Each slab's centre stays 0.8 plus half its size inside the edge; e.g. w 5
                    // with pw 2.5 leaves x between cx-0.45 and cx+0.45.
                    px = Random.Range(cx - w * 0.5f + pw * 0.5f + 0.8f, cx + w * 0.5f - pw * 0.5f - 0.8f);
                    pz = Random.Range(cz - d * 0.5f + pd * 0.5f + 0.8f, cz + d * 0.5f - pd * 0.5f - 0.8f);
                    bool ok = true;
                    foreach (var pos in placed)
                    {
                        // A candidate is rejected only when it lies within 1.5 of an earlier
                        // centre on both axes at once.
                        if (Mathf.Abs(px - pos.x) < 1.5f && Mathf.Abs(pz - pos.y) < 1.5f) { ok = false; break; }
                    }
                    if (ok) break;
                }
                // If all 30 tries fail, the last candidate is used anyway, so slabs can overlap.
                placed.Add(new Vector2(px, pz));

                var plot = GameObject.CreatePrimitive(PrimitiveType.Cube);
                plot.name = "TownFlat";
                plot.transform.SetParent(transform, false);
                // With 0.05 height at y 0.05, the slab spans y 0.025 to 0.075, above the frame
                // strips at 0 to 0.01.
                plot.transform.position = new Vector3(px, 0.05f, pz);
                plot.transform.localScale = new Vector3(pw, 0.05f, pd);
                SetColor(plot, Color.white);

                var col = plot.GetComponent<Collider>();
                if (col != null)
                {
                    // Removing the collider leaves ZoneBlocker as the only obstacle.
                    // DestroyImmediate is used outside play mode, where Destroy cannot be used.
                    if (Application.isPlaying) Destroy(col);
                    else DestroyImmediate(col);
                }
            }
        }

        private void CreateBox(Vector3 pos, Vector3 scale)
        {
            var side = GameObject.CreatePrimitive(PrimitiveType.Cube);
            side.name = "FrameSide";
            side.transform.SetParent(transform, false);
            side.transform.position = pos;
            side.transform.localScale = scale;
            SetColor(side, FrameColor);

            var col = side.GetComponent<Collider>();
            if (col != null)
            {
                if (Application.isPlaying) Destroy(col);
                else DestroyImmediate(col);
            }
        }

        internal static void SetColor(GameObject go, Color color)
        {
            var renderer = go.GetComponent<MeshRenderer>();
            if (renderer == null) return;
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null) shader = Shader.Find("Standard");
            var mat = new Material(shader);
            mat.SetColor("_BaseColor", color);
            mat.color = color;
            renderer.material = mat;
        }
    }
}
