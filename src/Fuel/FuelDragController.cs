/*
 * Lets the player drag fuel items with the mouse into one of three fire slots, onto a return
 * surface, into a drying shelter, or to an outside target supplied through callbacks. Update reads
 * the mouse each frame and passes it to HandlePointer. HandlePointer picks up an item under the
 * cursor, moves it on a horizontal plane, previews a slot, and updates the drop ring and hint; on
 * release, Drop settles the item in a single destination or snaps it back. The occupied array
 * records which item sits in each slot and is kept in step with each item's SlotIndex.
 * RefreshSlots mirrors that record into the slot UI, and fire events cancel drags and reset items.
 */
using System;
using ElraNix.Fire;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ElraNix.Fuel
{
    [DisallowMultipleComponent]
    public sealed class FuelDragController : MonoBehaviour
    {
        [SerializeField] private Camera viewCamera;
        [SerializeField] private FireController fire;
        [SerializeField] private FuelItem[] fuelItems;
        /// <summary>
        /// slotAnchors, slotImages and slotLabels are indexed by slot, so each needs at least three
        /// entries to match occupied.
        /// </summary>
        [SerializeField] private Transform[] slotAnchors;
        [SerializeField] private Image[] slotImages;
        [SerializeField] private Text[] slotLabels;
        [SerializeField] private Text instruction;
        [SerializeField] private Renderer dropRing;
        [SerializeField] private BoxCollider returnSurface;
        public DryingShelter shelter;
        [SerializeField] private float dropRadius = 1.6f;

        /// <summary>
        /// Slot i holds the item placed there or null; the item's SlotIndex points back at the
        /// slot, and both sides are updated together.
        /// </summary>
        private readonly FuelItem[] occupied = new FuelItem[3];
        private FuelItem held;
        private FuelItem hovered;
        private Vector3 startPosition;
        private Quaternion startRotation;
        private Vector3 grabOffset;
        private Plane dragPlane;
        /// <summary>
        /// Unscaled time until which a ShowMessage text stays up before Update writes the idle hint
        /// again.
        /// </summary>
        private float messageUntil;
        /// <summary>
        /// Holds -1 whenever the cursor is not over a free fire slot.
        /// </summary>
        private int previewSlot = -1;
        private MaterialPropertyBlock ringColor;
        public event Action<FuelItem> PickedUp;
        public event Action<FuelItem> PlacedInFire;
        public event Action<FuelItem> ReturnedToSupply;
        public event Action<FuelItem, string> PlacementRejected;
        public bool InteractionLocked { get; set; }
        public bool ExternalInputBlocked { get; set; }
        /// <summary>
        /// When set, this decides whether a drop on the return surface succeeds, and the item is
        /// then not sent home here. When null, every such drop succeeds and the item returns to its
        /// home pose.
        /// </summary>
        public Func<FuelItem, bool> ReturnToSupplyHandler { get; set; }
        /// <summary>
        /// A non-empty string blocks placement in the fire and replaces the burn system's warning
        /// as the hint.
        /// </summary>
        public Func<FuelItem, string> PlacementRestriction;
        /// <summary>
        /// ExternalTarget tests a screen point; ExternalTransfer then tries to hand the item over,
        /// and ExternalHint supplies the hint while the cursor is over the target.
        /// </summary>
        public Func<Vector2, bool> ExternalTarget;
        public Func<FuelItem, bool> ExternalTransfer;
        public Func<FuelItem, string> ExternalHint;
        public void ConfigureReturnSurface(BoxCollider value) { returnSurface = value; }
        public void UpdateSlotDisplay() => RefreshSlots();
        public void Consume(FuelItem item)
        {
            if (shelter) shelter.Remove(item);
            // The slot is cleared only if it still records this item, so a stale SlotIndex cannot
            // empty a slot another item now holds.
            if (item.SlotIndex >= 0 && occupied[item.SlotIndex] == item) occupied[item.SlotIndex] = null;
            item.SlotIndex = -1;
            item.gameObject.SetActive(false);
            RefreshSlots();
        }
        public void ConfigurePool(FuelItem[] items) { fuelItems = items; }
        public FuelItem Held => held;
        public FuelItem[] Items => fuelItems;
        /// <summary>
        /// Counts live items only, since a destroyed item reads as false in Unity's boolean check.
        /// </summary>
        public int OccupiedCount { get { int count=0; foreach (FuelItem item in occupied) if (item) count++; return count; } }

        public void Configure(Camera camera, FireController source, FuelItem[] items, Transform[] anchors,
            Image[] images, Text[] labels, Text hint, Renderer ring)
        {
            viewCamera = camera; fire = source; fuelItems = items; slotAnchors = anchors;
            slotImages = images; slotLabels = labels; instruction = hint; dropRing = ring;
        }

        private void Awake() { ringColor = new MaterialPropertyBlock(); }
        private void OnEnable()
        {
            // fire and dropRing must already be assigned when this runs, either in the inspector
            // or through Configure.
            fire.Extinguished += OnDefeat;
            fire.Restarted += ResetItems;
            dropRing.gameObject.SetActive(false);
            RefreshSlots();
        }
        private void OnDisable()
        {
            fire.Extinguished -= OnDefeat;
            fire.Restarted -= ResetItems;
            // Disabling mid-drag puts the held item back where it was picked up.
            CancelDrag();
        }

        private void Update()
        {
            // Without a mouse, hovering is cleared and HandlePointer is skipped for the frame.
            Mouse mouse = Mouse.current; if (mouse == null) { SetHovered(null); return; }
            // A pointer over UI blocks picking and hovering, but a drag already in progress
            // continues.
            bool ui = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
            HandlePointer(mouse.position.ReadValue(), mouse.leftButton.wasPressedThisFrame,
                mouse.leftButton.wasReleasedThisFrame, mouse.leftButton.isPressed, ui);
            SetHovered(held == null && !ui && !ExternalInputBlocked && !InteractionLocked && !fire.IsExtinguished
                ? PickAt(mouse.position.ReadValue()) : null);
            // While an item is held, HandlePointer owns the hint text; otherwise the idle hint
            // waits until a recent message expires.
            if (held == null && Time.unscaledTime >= messageUntil)
            {
                FuelBurnSystem burn = GetComponent<FuelBurnSystem>();
                // Priority: an extinguished fire, then a hovered sheltered item, then the burn
                // system's hint for a hovered item, then the general hint.
                instruction.text = fire.IsExtinguished ? "Костёр погас — начни заново"
                    : hovered != null && hovered.InShelter ? "Под навесом: зажми ЛКМ и перенеси полено в костёр или на ленту"
                    : hovered != null && burn ? burn.PickupHint(hovered)
                    : "Руби деревья ради поленьев · мокрые можно высушить под навесом за 5 с";
            }
        }

        private FuelItem PickAt(Vector2 position)
        {
            // RaycastAll returns hits in no set order, hence the sort. Triggers are included, and
            // the nearest hit that belongs to a FuelItem wins even if closer colliders belong to
            // other objects.
            RaycastHit[] hits = Physics.RaycastAll(viewCamera.ScreenPointToRay(position), 100f, ~0, QueryTriggerInteraction.Collide);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                FuelItem item = hit.collider.GetComponentInParent<FuelItem>();
                if (item) return item;
            }
            return null;
        }
        private void SetHovered(FuelItem item)
        {
            // At most one item carries the hover flag, because the old flag is cleared before the
            // new one is set.
            if (hovered == item) return;
            if (hovered) hovered.IsHovered = false;
            hovered = item;
            if (hovered) hovered.IsHovered = true;
        }

        public void HandlePointer(Vector2 position, bool pressed, bool released, bool down, bool blockedByUI = false)
        {
            // Any lock or an extinguished fire ends a drag at once and returns the item to its
            // start pose.
            if (ExternalInputBlocked || InteractionLocked || fire.IsExtinguished) { CancelDrag(); return; }
            if (pressed && held == null && !blockedByUI)
            {
                RaycastHit[] hits = Physics.RaycastAll(viewCamera.ScreenPointToRay(position), 100f, ~0, QueryTriggerInteraction.Collide);
                Array.Sort(hits, (a,b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit hit in hits)
                {
                    FuelItem item = hit.collider.GetComponentInParent<FuelItem>();
                    if (!item) continue;
                    held = item;
                    startPosition = item.transform.position;
                    startRotation = item.transform.rotation;
                    // The drag plane is horizontal at the item's start height. The grab offset
                    // keeps the picked point under the cursor, so the item does not jump to centre
                    // on it.
                    dragPlane = new Plane(Vector3.up, new Vector3(0f, startPosition.y, 0f));
                    if (PointOnPlane(position, dragPlane, out Vector3 point)) grabOffset = startPosition - point;
                    else grabOffset = Vector3.zero;
                    held.SetHeld(true);
                    PickedUp?.Invoke(held);
                    dropRing.gameObject.SetActive(true);
                    break;
                }
            }
            if (held == null) return;
            if (PointOnPlane(position, dragPlane, out Vector3 planePoint))
                held.transform.position = planePoint + grabOffset + Vector3.up * 0.45f;
            bool inFire = InFire(position);
            // Slots are previewed only while the cursor is within the fire's drop radius.
            previewSlot = inFire ? AvailableSlot(position) : -1;
            bool open = previewSlot >= 0;
            FuelBurnSystem burnSystem = GetComponent<FuelBurnSystem>();
            string placementWarning = burnSystem ? burnSystem.PlacementWarning(held) : "";
            string gameplayWarning = PlacementRestriction != null ? PlacementRestriction(held) : "";
            if (!string.IsNullOrEmpty(gameplayWarning)) placementWarning = gameplayWarning;
            // The ring is red off the fire or when no slot is free, amber when placement would
            // draw a warning, and green otherwise.
            Color ringTone = !inFire || !open ? new Color(0.95f,0.30f,0.18f)
                : placementWarning.Length > 0 ? new Color(1f,0.70f,0.24f) : new Color(0.45f,0.85f,0.56f);
            ringColor.SetColor("_BaseColor", ringTone); dropRing.SetPropertyBlock(ringColor);
            instruction.text = inFire && !open ? "Костёр заполнен: освободи место, вернув топливо на ленту"
                : inFire && placementWarning.Length > 0 ? placementWarning
                : inFire ? held.DisplayName + " — отпусти, чтобы положить"
                : OnSupply(position) && held.SlotIndex >= 0 ? "Отпусти на ленте, чтобы освободить место"
                : held.DisplayName + " — перенеси в светящийся круг";
            // Hovering an external target or the shelter overrides the hint chosen above, and the
            // shelter is checked last.
            if (ExternalTarget != null && ExternalTarget(position) && ExternalHint != null) instruction.text = ExternalHint(held);
            if (shelter && shelter.IsTarget(position)) instruction.text = shelter.DropHint(held);
            RefreshSlots();
            // If the button is up but no release was reported this frame, the drag is cancelled
            // instead of dropped.
            if (released) Drop(position);
            else if (!down) CancelDrag();
        }

        private bool InFire(Vector2 screen)
        {
            // The cursor is projected onto the horizontal plane of the first slot anchor, and only
            // horizontal distance counts. With dropRadius 1.6, an offset of 1 on both x and z
            // gives 2, which is at most 2.56, so it lies in the fire.
            Plane plane = new Plane(Vector3.up, slotAnchors[0].position);
            if (!PointOnPlane(screen, plane, out Vector3 point)) return false;
            Vector3 offset = point - fire.transform.position; offset.y = 0f;
            return offset.sqrMagnitude <= dropRadius*dropRadius;
        }
        private int AvailableSlot(Vector2 screen)
        {
            if (!held) return -1;
            Plane plane = new Plane(Vector3.up, slotAnchors[0].position);
            if (!PointOnPlane(screen,plane,out Vector3 point)) return -1;
            int nearest = -1; float best = float.PositiveInfinity;
            for (int i=0;i<occupied.Length;i++)
            {
                // A slot counts as free when it is empty or holds the dragged item itself, so an
                // item can move between slots. The nearest free anchor wins, and -1 means other
                // items fill all three.
                if (occupied[i] && occupied[i] != held) continue;
                float distance = (slotAnchors[i].position - point).sqrMagnitude;
                if (distance < best) { nearest = i; best = distance; }
            }
            return nearest;
        }
        private bool PointOnPlane(Vector2 screen, Plane plane, out Vector3 point)
        {
            Ray ray = viewCamera.ScreenPointToRay(screen);
            if (plane.Raycast(ray, out float hit)) { point = ray.GetPoint(hit); return true; }
            point = default; return false;
        }
        private void Drop(Vector2 screen)
        {
            // Destinations are checked in order: shelter, a placement restriction over the fire,
            // an external target, a free fire slot, the return surface, and otherwise a return to
            // the start pose.
            if (shelter && shelter.IsTarget(screen))
            {
                int oldSlot=held.SlotIndex; string shelterHint=shelter.DropHint(held); bool stored=shelter.TryStore(held);
                // The old slot is cleared only when the shelter accepts the item; a refused item
                // snaps back and keeps its slot.
                if (stored) { if (oldSlot>=0&&occupied[oldSlot]==held) occupied[oldSlot]=null; ReturnedToSupply?.Invoke(held); }
                else held.transform.SetPositionAndRotation(startPosition,startRotation);
                held.SetHeld(false);held=null;previewSlot=-1;dropRing.gameObject.SetActive(false);RefreshSlots();ShowMessage(stored?"Полено под навесом · сушка займёт 5 секунд":shelterHint);return;
            }
            string placementProblem = PlacementRestriction != null ? PlacementRestriction(held) : "";
            if (InFire(screen) && !string.IsNullOrEmpty(placementProblem))
            {
                // The rejected item is saved first because CancelDrag clears held.
                FuelItem rejected = held; CancelDrag(); ShowMessage(placementProblem);
                PlacementRejected?.Invoke(rejected, placementProblem);
                RefreshSlots();return;
            }
            if (ExternalTarget != null && ExternalTarget(screen) && ExternalTransfer != null)
            {
                // A delivered item is also removed from the shelter; a refused one snaps back to
                // where it was picked up.
                bool delivered=ExternalTransfer(held); if (delivered&&shelter) shelter.Remove(held);
                if (!delivered) held.transform.SetPositionAndRotation(startPosition,startRotation);
                held.SetHeld(false);held=null;previewSlot=-1;dropRing.gameObject.SetActive(false);RefreshSlots();ShowMessage(delivered?"Головня передана путнику":"Нужно горящее полено из костра");return;
            }
            int slot = InFire(screen) ? AvailableSlot(screen) : -1;
            if (slot >= 0)
            {
                if (shelter) shelter.Remove(held);
                // Freeing the old slot before claiming the new one also works when the item is
                // dropped back on its own slot.
                if (held.SlotIndex >= 0) occupied[held.SlotIndex] = null;
                occupied[slot] = held;
                held.SlotIndex = slot;
                held.transform.SetPositionAndRotation(slotAnchors[slot].position, slotAnchors[slot].rotation);
                PlacedInFire?.Invoke(held);
                // OccupiedCount already includes the item just placed, so the message shows the
                // new total out of three.
                ShowMessage(held.DisplayName + " в костре (" + OccupiedCount + " / 3)");
            }
            else if (OnSupply(screen))
            {
                // The slot is read before the handler runs, so it can still be freed after the
                // handler has acted on the item.
                int oldSlot = held.SlotIndex;
                bool returned = ReturnToSupplyHandler == null || ReturnToSupplyHandler(held);
                if (returned)
                {
                    if (shelter) shelter.Remove(held);
                    if (oldSlot >= 0) occupied[oldSlot] = null;
                    if (ReturnToSupplyHandler == null) held.ReturnHome();
                    ReturnedToSupply?.Invoke(held);
                    ShowMessage("Топливо возвращено на ленту");
                }
                else { held.transform.SetPositionAndRotation(startPosition, startRotation); ShowMessage("На ленте нет места для возврата"); }
            }
            else
            {
                held.transform.SetPositionAndRotation(startPosition, startRotation);
                ShowMessage(InFire(screen) ? "Костёр заполнен — предмет возвращён" : "Мимо костра — предмет возвращён");
            }
            held.SetHeld(false);
            held = null;
            previewSlot = -1;
            dropRing.gameObject.SetActive(false);
            RefreshSlots();
        }
        private bool OnSupply(Vector2 screen)
        {
            if (!returnSurface) return false;
            // The cursor is projected onto the horizontal plane at the top of the surface's bounds
            // and tested against its x and z extents only.
            Bounds b=returnSurface.bounds;Plane plane=new Plane(Vector3.up,new Vector3(0f,b.max.y,0f));
            if(!PointOnPlane(screen,plane,out Vector3 p))return false;
            return p.x>=b.min.x&&p.x<=b.max.x&&p.z>=b.min.z&&p.z<=b.max.z;
        }
        public void CancelDrag()
        {
            previewSlot = -1;
            SetHovered(null);
            // The held item gets back its pick-up pose and its collider.
            if (held) { held.transform.SetPositionAndRotation(startPosition, startRotation); held.SetHeld(false); held = null; }
            if (dropRing) dropRing.gameObject.SetActive(false);
        }
        /// <summary>
        /// Subscribed to Restarted: empties every slot and sends every pooled item home, which also
        /// reactivates consumed ones.
        /// </summary>
        public void ResetItems()
        {
            CancelDrag();
            Array.Clear(occupied, 0, occupied.Length);
            foreach (FuelItem item in fuelItems) if (item) item.ReturnHome();
            RefreshSlots();
            ShowMessage("Сруби дерево ради сухого полена. После дождя высуши дрова под навесом или положи мокрыми в костёр.");
        }
        private void OnDefeat() { CancelDrag(); ShowMessage("Костёр погас — начни заново"); }
        /// <summary>
        /// Losing focus cancels a drag, so an item is not left carried with the button state
        /// unknown.
        /// </summary>
        private void OnApplicationFocus(bool focus) { if (!focus) CancelDrag(); }
        private void RefreshSlots()
        {
            for (int i=0;i<occupied.Length;i++)
            {
                slotImages[i].color = occupied[i] ? new Color(0.27f,0.49f,0.36f) : new Color(0.27f,0.31f,0.29f);
                FuelBurnSystem burn=GetComponent<FuelBurnSystem>();
                // With a FuelBurnSystem present, the slot colour follows the item's burn state:
                // blue while drying, orange while waiting for heat, and a lighter orange
                // otherwise.
                if(occupied[i]&&burn){FuelBurnState state=burn.StateOf(occupied[i]);slotImages[i].color=state==FuelBurnState.Drying?new Color(0.28f,0.60f,0.75f):state==FuelBurnState.WaitingForHeat?new Color(0.80f,0.38f,0.16f):new Color(0.85f,0.55f,0.26f);}
                // The previewed slot is highlighted over any state colour, in amber if the held
                // item carries a placement warning.
                if (i==previewSlot) slotImages[i].color = held && burn && burn.PlacementWarning(held).Length>0 ? new Color(1f,0.70f,0.24f) : new Color(0.63f,0.92f,0.63f);
                // Labels come from the burn system when there is one, then from the item's name;
                // free slots are numbered from 1.
                slotLabels[i].text = occupied[i] && burn ? burn.SlotLabel(occupied[i])
                    : occupied[i] ? occupied[i].DisplayName : "Место " + (i+1) + "\nсвободно";
            }
        }
        /// <summary>
        /// Messages last three seconds of unscaled time, so they still expire while the game is
        /// paused or slowed.
        /// </summary>
        private void ShowMessage(string message) { instruction.text = message; messageUntil = Time.unscaledTime+3f; }
    }
}
