/*
 * Counts trees chopped during night 1. When requiredTrees is reached, the task completes once: it
 * adds heat, unlocks the axe upgrade and queues a dry log. The conveyor may refuse that log, so
 * Deliver is retried on every simulation step until it is accepted. It listens to each tree's
 * Chopped event, and resets on enable and on fire restart.
 */
using UnityEngine;
using UnityEngine.UI;
using ElraNix.Audio;
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.UI;
using ElraNix.Tools;

namespace ElraNix.Events
{
    /// <summary>Chop the required number of trees to upgrade the axe and earn a dry log and heat.</summary>
    [DefaultExecutionOrder(135)]
    public sealed class TreeChoppingQuest : MonoBehaviour
    {
        public FireController fire;
        public NightRunController run;
        public FuelConveyor conveyor;
        public ChoppableTree[] trees;
        public CampAudio audio;
        public AxeProgression progression;
        public Text counter, description, reward;
        public int requiredTrees=10;
        public float heatReward=20;
        public int ChoppedCount { get; private set; }
        public bool Completed { get; private set; }
        public bool LogDelivered { get; private set; }
        public bool RewardPending => Completed && !LogDelivered;

        void OnEnable()
        { foreach(var tree in trees)tree.Chopped+=OnChopped; fire.Restarted+=ResetQuest; run.BeforeSimulationStep+=Tick; ResetQuest(); }
        void OnDisable()
        { foreach(var tree in trees)if(tree)tree.Chopped-=OnChopped; fire.Restarted-=ResetQuest; run.BeforeSimulationStep-=Tick; }
        public void ResetQuest()
        { ChoppedCount=0; Completed=LogDelivered=false; Refresh(); }
        void OnChopped()
        {
            // Chops are ignored after completion, and in training, paused or finished runs.
            if (Completed || run.Training || run.Paused || run.Outcome!=NightOutcome.Playing) return;
            // The count is capped at requiredTrees, so the counter never shows more than, for
            // example, 10/10.
            ChoppedCount=Mathf.Min(requiredTrees,ChoppedCount+1);
            // The counter's parent is the card that gets refreshed. Delivery is tried at once, and
            // Tick retries it if the conveyor refuses.
            if(ChoppedCount>=requiredTrees) { Completed=true; fire.AddHeat(heatReward); if(progression)progression.UnlockTreeUpgrade(); CampWindowMotion.RefreshWindow(counter.transform.parent.gameObject); Deliver(); }
            Refresh();
        }
        void Tick(float seconds) { if(!run.Paused && run.Outcome==NightOutcome.Playing)Deliver(); }
        /// <summary>
        /// The card text is refreshed only when the log is actually accepted.
        /// </summary>
        void Deliver() { if(RewardPending && conveyor.TryAddQuestReward(FuelKind.DryLog)){ LogDelivered=true; Refresh(); } }
        void Refresh()
        {
            counter.text=ChoppedCount+"/"+requiredTrees; counter.color=Completed?new Color(.62f,.79f,.34f):new Color(.95f,.93f,.86f);
            description.text=Completed?"Выполнено · +"+heatReward.ToString("0")+" жара":"Сруби "+requiredTrees+" деревьев";
            reward.text=!Completed?"Топор II · +"+heatReward.ToString("0")+" жара · полено":LogDelivered?"Топор II · полено доставлено":"Топор II · полено ждёт места";
        }
    }
}
