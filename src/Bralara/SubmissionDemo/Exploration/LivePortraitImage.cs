/*
 * Replaces the Image quad with a grid mesh of 7 by 17 vertices (6 columns, 16 rows) so a driver
 * can bend the portrait vertex by vertex. UVs are interpolated across the sprite's outer UV rect,
 * which stretches the whole sprite over the rect. The driver receives the row's 0-to-1 height, the
 * x distance from the horizontal center, the height above the bottom and the rect height. Without
 * a sprite, the base Image mesh is used instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bralara.SubmissionDemo.Exploration
{
    /// <summary>
    /// 会話画面の顔を、格子状のメッシュを変形させて動かす。
    /// 　頂点ごとのずれは driver が返す。
    /// </summary>
    public sealed class LivePortraitImage : Image
    {
        private const int Columns = 6;
        private const int Rows = 16;

        public DemoLivePortrait driver;

        /// <summary>スプライトを格子で描き、driverがあれば頂点をずらす。</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Sprite sprite = overrideSprite;
            if (sprite == null)
            {
                base.OnPopulateMesh(vh);
                return;
            }
            Rect rect = GetPixelAdjustedRect();
            Vector4 uv = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
            Color32 col = color;
            float size = Mathf.Max(1f, rect.height);
            float cx = rect.xMin + rect.width * 0.5f;
            DemoLivePortrait d = driver;

            for (int y = 0; y <= Rows; y++)
            {
                float v = (float)y / Rows;
                float baseY = rect.yMin + rect.height * v;
                for (int x = 0; x <= Columns; x++)
                {
                    float u = (float)x / Columns;
                    float baseX = rect.xMin + rect.width * u;
                    float dx = 0f, dy = 0f;
                    if (d != null)
                    {
                        d.Offset(v, baseX - cx, baseY - rect.yMin, size, out dx, out dy);
                    }
                    vh.AddVert(new Vector3(baseX + dx, baseY + dy, 0f), col,
                        new Vector2(Mathf.Lerp(uv.x, uv.z, u), Mathf.Lerp(uv.y, uv.w, v)));
                }
            }

            int stride = Columns + 1;
            for (int y = 0; y < Rows; y++)
            {
                for (int x = 0; x < Columns; x++)
                {
                    int q = y * stride + x;
                    // Each cell splits into two triangles from its lower-left vertex q; with
                    // stride 7, cell (0,0) uses 0-7-8 and 0-8-1, giving 192 triangles in all.
                    vh.AddTriangle(q, q + stride, q + stride + 1);
                    vh.AddTriangle(q, q + stride + 1, q + 1);
                }
            }
        }
    }
}
