/*
 * Lets the player grab the axe by its handle with the mouse and swing it as a physics body. A
 * spring-damper force at the grip pulls it toward a target that follows the cursor on a horizontal
 * plane at rack height. Update reads the mouse and feeds HandlePointer, FixedUpdate runs
 * PhysicsStep and the return animation, and OnCollisionEnter turns blade contacts with a
 * ChoppableTree into Strike calls. While the axe is held, fuel.ExternalInputBlocked is set so fuel
 * dragging cannot start, and release, reset and disable each clear it. Releasing makes the body
 * kinematic and eases it back to the pose recorded in Awake.
 */
namespace ElraNix.Tools;

using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

[DefaultExecutionOrder(-10)] // before interactive props and tree resolve this physics frame
[RequireComponent(typeof(Rigidbody))]
public sealed class MouseAxe : MonoBehaviour
{
    [Header("Grip physics")]
    [SerializeField] private float spring = 150, damping = 19, maximumForce = 160, cursorSpeed = 11;
    [SerializeField] private Camera viewCamera;
    [SerializeField] private NightRunController run;
    [SerializeField] private FireController fire;
    [SerializeField] private FuelDragController fuel;
    [SerializeField] private Transform grip;
    [SerializeField] private Collider blade;
    [SerializeField] private Renderer gripIndicator;
    [SerializeField] private Text toolHint;

    Rigidbody body;
    public AxeProgression progression;
    /// <summary>
    /// gripLocal and bladeLocal are local-space offsets captured at rest, so GripPoint and
    /// BladePoint follow the body as it turns. target is the smoothed point the spring pulls
    /// toward, and requestedTarget is the clamped cursor point.
    /// </summary>
    Vector3 homePosition, gripLocal, bladeLocal, target, requestedTarget;
    Quaternion homeRotation, releaseRotation;
    Vector3 releasePosition;
    float returnTime, hintUntil, bladeSpeed;
    /// <summary>
    /// impactArmed gates repeat hits on the same tree: a successful strike clears it, and
    /// PhysicsStep sets it again once both the blade and the cursor have moved away.
    /// </summary>
    bool returning, impactArmed = true;
    ChoppableTree lastTree;
    Vector3 targetAtImpact;
    public string LastContact { get; private set; } = "none";
    MaterialPropertyBlock colors;

    public bool IsHeld { get; private set; }
    public int SuccessfulHits { get; private set; }
    public float LastHitSpeed { get; private set; }
    public int TreeContacts { get; private set; }
    public Rigidbody Body => body;
    public Vector3 GripPoint => body.position + body.rotation * gripLocal;
    public Vector3 BladePoint => body.position + body.rotation * bladeLocal;
    public event System.Action Grabbed, Racked;

    public void Configure(Camera camera, NightRunController night, FireController source,
        FuelDragController interaction, Transform handleEnd, Collider head, Renderer marker, Text hint)
    {
        viewCamera = camera; run = night; fire = source; fuel = interaction;
        grip = handleEnd; blade = head; gripIndicator = marker; toolHint = hint;
    }

    void Awake()
    {
        body = GetComponent<Rigidbody>();
        homePosition = body.position;
        homeRotation = body.rotation;
        // Captured while the body still sits at its home pose, before any movement.
        gripLocal = transform.InverseTransformPoint(grip.position);
        bladeLocal = transform.InverseTransformPoint(blade.bounds.center);
        colors = new MaterialPropertyBlock();
    }
    void OnEnable()
    {
        fire.Restarted += ResetTool;
        run.OutcomeChanged += OnOutcome;
        ResetTool();
    }
    void OnDisable()
    {
        fire.Restarted -= ResetTool;
        run.OutcomeChanged -= OnOutcome;
        // Keeps fuel dragging usable even if the axe is disabled while held.
        fuel.ExternalInputBlocked = false;
    }
    /// <summary>
    /// Losing window focus drops the axe so it is not left held without button input.
    /// </summary>
    void OnApplicationFocus(bool focused) { if (!focused) Release(); }

