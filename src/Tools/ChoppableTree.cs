/*
 * Drives a tree that the axe chops with a set number of hard strikes, then animates it falling,
 * hides it as a stump for a while and regrows it with a squash-and-stretch before it stands again.
 * Strike is called from the axe's collision handling and only counts fast impacts outside a short
 * cooldown. The last strike disables the trunk collider and tries to put one log on the conveyor,
 * queueing it for retry if the conveyor refuses. AdvanceAnimation owns a private clock that stops
 * with the night run, so cooldowns, reward retries and phase timing all pause together. Fire
 * restarts call ResetTree to bring back a fresh standing tree.
 */
namespace ElraNix.Tools;

using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using UnityEngine;

[DefaultExecutionOrder(60)] // after MouseAxe has consumed input and moved the head in the same frame
public sealed class ChoppableTree : MonoBehaviour
{
    [SerializeField] private NightRunController run;
    [SerializeField] private FireController fire;
    [SerializeField] private FuelConveyor conveyor;
    [SerializeField] private Transform treeVisual;
    [SerializeField] private Collider trunkCollider;
    [SerializeField] private GameObject[] cutMarks;
    [SerializeField] private ParticleSystem woodChips;
    public AxeProgression progression;
    /// <summary>
    /// Hits needed per tree; SetRequiredHits clamps it to 1..3, and RestoreStanding replaces it
    /// from progression when one is assigned.
    /// </summary>
    [SerializeField] private int requiredHits = 3;
    [SerializeField] private float minimumSpeed = 2.4f, regrowDelay = 2.2f, growSeconds = 0.65f;

    public TreePhase Phase { get; private set; }
    public int HitsLeft { get; private set; }
    public float MinimumSpeed => minimumSpeed;
    public bool RewardPending => pendingLogs > 0;
    public Collider TrunkCollider => trunkCollider;
    public Transform Visual => treeVisual;
    public event System.Action Chopped, Struck, Regrowing;

    public void SetRequiredHits(int value)
    {
        // Preserve progress on a tree that has already been struck.
        int alreadyStruck = Mathf.Max(0, requiredHits - HitsLeft);
        requiredHits = Mathf.Clamp(value, 1, 3);
        // A falling, stump or regrowing tree keeps its state; the new count applies from the next
        // RestoreStanding.
        if (Phase != TreePhase.Standing) return;
        // Example: 3 required with 1 left (2 struck), changed to 2, gives HitsLeft max(1, 0) = 1,
        // so lowering the count never fells the tree by itself.
        HitsLeft = Mathf.Max(1, requiredHits - alreadyStruck);
        // Cut marks show how many strikes have landed, one mark per strike.
        for (int i = 0; i < cutMarks.Length; i++) cutMarks[i].SetActive(i < requiredHits - HitsLeft);
    }
    Vector3 baseScale;
    Quaternion baseRotation, fallRotation;
    /// <summary>
    /// clock advances only in AdvanceAnimation; nextHitTime and nextRewardTry are absolute times on
    /// it, and phaseTime restarts at each phase change.
    /// </summary>
    float clock, phaseTime, nextHitTime, wobble, nextRewardTry;
    /// <summary>
    /// Logs earned by a felled tree that the conveyor has not yet accepted.
    /// </summary>
    int pendingLogs;

    public void Configure(NightRunController night, FireController source, FuelConveyor supply,
        Transform visual, Collider trunk, GameObject[] marks, ParticleSystem chips)
    {
        run = night; fire = source; conveyor = supply; treeVisual = visual; trunkCollider = trunk; cutMarks = marks; woodChips = chips;
    }

    void Awake()
    {
        baseScale = treeVisual.localScale;
        baseRotation = treeVisual.localRotation;
    }
    void OnEnable()
    {
        fire.Restarted += ResetTree;
        ResetTree();
    }
    void OnDisable() => fire.Restarted -= ResetTree;
    void Update() => AdvanceAnimation(Time.deltaTime);

    // Hard impacts only: calm hover and low-speed contact rotate the axe without damaging the tree.
    // The axe calls this from its rigid-body collision callback at the actual contact point.
    public bool Strike(float speed, Vector3 contact, Vector3 direction)
    {
        if (run.Paused || run.Outcome != NightOutcome.Playing || Phase != TreePhase.Standing
            || clock < nextHitTime || speed < minimumSpeed) return false;
        // A 0.28 s cooldown stops repeated contacts from one swing from counting several times.
        nextHitTime = clock + 0.28f;
        HitsLeft--;
        Struck?.Invoke();
        // Starts a 0.3 s shake that AdvanceAnimation decays.
        wobble = 0.30f;
        EmitChips(contact, HitsLeft == 0 ? 20 : 8);
        for (int i = 0; i < cutMarks.Length; i++) cutMarks[i].SetActive(i < requiredHits - HitsLeft);

        if (HitsLeft <= 0)
        {
            trunkCollider.enabled = false;
            Phase = TreePhase.Falling;
            phaseTime = 0;
            Vector3 fallAxis = direction;
            fallAxis.y = 0;
            // A near-vertical swing has no usable horizontal direction, so the tree falls away
            // from the world origin instead.
            if (fallAxis.sqrMagnitude < .01f) fallAxis = transform.position.normalized;
            // Crossing up with the fall direction gives the horizontal axis to tip about,
            // converted into this object's local space to build the visual's local tilt.
            Vector3 localDirection = transform.InverseTransformDirection(Vector3.Cross(Vector3.up, fallAxis.normalized));
            // The fallen pose leans 72 degrees from upright.
            fallRotation = Quaternion.AngleAxis(72f, localDirection) * baseRotation;
            // If the conveyor has no room, the log is counted as pending and retried every 0.25 s
            // in AdvanceAnimation.
            if (!conveyor.TryAddHarvestedLog()) pendingLogs++;
            nextRewardTry = clock + .25f;
            Chopped?.Invoke();
        }
        return true;
    }

