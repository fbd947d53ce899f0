/*
 * Runs a night's scripted hazards on the run's simulation clock. CampNightEvents hooks the run's
 * pre-step callback to apply wind gusts, which subtract fire heat, and to launch pooled embers at
 * gust times and at fixed ember times. A mouse drag lets the player carry a resting ember into a
 * ring around the fire for extra heat. CampRain uses the same callback to wet unsheltered fuel
 * during showers, and the two presentation classes read these components every LateUpdate to drive
 * sound, particles and bending pines and flames. EscapedEmber is the per-ember phase machine that
 * the events code launches, moves and hides, and a fire restart resets both event and rain state.
 */
using System;
using System.Collections.Generic;
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace ElraNix.Events
{
    [DefaultExecutionOrder(-20)] public sealed class CampNightEvents : MonoBehaviour
    {
        /// <summary>
        /// Times are run.Elapsed seconds; the warning for gust i spans gustTimes[i]-warningSeconds
        /// up to gustTimes[i].
        /// </summary>
        [Header("Three gusts; warning precedes every hit")]
        public float[] gustTimes = {43f,92f,145f};
        /// <summary>
        /// Indexed with a clamp, so a shorter array reuses its last entry: with {12,16}, a third
        /// gust would deal 16.
        /// </summary>
        public float[] gustDamage = {12f,16f,20f};
        public float warningSeconds = 5f;
        /// <summary>
        /// Extra launches on top of the one ember each gust spawns, so the defaults attempt seven
        /// launches per night, each limited by free pool entries.
        /// </summary>
        public float[] emberTimes = {23f,64f,112f,162f};
        public float recoveredHeat = 8f;
        public FireController fire;
        public NightRunController run;
        public FuelDragController fuel;
        public MouseAxe axe;
        public Camera viewCamera;
        /// <summary>
        /// Fixed pool: SpawnEmber takes the first entry that is not live and skips the launch when
        /// none is free.
        /// </summary>
        public EscapedEmber[] embers;
        public Renderer dropRing;
        /// <summary>
        /// Offsets from the fire position, used round-robin; an empty array stops all spawning.
        /// </summary>
        public Vector3[] landingOffsets;
        /// <summary>
        /// Horizontal radius of the drop ring, measured on a plane dropPlaneHeight above the fire.
        /// </summary>
        public float dropRadius = 1.6f;
        public float dropPlaneHeight = 0.72f;
        public int GustCount { get; private set; }
        public int RecoveredCount { get; private set; }
        public int SpawnedCount { get; private set; }
        public EscapedEmber Held { get; private set; }
        /// <summary>
        /// Example: a gust at 43 with a 5-second warning is true for 38 &lt;= Elapsed &lt; 43.
        /// </summary>
        public bool WarningActive => run.Outcome == NightOutcome.Playing && gustIndex < gustTimes.Length && run.Elapsed >= gustTimes[gustIndex]-warningSeconds && run.Elapsed < gustTimes[gustIndex];
        public float SecondsToGust => gustIndex < gustTimes.Length ? Mathf.Max(0,gustTimes[gustIndex]-run.Elapsed) : 0;
        public bool GustActive => run.Outcome == NightOutcome.Playing && run.Elapsed >= lastGust && run.Elapsed < lastGust+2;
        /// <summary>
        /// During the warning, strength ramps from .15 to .65; with 2.5 of 5 seconds left it is
        /// Lerp(.15,.65,.5)=.4. After a gust it decays from 1 to 0 over the 2-second gust window.
        /// </summary>
        public float WindStrength => run.Paused ? 0 : WarningActive ? Mathf.Lerp(.15f,.65f,1-SecondsToGust/warningSeconds) : GustActive ? Mathf.Lerp(1,0,(run.Elapsed-lastGust)/2f) : 0;
        public string Feedback => run.Elapsed < feedbackUntil ? feedback : "";
        public event Action EmberLaunched, EmberRecovered;
        /// <summary>
        /// lastGust starts at -100 so the 2-second GustActive window cannot match early elapsed
        /// times before the first gust.
        /// </summary>
        float lastGust=-100; int gustIndex, emberIndex, landingIndex;
        /// <summary>
        /// dragPlane is horizontal through the ember's landing point; grabOffset keeps the ember
        /// from jumping to the cursor when grabbed.
        /// </summary>
        string feedback=""; float feedbackUntil; Plane dragPlane; Vector3 grabOffset; MaterialPropertyBlock block;
        /// <summary>
        /// Resets after subscribing, so every run starts with empty counters and hidden embers.
        /// </summary>
        void OnEnable()
        {
            run.BeforeSimulationStep += AdvanceAt;
            run.OutcomeChanged += OnOutcome;
            fire.Restarted += ResetEvents;
            ResetEvents();
        }
        void OnDisable()
        {
            run.BeforeSimulationStep -= AdvanceAt;
            run.OutcomeChanged -= OnOutcome;
            fire.Restarted -= ResetEvents;
            CancelDrag();
            foreach (var e in embers) if (e) e.Hide();
        }
        /// <summary>
        /// Cancelling first puts a held ember back on the ground and clears the fuel input block
        /// before the embers are hidden.
        /// </summary>
        public void ResetEvents()
        {
            CancelDrag(); gustIndex=emberIndex=landingIndex=0; lastGust=-100; feedbackUntil=0; feedback=""; RecoveredCount=SpawnedCount=GustCount=0;
            foreach (var e in embers) if (e) e.Hide();
        }
        void OnOutcome(NightOutcome outcome)
        {
            if (outcome == NightOutcome.Playing) return;
            CancelDrag(); foreach (var e in embers) if (e) e.Hide(); feedbackUntil=0;
        }
        /// <summary>
        /// Drops any hold when the window loses focus, so a hold does not carry on while no button
        /// events arrive.
        /// </summary>
        void OnApplicationFocus(bool focus) { if (!focus) CancelDrag(); }
        /// <summary>
        /// The while loops catch up on every scheduled time already passed. If seconds jumps from
        /// 40 to 100, the gusts at 43 and 92 both fire in this call, and their embers all launch
        /// with time 100.
        /// </summary>
        public void AdvanceAt(float seconds)
        {
            if (run.Outcome != NightOutcome.Playing) return;
            foreach (var e in embers) if (e && e.IsLive) e.AdvanceAt(seconds);
            // An ember that expired while held is now Inactive, so only the hold state needs
            // clearing.
            if (Held && !Held.IsLive) EndHold();
            while (gustIndex < gustTimes.Length && seconds >= gustTimes[gustIndex])
            {
                float d = gustDamage[Mathf.Min(gustIndex,gustDamage.Length-1)]; lastGust=gustTimes[gustIndex]; gustIndex++; GustCount++; fire.AddHeat(-d);
                // The heat loss may have ended the run, so no ember is spawned after it.
                if (run.Outcome != NightOutcome.Playing) return;
                SpawnEmber(seconds);
            }
            while (emberIndex < emberTimes.Length && seconds >= emberTimes[emberIndex]) { emberIndex++; SpawnEmber(seconds); }
        }
        /// <summary>
        /// Returns false, without using up a landing offset, when the run is over, the fire is out,
        /// the pool is full or no offsets exist.
        /// </summary>
        public bool SpawnEmber(float seconds)
        {
            if (run.Outcome != NightOutcome.Playing || fire.IsExtinguished) return false;
            EscapedEmber ember=null;
            foreach (var e in embers) if (e && !e.IsLive) { ember=e; break; }
            if (!ember || landingOffsets.Length==0) return false;
            Vector3 c = fire.transform.position;
            // The index grows only on a real launch; with three offsets, the fourth launch reuses
            // offset 0.
            var landing = c + landingOffsets[landingIndex++ % landingOffsets.Length];
            ember.Launch(fire.transform.position + Vector3.up*.8f, landing, seconds);
            SpawnedCount++; EmberLaunched?.Invoke(); return true;
        }
        void Update()
        {
            var mouse = Mouse.current;
            if (mouse == null) { CancelDrag(); return; }
            // UI blocking is passed through and stops only new grabs; an ember already held can
            // still be dragged over UI.
            bool blocked = EventSystem.current && EventSystem.current.IsPointerOverGameObject();
            HandlePointer(mouse.position.ReadValue(), mouse.leftButton.wasPressedThisFrame, mouse.leftButton.wasReleasedThisFrame, mouse.leftButton.isPressed,blocked);
        }
        /// <summary>
        /// A grab starts only when nothing else is held and fuel input is not already blocked. A
        /// grabbed ember then follows the pointer until the button is released or no longer down.
        /// </summary>
        public void HandlePointer(Vector2 position,bool pressed,bool released,bool down,bool blockedByUI=false)
        {
            if (run.Paused || run.Outcome != NightOutcome.Playing) { CancelDrag(); return; }
            if (Held && !Held.IsLive) EndHold();
            if (pressed && !Held && !fuel.Held && !axe.IsHeld && !fuel.ExternalInputBlocked && !blockedByUI)
            {
                // Triggers are included, and hits are sorted because RaycastAll returns them
                // unordered.
                var hits = Physics.RaycastAll(viewCamera.ScreenPointToRay(position),100,~0,QueryTriggerInteraction.Collide);
                Array.Sort(hits,(a,b)=>a.distance.CompareTo(b.distance));
                foreach (var hit in hits)
                {
                    // The nearest pickable ember wins; a fuel item, axe or tree hit first ends the
                    // search, so an ember behind one of them is not grabbed.
                    var ember = hit.collider.GetComponentInParent<EscapedEmber>();
                    if (ember && ember.CanPick)
                    {
                        if (!ember.Grab()) break;
                        // Blocks fuel dragging for the length of the hold; EndHold clears it.
                        Held=ember; fuel.ExternalInputBlocked=true;
                        dragPlane=new Plane(Vector3.up,ember.LandingPoint);
                        // If the ray misses the plane, the offset is zero and the ember centres
                        // under the cursor.
                        grabOffset=Point(position,dragPlane,out var p)?Held.transform.position-p:Vector3.zero;
                        if (dropRing) dropRing.gameObject.SetActive(true);
                        break;
                    }
                    if (hit.collider.GetComponentInParent<FuelItem>() || hit.collider.GetComponentInParent<MouseAxe>() || hit.collider.GetComponentInParent<ChoppableTree>()) break;
                }
            }
            if (!Held) return;
            // The ember rides .45 above the drag plane; if the ray misses, it keeps its last
            // position.
            if (Point(position,dragPlane,out var drop)) Held.transform.position=drop+grabOffset+Vector3.up*.45f;
            bool over=OverFire(position);
            if (dropRing)
            {
                if (block==null) block=new MaterialPropertyBlock();
                block.SetColor("_BaseColor",over?new Color(.55f,.85f,.4f):new Color(1,.6f,.25f));
                dropRing.SetPropertyBlock(block);
            }
            // Release over the ring sends the ember back to the fire for heat; release elsewhere
            // returns it to its landing point with its lifetime still running. A button seen as up
            // without a release event also cancels the hold.
            if (released)
            {
                if (over)
                {
                    // EndHold runs before ReturnToFire, so the ember is no longer Held while it
                    // animates back.
                    var ember=Held; EndHold(); ember.ReturnToFire(fire.transform.position+Vector3.up*.5f,run.Elapsed);
                    RecoveredCount++; fire.AddHeat(recoveredHeat); EmberRecovered?.Invoke();
                    ShowFeedback("Уголёк возвращён · +"+recoveredHeat.ToString("0")+" жара",2);
                }
                else {CancelDrag(); ShowFeedback("Уголёк тлеет · перенеси его в круг костра",2);}
            }
            else if (!down) CancelDrag();
        }
        /// <summary>
        /// False when the ray is parallel to the plane or the plane lies behind the camera.
        /// </summary>
        bool Point(Vector2 screen,Plane plane,out Vector3 point)
        {
            var ray=viewCamera.ScreenPointToRay(screen);
            if (plane.Raycast(ray,out float distance)) {point=ray.GetPoint(distance);return true;}
            point=default; return false;
        }
        /// <summary>
        /// Example: with radius 1.6, the squared limit is 2.56; a horizontal offset of (1.2,1.0)
        /// gives 2.44 and counts as over the fire.
        /// </summary>
        bool OverFire(Vector2 screen)
        {
            if (!Point(screen,new Plane(Vector3.up,fire.transform.position+Vector3.up*dropPlaneHeight),out var point)) return false;
            var offset=point-fire.transform.position; offset.y=0;
            return offset.sqrMagnitude <= dropRadius*dropRadius;
        }
        /// <summary>
        /// Clears the fuel block only if an ember was held, so a block set elsewhere survives when
        /// nothing is held.
        /// </summary>
        void EndHold() { if (Held) fuel.ExternalInputBlocked=false; Held=null; if (dropRing) dropRing.gameObject.SetActive(false); }
        public void CancelDrag() { if (Held) Held.ReleaseToGround(); EndHold(); }
        /// <summary>
        /// Expiry is measured on run.Elapsed, not on real time.
        /// </summary>
        void ShowFeedback(string value,float seconds) { feedback=value; feedbackUntil=run.Elapsed+seconds; }
    }
    /// <summary>
    /// Showers wet each exposed fuel item once per item generation per shower.
    /// </summary>
    [DefaultExecutionOrder(40)] public sealed class CampRain : MonoBehaviour
    {
        /// <summary>
        /// With duration 6, the showers cover [35,41) and [100,106).
        /// </summary>
        public float[] starts = {35,100}; public float duration=6;
        public NightRunController run; public FireController fire; public FuelDragController drag; public FuelBurnSystem burn;
        /// <summary>
        /// Maps each wetted item to the Generation it had when wetted, so a reused item with a new
        /// generation is wetted again.
        /// </summary>
        readonly Dictionary<FuelItem,int> exposed=new Dictionary<FuelItem,int>();
        /// <summary>
        /// A change of shower index clears the map, so every new shower wets items again.
        /// </summary>
        int currentShower=-1;
        public bool Active => ShowerAt(run.Elapsed) >= 0 && !run.Training && run.Outcome == NightOutcome.Playing;
        /// <summary>
        /// True in the 3 seconds before a start: at Elapsed 33, SecondsToRain is 2.
        /// </summary>
        public bool WarningActive =>
            !run.Training && run.Outcome == NightOutcome.Playing &&
            SecondsToRain > 0f && SecondsToRain <= 3f;
        public float Remaining => Active ? Mathf.Max(0,starts[ShowerAt(run.Elapsed)]+duration-run.Elapsed) : 0;
        /// <summary>
        /// Returns the first later start in array order, so starts must be ascending for this to be
        /// the nearest shower.
        /// </summary>
        public float SecondsToRain {
            get {
                foreach (var start in starts)
                    if (start > run.Elapsed) return start - run.Elapsed;
                return float.PositiveInfinity;
            }
        }
        /// <summary>
        /// Overlapping windows resolve to the lower index.
        /// </summary>
        int ShowerAt(float seconds) { for(int i=0;i<starts.Length;i++) if (seconds>=starts[i]&&seconds<starts[i]+duration) return i; return -1; }
        void OnEnable() { run.BeforeSimulationStep+=Tick; fire.Restarted+=ResetRain; }
        void OnDisable() { run.BeforeSimulationStep-=Tick; fire.Restarted-=ResetRain; ResetRain(); }
        public void ResetRain() { currentShower=-1; exposed.Clear(); }
        public void Tick(float seconds)
        {
            if (run.Paused || run.Training || run.Outcome != NightOutcome.Playing) return;
            int shower=ShowerAt(seconds);
            if (shower < 0) return;
            if (shower != currentShower) { exposed.Clear(); currentShower=shower; }
            foreach (var item in drag.Items)
            {
                if (!item.gameObject.activeSelf || item.Kind == FuelKind.Paper) continue;
                // A sheltered item still gets wet while it is being dragged.
                if (item.InShelter && drag.Held != item) continue;
                if (!exposed.TryGetValue(item,out int g) || g != item.Generation)
                {
                    exposed[item]=item.Generation; burn.MakeWet(item);
                }
            }
        }
    }
    [DefaultExecutionOrder(95)] public sealed class CampRainPresentation : MonoBehaviour
    {
        public CampRain rain; public CampWeatherPresentation weather; public ParticleSystem drops; public AudioSource rainAudio;
        AudioClip generated; float volume;
        /// <summary>
        /// Builds 3 seconds of mono noise (66150 samples at 22050 Hz), mixing raw noise with a
        /// smoothed copy. The fixed seed gives the same clip every run.
        /// </summary>
        void Awake()
        {
            var wave=new float[66150]; var random=new System.Random(1647); float smooth=0;
            for (int i=0;i<wave.Length;i++) { float raw=(float)random.NextDouble()*2-1; smooth=Mathf.Lerp(smooth,raw,.2f); wave[i]=(raw*.28f+smooth*.72f)*.45f; }
            generated=AudioClip.Create("Short rain",wave.Length,1,22050,false); generated.SetData(wave,0); rainAudio.clip=generated; rainAudio.loop=true; rainAudio.playOnAwake=false;
        }
        /// <summary>
        /// Volume moves toward its target at 3 per unscaled second, so fades still run while time
        /// is scaled to zero.
        /// </summary>
        void LateUpdate()
        {
            // Final level is volume × .24 × the weather effects volume.
            bool target=rain.Active && !rain.run.Paused; volume=Mathf.MoveTowards(volume,target?1:0,Time.unscaledDeltaTime*3);
            rainAudio.volume=volume*.24f*weather.effectsVolume;
            // Stops only once the fade has reached zero, so the sound fades out rather than
            // cutting off.
            if (target && !rainAudio.isPlaying) rainAudio.Play(); if (!target && volume<=0) rainAudio.Stop();
            var emission=drops.emission; emission.rateOverTime=target?360f:0f;
            if (rain.run.Paused) { if (drops.isPlaying) drops.Pause(); } else if (target && !drops.isPlaying) drops.Play(); else if (!target && drops.isPlaying) drops.Stop(true,ParticleSystemStopBehavior.StopEmitting);
            // Clears drops after the night ends and within the first .1 seconds of a run.
            if (rain.run.Outcome!=NightOutcome.Playing || rain.run.Elapsed<.1f) drops.Clear();
        }
        void OnDisable() { if (drops) drops.Stop(true,ParticleSystemStopBehavior.StopEmittingAndClear); if (rainAudio) rainAudio.Stop(); volume=0; }
        /// <summary>
        /// Only the runtime-made clip is destroyed.
        /// </summary>
        void OnDestroy() { if (generated) Destroy(generated); }
    }
    [DefaultExecutionOrder(90)] public sealed class CampWeatherPresentation : MonoBehaviour
    {
        [Range(0,1f)] public float effectsVolume = 1f;
        /// <summary>
        /// Scales the wind strength before all wind effects are applied.
        /// </summary>
        public float CalmMultiplier { get; set; } = 1f;
        public CampNightEvents events; public Transform[] pines; public Transform flames; public AudioSource windAudio; public ParticleSystem windFlecks;
        /// <summary>
        /// Rest rotations captured in Awake; every frame composes on them, so bending does not
        /// accumulate.
        /// </summary>
        Quaternion[] rotations; Quaternion flameRotation;
        public AudioClip windRecording; AudioClip windClip;
        /// <summary>
        /// Uses the assigned recording if present; otherwise it synthesizes 4 seconds of noise
        /// (88200 samples at 22050 Hz).
        /// </summary>
        void Awake()
        {
            rotations=new Quaternion[pines.Length]; for(int i=0;i<pines.Length;i++) rotations[i]=pines[i].localRotation; flameRotation=flames.localRotation;
            if (windRecording) { windAudio.clip=windRecording; windAudio.loop=true; return; }
            var wave=new float[88200]; var random=new System.Random(7141); float a=0,b=0;
            // Two cascaded smoothers shape the noise, and a linear fade over 2756 samples at each
            // end takes both clip ends to zero.
            for(int i=0;i<wave.Length;i++) { a=Mathf.Lerp(a,(float)random.NextDouble()*2-1,.08f); b=Mathf.Lerp(b,a,.02f); float edge=Mathf.Min(1,Mathf.Min(i/2756f,(wave.Length-1-i)/2756f)); wave[i]=(a*.8f+b)*edge; }
            windClip=AudioClip.Create("Camp wind - filtered noise",wave.Length,1,22050,false); windClip.SetData(wave,0); windAudio.clip=windClip; windAudio.loop=true;
        }
        void LateUpdate()
        {
            float m=events.WindStrength*CalmMultiplier; float t=events.run.Elapsed;
            // Bend is m×(2.8±1.3) degrees, phase-shifted .8 per pine; at m=1 it ranges from 1.5 to
            // 4.1 degrees, with .35 of that applied on x.
            for(int i=0;i<pines.Length;i++) if (pines[i]) { float bend=m*(2.8f+Mathf.Sin(t*4+i*.8f)*1.3f); pines[i].localRotation=rotations[i]*Quaternion.Euler(bend*.35f,0,-bend); }
            // Flames tilt m×(16±3) degrees; audio plays only above the .01 threshold.
            flames.localRotation=flameRotation*Quaternion.Euler(0,0,-m*(16+Mathf.Sin(t*17)*3)); windAudio.volume=m*.5f*effectsVolume; if (m>.01f && !windAudio.isPlaying) windAudio.Play(); else if (m<=.01f && windAudio.isPlaying) windAudio.Stop();
            if (windFlecks) { var emission=windFlecks.emission; emission.rateOverTime=m*22; if (m>.01f && !windFlecks.isPlaying) windFlecks.Play(); if (events.run.Outcome!=NightOutcome.Playing) windFlecks.Clear(); }
        }
        /// <summary>
        /// Restores rest rotations so a disabled component leaves the scene unbent.
        /// </summary>
        void OnDisable()
        {
            if (windAudio) windAudio.Stop(); if (rotations!=null) for(int i=0;i<pines.Length;i++) if (pines[i]) pines[i].localRotation=rotations[i]; if (flames) flames.localRotation=flameRotation;
        }
        /// <summary>
        /// Destroys only the synthesized clip, never the assigned recording.
        /// </summary>
        void OnDestroy() { if (windClip) Destroy(windClip); }
    }
    /// <summary>
    /// Phases run Inactive → Flying → Resting ⇄ Held → Returning → Inactive; expiry from any phase
    /// but Returning hides the ember.
    /// </summary>
    public sealed class EscapedEmber : MonoBehaviour
    {
        /// <summary>
        /// Lifetime counts from launch, through flight and holding.
        /// </summary>
        public float lifetime=9; public Transform visual; public Renderer[] glow; public Renderer marker; public Light emberLight; public Collider pickCollider;
        public EmberPhase Phase { get; private set; } = EmberPhase.Inactive;
        public float Remaining { get; private set; }
        public Vector3 LandingPoint { get; private set; }
        public bool CanPick => Phase == EmberPhase.Resting;
        public bool IsLive => Phase != EmberPhase.Inactive;
        Vector3 launchPoint, returnPoint, returnStart; float born, returnAt; MaterialPropertyBlock block;
        /// <summary>
        /// Advances at once so the first frame already has its position and colour.
        /// </summary>
        public void Launch(Vector3 origin,Vector3 landing,float time)
        {
            born=time;launchPoint=origin;LandingPoint=landing;Remaining=lifetime;Phase=EmberPhase.Flying;
            gameObject.SetActive(true);pickCollider.enabled=false;transform.position=origin;transform.localScale=Vector3.one;
            AdvanceAt(time);
        }
        /// <summary>
        /// Returning takes .35 seconds along an arc .5 high, shrinking to .15 scale, and ignores
        /// lifetime. Any other live phase expires when Remaining reaches zero.
        /// </summary>
        public void AdvanceAt(float time)
        {
            if (!IsLive) return;
            if (Phase == EmberPhase.Returning)
            {
                float u=Mathf.Clamp01((time-returnAt)/.35f); transform.position=Vector3.Lerp(returnStart,returnPoint,u)+Vector3.up*Mathf.Sin(u*Mathf.PI)*.5f;transform.localScale=Vector3.one*Mathf.Lerp(1,.15f,u);if (u>=1) Hide();return;
            }
            Remaining=Mathf.Max(0,lifetime-(time-born));
            if (Remaining<=0) {Hide();return;}
            if (Phase==EmberPhase.Flying)
            {
                // Flight takes .7 seconds with a 1.1-high arc peak at u=.5, then the ember rests
                // and becomes pickable.
                float u=Mathf.Clamp01((time-born)/.7f);transform.position=Vector3.Lerp(launchPoint,LandingPoint,u)+Vector3.up*Mathf.Sin(u*Mathf.PI)*1.1f;if (u>=1){Phase=EmberPhase.Resting;pickCollider.enabled=true;}
            }
            if (visual) visual.localRotation=Quaternion.Euler(8,(time-born)*38,-7);
            // Glow stays full until the last 3 seconds; at Remaining 1.5, f=.5 and light intensity
            // is .325.
            float f=Mathf.Clamp01(Remaining/3f);
            if (block==null) block=new MaterialPropertyBlock();block.Clear();block.SetColor("_BaseColor",Color.Lerp(new Color(.12f,.055f,.025f),new Color(1,.37f,.06f),f));
            foreach(var r in glow) if(r) r.SetPropertyBlock(block);
            // The marker shrinks from 1 to .55 over the lifetime: at 4.5 of 9 seconds it is .775.
            if(marker){marker.enabled=Phase==EmberPhase.Resting;marker.transform.localScale=Vector3.one*Mathf.Lerp(.55f,1f,Remaining/lifetime);marker.SetPropertyBlock(block);}
            if(emberLight)emberLight.intensity=f*.65f;
        }
        public bool Grab()
        {
            if (!CanPick) return false;
            Phase=EmberPhase.Held;pickCollider.enabled=false;if(marker)marker.enabled=false;return true;
        }
        /// <summary>
        /// Acts only while Held, snapping back to LandingPoint.
        /// </summary>
        public void ReleaseToGround()
        {
            if (Phase != EmberPhase.Held) return;
            Phase=EmberPhase.Resting;transform.position=LandingPoint;pickCollider.enabled=true;if(marker)marker.enabled=true;
        }
        public void ReturnToFire(Vector3 target,float time) { Phase=EmberPhase.Returning;returnStart=transform.position;returnPoint=target;returnAt=time;pickCollider.enabled=false;if(marker)marker.enabled=false; }
        public void Hide()
        {
            Phase=EmberPhase.Inactive;Remaining=0;if(pickCollider)pickCollider.enabled=false;if(emberLight)emberLight.intensity=0;gameObject.SetActive(false);
        }
    }
}
