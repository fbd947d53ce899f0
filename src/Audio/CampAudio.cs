/*
 * Turns gameplay events from fuel, axe, trees, conveyor, embers, fire and the run controller into
 * one-shot sounds, and drives looping sources for the campfire and the conveyor belt. One-shots go
 * through Play, which filters them by pause and outcome, a per-sound minimum interval and the
 * effects volume. World sounds then rotate over a pool of voices, while interface sounds use their
 * own sources. Each source's base gain is kept in levels so LateUpdate can rescale them all when
 * the effects volume changes. LateUpdate also eases the background music's ducking toward the run
 * state.
 */
using System.Collections.Generic;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using ElraNix.UI;
using UnityEngine;
using UnityEngine.UI;
namespace ElraNix.Audio {
    /// <summary>
    /// Runs after the run controller (order 30), so it sees that frame's run state.
    /// </summary>
    [DefaultExecutionOrder(140)]
    public sealed class CampAudio:MonoBehaviour {
        public CampSoundLibrary library;public FireController fire;public NightRunController run;public FuelDragController fuel;public FuelBurnSystem burn;public FuelConveyor conveyor;
        public MouseAxe axe;public ChoppableTree[] trees;public CampNightEvents events;public CampWeatherPresentation weather;public CampMenuController menu;
        public AudioSource fireLoop,beltLoop,uiSource,transitionSource,resultSource,notificationSource;public AudioSource[] voices;
        /// <summary>
        /// voice is an ever-growing counter used modulo the voice pool; nextSwing and warningAfter
        /// are unscaled-time cooldown deadlines.
        /// </summary>
        bool wasPaused;int voice;float nextSwing,warningAfter;
        /// <summary>
        /// last holds the unscaled time each sound last played, for the interval throttle; played
        /// counts accepted plays for Count; levels holds each source's gain before effects volume.
        /// </summary>
        readonly Dictionary<CampSound,float> last=new Dictionary<CampSound,float>();
        readonly Dictionary<CampSound,int> played=new Dictionary<CampSound,int>();
        readonly Dictionary<AudioSource,float> levels=new Dictionary<AudioSource,float>();
        /// <summary>
        /// Filled in Start; OnEnable rebinds these after a disable, since Start runs only once.
        /// </summary>
        readonly List<Button> boundButtons=new List<Button>();
        bool swingReady=true;bool warningReady=true;
        public float EffectsVolume=>weather.effectsVolume;
        public int Count(CampSound id)=>played.TryGetValue(id,out int value)?value:0;

