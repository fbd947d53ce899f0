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

        // Stand-in, not Unity API: the size of the mesh built at the last rebuild.
        public int vertexCount { get; private set; }

        public virtual Color color { get => m_Color; set { if (m_Color.Equals(value)) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas { get { foreach (Canvas c in GetComponentsInParent<Canvas>()) if (c.isActiveAndEnabled) return c; return null; } }
        public CanvasRenderer canvasRenderer { get { var r = GetComponent<CanvasRenderer>(); return r ? r : gameObject.AddComponent<CanvasRenderer>(); } }
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public Rect GetPixelAdjustedRect() => rectTransform ? rectTransform.rect : default;

        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { if (IsActive()) verticesDirty = true; }
        /// <summary>
        /// Empty in this stub, unlike Unity, which queues a material rebuild for the graphic.
        /// </summary>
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
            if (!verticesDirty) return;
            verticesDirty = false; builtRect = r;
            VertexHelper vh = s_Helper;
            vh.Clear();
            if (r.width >= 0f && r.height >= 0f) OnPopulateMesh(vh);
            foreach (BaseMeshEffect effect in GetComponents<BaseMeshEffect>()) if (effect.isActiveAndEnabled) effect.ModifyMesh(vh);
            vertexCount = vh.currentVertCount;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        static readonly Regex RichTag = new Regex(@"</?(b|i|size|color|material|quad)(=[^>]*)?>");
        [SerializeField] Font m_Font;
        [SerializeField] string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] TextAnchor m_Alignment;
        [SerializeField] bool m_RichText = true;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [SerializeField] float m_LineSpacing = 1f;

        public Font font { get => m_Font; set => Change(ref m_Font, value); }
        public virtual string text { get => m_Text; set => Change(ref m_Text, value ?? ""); }
        public int fontSize { get => m_FontSize; set => Change(ref m_FontSize, value); }
        public TextAnchor alignment { get => m_Alignment; set => Change(ref m_Alignment, value); }
        public bool supportRichText { get => m_RichText; set => Change(ref m_RichText, value); }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set => Change(ref m_HorizontalOverflow, value); }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set => Change(ref m_VerticalOverflow, value); }
        public float lineSpacing { get => m_LineSpacing; set => Change(ref m_LineSpacing, value); }

        // No mesh without a font, else a plain monospace layout: each character advances half the font size,
        // lines are fontSize * lineSpacing apart, words wrap at the rect's width, and one quad goes to each
        // visible character.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (font == null) return;
            Rect r = GetPixelAdjustedRect();
            float size = Mathf.Max(1, fontSize), advance = size * .5f, line = size * lineSpacing;
            // Rich-text tags are only stripped here, unlike Unity's text generator, which applies
            // their bold, size and colour.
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

    /// <summary>
    /// No sprite and no override of the mesh here: whatever type and fillAmount say, an Image
    /// builds the plain quad of Graphic, unlike Unity, which draws its sprite and cuts a Filled
    /// image by fillAmount.
    /// </summary>
    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Unity's Image.Type also has Sliced and Tiled, so Filled is 1 in this stub where Unity's
        /// is 3.
        /// </summary>
        public enum Type { Simple, Filled }
        [SerializeField] Type m_Type;
        [SerializeField] float m_FillAmount = 1f;

        public Type type { get => m_Type; set => Change(ref m_Type, value); }
        public float fillAmount { get => m_FillAmount; set => Change(ref m_FillAmount, Mathf.Clamp01(value)); }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector4 uv0;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();
        public int currentVertCount => verts.Count;
        public int currentIndexCount => indices.Count;
        public void Clear() { verts.Clear(); indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(new UIVertex { position = position, normal = Vector3.back, color = color, uv0 = uv0 });
        public void AddVert(UIVertex v) => verts.Add(v);
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            // This range check belongs to the stub only; Unity's AddTriangle adds the three
            // indices without checking them.
            foreach (int i in new[] { idx0, idx1, idx2 })
                if (i < 0 || i >= verts.Count) throw new System.ArgumentOutOfRangeException(nameof(idx0), "Vertex index " + i + " is outside the " + verts.Count + " vertices.");
            indices.Add(idx0); indices.Add(idx1); indices.Add(idx2);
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
