/*
 * Keeps up to two wet logs in a shelter and counts drying time for each on the night run's
 * simulation step. It asks the burn system to dry a log once its slot reaches dryingSeconds. The
 * drag controller reaches the shelter through drag.shelter: IsTarget and DropHint serve hover
 * feedback, TryStore places a dropped log on a slot anchor, and Remove frees its slot. The items,
 * elapsed and wetVersions arrays are parallel by slot index and are cleared together on fire
 * restart or disable. LateUpdate refreshes slot text and progress bars every frame and pins the
 * info card to a world anchor on the HUD.
 */
namespace ElraNix.Fuel;

using ElraNix.Core;
using ElraNix.Fire;
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(45)]
public sealed class DryingShelter : MonoBehaviour
{
    public NightRunController run;
    public FireController fire;
    public FuelDragController drag;
    public FuelBurnSystem burn;
    public Camera viewCamera;
    public BoxCollider dropArea;
    public Transform[] anchors;
    public Text heading, detail;
    public RectTransform card, hud;
    public Transform labelAnchor;
    public Image[] progressBars;
    public float dryingSeconds = 5f;

    /// <summary>
    /// Parallel per-slot arrays: index i of items, elapsed and wetVersions describe the same slot,
    /// so every path that empties a slot also zeroes its elapsed time.
    /// </summary>
    readonly FuelItem[] items = new FuelItem[2];
    readonly float[] elapsed = new float[2];
    readonly int[] wetVersions = new int[2];

    public FuelItem ItemAt(int slot) => items[slot];
    /// <summary>
    /// Fraction of drying done, e.g. 3.2 s elapsed of 5 s gives 0.64; clamped so it never reads
    /// past 1.
    /// </summary>
    public float ProgressAt(int slot) => Mathf.Clamp01(elapsed[slot] / dryingSeconds);

    void OnEnable()
    {
        drag.shelter = this;
        run.SimulationStep += Advance;
        fire.Restarted += ResetShelter;
    }
    void OnDisable()
    {
        run.SimulationStep -= Advance;
        fire.Restarted -= ResetShelter;
        // Only clear the drag link if it still points at this shelter.
        if (drag.shelter == this) drag.shelter = null;
        ResetShelter();
    }

    public bool IsTarget(Vector2 screen)
    {
        if (!dropArea || !viewCamera) return false;
        Ray ray = viewCamera.ScreenPointToRay(screen);
        // Make the whole grate volume targetable rather than requiring the cursor to hit its
        // very small top plane. The virtual plane follows the collider after scene tuning.
        var dropPlane = new Plane(Vector3.up, new Vector3(0, dropArea.bounds.max.y, 0));
        // No hit is reported when the ray is parallel to the plane or points away from it.
        if (!dropPlane.Raycast(ray, out float enter)) return false;
        Vector3 point = ray.GetPoint(enter);
        Bounds b = dropArea.bounds;
        // Only x and z are tested, because the plane already sits on the top face. E.g. with
        // bounds x in [-1,1] and z in [2,3], a plane hit at (0.5, top, 2.5) counts and one at
        // (1.2, top, 2.5) does not.
        return point.x >= b.min.x && point.x <= b.max.x && point.z >= b.min.z && point.z <= b.max.z;
    }
    public string DropHint(FuelItem item)
    {
        if (burn.IsLitInFire(item)) return "Горящее полено нельзя класть под навес";
        if (item.Kind != FuelKind.WetLog) return "Под навес нужны мокрые поленья";
        // A free slot, or the slot this same log already occupies, means a drop would succeed;
        // this mirrors the slot choice in TryStore.
        foreach (FuelItem existing in items) if (!existing || existing == item) return "Отпусти под навесом · сухое полено через 5 с";
        return "Навес заполнен · забери одно из поленьев";
    }
    public bool TryStore(FuelItem item)
    {
        if (!item || item.Kind != FuelKind.WetLog || burn.IsLitInFire(item)) return false;
        int own = System.Array.IndexOf(items, item);
        for (int i = 0; i < items.Length; i++)
        {
            // The slot already holding this item is taken, else the first empty slot.
            if (own >= 0 ? i != own : items[i] != null) continue;
            // The timer keeps running only when the same log returns to its own slot with an
            // unchanged WetVersion; a new log or a rewetted one starts again from zero.
            if (items[i] != item || wetVersions[i] != item.WetVersion) elapsed[i] = 0f;
            wetVersions[i] = item.WetVersion;
            // While the shelter holds the log, its own SlotIndex is -1 and its place is tracked
            // through the items array instead.
            items[i] = item; item.InShelter = true; item.SlotIndex = -1;
            item.transform.SetPositionAndRotation(anchors[i].position, anchors[i].rotation);
            Refresh();
            return true;
        }
        // Both slots hold other logs, so the drop is refused.
        return false;
    }
    public void Remove(FuelItem item)
    {
        // Every slot is searched rather than stopping at the first match, so the log cannot stay
        // listed anywhere.
        for (int i=0;i<items.Length;i++) if (items[i]==item) { items[i]=null; elapsed[i]=0; }
        if (item) item.InShelter=false;
        Refresh();
    }

