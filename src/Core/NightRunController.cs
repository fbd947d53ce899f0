/*
 * Drives a night of fixed length by owning the fire's clock and advancing fire heat and the
 * conveyor in sub-steps of at most .05 s, with events around each step. The night is won when
 * elapsed time reaches the duration and lost when the fire reports it is extinguished. Once
 * decided, the outcome holds until the fire restarts. Pause, training and a decided outcome each
 * stop the fire simulation and conveyor, and pause or an outcome also lock dragging.
 */
using System;
using ElraNix.Fire;
using ElraNix.Fuel;
using UnityEngine;
namespace ElraNix.Core {
    [DefaultExecutionOrder(30), DisallowMultipleComponent]
    public sealed class NightRunController:MonoBehaviour {
        [SerializeField, Min(1f)] float nightSeconds=180f;
        [SerializeField] FireController fire; [SerializeField] FuelDragController drag; [SerializeField] FuelConveyor conveyor;
        public bool Training{get;private set;}
        public void SetTraining(bool value){Training=value;SetPaused(Paused);}
        public bool Paused{get;private set;}
        /// <summary>
        /// Training halts the simulation but leaves dragging unlocked; pausing also drops any held
        /// item.
        /// </summary>
        public void SetPaused(bool value){Paused=value;fire.SimulationStopped=value||Training||Outcome!=NightOutcome.Playing;conveyor.Suspended=fire.SimulationStopped;drag.InteractionLocked=value||Outcome!=NightOutcome.Playing;if(value)drag.CancelDrag();}
        public float Elapsed{get;private set;}public float Duration=>nightSeconds;public float Remaining=>Mathf.Max(0f,nightSeconds-Elapsed);public float Progress=>Mathf.Clamp01(Elapsed/nightSeconds);
        public NightOutcome Outcome{get;private set;}
        public event Action ProgressChanged;public event Action<float> BeforeSimulationStep,SimulationStep;public event Action<NightOutcome> OutcomeChanged;
        public void Configure(FireController source,FuelDragController interaction,FuelConveyor supply){fire=source;drag=interaction;conveyor=supply;}
        /// <summary>
        /// Takes over the fire's clock so heat advances only through AdvanceRun.
        /// </summary>
        void OnEnable(){fire.ExternalClock=true;fire.Restarted+=ResetRun;fire.Extinguished+=Lose;ResetRun();}
        void OnDisable(){fire.ExternalClock=false;fire.Restarted-=ResetRun;fire.Extinguished-=Lose;}
        void Update()=>AdvanceRun(Time.deltaTime);
        /// <summary>
        /// Ignores non-positive and non-finite deltas. A .12 s frame runs steps of .05, .05 and
        /// .02, and each step announces its start time before advancing. The loop exits if the
        /// outcome changed during a step. The .00001 tolerance snaps Elapsed to the full duration
        /// to absorb float drift.
        /// </summary>
        public void AdvanceRun(float seconds){if(Training||Paused||Outcome!=NightOutcome.Playing||seconds<=0f||float.IsNaN(seconds)||float.IsInfinity(seconds))return;float remainingStep=seconds;while(remainingStep>0f&&Outcome==NightOutcome.Playing){if(Remaining<=.00001f){Elapsed=nightSeconds;Finish(NightOutcome.Won);break;}float step=Mathf.Min(.05f,Mathf.Min(remainingStep,Remaining));BeforeSimulationStep?.Invoke(Elapsed);SimulationStep?.Invoke(step);conveyor.Advance(step);fire.AdvanceHeat(step);Elapsed=Mathf.Min(nightSeconds,Elapsed+step);remainingStep-=step;if(Outcome!=NightOutcome.Playing)break;if(Remaining<=.00001f){Elapsed=nightSeconds;Finish(NightOutcome.Won);}}ProgressChanged?.Invoke();}
        /// <summary>
        /// Re-applies the pause flags so a restart unlocks simulation and dragging.
        /// </summary>
        void ResetRun(){Elapsed=0f;Outcome=NightOutcome.Playing;SetPaused(Paused);OutcomeChanged?.Invoke(Outcome);ProgressChanged?.Invoke();}
        void Lose()=>Finish(NightOutcome.Lost);
        /// <summary>
        /// The first result wins; later calls are ignored.
        /// </summary>
        void Finish(NightOutcome result){if(Outcome!=NightOutcome.Playing)return;Outcome=result;fire.SimulationStopped=true;conveyor.Suspended=true;drag.CancelDrag();drag.InteractionLocked=true;OutcomeChanged?.Invoke(result);}
    }
}