    // Public exactly for deterministic PlayMode checks and paused night transitions.
    public void AdvanceAnimation(float seconds)
    {
        if (run.Paused || run.Outcome != NightOutcome.Playing || seconds <= 0) return;
        clock += seconds;
        // Pending logs are retried one at a time, and nextRewardTry moves 0.25 s ahead after each
        // attempt, whether or not it succeeds.
        if (pendingLogs > 0 && clock >= nextRewardTry)
        {
            if (conveyor.TryAddHarvestedLog()) pendingLogs--;
            nextRewardTry = clock + .25f;
        }
        if (Phase == TreePhase.Standing)
        {
            wobble = Mathf.Max(0, wobble - seconds);
            // Decaying shake whose amplitude shrinks with wobble: at wobble 0.1 the roll is
            // sin(6.5) × 1.3 ≈ 0.28 degrees. It reaches zero 0.3 s after a hit.
            float sway = Mathf.Sin(wobble * 65) * wobble * 13;
            treeVisual.localRotation = baseRotation * Quaternion.Euler(sway * .5f, 0, sway);
            return;
        }

        phaseTime += seconds;
        if (Phase == TreePhase.Falling)
        {
            // The fall takes 0.42 s; squaring progress makes the tree start slowly and speed up as
            // it topples.
            float progress = Mathf.Clamp01(phaseTime / .42f);
            treeVisual.localRotation = Quaternion.Slerp(baseRotation, fallRotation, progress * progress);
            // The trunk keeps full size until 55% of the fall, then shrinks to 3% by the end.
            treeVisual.localScale = baseScale * Mathf.Lerp(1, .03f, Mathf.InverseLerp(.55f, 1, progress));
            if (progress >= 1)
            {
                Phase = TreePhase.Stump;
                phaseTime = 0;
                // With the visual hidden, the tree stays in the stump phase for regrowDelay
                // seconds.
                treeVisual.gameObject.SetActive(false);
            }
        }
        else if (Phase == TreePhase.Stump && phaseTime >= regrowDelay)
        {
            Phase = TreePhase.Regrowing;
            phaseTime = 0;
            Regrowing?.Invoke();
            treeVisual.gameObject.SetActive(true);
            treeVisual.localRotation = baseRotation;
            // Regrowth starts as a flat sprout at 45% width and 3% height of the base scale.
            treeVisual.localScale = Vector3.Scale(baseScale, new Vector3(.45f, .03f, .45f));
            foreach (GameObject mark in cutMarks) mark.SetActive(false);
            EmitChips(transform.position + Vector3.up * .25f, 10);
        }
        else if (Phase == TreePhase.Regrowing)
        {
            float progress = Mathf.Clamp01(phaseTime / growSeconds);
            float height, width;
            // Three stages over growSeconds: overshoot to 118% height by 65%, squash to 92% height
            // and 108% width by 85%, then settle to 100%. E.g. progress 0.75 gives settle 0.5,
            // height 1.05 and width 0.98.
            if (progress < .65f)
            {
                float grow = Mathf.SmoothStep(0, 1, progress / .65f);
                height = Mathf.Lerp(.03f, 1.18f, grow);
                width = Mathf.Lerp(.45f, .88f, grow);
            }
            else if (progress < .85f)
            {
                float settle = (progress - .65f) / .20f;
                height = Mathf.Lerp(1.18f, .92f, settle);
                width = Mathf.Lerp(.88f, 1.08f, settle);
            }
            else
            {
                float recover = (progress - .85f) / .15f;
                height = Mathf.Lerp(.92f, 1f, recover);
                width = Mathf.Lerp(1.08f, 1f, recover);
            }
            treeVisual.localScale = Vector3.Scale(baseScale, new Vector3(width, height, width));
            // Standing is restored only after the full grow time, so the trunk collider stays off
            // until then.
            if (progress >= 1) RestoreStanding();
        }
    }

    void RestoreStanding()
    {
        // A newly learned stroke reaches the next tree without disturbing the one already cut this night.
        if (progression) requiredHits = progression.HitsPerTree;
        Phase = TreePhase.Standing;
        phaseTime = 0;
        HitsLeft = requiredHits;
        treeVisual.gameObject.SetActive(true);
        treeVisual.localScale = baseScale;
        treeVisual.localRotation = baseRotation;
        trunkCollider.enabled = true;
        foreach (GameObject mark in cutMarks) mark.SetActive(false);
        // A 0.15 s grace period after regrowing stops a swing still passing through from counting
        // on the new tree.
        nextHitTime = clock + .15f;
    }

    public void ResetTree()
    {
        clock = phaseTime = nextHitTime = wobble = 0;
        // Logs still waiting for the conveyor are discarded on reset.
        pendingLogs = 0;
        RestoreStanding();
        // This overrides the grace set by RestoreStanding, so the first strike after a reset is
        // accepted at once.
        nextHitTime = 0;
    }

    void EmitChips(Vector3 point, int count)
    {
        if (!woodChips) return;
        if (!woodChips.isPlaying) woodChips.Play();
        // Chips are emitted one at a time so each gets its own random offset, upward-biased
        // velocity, size and lifetime.
        for (int i = 0; i < count; i++)
        {
            woodChips.Emit(new ParticleSystem.EmitParams
            {
                position = point + Random.insideUnitSphere * .12f,
                velocity = Random.insideUnitSphere * 1.8f + Vector3.up * 2,
                startSize = Random.Range(.04f, .10f),
                startLifetime = Random.Range(.4f, .8f),
                startColor = new Color(.82f, .64f, .36f)
            }, 1);
        }
    }
}
