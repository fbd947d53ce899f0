// Stand-in for the Unity engine: Graphic (a dirty flag that the canvas update turns into a mesh through
// OnPopulateMesh and the mesh effects), MaskableGraphic, Text, Image, VertexHelper and UIVertex. Nothing is drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.Sprites;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly VertexHelper s_Helper = new VertexHelper();
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        bool verticesDirty = true;
        Rect builtRect;

        // Stand-in, not Unity API: the size of the mesh built at the last rebuild, and how many rebuilds ran.
        public int vertexCount { get; private set; }
        public int triangleCount { get; private set; }
        public int rebuildCount { get; private set; }

        public virtual Color color { get => m_Color; set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas { get { foreach (Canvas c in GetComponentsInParent<Canvas>()) if (c.isActiveAndEnabled) return c; return null; } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r ? r : gameObject.AddComponent<CanvasRenderer>(); } }
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public Rect GetPixelAdjustedRect() => rectTransform ? rectTransform.rect : default;

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { if (IsActive()) verticesDirty = true; }
        public virtual void SetMaterialDirty() { }
        private protected void Change<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value; SetVerticesDirty();
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }

        // A quad over the rect in the graphic's colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }

        // Called by Canvas.ForceUpdateCanvases for an active and enabled graphic. A change of the rect
        // counts as dirty, as Unity's rect-dimension callback does.
        internal void Rebuild()
        {
            Rect r = GetPixelAdjustedRect();
            if (r != builtRect) verticesDirty = true;
            if (!verticesDirty || canvasRenderer.cull) return;
            verticesDirty = false; builtRect = r;
            VertexHelper vh = s_Helper;
            vh.Clear();
            if (r.width >= 0f && r.height >= 0f) OnPopulateMesh(vh);
            foreach (BaseMeshEffect effect in GetComponents<BaseMeshEffect>()) if (effect.isActiveAndEnabled) effect.ModifyMesh(vh);
            vertexCount = vh.currentVertCount; triangleCount = vh.currentIndexCount / 3; rebuildCount++;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Text : MaskableGraphic
    {
        static readonly Regex RichTag = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>");
        [SerializeField] string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [SerializeField] float m_LineSpacing = 1f;

        public virtual string text { get => m_Text; set => Change(ref m_Text, value ?? ""); }
        public Font font { get => m_Font; set => Change(ref m_Font, value); }
        public int fontSize { get => m_FontSize; set => Change(ref m_FontSize, value); }
        public FontStyle fontStyle { get => m_FontStyle; set => Change(ref m_FontStyle, value); }
        public TextAnchor alignment { get => m_Alignment; set => Change(ref m_Alignment, value); }
        public bool supportRichText { get => m_RichText; set => Change(ref m_RichText, value); }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => Change(ref m_HorizontalOverflow, value); }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => Change(ref m_VerticalOverflow, value); }
        public float lineSpacing { get => m_LineSpacing; set => Change(ref m_LineSpacing, value); }

        // A plain monospace layout: each character advances half the font size, lines are fontSize *
        // lineSpacing apart, words wrap at the rect's width, and one quad goes to each visible character.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            float size = Mathf.Max(1, fontSize), advance = size * .5f, line = size * lineSpacing;
            List<string> lines = Lines(supportRichText ? RichTag.Replace(text, "") : text,
                horizontalOverflow == HorizontalWrapMode.Wrap ? Mathf.Max(1, Mathf.FloorToInt(r.width / advance)) : int.MaxValue);
            int shown = verticalOverflow == VerticalWrapMode.Truncate && line > 0f ? Mathf.Min(lines.Count, Mathf.FloorToInt(r.height / line)) : lines.Count;
            int column = (int)alignment % 3, row = (int)alignment / 3;
            float top = row == 0 ? r.yMax : row == 1 ? r.center.y + shown * line * .5f : r.yMin + shown * line;
            for (int i = 0; i < shown; i++)
            {
                string s = lines[i];
                float width = s.Length * advance, y = top - (i + 1) * line;
                float x = column == 0 ? r.xMin : column == 1 ? r.center.x - width * .5f : r.xMax - width;
                for (int c = 0; c < s.Length; c++)
                {
                    if (char.IsWhiteSpace(s[c])) continue;
                    int start = vh.currentVertCount; float x0 = x + c * advance;
                    vh.AddVert(new Vector3(x0, y), color, new Vector2(0f, 0f));
                    vh.AddVert(new Vector3(x0, y + size), color, new Vector2(0f, 1f));
                    vh.AddVert(new Vector3(x0 + advance, y + size), color, new Vector2(1f, 1f));
                    vh.AddVert(new Vector3(x0 + advance, y), color, new Vector2(1f, 0f));
                    vh.AddTriangle(start, start + 1, start + 2); vh.AddTriangle(start + 2, start + 3, start);
                }
            }
        }

        static List<string> Lines(string text, int perLine)
        {
            var lines = new List<string>();
            foreach (string paragraph in text.Split('\n'))
            {
                string current = null;
                foreach (string word in paragraph.Split(' '))
                {
                    if (current == null) current = word;
                    else if (current.Length + 1 + word.Length <= perLine) current += " " + word;
                    else { lines.Add(current); current = word; }
                }
                lines.Add(current);
            }
            return lines;
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type;
        [SerializeField] bool m_PreserveAspect, m_FillClockwise = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite { get => m_Sprite; set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set => Change(ref m_Type, value); }
        public bool preserveAspect { get => m_PreserveAspect; set => Change(ref m_PreserveAspect, value); }
        public FillMethod fillMethod { get => m_FillMethod; set => Change(ref m_FillMethod, value); }
        public float fillAmount { get => m_FillAmount; set => Change(ref m_FillAmount, Mathf.Clamp01(value)); }
        public bool fillClockwise { get => m_FillClockwise; set => Change(ref m_FillClockwise, value); }
        public int fillOrigin { get => m_FillOrigin; set => Change(ref m_FillOrigin, value); }
        public override Texture mainTexture => m_Sprite && m_Sprite.texture ? m_Sprite.texture : base.mainTexture;

        // Without a sprite, the plain quad (as Unity, whatever the type). With one: a quad carrying the
        // sprite's UVs (Sliced and Tiled too: the stand-in's sprites have no borders), or for Filled the
        // filled part, a strip for Horizontal/Vertical and a fan from the origin for the radial methods.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            if (!m_Sprite) { base.OnPopulateMesh(vh); return; }
            vh.Clear();
            Vector4 uv = m_Sprite.texture ? DataUtility.GetOuterUV(m_Sprite) : new Vector4(0f, 0f, 1f, 1f);
            Rect r = GetPixelAdjustedRect();
            if (m_PreserveAspect && (m_Type == Type.Simple || m_Type == Type.Filled)) r = Fit(r, m_Sprite.rect.size);
            if (m_Type != Type.Filled) { Quad(vh, r, uv, 0f, 0f, 1f, 1f); return; }
            if (m_FillAmount < .001f) return;
            bool flip = m_FillOrigin == 1;
            if (m_FillMethod == FillMethod.Horizontal) Quad(vh, r, uv, flip ? 1f - m_FillAmount : 0f, 0f, flip ? 1f : m_FillAmount, 1f);
            else if (m_FillMethod == FillMethod.Vertical) Quad(vh, r, uv, 0f, flip ? 1f - m_FillAmount : 0f, 1f, flip ? 1f : m_FillAmount);
            else Radial(vh, r, uv);
        }

        Rect Fit(Rect r, Vector2 sprite)
        {
            if (sprite.x <= 0f || sprite.y <= 0f || r.width <= 0f || r.height <= 0f) return r;
            Vector2 pivot = rectTransform ? rectTransform.pivot : new Vector2(.5f, .5f);
            float ratio = sprite.x / sprite.y;
            if (ratio > r.width / r.height) { float h = r.width / ratio; return new Rect(r.x, r.y + (r.height - h) * pivot.y, r.width, h); }
            float w = r.height * ratio; return new Rect(r.x + (r.width - w) * pivot.x, r.y, w, r.height);
        }

        void Quad(VertexHelper vh, Rect r, Vector4 uv, float x0, float y0, float x1, float y1)
        {
            int start = vh.currentVertCount;
            Vert(vh, r, uv, new Vector2(x0, y0)); Vert(vh, r, uv, new Vector2(x0, y1)); Vert(vh, r, uv, new Vector2(x1, y1)); Vert(vh, r, uv, new Vector2(x1, y0));
            vh.AddTriangle(start, start + 1, start + 2); vh.AddTriangle(start + 2, start + 3, start);
        }

        // f is a point of the unit square over the rect.
        void Vert(VertexHelper vh, Rect r, Vector4 uv, Vector2 f)
            => vh.AddVert(new Vector3(r.x + r.width * f.x, r.y + r.height * f.y), color, new Vector2(Mathf.Lerp(uv.x, uv.z, f.x), Mathf.Lerp(uv.y, uv.w, f.y)));

        void Radial(VertexHelper vh, Rect r, Vector4 uv)
        {
            int o = m_FillOrigin & 3;
            Vector2 centre; float sweep, start;
            if (m_FillMethod == FillMethod.Radial90) { centre = new Vector2(o >= 2 ? 1f : 0f, o == 1 || o == 2 ? 1f : 0f); sweep = 90f; start = new[] { 90f, 0f, -90f, 180f }[o]; }
            else if (m_FillMethod == FillMethod.Radial180) { centre = new[] { new Vector2(.5f, 0f), new Vector2(0f, .5f), new Vector2(.5f, 1f), new Vector2(1f, .5f) }[o]; sweep = 180f; start = new[] { 180f, 90f, 0f, 270f }[o]; }
            else { centre = new Vector2(.5f, .5f); sweep = 360f; start = new[] { 270f, 0f, 90f, 180f }[o]; }
            float turn = m_FillClockwise ? -1f : 1f, end = m_FillAmount * sweep;
            if (!m_FillClockwise) start -= sweep;
            // The fan's rim: where the sweep starts and ends, and each rect corner it passes.
            var along = new List<float> { 0f, end };
            for (int k = 0; k < 4; k++)
            {
                Vector2 d = new Vector2(k & 1, k >> 1) - centre;
                if (d.sqrMagnitude < 1e-6f) continue;
                float a = Mathf.Repeat((Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - start) * turn, 360f);
                if (a > 0f && a < end) along.Add(a);
            }
            along.Sort();
            int first = vh.currentVertCount;
            Vert(vh, r, uv, centre);
            foreach (float a in along)
            {
                float angle = (start + turn * a) * Mathf.Deg2Rad;
                Vector2 d = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                float t = float.MaxValue;
                if (d.x > 1e-6f) t = Mathf.Min(t, (1f - centre.x) / d.x); else if (d.x < -1e-6f) t = Mathf.Min(t, -centre.x / d.x);
                if (d.y > 1e-6f) t = Mathf.Min(t, (1f - centre.y) / d.y); else if (d.y < -1e-6f) t = Mathf.Min(t, -centre.y / d.y);
                Vert(vh, r, uv, centre + d * t);
            }
            for (int i = first + 1; i + 1 < vh.currentVertCount; i++) vh.AddTriangle(first, i, i + 1);
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
        public static UIVertex simpleVert = new UIVertex { position = Vector3.zero, normal = Vector3.back, color = new Color32(255, 255, 255, 255), uv0 = Vector4.zero };
    }

    public class VertexHelper : System.IDisposable
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() => Clear();

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(new UIVertex { position = position, normal = Vector3.back, color = color, uv0 = uv0 });
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            foreach (int i in new[] { idx0, idx1, idx2 })
                if (i < 0 || i >= verts.Count) throw new System.ArgumentOutOfRangeException(nameof(idx0), "Vertex index " + i + " is outside the " + verts.Count + " vertices.");
            indices.Add(idx0); indices.Add(idx1); indices.Add(idx2);
        }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
        public void AddUIVertexQuad(UIVertex[] quad)
        {
            int start = verts.Count;
            for (int i = 0; i < 4; i++) AddVert(quad[i]);
            AddTriangle(start, start + 1, start + 2); AddTriangle(start + 2, start + 3, start);
        }
        // One vertex per triangle corner.
        public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); foreach (int i in indices) stream.Add(verts[i]); }
        public void AddUIVertexTriangleStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            int start = verts.Count;
            verts.AddRange(stream);
            for (int i = 0; i + 2 < stream.Count; i += 3) { indices.Add(start + i); indices.Add(start + i + 1); indices.Add(start + i + 2); }
        }
    }
}
