/*
 * Runs a timed request in which a visitor appears at startsAt seconds and waits for duration
 * seconds to be given a burning, non-paper log from the fire. It hooks into FuelDragController
 * through three delegates: OverBasket tests the drop target, TryGive takes the item, and Hint
 * supplies the prompt. Tick moves the state from Waiting to Active to Expired by run time, and
 * after a completion it delivers a dry log and then paper as the conveyor accepts them. LateUpdate
 * drives the visitor, the card's text and layout, the ring color and the lantern. State resets on
 * enable and on fire restart.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using ElraNix.Audio;
using ElraNix.UI;
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;

namespace ElraNix.Events
{
    /// <summary>Optional help request. Refusal never kills the camp.</summary>
    [DefaultExecutionOrder(130)]
    public sealed class TravelerQuest : MonoBehaviour
    {
        public FireController fire; public NightRunController run; public FuelDragController fuel; public FuelBurnSystem burn; public FuelConveyor conveyor;
        public Camera viewCamera; public GameObject visitor, card; public Transform basket; public Renderer targetRing; public Light lantern;
        public Text title, timer, detail, reward; public CampAudio audio; public CampNightEvents nightEvents;
        public float startsAt=50, duration=25, targetRadius=.9f;
        /// <summary>
        /// rejectedUntil is the run time until which the rejection message stays on screen.
        /// finishedAt marks completion or expiry, for the card's 7-second afterglow.
        /// </summary>
        float finishedAt, rejectedUntil; string rejection=""; MaterialPropertyBlock block;
        public TravelerQuestState State { get; private set; } = TravelerQuestState.Waiting;
        public int RewardsDelivered { get; private set; }

        /// <summary>
        /// With startsAt 50, duration 25 and 60 s elapsed, the remaining time is 15.
        /// </summary>
        public float Remaining => Mathf.Max(0,startsAt+duration-run.Elapsed);
        /// <summary>
        /// There are two rewards in total, so rewards stay pending until both have been delivered.
        /// </summary>
        public bool RewardsPending => State==TravelerQuestState.Completed && RewardsDelivered<2;

        void OnEnable()
        {
            fire.Restarted+=ResetQuest; run.BeforeSimulationStep+=Tick; run.OutcomeChanged+=OnOutcome;
            fuel.ExternalTarget=OverBasket; fuel.ExternalTransfer=TryGive; fuel.ExternalHint=Hint;
            ResetQuest();
        }
        void OnDisable()
        {
            fire.Restarted-=ResetQuest; run.BeforeSimulationStep-=Tick; run.OutcomeChanged-=OnOutcome;
            // Each hook is cleared only if it still points at this instance's method, so hooks set
            // by another component are left alone.
            if (fuel.ExternalTarget==OverBasket) fuel.ExternalTarget=null;
            if (fuel.ExternalTransfer==TryGive) fuel.ExternalTransfer=null;
            if (fuel.ExternalHint==Hint) fuel.ExternalHint=null;
        }
        public void ResetQuest()
        {
            State=TravelerQuestState.Waiting; RewardsDelivered=0; finishedAt=rejectedUntil=0; rejection=""; visitor.SetActive(false); card.SetActive(false);
        }
        void OnOutcome(NightOutcome outcome)
        {
            // Only an active request becomes Interrupted. A completed quest keeps its pending
            // rewards, but Tick delivers nothing while the outcome is not Playing.
            if(outcome!=NightOutcome.Playing){ if(State==TravelerQuestState.Active)State=TravelerQuestState.Interrupted; visitor.SetActive(false); card.SetActive(false); }
        }
        void Tick(float seconds)
        {
            if (run.Paused || run.Outcome!=NightOutcome.Playing) return;
            // If the time has already passed both thresholds, one call can move the state from
            // Waiting through Active straight to Expired.
            if (State==TravelerQuestState.Waiting && seconds>=startsAt) State=TravelerQuestState.Active;
            if (State==TravelerQuestState.Active && seconds>=startsAt+duration) { CampWindowMotion.RefreshWindow(card); State=TravelerQuestState.Expired; finishedAt=seconds; }
            // The first reward is a dry log and the second is paper, with at most one delivered
            // per step.
            if (RewardsPending && conveyor.TryAddQuestReward(RewardsDelivered==0?FuelKind.DryLog:FuelKind.Paper)) RewardsDelivered++;
        }
        /// <summary>
        /// Giving is allowed only while the request is active with time left, the run is playing
        /// and unpaused, and the item is a non-paper piece that is lit in the fire.
        /// </summary>
        public bool CanGive(FuelItem item)=>item && State==TravelerQuestState.Active && Remaining>0 && !run.Paused && run.Outcome==NightOutcome.Playing && item.Kind!=FuelKind.Paper && burn.IsLitInFire(item);
        public bool OverBasket(Vector2 screen)
        {
            if(State!=TravelerQuestState.Active || Remaining<=0 || run.Paused)return false;
            // The pointer ray is cast onto a horizontal plane 0.55 above the basket. The hit is
            // then measured flat against the radius: with radius 0.9, the squared distance must be
            // at most 0.81.
            Plane plane=new Plane(Vector3.up,basket.position+Vector3.up*.55f); Ray ray=viewCamera.ScreenPointToRay(screen);
            if(!plane.Raycast(ray,out float distance))return false;
            Vector3 offset=ray.GetPoint(distance)-basket.position;offset.y=0;return offset.sqrMagnitude<=targetRadius*targetRadius;
        }
        public string Hint(FuelItem item)=>CanGive(item)?"Отпусти горящее полено в эту корзину":"Нужно горящее полено из костра";
        public bool TryGive(FuelItem item)
        {
            // A refused drop shows the rejection text for 2 seconds of run time and returns false.
            if(!CanGive(item)){ CampWindowMotion.RefreshWindow(card); rejection="Нужно горящее полено из костра"; rejectedUntil=run.Elapsed+2; return false; }
            CampWindowMotion.RefreshWindow(card); fuel.Consume(item); State=TravelerQuestState.Completed; finishedAt=run.Elapsed;
            if(audio)audio.Play(CampSound.LogDrop); return true;
        }
        void LateUpdate()
        {
            bool play=run.Outcome==NightOutcome.Playing, active=play && State==TravelerQuestState.Active;
            // The visitor stays for 7 seconds after completion, or longer while rewards are still
            // waiting.
            visitor.SetActive(active || (play && State==TravelerQuestState.Completed && (run.Elapsed-finishedAt<7 || RewardsPending)));
            card.SetActive(play && (active || RewardsPending || ((State==TravelerQuestState.Completed||State==TravelerQuestState.Expired)&&run.Elapsed-finishedAt<7)));
            if(!card.activeSelf)return;
            // The detail text is chosen in this priority: an unexpired rejection, then the hint
            // while something is held over the basket, then the full instructions. If there is no
            // mouse, the position used is zero.
            if(active){title.text="Путник просит помощи";timer.text="Просьба · осталось "+Mathf.CeilToInt(Remaining)+" с";detail.text=run.Elapsed<rejectedUntil?rejection:(fuel.Held&&OverBasket(Mouse.current!=null?Mouse.current.position.ReadValue():Vector2.zero))?Hint(fuel.Held):"«Поделишься горящим поленом?»\nЗажми ЛКМ на полене в своём костре\nи отпусти в этой корзине";reward.text="Награда: сухое полено + бумага";}
            else if(State==TravelerQuestState.Completed){title.text="Путник согрет";timer.text="Спасибо за головню";detail.text="«Спасибо. До рассвета доберусь»";reward.text=RewardsPending?"Награда ждёт места на ленте":"Награда доставлена на ленту";}
            else {title.text="Путник ушёл";timer.text="Просьба не выполнена";detail.text="Фонарь исчез в лесу.\nСохрани свой огонь до рассвета.";reward.text="Дополнительного штрафа нет";}
            // A parent narrower than 1700 counts as a phone screen and always gets the compact
            // layout.
            bool phone=((RectTransform)card.transform.parent).rect.width<1700;
            // By operator precedence, this reads as phone, or an active request while something
            // needs attention: held fuel, heat at or below 20, a night-event warning, a gust, or
            // the events' held state.
            bool pressure=phone||active&&(fuel.Held||fire.Heat<=20||(nightEvents&&(nightEvents.WarningActive||nightEvents.GustActive||nightEvents.Held)));
            // Any ember that can be picked up also forces the compact layout.
            if(active&&nightEvents)foreach(EscapedEmber ember in nightEvents.embers)if(ember&&ember.CanPick)pressure=true;
            // The short text replaces the detail unless a rejection is still being shown. The card
            // then shrinks from 224 to 184 in height.
            if(active&&pressure&&run.Elapsed>=rejectedUntil)detail.text=fuel.Held?Hint(fuel.Held):phone?"Зажми ЛКМ на горящем полене в костре\nи отпусти в этой корзине":"Горящее полено из костра → в корзину";
            ((RectTransform)card.transform).sizeDelta=new Vector2(440,pressure?184:224); detail.rectTransform.sizeDelta=new Vector2(392,pressure?56:108); reward.rectTransform.anchoredPosition=new Vector2(24,pressure?-144:-188);
            // The property block is created once and reused on every frame after that.
            block ??= new MaterialPropertyBlock();
            // The ring turns green only when the held item could be given; otherwise it stays
            // orange.
            block.SetColor("_BaseColor",fuel.Held&&CanGive(fuel.Held)?new Color(.55f,.85f,.4f):new Color(1,.65f,.25f)); targetRing.SetPropertyBlock(block); lantern.intensity=active?1.2f:.5f;
        }
    }
}
