/*
 * A draggable fuel piece that remembers a home pose, tracks the fire slot it occupies, and
 * animates its appearance on a belt. On first initialisation it moves all its children under a
 * generated visual child. The belt reveal and exit effects then scale and shift only the visuals,
 * while the root transform and its BoxCollider stay put. Holding turns the collider off, and
 * ReturnHome restores pose, scale, slot and collider.
 */
using UnityEngine;

namespace ElraNix.Fuel
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(BoxCollider))]
    public sealed class FuelItem : MonoBehaviour
    {
        [SerializeField] private FuelKind kind;
        /// <summary>
        /// Holds -1 when the item is in no fire slot.
        /// </summary>
        public int SlotIndex { get; internal set; } = -1;
        private Vector3 homePosition;
        private Quaternion homeRotation;
        private Vector3 homeScale;
        private BoxCollider pickCollider;
        private bool initialized;
        private Transform beltVisual;
        private float reveal = 1f;
        private float revealDelay;
        private float exitVisibility = 1f;
        private const float RevealSeconds = 0.28f;

        public float BeltVisibility => Mathf.SmoothStep(0.05f, 1f, reveal) * exitVisibility;
        public FuelKind Kind => kind;
        public FuelKind TemplateKind { get; private set; }
        public int Generation { get; internal set; }
        public int WetVersion { get; internal set; }
        public bool InShelter { get; internal set; }
        public Vector3 HomePosition => homePosition;
        public string DisplayName => kind == FuelKind.Paper ? "Бумага" : kind == FuelKind.DryLog ? "Сухое полено" : "Мокрое полено";
        public bool IsHovered { get; set; }

        public void Configure(FuelKind value) { kind = value; }
        private void Awake() { EnsureInitialized(); }
        /// <summary>
        /// Repeated calls do nothing, so public methods can call it before Awake. The home pose,
        /// scale and TemplateKind are captured from the item's state at the first call.
        /// </summary>
        public void EnsureInitialized()
        {
            if (initialized) return;
            initialized = true;
            TemplateKind = kind;
            homePosition = transform.position;
            homeRotation = transform.rotation;
            homeScale = transform.localScale;
            pickCollider = GetComponent<BoxCollider>();
            // Children are collected before the visual child exists, so the new child is never
            // moved under itself.
            Transform[] children = new Transform[transform.childCount];
            for (int i=0;i<children.Length;i++) children[i]=transform.GetChild(i);
            beltVisual = new GameObject("Fuel visual motion").transform;
            beltVisual.SetParent(transform,false);
            foreach(Transform child in children) child.SetParent(beltVisual,false);
        }

        public void SetHeld(bool held)
        {
            EnsureInitialized();
            if (held) ResetBeltVisual();
            pickCollider.enabled = !held;
        }

        public void BeginBeltAppearance(float delay=0f)
        {
            // Starting a reveal resets exitVisibility, so an item reused after fading out appears
            // fully once grown.
            EnsureInitialized(); reveal=0f; revealDelay=Mathf.Max(0f,delay); exitVisibility=1f; ApplyBeltVisual();
        }
        public void SetBeltExitVisibility(float value){exitVisibility=Mathf.Clamp01(value);ApplyBeltVisual();}
        public void AdvanceBeltAppearance(float seconds)
        {
            if (!initialized || seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds)) return;
            // A pending delay uses up time first. With a delay of 0.1 and a 0.2 s frame, 0.1 s is
            // spent waiting, and the remaining 0.1 s raises reveal by 0.1/0.28, about 0.36.
            if (revealDelay>0f){float wait=Mathf.Min(revealDelay,seconds);revealDelay-=wait;seconds-=wait;}
            reveal = Mathf.Clamp01(reveal + seconds / RevealSeconds); ApplyBeltVisual();
        }
        private void LateUpdate() { AdvanceBeltAppearance(Time.deltaTime); }
        private void ResetBeltVisual(){reveal=exitVisibility=1f;revealDelay=0f;ApplyBeltVisual();}
        private void ApplyBeltVisual()
        {
            if (!beltVisual) return;
            // SmoothStep maps reveal from 0 to 1 onto a growth from 0.05 to 1. At reveal 0 the
            // visuals sit at 5 percent scale and are raised 0.114 units; lowering exitVisibility
            // shrinks them and sinks them by up to 0.10.
            float growth=Mathf.SmoothStep(0.05f,1f,reveal);
            beltVisual.localScale = Vector3.one*(growth*exitVisibility);
            beltVisual.localPosition = Vector3.up*((1f-growth)*0.12f-(1f-exitVisibility)*0.10f);
        }
        /// <summary>
        /// A disabled item comes back fully visible and unhovered.
        /// </summary>
        private void OnDisable(){ResetBeltVisual();IsHovered=false;}

        public void SetHomePose(Vector3 position, Quaternion rotation)
        {
            EnsureInitialized();
            homePosition = position; homeRotation = rotation;
        }

        public void ReturnHome()
        {
            EnsureInitialized();
            // Reactivates items that were deactivated, for example by Consume.
            gameObject.SetActive(true);
            transform.SetPositionAndRotation(homePosition, homeRotation);
            transform.localScale = homeScale;
            ResetBeltVisual(); SlotIndex = -1; SetHeld(false);
        }
    }
}
