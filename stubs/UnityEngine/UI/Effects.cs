// Stand-in for the Unity engine: mesh effects (BaseMeshEffect, Shadow, Outline) that change a graphic's
// mesh, and the masks (Mask, RectMask2D), which the game only names. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        protected override void OnEnable() { base.OnEnable(); if (graphic) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic) graphic.SetVerticesDirty(); base.OnDisable(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, .5f);
        [SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] bool m_UseGraphicAlpha = true;

        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; Dirty(); } }
        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set { m_EffectDistance = new Vector2(Mathf.Clamp(value.x, -600f, 600f), Mathf.Clamp(value.y, -600f, 600f)); Dirty(); }
        }
        void Dirty() { if (graphic) graphic.SetVerticesDirty(); }

        // Each vertex of [start, end) gets a copy appended, and the original slot becomes the shifted
        // copy in the effect colour, so the shadow is drawn beneath.
        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            for (int i = start; i < end; i++)
            {
                UIVertex v = verts[i];
                verts.Add(v);
                v.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
                Color32 c = color;
                if (m_UseGraphicAlpha) c.a = (byte)(c.a * verts[i].color.a / 255);
                v.color = c;
                verts[i] = v;
            }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            var verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            Apply(verts);
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
        private protected virtual void Apply(List<UIVertex> verts) => ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
    }

    // Four shadows, one towards each diagonal.
    public class Outline : Shadow
    {
        private protected override void Apply(List<UIVertex> verts)
        {
            int n = verts.Count; Vector2 d = effectDistance;
            ApplyShadow(verts, effectColor, 0, n, d.x, d.y);
            ApplyShadow(verts, effectColor, n, 2 * n, d.x, -d.y);
            ApplyShadow(verts, effectColor, 2 * n, 3 * n, -d.x, d.y);
            ApplyShadow(verts, effectColor, 3 * n, 4 * n, -d.x, -d.y);
        }
    }

    public class Mask : UIBehaviour
    {
    }

    public class RectMask2D : UIBehaviour
    {
    }
}