        void OnEnable() {
            fuel.PickedUp+=OnPickup;fuel.PlacedInFire+=OnPlaced;fuel.ReturnedToSupply+=OnReturned;burn.Ignited+=OnIgnited;
            axe.Grabbed+=OnAxeGrab;axe.Racked+=OnAxeRack;conveyor.Delivered+=OnDelivery;
            events.EmberLaunched+=OnEmberPop;events.EmberRecovered+=OnEmberReturn;fire.HeatChanged+=OnHeat;
            fire.Restarted+=OnRestart;run.OutcomeChanged+=OnOutcome;
            foreach(ChoppableTree item in trees){item.Struck+=OnHit;item.Chopped+=OnFall;item.Regrowing+=OnRegrow;}
            // Empty on the first enable because Start has not run yet, so this only rebinds on
            // later enables.
            foreach(Button item in boundButtons)if(item)item.onClick.AddListener(UiClick);
        }
        void Start() {
            // Includes inactive objects, so buttons in hidden menus also click.
            foreach(Button item in Object.FindObjectsByType<Button>(FindObjectsInactive.Include,FindObjectsSortMode.None)){item.onClick.AddListener(UiClick);boundButtons.Add(item);}
            foreach(Selectable item in Object.FindObjectsByType<Selectable>(FindObjectsInactive.Include,FindObjectsSortMode.None)){
                if(item is Button)continue;
                // Other Selectables get a CampControlSound attached, or reuse one already there,
                // pointed back at this component.
                CampControlSound cue=item.GetComponent<CampControlSound>();if(!cue)cue=item.gameObject.AddComponent<CampControlSound>();cue.audio=this;
            }
            // Records the pause state so LateUpdate only reacts to a change.
            wasPaused=run.Paused;ConfigureLoop(fireLoop,CampSound.Campfire);ConfigureLoop(beltLoop,CampSound.ConveyorLoop);
        }
        void OnDisable() {
            fuel.PickedUp-=OnPickup;fuel.PlacedInFire-=OnPlaced;fuel.ReturnedToSupply-=OnReturned;burn.Ignited-=OnIgnited;
            axe.Grabbed-=OnAxeGrab;axe.Racked-=OnAxeRack;conveyor.Delivered-=OnDelivery;
            events.EmberLaunched-=OnEmberPop;events.EmberRecovered-=OnEmberReturn;fire.HeatChanged-=OnHeat;
            fire.Restarted-=OnRestart;run.OutcomeChanged-=OnOutcome;
            foreach(ChoppableTree item in trees)if(item){item.Struck-=OnHit;item.Chopped-=OnFall;item.Regrowing-=OnRegrow;}
            foreach(Button item in boundButtons)if(item)item.onClick.RemoveListener(UiClick);
            // Stops every source so nothing keeps sounding while disabled.
            StopWorld();if(fireLoop)fireLoop.Stop();if(beltLoop)beltLoop.Stop();if(uiSource)uiSource.Stop();
            if(transitionSource)transitionSource.Stop();if(resultSource)resultSource.Stop();if(notificationSource)notificationSource.Stop();
        }
        void ConfigureLoop(AudioSource source,CampSound id) {CampSoundEntry entry=library.Find(id);source.clip=entry.clip;source.loop=true;source.playOnAwake=false;}
        /// <summary>
        /// Returns true only when a clip actually started; interface sounds skip the pause and
        /// outcome filter.
        /// </summary>
        public bool Play(CampSound id, bool interfaceSound=false) {
            if(id==CampSound.UiNotification)return false;
            if(!interfaceSound&&(run.Paused||run.Outcome!=NightOutcome.Playing))return false;
            CampSoundEntry entry=library.Find(id);if(entry==null||!entry.clip||EffectsVolume<=0f)return false;
            // Throttles by entry.interval: with interval .1, a second request 0.05 s later returns
            // false, and the timestamp only updates on accepted requests.
            if(last.TryGetValue(id,out float at)&&Time.unscaledTime-at<entry.interval)return false;last[id]=Time.unscaledTime;
            // World sounds rotate through voices, e.g. with 4 voices the counter 5 picks voices[1]
            // and cuts off what it was playing; interface sounds pick a source by id.
            AudioSource source=!interfaceSound?voices[voice++%voices.Length]:id switch{CampSound.UiNotification=>notificationSource,CampSound.UiClick=>uiSource,_=>transitionSource};
            if(!source)return false;source.Stop();source.clip=entry.clip;source.pitch=entry.varyPitch?Random.Range(.96f,1.04f):1f;
            // World sounds are scaled by .72 relative to interface sounds: gain .5 at effects .8
            // gives .5×.72×.8 = .288.
            levels[source]=entry.gain*(interfaceSound?1f:.72f);source.volume=levels[source]*EffectsVolume;source.Play();played[id]=Count(id)+1;return true;
        }
        void UiClick()=>Play(CampSound.UiClick,true);
        void OnPickup(FuelItem item)=>Play(item.Kind==FuelKind.Paper?CampSound.PaperPickup:CampSound.LogPickup);
        /// <summary>
        /// Wet logs give both a drop and a hiss; paper makes no sound here and sounds on ignition
        /// instead.
        /// </summary>
        void OnPlaced(FuelItem item){if(item.Kind!=FuelKind.Paper)Play(CampSound.LogDrop);if(item.Kind==FuelKind.WetLog)Play(CampSound.WetHiss);}
        void OnReturned(FuelItem item)=>Play(item.Kind==FuelKind.Paper?CampSound.PaperReturn:CampSound.LogDrop);
        void OnIgnited(FuelItem item){if(item.Kind==FuelKind.Paper)Play(CampSound.PaperIgnite);}
        /// <summary>
        /// Grabbing re-arms the swing sound.
        /// </summary>
        void OnAxeGrab(){swingReady=true;Play(CampSound.AxePickup);}void OnAxeRack()=>Play(CampSound.AxeRack);
        void OnHit()=>Play(CampSound.AxeHit);void OnFall()=>Play(CampSound.TreeFall);void OnRegrow()=>Play(CampSound.Regrow);
        void OnDelivery()=>Play(CampSound.Delivery);void OnEmberPop()=>Play(CampSound.EmberPop);void OnEmberReturn()=>Play(CampSound.EmberReturn);
        void OnHeat(float heat){
            // Hysteresis: the warning re-arms only once heat reaches 35, and fires for heat above
            // 0 up to 20, at most once per 8 s.
            if(heat>=35f)warningReady=true;
            if(heat>0f&&heat<=20f&&warningReady&&!run.Paused&&run.Outcome==NightOutcome.Playing&&Time.unscaledTime>=warningAfter){Play(CampSound.LowHeat);warningReady=false;warningAfter=Time.unscaledTime+8f;}
        }
        void StopWorld(){foreach(AudioSource source in voices)if(source)source.Stop();}
        /// <summary>
        /// Clearing last lets every sound play at once in the new run.
        /// </summary>
        void OnRestart(){StopWorld();resultSource.Stop();transitionSource.Stop();last.Clear();swingReady=warningReady=true;nextSwing=warningAfter=0f;}
        void OnOutcome(NightOutcome outcome){
            // Returning to Playing only silences the result sting.
            if(outcome==NightOutcome.Playing){resultSource.Stop();return;}StopWorld();
            // A win while an ending is assigned and the campaign is on night index 2 plays no
            // sting.
            if(outcome==NightOutcome.Won&&menu.ending&&menu.campaign.CurrentNight==2){resultSource.Stop();return;}
            // FireOut is sent as an interface sound because Play rejects world sounds once the
            // outcome is no longer Playing.
            menu.music.SetDucking(.35f);if(outcome==NightOutcome.Lost)Play(CampSound.FireOut,true);
            CampSound id=outcome==NightOutcome.Won?CampSound.Victory:CampSound.Defeat;
            // The result source bypasses Play, so no throttle or voice rotation applies, but its
            // gain is still registered in levels for rescaling.
            CampSoundEntry entry=library.Find(id);resultSource.Stop();resultSource.clip=entry.clip;resultSource.pitch=1f;levels[resultSource]=entry.gain;resultSource.volume=entry.gain*EffectsVolume;
            if(EffectsVolume>0f){resultSource.Play();played[id]=Count(id)+1;}
        }
        void Update() {
            // Rearms below 1.2 blade-point speed and triggers at 2.7 or more with a .35 s
            // cooldown, so one stroke gives one swing sound.
            if(run.Paused||run.Outcome!=NightOutcome.Playing||!axe.IsHeld)return;
            float speed=axe.Body.GetPointVelocity(axe.BladePoint).magnitude;
            if(speed<1.2f)swingReady=true;
            if(swingReady&&speed>=2.7f&&Time.unscaledTime>=nextSwing){Play(CampSound.AxeSwing);swingReady=false;nextSwing=Time.unscaledTime+.35f;}
        }
        void LateUpdate() {
            float effects=EffectsVolume;
            bool ending=menu.ending&&menu.ending.Active;
            // An active ending sets its own ducking directly; otherwise ducking eases at .8 per
            // second toward 1 while playing or .35 after an outcome, so .35 to 1 takes about .8 s.
            float target=ending?menu.ending.MusicDucking:run.Outcome==NightOutcome.Playing?1f:.35f;
            menu.music.SetDucking(ending?target:Mathf.MoveTowards(menu.music.Ducking,target,Time.unscaledDeltaTime*.8f));
            // Reapplies stored gains so an effects-volume change reaches sources already playing.
            foreach(KeyValuePair<AudioSource,float> item in levels)if(item.Key)item.Key.volume=item.Value*effects;
            // Only the change into pause stops the voices.
            if(run.Paused&&!wasPaused)StopWorld();wasPaused=run.Paused;
            // Gain × effects × heat factor (.25 at zero to 1 at full, 0 once extinguished) × .65
            // while paused; gain .4, effects 1, heat .5 gives .4×.625 = .25.
            float fireVolume=library.Find(CampSound.Campfire).gain*effects*(fire.IsExtinguished?0f:Mathf.Lerp(.25f,1f,fire.NormalizedHeat))*(run.Paused?.65f:1f);
            // The loop starts or stops as its volume crosses zero rather than playing silently.
            fireLoop.volume=fireVolume;if(fireVolume>0f&&!fireLoop.isPlaying)fireLoop.Play();else if(fireVolume<=0f&&fireLoop.isPlaying)fireLoop.Stop();
            // The belt is audible only while the run is unpaused and still in progress.
            float beltVolume=!run.Paused&&run.Outcome==NightOutcome.Playing?library.Find(CampSound.ConveyorLoop).gain*effects:0f;
            beltLoop.volume=beltVolume;if(beltVolume>0f&&!beltLoop.isPlaying)beltLoop.Play();else if(beltVolume<=0f&&beltLoop.isPlaying)beltLoop.Stop();
        }
    }
    /// <summary>
    /// Adds a click to non-button controls on left pointer release, on submit and on each
    /// navigation move; it is silent if the CampAudio is missing or inactive.
    /// </summary>
    public sealed class CampControlSound:MonoBehaviour,UnityEngine.EventSystems.IPointerUpHandler,UnityEngine.EventSystems.ISubmitHandler,UnityEngine.EventSystems.IMoveHandler {
        public CampAudio audio;void Click(){if(audio&&audio.isActiveAndEnabled)audio.Play(CampSound.UiClick,true);}
        public void OnPointerUp(UnityEngine.EventSystems.PointerEventData data){if(data.button==UnityEngine.EventSystems.PointerEventData.InputButton.Left)Click();}
        public void OnSubmit(UnityEngine.EventSystems.BaseEventData data)=>Click();public void OnMove(UnityEngine.EventSystems.AxisEventData data)=>Click();
    }
}
