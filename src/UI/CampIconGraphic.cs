/*
 * Draws a UI icon for each CampIconKind, either as a sprite loaded from Resources or, when no
 * sprite is loaded, as vector shapes built straight into the canvas mesh. OnPopulateMesh picks the
 * path: Artwork() supplies a cached sprite for four kinds, and DrawArtwork fits it into the rect
 * as one quad. Otherwise OnPopulateMesh stores the VertexHelper in `target` and calls Poly, Line
 * and Circle, which all write to it. Every vector shape works in a unit square that ToRect maps
 * onto the rect. Each shape is triangulated by ear clipping and gets a transparent outer ring that
 * softens its edges.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Sprites;

namespace ElraNix.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    [AddComponentMenu("ElraNix/UI/Camp Icon")]
    public sealed class CampIconGraphic : MaskableGraphic
    {
        public CampIconKind kind;
        /// <summary>
        /// Static, so one loaded sprite per kind is shared by every instance; each is loaded on
        /// first request.
        /// </summary>
        static Sprite axeArtwork, dryLogArtwork, wetLogArtwork, sunriseArtwork;
        /// <summary>
        /// Set by OnPopulateMesh before any Poly, Line or Circle call; those helpers write only to
        /// this and assume it is set.
        /// </summary>
        VertexHelper target;

        /// <summary>
        /// Kinds without a case here (Flame, Moon, Check and so on) return null and are always
        /// drawn as vectors. If a load finds nothing, the field stays null, a load is tried again
        /// on the next call, and the vector shape is drawn meanwhile.
        /// </summary>
        Sprite Artwork()
        {
            switch (kind)
            {
                case CampIconKind.Sunrise:
                    if (!sunriseArtwork) sunriseArtwork = Resources.Load<Sprite>("UIIcons/Sunrise");
                    return sunriseArtwork;
                case CampIconKind.Axe:
                    if (!axeArtwork) axeArtwork = Resources.Load<Sprite>("UIIcons/Axe");
                    return axeArtwork;
                case CampIconKind.Logs:
                    if (!dryLogArtwork) dryLogArtwork = Resources.Load<Sprite>("UIIcons/DryLog");
                    return dryLogArtwork;
                case CampIconKind.WetLogs:
                    if (!wetLogArtwork) wetLogArtwork = Resources.Load<Sprite>("UIIcons/WetLog");
                    return wetLogArtwork;
                default:
                    return null;
            }
        }

        public override Texture mainTexture
        {
            get
            {
                var art = Artwork();
                // Vector shapes use UV zero, so with no sprite they sample the Graphic's default
                // texture and show the vertex colour.
                return art ? art.texture : base.mainTexture;
            }
        }

        void DrawArtwork(VertexHelper vh, Sprite sprite)
        {
            // Fits the sprite into the rect at its own aspect ratio, centred. For a 64x32 sprite
            // in a 100x100 rect, scale = min(100/64, 100/32) = 1.5625, giving half-size (50, 25),
            // a 100x50 quad.
            Rect r = GetPixelAdjustedRect();
            var uv = DataUtility.GetOuterUV(sprite);
            // Source size in texels, from the sprite's outer UV span times the atlas texture size.
            Vector2 source = new Vector2((uv.z - uv.x) * sprite.texture.width, (uv.w - uv.y) * sprite.texture.height);
            // Max(1) keeps a zero-size sprite from causing a division by zero.
            float scale = Mathf.Min(r.width / Mathf.Max(1f, source.x), r.height / Mathf.Max(1f, source.y));
            Vector2 half = source * (scale * 0.5f);
            Vector2 center = r.center;
            // The sunrise artwork keeps its authored colours; only the
            // graphic's alpha is applied to it.
            Color tint = kind == CampIconKind.Sunrise ? new Color(1f, 1f, 1f, color.a) : color;
            vh.AddVert(center + new Vector2(-half.x, -half.y), tint, new Vector2(uv.x, uv.y));
            vh.AddVert(center + new Vector2(-half.x, half.y), tint, new Vector2(uv.x, uv.w));
            vh.AddVert(center + new Vector2(half.x, half.y), tint, new Vector2(uv.z, uv.w));
            vh.AddVert(center + new Vector2(half.x, -half.y), tint, new Vector2(uv.z, uv.y));
            // Vertices go bottom-left, top-left, top-right, bottom-right, so these two triangles
            // cover the quad.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Maps the unit square onto the largest square centred in the rect. For a 200x100 rect
        /// centred at the origin, m = 100, so (0,0) goes to (-50,-50) and (1,1) to (50,50).
        /// </summary>
        Vector2 ToRect(Vector2 p)
        {
            Rect r = GetPixelAdjustedRect();
            float m = Mathf.Min(r.width, r.height);
            return r.center + (p - Vector2.one * 0.5f) * m;
        }

        // Every filled prop is converted into convex pieces so authored notches,
        // counters and rings retain their interior without Canvas stencil passes.
        void Poly(Color tint, params Vector2[] points)
        {
            // Indices are offset from here because the helper already holds vertices from earlier
            // shapes.
            int start = target.currentVertCount;
            float area = 0f;
            // Shoelace sum: twice the signed area, positive when the points run counter-clockwise.
            for (int i = 0; i < points.Length; i++) area += points[i].x * points[(i + 1) % points.Length].y - points[(i + 1) % points.Length].x * points[i].y;

            var remaining = new List<int>();
            for (int i = 0; i < points.Length; i++)
            {
                target.AddVert(ToRect(points[i]), tint, Vector2.zero);
                // For clockwise input the order is reversed, so the ear test below always sees a
                // counter-clockwise polygon.
                remaining.Add(area > 0 ? i : points.Length - 1 - i);
            }

            // Each pass clips one ear. The guard of points.Length squared passes bounds the loop,
            // and if no ear is found the rest of the polygon is left unfilled.
            for (int guard = 0; remaining.Count > 2 && guard < points.Length * points.Length; guard++)
            {
                bool cut = false;
                for (int i = 0; i < remaining.Count; i++)
                {
                    int a = remaining[(i + remaining.Count - 1) % remaining.Count];
                    int b = remaining[i];
                    int c = remaining[(i + 1) % remaining.Count];
                    // Skips reflex or almost straight corners, where the triangle would lie
                    // outside the polygon or have no area.
                    if (Cross(points[a], points[b], points[c]) <= 0.000001f) continue;
                    bool blocked = false;
                    // An ear is rejected if any other remaining vertex lies inside or on its
                    // triangle; counter-clockwise order makes all three cross products
                    // non-negative there.
                    foreach (int other in remaining) if (other != a && other != b && other != c
                        && Cross(points[a], points[b], points[other]) >= 0f
                        && Cross(points[b], points[c], points[other]) >= 0f
                        && Cross(points[c], points[a], points[other]) >= 0f) { blocked = true; break; }
                    if (blocked) continue;
                    target.AddTriangle(start + a, start + b, start + c);
                    remaining.RemoveAt(i);
                    cut = true;
                    break;
                }
                if (!cut) break;
            }
            // About 0.8 screen pixels in local units, since the canvas scale factor converts local
            // units to pixels.
            float feather = 0.8f / (canvas ? canvas.scaleFactor : 1f);
            int outer = target.currentVertCount;
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 prev = (points[i] - points[(i + points.Length - 1) % points.Length]).normalized;
                Vector2 next = (points[(i + 1) % points.Length] - points[i]).normalized;
                Vector2 outA = new Vector2(prev.y, -prev.x) * (area > 0 ? 1 : -1);
                Vector2 outB = new Vector2(next.y, -next.x) * (area > 0 ? 1 : -1);
                Vector2 normal = (outA + outB).normalized;
                // Divides by the cosine between the corner normal and the edge normal, so both
                // edges get the full feather width. At a right angle that is 0.8/0.707 ≈ 1.13; the
                // 0.4 floor limits spikes at sharp corners to 2.5 times the feather.
                float length = feather / Mathf.Max(0.4f, Vector2.Dot(normal, outA));
                // Same colour at zero alpha, so the rim fades from the filled edge outward.
                target.AddVert(ToRect(points[i]) + normal * length, new Color(tint.r, tint.g, tint.b, 0f), Vector2.zero);
            }
            // Joins each filled edge to its offset edge with two triangles, making the feathered
            // strip.
            for (int i = 0; i < points.Length; i++)
            {
                int j = (i + 1) % points.Length;
                target.AddTriangle(start + i, outer + i, outer + j);
                target.AddTriangle(start + i, outer + j, start + j);
            }
        }

        void Line(Vector2 a, Vector2 b, float width, Color tint)
        {
            // Perpendicular to the segment at half the width; the four corners make a quad that
            // Poly fills and feathers.
            Vector2 d = new Vector2(-(b - a).y, (b - a).x).normalized * width * 0.5f;
            Poly(tint, a - d, b - d, b + d, a + d);
        }

        void Circle(Vector2 center, float radius, float width, Color tint)
        {
            // A ring of 32 short line quads; each is feathered separately.
            const int n = 32;
            for (int i = 0; i < n; i++)
            {
                float a = i * Mathf.PI * 2 / n, b = (i + 1) * Mathf.PI * 2 / n;
                Line(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius,
                    center + new Vector2(Mathf.Cos(b), Mathf.Sin(b)) * radius, width, tint);
            }
        }

        void Logs(Color tint)
        {
            for (int i = 0; i < 3; i++)
            {
                // Per log, end a runs from (0.20, 0.19) up in 0.19 steps and end b from (0.73,
                // 0.55) in 0.16 steps.
                Vector2 a = new Vector2(0.20f, 0.19f + i * 0.19f), b = new Vector2(0.73f, 0.55f + i * 0.16f);
                // Offset equals the end-circle radius, so the two side lines touch both end
                // circles.
                Vector2 n = new Vector2(-(b - a).y, (b - a).x).normalized * 0.075f;
                Line(a + n, b + n, 0.028f, tint);
                Line(a - n, b - n, 0.028f, tint);
                Circle(a, 0.075f, 0.028f, tint);
                Circle(b, 0.075f, 0.028f, tint);
                // The small inner ring marks the cut face at end a only.
                Circle(a, 0.024f, 0.018f, tint);
            }
        }

        /// <summary>
        /// Z component of (b−a)×(c−a); positive when a, b, c turn counter-clockwise.
        /// </summary>
        static float Cross(Vector2 a, Vector2 b, Vector2 c) { return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x); }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The helper may still hold an earlier mesh, so it is emptied before either drawing
            // path.
            vh.Clear();
            Sprite artwork = Artwork();
            if (artwork)
            {
                DrawArtwork(vh, artwork);
                return;
            }
            // Must be assigned before the first Poly, Line or Circle call below.
            target = vh;
            Color ink = color;
            switch (kind)
            {
                case CampIconKind.Flame:
                    Poly(ink, new Vector2(.48f, .98f), new Vector2(.59f, .8f), new Vector2(.58f, .65f),
                        new Vector2(.72f, .76f), new Vector2(.78f, .6f), new Vector2(.85f, .4f), new Vector2(.81f, .23f),
                        new Vector2(.67f, .09f), new Vector2(.5f, .04f), new Vector2(.31f, .1f), new Vector2(.18f, .24f),
                        new Vector2(.16f, .43f), new Vector2(.25f, .62f), new Vector2(.39f, .79f));
                    // Drawn after the outer flame, so its triangles come later in the mesh and
                    // cover it with the dark inner tongue.
                    Poly(new Color(.13f, .17f, .13f, 1), new Vector2(.5f, .52f), new Vector2(.65f, .3f), new Vector2(.64f, .13f),
                        new Vector2(.52f, .04f), new Vector2(.37f, .13f), new Vector2(.37f, .29f));
                    break;
                case CampIconKind.Sunrise:
                    // The sun reports readiness; a horizon and short ray bundle read
                    // as the sunrise action rather than another form confirmation.
                    var dome = new List<Vector2> { new Vector2(.5f, .27f) };
                    // A fan from the dome centre through 25 arc points from 0 to π, which makes a
                    // filled half disc of radius 0.21.
                    for (int i = 0; i <= 24; i++) { float a = i * Mathf.PI / 24; dome.Add(new Vector2(.5f + Mathf.Cos(a) * .21f, .27f + Mathf.Sin(a) * .21f)); }
                    Poly(ink, dome.ToArray());
                    Line(new Vector2(.08f, .22f), new Vector2(.92f, .22f), .035f, ink);
                    Line(new Vector2(.12f, .15f), new Vector2(.88f, .15f), .025f, ink);
                    for (int i = 0; i < 7; i++)
                    {
                        // Seven rays at 30° steps from 0° to 180°, each running from radius 0.3 to
                        // 0.43.
                        float a = i * Mathf.PI / 6f; Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                        Line(new Vector2(.5f, .27f) + d * .3f, new Vector2(.5f, .27f) + d * .43f, .035f, ink);
                    }
                    break;
                case CampIconKind.Moon:
                    // One concave outline for the crescent; ear clipping fills it without a second
                    // shape to cut out the inner curve.
                    Poly(ink, new Vector2(.64f, .96f), new Vector2(.43f, .92f), new Vector2(.25f, .78f),
                        new Vector2(.15f, .57f), new Vector2(.19f, .35f), new Vector2(.34f, .18f), new Vector2(.57f, .11f),
                        new Vector2(.78f, .17f), new Vector2(.93f, .35f), new Vector2(.74f, .34f), new Vector2(.57f, .44f),
                        new Vector2(.48f, .61f), new Vector2(.51f, .8f));
                    break;
                case CampIconKind.Check:
                    Circle(new Vector2(.5f, .5f), .4f, .055f, ink);
                    Line(new Vector2(.28f, .48f), new Vector2(.44f, .32f), .075f, ink);
                    Line(new Vector2(.43f, .32f), new Vector2(.75f, .68f), .075f, ink);
                    break;
                case CampIconKind.Warning:
                    Circle(new Vector2(.5f, .5f), .4f, .05f, ink);
                    Line(new Vector2(.5f, .68f), new Vector2(.5f, .4f), .075f, ink);
                    Poly(ink, new Vector2(.46f, .25f), new Vector2(.54f, .25f), new Vector2(.54f, .33f), new Vector2(.46f, .33f));
                    break;
                case CampIconKind.Axe:
                    Line(new Vector2(.12f, .1f), new Vector2(.68f, .7f), .075f, ink);
                    var blade = new[] { new Vector2(.49f, .82f), new Vector2(.65f, .98f), new Vector2(.93f, .72f), new Vector2(.79f, .54f), new Vector2(.6f, .68f) };
                    // The blade is outlined, not filled: the index wraps to close the five-sided
                    // loop.
                    for (int i = 0; i < blade.Length; i++) Line(blade[i], blade[(i + 1) % blade.Length], .055f, ink);
                    break;
                case CampIconKind.Logs:
                    Logs(ink);
                    break;
                case CampIconKind.WetLogs:
                    Logs(ink);
                    // The droplet has a fixed colour of its own and does not follow the graphic's
                    // colour.
                    Poly(new Color(.47f, .74f, .76f, 1), new Vector2(.85f, .33f), new Vector2(.96f, .15f), new Vector2(.93f, .06f), new Vector2(.82f, .05f), new Vector2(.77f, .14f));
                    break;
                case CampIconKind.Paper:
                    // The top-right corner is cut at an angle, from (0.8, 0.74) to (0.64, 0.92).
                    Poly(ink, new Vector2(.2f, .1f), new Vector2(.8f, .1f), new Vector2(.8f, .74f), new Vector2(.64f, .92f), new Vector2(.2f, .92f));
                    for (int i = 0; i < 4; i++) Line(new Vector2(.31f, .28f + i * .13f), new Vector2(.67f, .28f + i * .13f), .025f, new Color(.2f, .25f, .19f, 1));
                    break;
                case CampIconKind.EmptySlot:
                    // Dashed quadrants keep the empty state visible on the parchment ground.
                    var pts = new List<Vector2>();
                    for (int side = 0; side < 4; side++)
                    {
                        for (int i = 0; i < 10; i++)
                        {
                            // Each side gives a quarter arc from side×90° to side×90°+90° in 10°
                            // steps, around that quadrant's centre. Consecutive arcs end and start
                            // at the same height, e.g. (0.69, 0.88) to (0.31, 0.88), so the closed
                            // loop is a rounded square.
                            float a = (side * 90 + i * 10) * Mathf.Deg2Rad;
                            Vector2 center = side == 0 ? new Vector2(.69f, .69f) :
                                             side == 1 ? new Vector2(.31f, .69f) :
                                             side == 2 ? new Vector2(.31f, .31f) : new Vector2(.69f, .31f);
                            pts.Add(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * .19f);
                        }
                    }
                    // Path length walked so far; it carries across segments, so dashes run on
                    // around corners instead of restarting.
                    float travelled = 0f;
                    for (int i = 0; i < pts.Count; i++)
                    {
                        Vector2 a = pts[i], b = pts[(i + 1) % pts.Count];
                        float segment = Vector2.Distance(a, b);
                        for (float start = 0f; start < segment - .00001f;)
                        {
                            // Dash period 0.22: the first 0.135 is painted, the remaining 0.085 is
                            // a gap.
                            float phase = Mathf.Repeat(travelled, .22f);
                            bool paint = phase < .135f;
                            // Stops at the next dash or gap boundary, or at the segment end. With
                            // travelled = 0.1 the phase is 0.1, so at most 0.035 is painted before
                            // the gap starts.
                            float length = Mathf.Min(segment - start, (paint ? .135f : .22f) - phase);
                            // A floor on the step, so rounding at a boundary cannot keep the loop
                            // from moving forward.
                            if (length < .00001f) length = .00001f;
                            if (paint) Line(Vector2.Lerp(a, b, start / segment), Vector2.Lerp(a, b, (start + length) / segment), .025f, ink);
                            start += length; travelled += length;
                        }
                    }
                    break;
            }
        }
    }
}
