/*
 * Fades and scales camp windows in when they are enabled and leaves a fading copy on screen when
 * they close. The entry runs a smoothstep on unscaled time, so it still plays while the game is
 * paused. On close, Snapshot clones the window under the root canvas, strips everything but the
 * visuals, copies its look and placement, and hands the clone to CampWindowGhost. The static
 * capturing flag is set while a clone is built. Opacity multiplies the alphas of nested windows,
 * and CampWindowMotionRunner writes that product onto the renderer of each graphic.
 */
using ElraNix.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(220)]
    public sealed class CampWindowMotion : MonoBehaviour
    {
        public float enterSeconds = 0.18f, exitSeconds = 0.14f, startScale = 0.97f; public CampAudio audio; public RectTransform scaleTarget; public bool sound;
        Vector3 restingScale; float began; bool entering, refreshPending; public float Alpha { get; private set; } static bool capturing; static RectTransform staging;
        /// <summary>
        /// A clone activated while capturing is set does not start its own entry animation.
        /// </summary>
        void Awake(){if(scaleTarget) restingScale=scaleTarget.localScale;} void OnEnable(){refreshPending=false;if(!capturing)Enter();} void Enter(){Alpha=0;began=Time.unscaledTime;entering=true;if(scaleTarget)scaleTarget.localScale=restingScale*startScale;}
        /// <summary>
        /// Smoothstep easing: t=0.25 gives Alpha=0.0625*2.5=0.156 and t=0.5 gives 0.5. Taking the
        /// larger of enterSeconds and 0.01 avoids a division by zero when enterSeconds is 0.
        /// </summary>
        void Update(){if(!entering)return;var t=Mathf.Clamp01((Time.unscaledTime-began)/Mathf.Max(.01f,enterSeconds));Alpha=t*t*(3-2*t);if(scaleTarget)scaleTarget.localScale=restingScale*Mathf.Lerp(startScale,1,Alpha);if(t>=1)entering=false;}
        void LateUpdate(){if(!refreshPending)return;refreshPending=false;Snapshot();Enter();}
        /// <summary>
        /// An inactive ancestor that has its own motion component is closing too, and its snapshot
        /// already copies this subtree, so a second clone would be drawn twice.
        /// </summary>
        bool ParentClosing(){for(var p=transform.parent;p;p=p.parent)if(p.GetComponent<CampWindowMotion>()&&!p.gameObject.activeInHierarchy)return true;return false;}
        /// <summary>
        /// CanvasGroups on inactive ancestors count as well, and any group at nearly zero alpha
        /// hides the window.
        /// </summary>
        bool ExternallyVisible(){foreach(var group in GetComponentsInParent<CanvasGroup>(true))if(group.alpha<.01f)return false;return true;}
        /// <summary>
        /// Replays the close effect: a clone of the current look fades out while the live window
        /// re-enters from zero. During a fixed timestep the work is put off until this window's
        /// LateUpdate.
        /// </summary>
        public static void RefreshWindow(GameObject window){if(!window||!window.activeInHierarchy)return;var motion=window.GetComponent<CampWindowMotion>();if(!motion||!motion.isActiveAndEnabled)return;if(Time.inFixedTimeStep){motion.refreshPending=true;return;}motion.Snapshot();motion.Enter();}
        /// <summary>
        /// Example: a window at Alpha 0.5 inside a parent window at 0.4 gives 0.2. Disabled motion
        /// components are skipped.
        /// </summary>
        public static float Opacity(Transform node){float value=1;for(var item=node;item;item=item.parent){var motion=item.GetComponent<CampWindowMotion>();if(motion&&motion.enabled)value*=motion.Alpha;}return value;}
        void OnDisable()
        {
            // The method returns early when only the component was disabled while its object stays
            // active, so the snapshot happens only when the object itself leaves the hierarchy.
            if(capturing||!Application.isPlaying||gameObject.activeInHierarchy||ParentClosing())return;
            // Restoring the resting scale keeps a half-finished entry from carrying over into the
            // next enable.
            Snapshot();entering=false;if(scaleTarget)scaleTarget.localScale=restingScale;
        }

        void Snapshot()
        {
            if(capturing||!Application.isPlaying||!ExternallyVisible()||Opacity(transform)<.02f)return;
            var canvas=GetComponentInParent<Canvas>();if(!canvas)return;
            // The staging object is static, shared by every window and kept inactive. A clone
            // created under it therefore stays dormant until its behaviours have been stripped.
            var root=(RectTransform)canvas.rootCanvas.transform;if(!staging){staging=new GameObject("Window fade staging",typeof(RectTransform)).GetComponent<RectTransform>();staging.SetParent(root,false);staging.gameObject.SetActive(false);}
            var sourceRect=(RectTransform)transform;var sourceGraphics=GetComponentsInChildren<Graphic>(true);var initialAlpha=new float[sourceGraphics.Length];
            // The alpha each source graphic shows right now is read before cloning, so the clone
            // can start from exactly that look.
            for(var i=0;i<sourceGraphics.Length;i++)initialAlpha[i]=Opacity(sourceGraphics[i].transform);GameObject ghost=null;capturing=true;
            try
            {
                ghost=Instantiate(gameObject,staging,false);ghost.name="Closing window · "+name;ghost.SetActive(false);
                // Only graphics, mesh effects and masks survive. DestroyImmediate removes the rest
                // before the clone is activated.
                foreach(var behaviour in ghost.GetComponentsInChildren<MonoBehaviour>(true))if(!(behaviour is Graphic||behaviour is BaseMeshEffect||behaviour is Mask||behaviour is RectMask2D))DestroyImmediate(behaviour);
                var copyRect=(RectTransform)ghost.transform;copyRect.SetParent(root,false);copyRect.anchorMin=copyRect.anchorMax=Vector2.one*.5f;copyRect.pivot=sourceRect.pivot;copyRect.sizeDelta=sourceRect.rect.size;
                // World size is kept by dividing the source's lossy scale by the root's. For
                // example, a source at 2 under a root at 0.5 gets a local scale of 4.
                copyRect.position=transform.position;copyRect.rotation=transform.rotation;var rootScale=root.lossyScale;var sourceScale=transform.lossyScale;copyRect.localScale=new Vector3(sourceScale.x/rootScale.x,sourceScale.y/rootScale.y,sourceScale.z/rootScale.z);
                // The clone is placed right after the window's top-level branch, so it draws just
                // above the window being closed.
                var source=transform;while(source.parent&&source.parent!=root)source=source.parent;copyRect.SetSiblingIndex(source.GetSiblingIndex()+1);
                // After reparenting, the CanvasGroups above the window no longer affect the clone,
                // so their combined alpha is folded into the clone's own group.
                var outsideAlpha=1f;for(var parent=transform.parent;parent;parent=parent.parent)foreach(var group in parent.GetComponents<CanvasGroup>())outsideAlpha*=group.alpha;
                var copyGroup=ghost.GetComponent<CanvasGroup>();if(!copyGroup)copyGroup=ghost.AddComponent<CanvasGroup>();copyGroup.alpha*=outsideAlpha;copyGroup.interactable=false;copyGroup.blocksRaycasts=false;
                var copyGraphics=ghost.GetComponentsInChildren<Graphic>(true);foreach(var graphic in copyGraphics)graphic.raycastTarget=false;
                // The clone's graphics come in the same hierarchy order as the source's, and the
                // loop stops at the shorter of the two lists.
                ghost.SetActive(true);for(var i=0;i<copyGraphics.Length&&i<initialAlpha.Length;i++)copyGraphics[i].canvasRenderer.SetAlpha(initialAlpha[i]);
                ghost.AddComponent<CampWindowGhost>().Begin(copyGroup,exitSeconds);
            }
            catch{if(ghost)Destroy(ghost);throw;}
            finally{capturing=false;}
        }
    }

    /// <summary>
    /// This runs at order 300, after CampWindowMotion at 220, so it reads each Alpha already
    /// updated for the frame. Only graphics that exist at Awake are driven.
    /// </summary>
    [DefaultExecutionOrder(300)]
    public sealed class CampWindowMotionRunner : MonoBehaviour
    {
        Graphic[] graphics; void Awake()=>graphics=GetComponentsInChildren<Graphic>(true);
        void LateUpdate(){foreach(var graphic in graphics)if(graphic&&graphic.isActiveAndEnabled)graphic.canvasRenderer.SetAlpha(CampWindowMotion.Opacity(graphic.transform));}
    }
}
