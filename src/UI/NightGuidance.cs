/*
 * Updates the night phase name, the current heat-loss rate and the tip text each time the run
 * reports progress, plus once on enable. The phase name and tip come from NightDifficulty.
 */
using ElraNix.Core;
using ElraNix.Fire;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(45)]
    public sealed class NightGuidance : MonoBehaviour
    {
        [SerializeField] private NightRunController run;
        [SerializeField] private NightDifficulty difficulty;
        [SerializeField] private FireController fire;
        [SerializeField] private Text phaseLabel;
        [SerializeField] private Text coldLabel;
        [SerializeField] private Text tipLabel;

        public void Configure(NightRunController night, NightDifficulty pacing, FireController source, Text phase, Text cold, Text tip)
        {
            run=night;difficulty=pacing;fire=source;phaseLabel=phase;coldLabel=cold;tipLabel=tip;
        }

        private void OnEnable(){run.ProgressChanged+=Refresh;Refresh();}
        private void OnDisable(){run.ProgressChanged-=Refresh;}

        private void Refresh()
        {
            phaseLabel.text=difficulty.PhaseName;
            // The heat loss is shown with one decimal, so 1.25 reads as 1.3.
            coldLabel.text="Потеря жара: "+fire.CurrentHeatLoss.ToString("0.0")+" /с";
            tipLabel.text=difficulty.Tip;
            // From 150 elapsed seconds onward, the phase label switches to the warmer colour.
            phaseLabel.color=run.Elapsed>=150?new Color(1f,.6f,.37f):new Color(.93f,.77f,.53f);
        }
    }
}