    void Update()
    {
        var mouse = Mouse.current;
        // With no mouse device, the axe is dropped rather than left held.
        if (mouse == null) { Release(); return; }
        bool pointerInUI = UnityEngine.EventSystems.EventSystem.current != null
            && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject();
        HandlePointer(mouse.position.ReadValue(), mouse.leftButton.wasPressedThisFrame,
            mouse.leftButton.wasReleasedThisFrame, mouse.leftButton.isPressed, pointerInUI);
        // A hint set by SetHint stays up for 2 unscaled seconds before these standing instructions
        // overwrite it; without a progression, the level and hit text fall back to fixed values.
        if (toolHint && Time.unscaledTime >= hintUntil)
            toolHint.text = IsHeld ? "ЗАМАХ: отведи мышь и резко проведи лезвием через ствол"
                : "ТОПОР: уровень " + (progression ? progression.RomanLevel : "I") + " · зажми светлый конец рукояти · "
                  + (progression ? progression.HitDescription : "3 сильных удара");
        // Hovering over the axe's own colliders lights the grip marker white; it shows green while
        // held and amber when idle.
        bool hoverGrip = !pointerInUI && Physics.Raycast(viewCamera.ScreenPointToRay(mouse.position.ReadValue()),out RaycastHit hover,100)
                         && hover.collider.GetComponentInParent<MouseAxe>() == this;
        colors.SetColor("_BaseColor", IsHeld ? new Color(.55f,1,.65f) : hoverGrip ? Color.white : new Color(1,.72f,.35f));
        gripIndicator.SetPropertyBlock(colors);
    }

    // A normal click without a sustained drag puts the axe back and does not wedge it into the trunk.
    public void HandlePointer(Vector2 screen, bool pressed, bool released, bool down, bool blockedByUI = false)
    {
        if (run.Paused || run.Outcome != NightOutcome.Playing) { Release(); return; }
        // A grab starts only on the press frame, over the axe itself, and only when neither fuel
        // dragging nor UI has the pointer.
        if (pressed && !IsHeld && !fuel.Held && !fuel.ExternalInputBlocked && !blockedByUI
            && Physics.Raycast(viewCamera.ScreenPointToRay(screen), out RaycastHit hit, 100)
            && hit.collider.GetComponentInParent<MouseAxe>() == this)
            BeginGrip(GripPoint);

        if (!IsHeld) return;
        // The cursor is projected onto a horizontal plane at rack height, so the target moves in x
        // and z only.
        var table = new Plane(Vector3.up, new Vector3(0, homePosition.y, 0));
        var ray = viewCamera.ScreenPointToRay(screen);
        if (table.Raycast(ray, out float enter)) SetGripTarget(ray.GetPoint(enter));
        // Checking !down as well releases the axe even if the release event was missed.
        if (released || !down) Release();
    }

    public bool BeginGrip(Vector3 worldPoint)
    {
        if (run.Paused || run.Outcome != NightOutcome.Playing || fuel.Held || fuel.ExternalInputBlocked) return false;
        returning = false; IsHeld = true; body.isKinematic = false; body.WakeUp();
        // Both targets start at the current grip, so the spring begins with no pull, and the
        // smoothed target then travels toward the cursor.
        target = requestedTarget = GripPoint; SetGripTarget(worldPoint);
        fuel.ExternalInputBlocked = true; Grabbed?.Invoke(); return true;
    }
    public void SetGripTarget(Vector3 point)
    {
        // Targets are kept inside a 10 m square around the world origin, at rack height.
        requestedTarget = new Vector3(Mathf.Clamp(point.x, -5, 5), homePosition.y, Mathf.Clamp(point.z, -5, 5));
    }

    void FixedUpdate()
    {
        PhysicsStep(Time.fixedDeltaTime);
        if (returning) AdvanceReturn(Time.fixedDeltaTime);
    }

