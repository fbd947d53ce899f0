/*
 * Tracks the burn state of every fuel item the drag controller exposes, and supplies the fire's
 * heat change for each step. Awake stores, for each item, its remaining burn time, scale, renderer
 * base colors and "Moisture " child transforms in a Record. OnEnable then installs HeatForStep as
 * the fire's fuel-heat callback and subscribes to restarts. HeatForStep cools, dries, ignites and
 * burns items that sit in a slot. LateUpdate shrinks and darkens each item by the fraction of its
 * duration already burned. The query methods read the same records to build states, warnings and
 * labels, and MakeWet, DryUnderShelter and ResetItem rewrite a record when an item changes state.
 */
using System;
using System.Collections.Generic;
using ElraNix.Fire;
using UnityEngine;

namespace ElraNix.Fuel
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(10)]
    public sealed class FuelBurnSystem : MonoBehaviour
    {
        [Header("Paper")]
        [SerializeField][Min(0f)] private float paperBurst = 16f;
        [SerializeField][Min(0.1f)] private float paperSeconds = 4f;
        [SerializeField][Min(0f)] private float paperHeatPerSecond = 6f;

        [Header("Dry log")]
        [SerializeField][Range(0f, 100f)] private float ignitionHeat = 35f;
        [SerializeField][Min(0.1f)] private float dryLogSeconds = 9f;
        [SerializeField][Min(0f)] private float logHeatPerSecond = 8f;
        /// <summary>
        /// Burn rate for an item that is still of WetLog kind but has finished drying in the fire.
        /// </summary>
        [SerializeField][Min(0f)] private float wetLogHeatPerSecond = 5f;

        [Header("Wet log")]
        [SerializeField][Min(0f)] private float wetCooling = 12f;
        /// <summary>
        /// Fire heat needed for drying time to build up; the dryingSeconds below is both the target
        /// and the cap for Record.Dried.
        /// </summary>
        [SerializeField][Range(0f, 100f)] private float dryingHeat = 45f;
        [SerializeField][Min(0.1f)] private float dryingSeconds = 4f;
        [SerializeField][Min(0.1f)] private float wetLogSeconds = 30f;

        [SerializeField] private FireController fire;
        [SerializeField] private FuelDragController drag;
        public event Action<FuelItem> Ignited, Dried;
        /// <summary>
        /// Filled only in Awake from drag.Items; HeatForStep, LateUpdate and ResetItem index it
        /// directly, so every item they visit must exist by then.
        /// </summary>
        private readonly Dictionary<FuelItem, Record> records = new Dictionary<FuelItem, Record>();
        private MaterialPropertyBlock block;
        public void Configure(FireController source, FuelDragController interaction) { fire = source; drag = interaction; }
        /// <summary>
        /// Needs drag to be assigned beforehand, either in the inspector or through Configure.
        /// Colors come from the shared materials' _BaseColor so later tints are always computed
        /// from the originals and never build up.
        /// </summary>
        private void Awake()
        {
            block = new MaterialPropertyBlock();
            foreach (FuelItem item in drag.Items)
            {
                item.EnsureInitialized();
                Renderer[] renderers = item.GetComponentsInChildren<Renderer>(true);
                Color[][] colors = new Color[renderers.Length][];
                for (int i = 0; i < renderers.Length; i++)
                {
                    Material[] materials = renderers[i].sharedMaterials;
                    colors[i] = new Color[materials.Length];
                    for (int j = 0; j < materials.Length; j++) colors[i][j] = materials[j].GetColor("_BaseColor");
                }
                List<Transform> moisture = new List<Transform>();
                Transform[] all = item.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < all.Length; i++) if (all[i].name.StartsWith("Moisture ")) moisture.Add(all[i]);
                records.Add(item, new Record {
                    Left = Duration(item), Scale = item.transform.localScale, Renderers = renderers, Colors = colors, Moisture = moisture.ToArray()
                });
            }
        }
        /// <summary>
        /// While this component is disabled, the fire gets no fuel heat from it.
        /// </summary>
        private void OnEnable() { fire.FuelHeatForStep = HeatForStep; fire.Restarted += ResetFuel; }
        /// <summary>
        /// Clears the callback only if it is still this handler, so a handler installed by other
        /// code stays in place.
        /// </summary>
        private void OnDisable() { if (fire.FuelHeatForStep == HeatForStep) fire.FuelHeatForStep = null; fire.Restarted -= ResetFuel; }
        /// <summary>
        /// Order matters: Consumed wins over Held, and an item outside a slot is Ready. A wet log
        /// that is not yet dry reports Drying or WaitingForHeat by dryingHeat before ignition is
        /// checked. Paper in a slot is never WaitingForHeat. Untracked items report Ready.
        /// </summary>
        public FuelBurnState StateOf(FuelItem item)
        {
            Record r; if (!records.TryGetValue(item, out r)) return FuelBurnState.Ready;
            if (r.Spent) return FuelBurnState.Consumed;
            if (drag.Held == item) return FuelBurnState.Held;
            if (item.SlotIndex < 0) return FuelBurnState.Ready;
            if (item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds)
                return fire.Heat >= dryingHeat ? FuelBurnState.Drying : FuelBurnState.WaitingForHeat;
            if (!r.Ignited && item.Kind != FuelKind.Paper && fire.Heat < ignitionHeat) return FuelBurnState.WaitingForHeat;
            return FuelBurnState.Burning;
        }
        public float RemainingSeconds(FuelItem item) { Record r; return records.TryGetValue(item, out r) ? r.Left : Duration(item); }
        public float DriedSeconds(FuelItem item) { Record r; return records.TryGetValue(item, out r) ? r.Dried : 0f; }
        public bool IsLitInFire(FuelItem item)
        {
            Record r;
            return item && item.SlotIndex >= 0 && records.TryGetValue(item, out r) && r.Ignited && !r.Spent && r.Left > 0f;
        }
        public bool IsFresh(FuelItem item)
        {
            Record r;
            return records.TryGetValue(item, out r) && !r.Ignited && !r.Spent;
        }
        /// <summary>
        /// Predicts what placing the item would do. Example: heat 50 with wetCooling 12 gives net
        /// 38, below 45, so the "won't dry" text is returned; heat 10 gives net -2, so the "will
        /// put out the fire" text is returned. An empty string means no warning.
        /// </summary>
        public string PlacementWarning(FuelItem item)
        {
            Record r; if (!records.TryGetValue(item, out r)) return "";
            if (item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds)
            {
                float net = fire.Heat - (r.Cooled ? 0f : wetCooling);
                if (net <= 0f) return "Опасно: мокрое полено погасит огонь!";
                if (net < dryingHeat) return "Не высохнет: после охлаждения нужен жар ≥ " + dryingHeat;
            }
            return item.Kind != FuelKind.Paper && !r.Ignited && fire.Heat < ignitionHeat ? "Не разгорится: нужен жар ≥ " + ignitionHeat : "";
        }
        public string PickupHint(FuelItem item)
        {
            if (item.SlotIndex >= 0) return SlotLabel(item).Replace("\n", " · ") + " · перенеси на ленту, чтобы освободить место";
            if (item.Kind == FuelKind.Paper) return "Бумага: +" + paperBurst + " сразу, затем +" + paperHeatPerSecond +
                "/с · горит " + paperSeconds + " с";
            if (item.Kind == FuelKind.DryLog) return "Сухое: жар ≥" + ignitionHeat + " · +" + logHeatPerSecond +
                "/с, но только " + dryLogSeconds + " с";
            return "Мокрое: под навес на 5 с → сухое. Или в костёр: −" + wetCooling + " жара, сушка при ≥" + dryingHeat;
        }
        /// <summary>
        /// Name on the first line, state detail on the second. Example: Dried 3 of 4 seconds shows
        /// 75% drying.
        /// </summary>
        public string SlotLabel(FuelItem item)
        {
            FuelBurnState state = StateOf(item);
            string detail = state == FuelBurnState.WaitingForHeat ?
                "нужен жар ≥ " + ((item.Kind == FuelKind.WetLog && DriedSeconds(item) < dryingSeconds) ? dryingHeat : ignitionHeat) :
                state == FuelBurnState.Drying ? "сохнет " + Mathf.FloorToInt(DriedSeconds(item) / dryingSeconds * 100f) + "%" :
                state == FuelBurnState.Burning ? "горит · " + Mathf.CeilToInt(RemainingSeconds(item)) + " с" :
                state == FuelBurnState.Held ? "в руке" : state == FuelBurnState.Consumed ? "сгорело" : "на стойке";
            return item.DisplayName + "\n" + detail;
        }
        /// <summary>
        /// Returns the fire's heat delta for a step of the given length. Spent, held and unslotted
        /// items are skipped. Drying uses up the whole step, so a wet log starts to ignite only in
        /// a later step. All checks compare against fire.Heat as it was when the call began, not
        /// against the adjustment built up so far.
        /// </summary>
        private float HeatForStep(float seconds)
        {
            float adjustment = 0f;
            foreach (FuelItem item in drag.Items)
            {
                Record r = records[item];
                if (r.Spent || item.SlotIndex < 0 || drag.Held == item) continue;
                // The Cooled flag keeps the cooling one-off until MakeWet, DryUnderShelter or
                // ResetItem clears it.
                if (item.Kind == FuelKind.WetLog && !r.Cooled) { adjustment -= wetCooling; r.Cooled = true; }
                if (item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds)
                {
                    if (fire.Heat >= dryingHeat)
                    {
                        r.Dried = Mathf.Min(dryingSeconds, r.Dried + seconds);
                        if (r.Dried >= dryingSeconds) NotifyDried(item, r);
                    }
                    continue;
                }
                if (!r.Ignited)
                {
                    if (item.Kind != FuelKind.Paper && fire.Heat < ignitionHeat) continue;
                    r.Ignited = true; Ignited?.Invoke(item);
                    if (item.Kind == FuelKind.Paper) adjustment += paperBurst;
                }
                // Only the time actually left counts. Example: paper with 0.5 s left in a 1 s step
                // adds 0.5 × 6 = 3 heat.
                float used = Mathf.Min(seconds, r.Left);
                adjustment += used * (item.Kind == FuelKind.Paper ? paperHeatPerSecond :
                    item.Kind == FuelKind.DryLog ? logHeatPerSecond : wetLogHeatPerSecond);
                r.Left = Mathf.Max(0f, r.Left - used);
                if (r.Left <= 0f) { r.Spent = true; drag.Consume(item); }
            }
            return adjustment;
        }
        /// <summary>
        /// t is the burned fraction. Example: a dry log with 4.5 of 9 s left gives t = 0.5, which
        /// scales it to 0.8 and moves its color 42.5% toward charcoal. Spent items are skipped and
        /// keep their last look.
        /// </summary>
        private void LateUpdate()
        {
            foreach (FuelItem item in drag.Items)
            {
                Record r = records[item];
                if (r.Spent) continue;
                float t = 1f - r.Left / Duration(item);
                item.transform.localScale = r.Scale * Mathf.Lerp(1f, 0.6f, t);
                for (int i = 0; i < r.Renderers.Length; i++) for (int j = 0; j < r.Colors[i].Length; j++)
                {
                    block.Clear();
                    // Undried wet logs get a bluish-grey tint except on renderers named "Moisture
                    // "; a hovered or held item is then lifted 30% toward white.
                    Color burnt = Color.Lerp(item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds &&
                        !r.Renderers[i].name.StartsWith("Moisture ") ? r.Colors[i][j] * new Color(.58f,.68f,.73f,1) : r.Colors[i][j],
                        new Color(.11f,.09f,.07f), t * .85f);
                    if (item.IsHovered || drag.Held == item) burnt = Color.Lerp(burnt, Color.white, .3f);
                    block.SetColor("_BaseColor", burnt); r.Renderers[i].SetPropertyBlock(block, j);
                }
                foreach (Transform drop in r.Moisture) drop.gameObject.SetActive(item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds);
            }
            drag.UpdateSlotDisplay();
        }
        /// <summary>
        /// Duration uses the item's current Kind, so callers set the kind first. Both the
        /// whole-renderer and the per-submaterial property blocks are cleared so that the shared
        /// material colors show again.
        /// </summary>
        public void ResetItem(FuelItem item)
        {
            Record r = records[item];
            r.Ignited = r.Cooled = r.Spent = r.DryingCounted = false; item.Generation++; item.WetVersion = 0;
            r.Left = Duration(item); r.Dried = 0f; item.transform.localScale = r.Scale;
            for (int i = 0; i < r.Renderers.Length; i++) { r.Renderers[i].SetPropertyBlock(null); for (int j = 0; j < r.Colors[i].Length; j++) r.Renderers[i].SetPropertyBlock(null, j); }
            foreach (Transform drop in r.Moisture) drop.gameObject.SetActive(item.Kind == FuelKind.WetLog);
        }
        /// <summary>
        /// Returns true only when the item has been turned into an undried wet log. WetVersion is
        /// still bumped when an undried wet log is refused. The burned fraction carries over: a dry
        /// log with 4.5 of 9 s left becomes a wet log with 15 of 30 s. Ignited and Cooled are
        /// cleared, so the log must cool and dry again.
        /// </summary>
        public bool MakeWet(FuelItem item)
        {
            Record r;
            if (!item || item.Kind == FuelKind.Paper || !records.TryGetValue(item, out r) || r.Spent) return false;
            ++item.WetVersion;
            if (item.Kind == FuelKind.WetLog && r.Dried < dryingSeconds) return false;
            float fraction = Mathf.Clamp01(r.Left / Duration(item));
            item.Configure(FuelKind.WetLog); r.Left = fraction * Duration(item);
            r.Dried = 0f; r.Ignited = r.Cooled = false; return true;
        }
        /// <summary>
        /// The fraction carries over the other way: 15 of 30 s becomes 4.5 of 9 s. Setting Dried
        /// first keeps the drying state consistent even though the kind then changes.
        /// </summary>
        public bool DryUnderShelter(FuelItem item)
        {
            Record r;
            if (!item || item.Kind != FuelKind.WetLog || !records.TryGetValue(item, out r) || r.Spent) return false;
            float fraction = Mathf.Clamp01(r.Left / Duration(item));
            r.Dried = dryingSeconds; NotifyDried(item, r); item.Configure(FuelKind.DryLog); r.Left = fraction * Duration(item);
            r.Ignited = r.Cooled = false; drag.UpdateSlotDisplay(); return true;
        }
        /// <summary>
        /// DryingCounted limits the Dried event to once per item until ResetItem clears the flag.
        /// </summary>
        private void NotifyDried(FuelItem item, Record record) { if (record.DryingCounted) return; record.DryingCounted = true; Dried?.Invoke(item); }
        private void ResetFuel()
        {
            // Each item gets its TemplateKind back before ResetItem, so its duration matches that
            // kind.
            foreach (KeyValuePair<FuelItem, Record> pair in records) { pair.Key.Configure(pair.Key.TemplateKind); ResetItem(pair.Key); }
            drag.UpdateSlotDisplay();
        }
        /// <summary>
        /// Any kind other than Paper and DryLog uses the wet-log duration.
        /// </summary>
        private float Duration(FuelItem item) { return item.Kind == FuelKind.Paper ? paperSeconds : item.Kind == FuelKind.DryLog ? dryLogSeconds : wetLogSeconds; }
        /// <summary>
        /// A class rather than a struct, so changes made through a dictionary lookup stay in the
        /// stored record.
        /// </summary>
        private sealed class Record { public bool Ignited, Cooled, Spent, DryingCounted; public float Left, Dried; public Vector3 Scale;
            public Renderer[] Renderers; public Color[][] Colors; public Transform[] Moisture; }
    }
}