    public void Advance(float seconds)
    {
        // Drying is frozen while paused, in training or after the night ends, and invalid step
        // lengths are ignored so elapsed cannot become NaN.
        if (run.Paused || run.Training || run.Outcome != NightOutcome.Playing
            || seconds <= 0 || float.IsNaN(seconds) || float.IsInfinity(seconds)) return;
        for (int i=0;i<items.Length;i++)
        {
            FuelItem item = items[i];
            // Logs destroyed or deactivated elsewhere are dropped from their slot here, freeing it
            // for another log.
            if (!item || !item.gameObject.activeSelf) { if (item) item.InShelter=false; items[i]=null; elapsed[i]=0; continue; }
            if (item.Kind == FuelKind.WetLog && wetVersions[i] != item.WetVersion) { elapsed[i] = 0; wetVersions[i] = item.WetVersion; }
            // A log being dragged keeps its slot but does not dry; the cap at dryingSeconds stops
            // the timer from growing past a full bar.
            if (drag.Held != item && item.Kind == FuelKind.WetLog)
            {
                elapsed[i] = Mathf.Min(dryingSeconds, elapsed[i] + seconds);
                // The small tolerance lets float rounding, such as 4.99999 after many steps, still
                // count as fully dried.
                if (elapsed[i] + .0001f >= dryingSeconds) burn.DryUnderShelter(item);
            }
        }
        Refresh();
    }
    public void ResetShelter()
    {
        for (int i=0;i<items.Length;i++) { if (items[i]) items[i].InShelter=false; items[i]=null; elapsed[i]=0; }
        Refresh();
    }
    void LateUpdate()
    {
        Refresh();
        if (!card || !hud || !labelAnchor) return;
        // The card is hidden in training and once the night has an outcome, but its position is
        // still updated below.
        card.gameObject.SetActive(!run.Training && run.Outcome == NightOutcome.Playing);
        // The world card, not its HUD parent, is screen-space UI. Keep it above the thatch roof.
        Vector3 s = viewCamera.WorldToScreenPoint(labelAnchor.position);
        // A null camera treats s as overlay screen coordinates.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(hud, s, null, out Vector2 p))
        {
            p += new Vector2(270, 80);
            // Margins keep the card inside the HUD: for a HUD rect spanning x from -960 to 960, x
            // is clamped to [-370, 370].
            p.x = Mathf.Clamp(p.x, hud.rect.xMin + 590, hud.rect.xMax - 590);
            p.y = Mathf.Clamp(p.y, hud.rect.yMin + 260, hud.rect.yMax - 400);
            card.anchoredPosition = p;
        }
    }
    void Refresh()
    {
        if (heading) heading.text = "Навес · сушка 5 с";
        string values = "";
        for (int i=0;i<items.Length;i++)
        {
            bool dry = items[i] && items[i].Kind == FuelKind.DryLog;
            // Remaining time is rounded up, so 1.8 s left shows as 2.
            string status = !items[i] ? "свободно" : dry ? "сухое · забери" : "сохнет · " + Mathf.CeilToInt(Mathf.Max(0,dryingSeconds-elapsed[i])) + " с";
            values += (i==0?"":"\n") + (i+1) + ". " + status;
            if (progressBars != null && i < progressBars.Length && progressBars[i])
            {
                progressBars[i].fillAmount = items[i] ? (dry ? 1f : ProgressAt(i)) : 0f;
                progressBars[i].type = Image.Type.Simple;
                RectTransform rect = progressBars[i].rectTransform;
                // The type is forced to Simple, which ignores fillAmount visually, so the bar
                // shows progress by setting its width to the parent's width times fillAmount.
                rect.sizeDelta = new Vector2(((RectTransform)rect.parent).rect.width * progressBars[i].fillAmount, rect.sizeDelta.y);
                progressBars[i].color = dry ? new Color(.62f,.79f,.34f) : new Color(.46f,.70f,.76f);
            }
        }
        if (detail) detail.text = values;
    }
}