    public void PhysicsStep(float seconds)
    {
        // Does nothing while released or returning, because the body is kinematic then.
        if (!IsHeld || body.isKinematic) return;
        // The target moves toward the cursor by at most cursorSpeed × seconds per step, e.g. 11 ×
        // 0.02 = 0.22 m per 0.02 s step, which smooths sudden cursor jumps.
        target = Vector3.MoveTowards(target, requestedTarget, cursorSpeed * seconds);
        // Spring-damper: with the grip at rest 0.4 m from the target, the pull is 0.4 × 150 = 60
        // N; at 1.2 m the 180 N is later clamped to maximumForce, 160.
        Vector3 force = (target - GripPoint) * spring - body.GetPointVelocity(GripPoint) * damping;

        // Keep the whole wooden shaft in the table plane. Otherwise the leverage from holding
        // the handle above the axis flicks the white blade tip up into the sky after a swing.
        force.y = 0;
        body.AddForceAtPosition(Vector3.ClampMagnitude(force, maximumForce), GripPoint, ForceMode.Force);
        // Caps of 10 m/s linear and 16 rad/s angular limit how fast any swing can get.
        body.linearVelocity = Vector3.ClampMagnitude(body.linearVelocity, 10);
        body.angularVelocity = Vector3.ClampMagnitude(body.angularVelocity, 16);
        // Stored for OnCollisionEnter, which uses the larger of this and the contact's relative
        // speed.
        bladeSpeed = body.GetPointVelocity(BladePoint).magnitude;
        // Re-arms hits on the last struck tree only when the blade is more than 0.85 m from the
        // trunk at rack height and the cursor target is more than 0.5 m from where it was at
        // impact, so resting the blade against the trunk cannot score again.
        if (lastTree && Vector3.Distance(BladePoint, lastTree.transform.position + Vector3.up * homePosition.y) > .85f
            && Vector3.Distance(requestedTarget, targetAtImpact) > .5f) impactArmed = true;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (!IsHeld || run.Outcome != NightOutcome.Playing) return;
        // Record of the last contact: the other collider, the axe's own collider and the relative
        // speed.
        LastContact = collision.collider.name + " / " + (collision.contactCount > 0 ? collision.GetContact(0).thisCollider.name : "no contact") + " / speed " + collision.relativeVelocity.magnitude;
        var tree = collision.collider.GetComponentInParent<ChoppableTree>();
        // Every tree contact is counted, including handle bumps and contacts while disarmed.
        if (tree) TreeContacts++;
        if (!tree || (tree == lastTree && !impactArmed)) return;
        for (int i = 0; i < collision.contactCount; i++)
        {
            ContactPoint contact = collision.GetContact(i);
            // Only the blade collider can strike; the first blade contact decides the outcome and
            // the loop stops there.
            if (contact.thisCollider != blade) continue;
            float speed = Mathf.Max(collision.relativeVelocity.magnitude, bladeSpeed);
            Vector3 swingDirection = body.GetPointVelocity(contact.point);
            if (tree.Strike(speed, contact.point, swingDirection))
            {
                SuccessfulHits++;
                LastHitSpeed = speed;
                impactArmed = false;
                lastTree = tree;
                targetAtImpact = requestedTarget;
                // A small impulse back along the impact direction knocks the blade off the trunk.
                body.AddForceAtPosition(-collision.relativeVelocity.normalized * .8f, contact.point, ForceMode.Impulse);
                SetHint(tree.Phase == TreePhase.Falling
                    ? (tree.RewardPending ? "Дерево срублено · полено ждёт места на ленте" : "Дерево срублено · полено доставлено на ленту")
                    : "Попадание · осталось ударов: " + tree.HitsLeft);
            }
            else if (speed < tree.MinimumSpeed)
            {
                // Only a blade that is too slow gets the swing hint; rejections for cooldown or
                // tree phase show nothing.
                SetHint("Нужен замах: отведи топор и разгони голову мышью");
            }
            break;
        }
    }

    public void Release()
    {
        if (!IsHeld) return;
        IsHeld = false; fuel.ExternalInputBlocked = false;
        // Velocities are zeroed before the body turns kinematic, so no motion carries into the
        // return.
        body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero;
        // The pose at release becomes the start of the eased return.
        body.isKinematic = true; releasePosition = body.position; releaseRotation = body.rotation;
        returnTime = 0; returning = true;
    }

    public void AdvanceReturn(float seconds)
    {
        if (!returning) return;
        returnTime += seconds;
        // Smoothstep eases the 0.42 s return; halfway through, at 0.21 s, amount is 0.5.
        float amount = Mathf.SmoothStep(0, 1, Mathf.Clamp01(returnTime / .42f));
        body.MovePosition(Vector3.Lerp(releasePosition, homePosition, amount));
        body.MoveRotation(Quaternion.Slerp(releaseRotation, homeRotation, amount));
        // Racked fires once, when the axe is fully home.
        if (amount >= 1) { returning = false; Racked?.Invoke(); }
    }

    void OnOutcome(NightOutcome outcome) { if (outcome != NightOutcome.Playing) Release(); }
    public void ResetTool()
    {
        IsHeld = returning = false; fuel.ExternalInputBlocked = false;
        // Velocity is only written while the body is still dynamic.
        if (!body.isKinematic) { body.linearVelocity = Vector3.zero; body.angularVelocity = Vector3.zero; }
        body.isKinematic = true; body.position = homePosition; body.rotation = homeRotation;
        // Both body and transform are set, so the home pose applies at once rather than on the
        // next physics step.
        transform.SetPositionAndRotation(homePosition, homeRotation);
        // Counters and the hit gate restart, so a new night begins with no remembered tree.
        target = requestedTarget = GripPoint; SuccessfulHits = 0; LastHitSpeed = 0;
        impactArmed = true; lastTree = null; TreeContacts = 0; LastContact = "none";
    }
    void SetHint(string value) { if (toolHint) toolHint.text = value; hintUntil = Time.unscaledTime + 2; }
}
