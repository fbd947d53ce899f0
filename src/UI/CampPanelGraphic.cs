/*
 * Builds a rounded-rectangle UI mesh by hand: up to four translucent shadow fans, a border ring
 * and a filled interior fan. Point lays out the outline as four 90° arcs of Steps vertices each,
 * counterclockwise from the top-right corner, and all mesh code indexes into that same 40-point
 * order. Every color is multiplied by the Graphic's color, so tinting the component tints the
 * whole panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    // Rounded panel with a border, a vertical gradient fill and an optional soft
    // shadow; accent adds a warm glow in the top-left corner.
    [RequireComponent(typeof(CanvasRenderer)), AddComponentMenu("ElraNix/UI/Camp Panel")]
    public sealed class CampPanelGraphic : MaskableGraphic
    {
        /// <summary>
        /// OnPopulateMesh clamps radius to half the shorter side; borderWidth is how far the fill
        /// outline is inset from the border outline.
        /// </summary>
        public float radius = 26f, borderWidth = 1.4f;
        public bool shadow = true, accent;
        public Color borderTint = new Color(.55f, .52f, .4f, .8f), fillTop = new Color(.15f, .18f, .145f, .96f), fillBottom = new Color(.1f, .14f, .12f, .96f);

        /// <summary>
        /// Ten vertices per corner give 40 outline points, which is why the inner ring starts 40
        /// vertices after the outer one.
        /// </summary>
        const int Steps = 10;

        Vector2 Point(Rect rect, float r, int index)
        {
            // Index 13, for example, is arc 1 (top-left), step 3: angle 90 + 3·10 = 120°.
            int arc = index / Steps; int step = index % Steps;
            // Dividing by Steps - 1 makes each arc end at exactly 0° and 90°, so neighbouring
            // corners join with straight edges.
            float angle = (arc * 90 + step * 90f / (Steps - 1)) * Mathf.Deg2Rad;
            Vector2 center = arc == 0 ? new Vector2(rect.xMax - r, rect.yMax - r) : arc == 1 ? new Vector2(rect.xMin + r, rect.yMax - r)
                : arc == 2 ? new Vector2(rect.xMin + r, rect.yMin + r) : new Vector2(rect.xMax - r, rect.yMin + r);
            return center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * r;
        }

        // Vertical gradient; with accent the top-left corner warms up within
        // 240 units.
        Color FillColor(Vector2 p, Rect rect)
        {
            float vertical = Mathf.InverseLerp(rect.yMin, rect.yMax, p.y);
            Color fill = Color.Lerp(fillBottom, fillTop, vertical);
            if (accent)
            {
                // The glow is 1 at the top-left corner and fades to 0 at 240 units, blending at
                // most 38% of the warm color.
                float glow = Mathf.Clamp01(1f - Vector2.Distance(p, new Vector2(rect.xMin, rect.yMax)) / 240f);
                fill = Color.Lerp(fill, new Color(.29f, .22f, .12f, .96f), glow * 0.38f);
            }
            return fill * color;
        }

        void Solid(VertexHelper vh, Rect rect, float r, Color shade)
        {
            // Indices are offset from the vertices already added, so the fans can stack in one
            // helper.
            int start = vh.currentVertCount;
            vh.AddVert(rect.center, shade, Vector2.zero);
            for (int i = 0; i < Steps * 4; i++) vh.AddVert(Point(rect, r, i), shade, Vector2.zero);
            // The modulo closes the fan from the last outline point back to the first.
            for (int i = 0; i < Steps * 4; i++) vh.AddTriangle(start, start + 1 + i, start + 1 + (i + 1) % (Steps * 4));
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = GetPixelAdjustedRect();
            float r = Mathf.Min(radius, Mathf.Min(rect.width, rect.height) * .5f);
            // A zero or negative size leaves the mesh empty.
            if (rect.width <= 0f || rect.height <= 0f)
                return;

            // Soft shadow: four widening translucent layers shifted downwards.
            if (shadow)
                for (int i = 4; i >= 1; i--)
                {
                    // Layer i grows by 1.6·i on each side and drops 4 units; layers are drawn
                    // outermost first, and where all four overlap the alpha builds to about 0.13.
                    Rect shadowRect = new Rect(rect.xMin - i * 1.6f, rect.yMin - 4f - i * 1.6f, rect.width + i * 3.2f, rect.height + i * 3.2f);
                    Solid(vh, shadowRect, r + i, new Color(0f, 0f, 0f, 0.035f));
                }

            int b = vh.currentVertCount;
            for (int i = 0; i < Steps * 4; i++)
            {
                Vector2 p = Point(rect, r, i);
                // The border glow reaches 360 units, farther than the 240 of the fill glow.
                float glow = accent ? Mathf.Clamp01(1f - Vector2.Distance(p, new Vector2(rect.xMin, rect.yMax)) / 360f) : 0f;
                Color tint = Color.Lerp(borderTint, new Color(1f, .66f, .31f, .98f), glow);
                vh.AddVert(p, tint * color, Vector2.zero);
            }
            Rect inner = new Rect(rect.xMin + borderWidth, rect.yMin + borderWidth, rect.width - borderWidth * 2f, rect.height - borderWidth * 2f);
            for (int i = 0; i < Steps * 4; i++)
            {
                // The inner radius is floored at 0 so a border wider than the radius still gives
                // valid corners.
                Vector2 p = Point(inner, Mathf.Max(0f, r - borderWidth), i);
                vh.AddVert(p, FillColor(p, rect), Vector2.zero);
            }
            for (int i = 0; i < Steps * 4; i++)
            {
                int next = (i + 1) % (Steps * 4);
                // Two triangles per segment form the quad between outer points i and next and
                // inner points next and i.
                vh.AddTriangle(b + i, b + next, b + 40 + next); vh.AddTriangle(b + i, b + 40 + next, b + 40 + i);
            }
            int c = vh.currentVertCount;
            // A center vertex closes the interior fan over the inner ring.
            vh.AddVert(inner.center, FillColor(inner.center, rect), Vector2.zero);
            for (int i = 0; i < Steps * 4; i++) vh.AddTriangle(c, b + 40 + i, b + 40 + (i + 1) % (Steps * 4));
        }
    }
}
