/*
 * Moves loose fuel items along a belt in the track's local space and delivers new items at its
 * entry end at regular intervals. OnEnable registers ReturnToBelt as the drag controller's return
 * handler and resets the belt: every item is hidden, then up to three paper items are laid out.
 * Advance is called from outside; it slides each active belt item toward exitX, fades it near the
 * exit and counts it as missed once it passes. It also delivers an item when the interval clock
 * runs out and the entry spot is clear. Harvest and quest rewards draw on the same pool of
 * inactive items, place them on a second lane through ReturnToBelt, and reset their burn records
 * through FuelBurnSystem.
 */
using System;
using ElraNix.Core;
using ElraNix.Fire;
using UnityEngine;

namespace ElraNix.Fuel
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(20)]
    public sealed class FuelConveyor : MonoBehaviour
    {
        /// <summary>
        /// Track-local units per second, multiplied by SpeedMultiplier.
        /// </summary>
        [SerializeField][Min(0.01f)] private float speed = .32f;
        /// <summary>
        /// CurrentInterval doubles this value: 3.5 × 1 × 2 gives 7 s between deliveries.
        /// </summary>
        [SerializeField][Min(.1f)] private float deliveryInterval = 3.5f;
        /// <summary>
        /// Local x positions where deliveries appear and where items leave the belt.
        /// </summary>
        [SerializeField] private float entryX = 3.25f, exitX = -4.2f;
        [SerializeField][Min(0.05f)] private float exitFadeDistance = .18f;
        [SerializeField] private FireController fire;
        [SerializeField] private FuelDragController drag;
        [SerializeField] private FuelBurnSystem burn;
        [SerializeField] private Transform track;
        [SerializeField] private Transform[] movingMarks;
        [SerializeField] private FuelItem[] startingStock;
        public FuelItem[] StartingStock { get { return startingStock; } }
        public void ConfigureStartingStock(FuelItem[] stock) { startingStock = stock; }
        /// <summary>
        /// Number of paper items laid out on reset; DeliveredCount also starts at this value.
        /// </summary>
        private const int StartingPaperCount = 3;
        private const float BeltSlotSpacing = 1.12f;
        public float SpeedMultiplier { get; set; } = 1f;
        public float IntervalMultiplier { get; set; } = 1f;
        /// <summary>
        /// Receives the delivery sequence index; when null, every delivery is paper.
        /// </summary>
        public Func<int, FuelKind> DeliveryKindProvider { get; set; }
        public FuelKind NextDeliveryKind { get { return DeliveryKindProvider != null ? DeliveryKindProvider(sequence) : FuelKind.Paper; } }
        public float CurrentSpeed { get { return speed * SpeedMultiplier; } }
        public float CurrentInterval { get { return deliveryInterval * IntervalMultiplier * 2f; } }
        public bool Suspended { get; set; }
        public int DeliveredCount { get; private set; }
        public int MissedCount { get; private set; }
        /// <summary>
        /// Clamped because the clock can stay at the full interval while a delivery is blocked.
        /// </summary>
        public float SecondsToDelivery { get { return Mathf.Max(0f, CurrentInterval - clock); } }
        public event Action Delivered;
        /// <summary>
        /// clock counts seconds since the last delivery; travel is the total distance moved and is
        /// used only for the marks.
        /// </summary>
        private float clock, travel;
        private int sequence;
        public void Configure(FireController source, FuelDragController interaction, FuelBurnSystem fuel,
            Transform surface, Transform[] marks)
        { fire = source; drag = interaction; burn = fuel; track = surface; movingMarks = marks; }
        private void Awake()
        {
            foreach (FuelItem item in drag.Items) item.EnsureInitialized();
        }
        private void OnEnable()
        {
            // The reset runs here, so every enable restarts the belt.
            fire.Restarted += ResetConveyor; drag.ReturnToSupplyHandler = ReturnToBelt; ResetConveyor();
        }
        private void OnDisable()
        {
            fire.Restarted -= ResetConveyor;
            if (drag.ReturnToSupplyHandler == ReturnToBelt) drag.ReturnToSupplyHandler = null;
        }
        /// <summary>
        /// The first loop hides every item to empty the belt. The second loop takes the first three
        /// paper-template items in list order and places them at x 3.1, 0.86 and -1.38 on lane z
        /// -3.4, with their appearances starting 0.035 s apart.
        /// </summary>
        private void ResetConveyor()
        {
            Suspended = false; clock = travel = 0f; sequence = 0;
            DeliveredCount = StartingPaperCount; MissedCount = 0;
            int active = 0;
            foreach (FuelItem item in drag.Items)
            {
                item.EnsureInitialized();
                item.gameObject.SetActive(false);
            }
            foreach (FuelItem item in drag.Items)
            {
                if (item.TemplateKind != FuelKind.Paper || active >= StartingPaperCount) continue;
                item.Configure(FuelKind.Paper);
                item.SetHomePose(track.TransformPoint(new Vector3(3.1f - active * BeltSlotSpacing * 2f, .54f, -3.4f)), track.rotation);
                item.ReturnHome(); item.BeginBeltAppearance(active++ * .035f);
            }
            RefreshMarks();
        }
        /// <summary>
        /// Does nothing while suspended, while the fire is out, or for a step that is zero or
        /// negative. Home poses follow the items each step, so an item dropped back returns to its
        /// current belt spot.
        /// </summary>
        public void Advance(float seconds)
        {
            if (Suspended || fire.IsExtinguished || seconds <= 0f) return;
            travel += CurrentSpeed * seconds;
            foreach (FuelItem item in drag.Items)
            {
                if (!item.gameObject.activeSelf || item.InShelter || item.SlotIndex >= 0 || drag.Held == item) continue;
                Vector3 local = track.InverseTransformPoint(item.transform.position);
                local.x -= CurrentSpeed * seconds;
                item.transform.position = track.TransformPoint(local);
                item.SetHomePose(item.transform.position, item.transform.rotation);
                // Example with a fade distance of 0.18: an item 0.09 past the start of the fade
                // zone gets 0.5, and SmoothStep keeps 0.5.
                float fade = Mathf.Clamp01((local.x - exitX) / Mathf.Max(0.05f, exitFadeDistance));
                item.SetBeltExitVisibility(Mathf.SmoothStep(0f, 1f, fade));
                if (local.x < exitX) { item.gameObject.SetActive(false); MissedCount++; }
            }
            clock += seconds;
            if (clock >= CurrentInterval)
            {
                FuelKind kind = NextDeliveryKind;
                // A success subtracts the interval and keeps any remainder. A failure pins the
                // clock at the interval, so delivery is retried every step without deliveries
                // piling up.
                if (TryDeliver(kind)) { clock -= CurrentInterval; sequence++; }
                else clock = CurrentInterval;
            }
            RefreshMarks();
        }
        /// <summary>
        /// Needs the entry spot on lane -3.4 free within 1 unit, then takes the first inactive,
        /// unheld, unslotted item whose template matches the kind.
        /// </summary>
        private bool TryDeliver(FuelKind kind)
        {
            if (!LaneFree(entryX, -3.4f, null, 1f)) return false;
            foreach (FuelItem item in drag.Items)
            {
                if (item.TemplateKind != kind || item.gameObject.activeSelf || item == drag.Held || item.SlotIndex >= 0) continue;
                item.Configure(kind); burn.ResetItem(item);
                item.SetHomePose(track.TransformPoint(new Vector3(entryX, .54f, -3.4f)), track.rotation);
                item.ReturnHome(); item.BeginBeltAppearance(0f);
                DeliveredCount++; Delivered?.Invoke(); return true;
            }
            return false;
        }
        /// <summary>
        /// During an unpaused training run on the fire's NightRunController, logs can still be
        /// added while the belt is suspended or the simulation is stopped. Any non-paper template
        /// becomes a dry log. The method fails without changes when the return lane is full.
        /// </summary>
        public bool TryAddHarvestedLog()
        {
            NightRunController run = fire.GetComponent<NightRunController>();
            bool freeTraining = run && run.Training && !run.Paused;
            if (fire.IsExtinguished || (Suspended || fire.SimulationStopped) && !freeTraining) return false;
            foreach (FuelItem item in drag.Items)
            {
                if (item.TemplateKind == FuelKind.Paper || item.gameObject.activeSelf ||
                    item == drag.Held || item.SlotIndex >= 0) continue;
                if (!ReturnToBelt(item)) return false;
                item.Configure(FuelKind.DryLog); burn.ResetItem(item); item.BeginBeltAppearance(0f);
                DeliveredCount++;
                Delivered?.Invoke();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Paper rewards come only from paper templates, and other kinds only from non-paper
        /// templates.
        /// </summary>
        public bool TryAddQuestReward(FuelKind kind)
        {
            if (Suspended || fire.IsExtinguished || fire.SimulationStopped) return false;
            foreach (FuelItem item in drag.Items)
            {
                if ((kind == FuelKind.Paper && item.TemplateKind != FuelKind.Paper) ||
                    (kind != FuelKind.Paper && item.TemplateKind == FuelKind.Paper) ||
                    item.gameObject.activeSelf || item == drag.Held || item.SlotIndex >= 0) continue;
                if (!ReturnToBelt(item)) return false;
                item.Configure(kind); burn.ResetItem(item); item.BeginBeltAppearance(0f);
                DeliveredCount++;
                Delivered?.Invoke();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tries spots on lane -4.35 from x 3.1 down in 1.12 steps: 3.1, 1.98, 0.86, -0.26, -1.38
        /// and -2.5. The item is left where it is when all six spots are taken.
        /// </summary>
        private bool ReturnToBelt(FuelItem item)
        {
            for (float x = 3.1f; x >= -3.3f; x -= BeltSlotSpacing)
            {
                if (!LaneFree(x, -4.35f, item, 1f)) continue;
                item.SetHomePose(track.TransformPoint(new Vector3(x, .54f, -4.35f)), track.rotation);
                item.ReturnHome(); return true;
            }
            return false;
        }
        /// <summary>
        /// Items within 0.5 in z count as the same lane and block when closer than gap in x. The
        /// excluded item is ignored so that it cannot block its own spot.
        /// </summary>
        private bool LaneFree(float x, float z, FuelItem excluded, float gap)
        {
            foreach (FuelItem item in drag.Items)
            {
                if (item == excluded || !item.gameObject.activeSelf || item.InShelter ||
                    item.SlotIndex >= 0 || drag.Held == item) continue;
                Vector3 local = track.InverseTransformPoint(item.transform.position);
                if (Mathf.Abs(local.z - z) < .5f && Mathf.Abs(local.x - x) < gap) return false;
            }
            return true;
        }
        private void RefreshMarks()
        {
            if (movingMarks == null || movingMarks.Length == 0) return;
            for (int i = 0; i < movingMarks.Length; i++)
            {
                // Spreads the marks evenly over a 7.2-unit loop and shifts them back by travel.
                // Example: with four marks and travel 0, mark 1 sits at Repeat(5.4, 7.2) - 3.6 =
                // 1.8.
                float x = Mathf.Repeat(i * (7.2f / movingMarks.Length) - travel + 3.6f, 7.2f) - 3.6f;
                movingMarks[i].localPosition = new Vector3(x, .55f, -3.8f);
            }
        }
    }
}
