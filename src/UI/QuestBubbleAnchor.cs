/*
 * Each LateUpdate places a quest bubble near the screen projection of a world target, then draws a
 * connector line from the bubble's edge toward the target. Candidate positions are built from the
 * anchor point, the edges and centre of the parent area, and points flush against each obstacle.
 * Obstacles are visible UI rects, a box around a protected world point, the projected bounds of a
 * supply collider and a box around the target itself. Each x is paired with each y, the pair is
 * clamped inside the parent with a margin, and the candidate with the lowest score wins. The score
 * adds squared distance to the anchor and a heavy penalty for overlap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(190)]
    public sealed class QuestBubbleAnchor : MonoBehaviour
    {
        public Camera viewCamera;
        public Transform target;
        public Vector3 worldOffset = new Vector3(0f,1.1f,0f);
        public RectTransform[] avoid;
        public Transform protectWorldTarget;
        public Collider protectSupply;
        public Vector2 protectedSize=new Vector2(320f,256f);
        public RectTransform connector;
        public float margin=24f;
        private readonly List<Rect> obstacles=new List<Rect>();
        private readonly List<float> xs=new List<float>();
        private readonly List<float> ys=new List<float>();
        private readonly Vector3[] corners=new Vector3[4];

        private static bool Visible(RectTransform rect)
        {
            if(!rect||!rect.gameObject.activeInHierarchy)return false;
            // Any enclosing CanvasGroup at nearly zero alpha makes the rect count as hidden.
            foreach(var group in rect.GetComponentsInParent<CanvasGroup>())if(group.alpha<.01f)return false;
            return true;
        }

        /// <summary>
        /// Builds the axis-aligned box of the rect's four world corners in parent space, padded by
        /// 12 on every side.
        /// </summary>
        private Rect BoundsInParent(RectTransform rect,RectTransform parent)
        {
            rect.GetWorldCorners(corners);
            Vector2 minimum=parent.InverseTransformPoint(corners[0]),maximum=minimum;
            for(var i=1;i<4;i++){var local=(Vector2)parent.InverseTransformPoint(corners[i]);minimum=Vector2.Min(minimum,local);maximum=Vector2.Max(maximum,local);}
            return Rect.MinMaxRect(minimum.x-12f,minimum.y-12f,maximum.x+12f,maximum.y+12f);
        }

        private Vector2 Project(Vector3 world,RectTransform parent)
        {
            // A null camera makes the conversion treat the parent as a screen-space overlay
            // canvas.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent,viewCamera.WorldToScreenPoint(world),null,out var local);
            return local;
        }

        /// <summary>
        /// Example: a rect at (0,0) sized 10x10 and one at (5,5) sized 10x10 overlap on 5x5, which
        /// is 25. Disjoint rects give 0.
        /// </summary>
        private static float OverlapArea(Rect a,Rect b)=>Mathf.Max(0,Mathf.Min(a.xMax,b.xMax)-Mathf.Max(a.xMin,b.xMin))*Mathf.Max(0,Mathf.Min(a.yMax,b.yMax)-Mathf.Max(a.yMin,b.yMin));

        public void Reposition()
        {
            if(!target||!viewCamera)return;
            var rect=(RectTransform)transform;var parent=(RectTransform)transform.parent;
            // When the target is behind the camera, the bubble keeps its last position.
            if(viewCamera.WorldToScreenPoint(target.position+worldOffset).z<=0)return;
            var anchor=Project(target.position+worldOffset,parent);
            var size=rect.rect.size;var pivot=rect.pivot;
            // low and high are the pivot positions that keep the whole bubble inside the parent
            // with the margin. For example, an area starting at -960, a width of 200, pivot 0.5
            // and margin 24 give low.x = -960+100+24 = -836.
            var area=parent.rect;var low=area.min+size*pivot+Vector2.one*margin;var high=area.max-size*(Vector2.one-pivot)-Vector2.one*margin;
            obstacles.Clear();
            if(avoid!=null)foreach(var item in avoid)if(Visible(item))obstacles.Add(BoundsInParent(item,parent));
            if(protectWorldTarget)
            {
                var local=Project(protectWorldTarget.position+Vector3.up*.8f,parent);
                obstacles.Add(new Rect(local-protectedSize*.5f,protectedSize));
            }
            if(protectSupply)
            {
                var bounds=protectSupply.bounds;
                // The minimum starts at +infinity and the maximum at -infinity, so the first
                // projected corner sets both.
                Vector2 minimum=new Vector2(float.PositiveInfinity,float.PositiveInfinity),maximum=-minimum;
                for(var i=0;i<8;i++)
                {
                    // Bits 1, 2 and 4 of i pick the sign on x, y and z, so the loop visits all 8
                    // corners of the bounds.
                    var point=bounds.center+Vector3.Scale(bounds.extents,new Vector3((i&1)==0?-1:1,(i&2)==0?-1:1,(i&4)==0?-1:1));
                    var local=Project(point,parent);minimum=Vector2.Min(minimum,local);maximum=Vector2.Max(maximum,local);
                }
                obstacles.Add(Rect.MinMaxRect(minimum.x-12f,minimum.y-12f,maximum.x+12f,maximum.y+12f));
            }
            var focus=Project(target.position+Vector3.up*.3f,parent);
            // A 152 by 88 box centred 0.3 above the target keeps the bubble off the target itself.
            obstacles.Add(new Rect(focus-new Vector2(76f,44f),new Vector2(152f,88f)));
            xs.Clear();ys.Clear();xs.Add(anchor.x);ys.Add(anchor.y);
            xs.Add(low.x);xs.Add(high.x);xs.Add(area.center.x);ys.Add(low.y);ys.Add(high.y);ys.Add(area.center.y);
            foreach(var obstacle in obstacles)
            {
                // These are pivot positions that put the bubble's right edge on the obstacle's
                // left edge, or its left edge on the obstacle's right edge. The y values do the
                // same for bottom and top.
                xs.Add(obstacle.xMin-size.x*(1-pivot.x));xs.Add(obstacle.xMax+size.x*pivot.x);
                ys.Add(obstacle.yMin-size.y*(1-pivot.y));ys.Add(obstacle.yMax+size.y*pivot.y);
            }
            var best=Vector2.zero;var score=float.PositiveInfinity;
            foreach(var x in xs)foreach(var y in ys)
            {
                var center=new Vector2(Mathf.Clamp(x,low.x,high.x),Mathf.Clamp(y,low.y,high.y));
                var candidate=new Rect(center-size*pivot,size);
                var value=(center-anchor).sqrMagnitude;
                // Each square unit of overlap costs 10000, the same as being 100 units further
                // from the anchor. The strict comparison keeps the first of any tied candidates.
                foreach(var obstacle in obstacles)value+=OverlapArea(candidate,obstacle)*10000f;
                if(value<score){score=value;best=center;}
            }
            // Only x and y change, and the bubble keeps its depth.
            rect.localPosition=new Vector3(best.x,best.y,rect.localPosition.z);
            if(connector)
            {
                var targetScreen=Project(target.position+Vector3.up*.55f,parent);
                var card=new Rect(best-size*pivot,size);
                // The point on the bubble nearest the target, clamped to the bubble's rect, is
                // where the connector starts.
                var nearest=new Vector2(Mathf.Clamp(targetScreen.x,card.xMin,card.xMax),Mathf.Clamp(targetScreen.y,card.yMin,card.yMax));
                var delta=targetScreen-nearest;
                // The connector is hidden when the target is within 12 units of the bubble. The
                // left-middle pivot makes it grow from the bubble's edge toward the target.
                connector.gameObject.SetActive(delta.magnitude>12);connector.pivot=new Vector2(0,.5f);
                connector.position=parent.TransformPoint(nearest);
                connector.rotation=parent.rotation*Quaternion.Euler(0,0,Mathf.Atan2(delta.y,delta.x)*Mathf.Rad2Deg);
                // The connector is 2 units thick and stops 8 units short of the target point,
                // never going below zero length.
                connector.sizeDelta=new Vector2(Mathf.Max(0,delta.magnitude-8),2);
            }
        }

        private void LateUpdate() => Reposition();
        /// <summary>
        /// Hiding the connector here keeps it from staying on screen after the bubble stops
        /// updating.
        /// </summary>
        private void OnDisable(){if(connector)connector.gameObject.SetActive(false);}
    }
}
