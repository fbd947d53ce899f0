/*
 * Runs the two night-2 tasks: drying wet logs in the fire, counted from burn.Dried, and returning
 * escaped embers, counted from events.EmberRecovered. Progress only counts while Playing holds.
 * Finishing the drying task adds heat at once and earns a dry log. Finishing the ember task
 * unlocks the axe upgrade and earns two sheets of paper. The conveyor can refuse quest rewards, so
 * DeliverRewards is retried on every simulation step until they are accepted. Counters reset on
 * enable and on fire restart, and Refresh rewrites both cards after every change.
 */
using UnityEngine;
using UnityEngine.UI;
using ElraNix.Audio;
using ElraNix.UI;
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;

namespace ElraNix.Events
{
    /// <summary>Two second-night tasks with delivered heat and axe rewards.</summary>
    [DefaultExecutionOrder(135)]
    public sealed class SecondNightQuests : MonoBehaviour
    {
        static readonly Color Ivory = new Color(.95f,.93f,.86f), Green = new Color(.62f,.79f,.34f);
        public FireController fire;
        public NightRunController run;
        public FuelBurnSystem burn;
        public FuelConveyor conveyor;
        public CampNightEvents events;
        public CampAudio audio;
        public AxeProgression progression;
        public GameObject dryCard, emberCard;
        public Text dryCounter, dryDescription, dryReward, emberCounter, emberDescription, emberReward;
        public int requiredLogs=3, requiredEmbers=3;
        public float dryingHeatReward=15;
        public int DriedCount { get; private set; }
        public int EmberCount { get; private set; }
        public bool DryCompleted => DriedCount>=requiredLogs;
        public bool EmberCompleted => EmberCount>=requiredEmbers;
        public bool DryLogDelivered { get; private set; }
        public int PapersDelivered { get; private set; }
        /// <summary>
        /// Progress counts only while the component is enabled and the run is not in training, not
        /// paused and still being played.
        /// </summary>
        bool Playing => isActiveAndEnabled && !run.Training && !run.Paused && run.Outcome==NightOutcome.Playing;

        void OnEnable()
        {
            burn.Dried+=OnDried;
            events.EmberRecovered+=OnEmber;
            fire.Restarted+=ResetQuests;
            run.BeforeSimulationStep+=Tick;
            // Resetting on enable means that switching to night 2 always starts both tasks from
            // zero.
            ResetQuests();
        }
        void OnDisable()
        {
            burn.Dried-=OnDried;
            events.EmberRecovered-=OnEmber;
            fire.Restarted-=ResetQuests;
            run.BeforeSimulationStep-=Tick;
        }
        public void ResetQuests()
        {
            PapersDelivered=EmberCount=DriedCount=0; DryLogDelivered=false; Refresh();
        }
        void OnDried(FuelItem item)
        {
            // The check ignores null or destroyed items, any kind other than a wet log, and any
            // drying after the task is done.
            if (!Playing || DryCompleted || !item || item.Kind!=FuelKind.WetLog) return;
            DriedCount++;
            // The heat is added only once, on the call that brings the count up to requiredLogs.
            // Later calls return early.
            if (DryCompleted) { fire.AddHeat(dryingHeatReward); CampWindowMotion.RefreshWindow(dryCard); }
            DeliverRewards(); Refresh();
        }
        void OnEmber()
        {
            if (!Playing || EmberCompleted) return;
            EmberCount++;
            if (EmberCompleted)
            {
                // The progression is optional; without it, the upgrade step is skipped.
                if (progression) progression.UnlockEmberUpgrade();
                CampWindowMotion.RefreshWindow(emberCard);
            }
            DeliverRewards(); Refresh();
        }
        void Tick(float seconds) { if (Playing) { DeliverRewards(); Refresh(); } }
        void DeliverRewards()
        {
            // The flag is set only when the conveyor accepts the log, so a refused log is retried
            // on the next call.
            if (DryCompleted && !DryLogDelivered && conveyor.TryAddQuestReward(FuelKind.DryLog)) DryLogDelivered=true;
            // At most one sheet is added per call, so both sheets need at least two calls, for
            // example OnEmber followed by a later Tick.
            if (EmberCompleted && PapersDelivered<2 && conveyor.TryAddQuestReward(FuelKind.Paper)) PapersDelivered++;
        }
        void Refresh()
        {
            dryCounter.text=DriedCount+"/"+requiredLogs; dryCounter.color=DryCompleted?Green:Ivory;
            emberCounter.text=EmberCount+"/"+requiredEmbers; emberCounter.color=EmberCompleted?Green:Ivory;
            // Formatting with "0" shows the heat reward as a whole number.
            dryDescription.text=DryCompleted?"Выполнено · +"+dryingHeatReward.ToString("0")+" жара":"Высуши "+requiredLogs+" мокрых полена";
            dryReward.text=!DryCompleted?"Награда: +"+dryingHeatReward.ToString("0")+" жара и сухое полено":DryLogDelivered?"Сухое полено доставлено на ленту":"Сухое полено ждёт места на ленте";
            emberDescription.text=EmberCompleted?"Выполнено · угольки спасены":"Верни в костёр "+requiredEmbers+" уголька";
            emberReward.text=!EmberCompleted?"Топор III · два листа бумаги":PapersDelivered>=2?"Топор III · бумага доставлена":"Топор III · бумага ждёт места";
            // While the axe is still at level 1, this overwrites the ember reward text set on the
            // line above.
            if (progression && progression.Level==1) emberReward.text=EmberCompleted?"Сначала топор II · награда: бумага":"Топор III после II · два листа бумаги";
        }
    }
}
