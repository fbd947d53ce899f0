/*
 * Simulates a fire's heat as one value between 0 and MaximumHeat that drains over time and can be
 * raised by fuel or AddHeat. Heat advances from Update, or from an outside caller of AdvanceHeat
 * when ExternalClock is set. Every change after a reset goes through ChangeHeat, which clamps the
 * value, raises HeatChanged and latches IsExtinguished at zero.
 */
using System;
using UnityEngine;

namespace ElraNix.Fire
{
    [DefaultExecutionOrder(-100), DisallowMultipleComponent]
    public sealed class FireController : MonoBehaviour
    {
        public const float MaximumHeat = 100f;

        [SerializeField, Range(1f, MaximumHeat)] private float initialHeat = 80f;
        [SerializeField, Min(0f)] private float heatLossPerSecond = 2.5f;
        public float HeatLossMultiplier { get; set; } = 1f;

        public float Heat { get; private set; }
        public float NormalizedHeat => Heat / MaximumHeat;
        public float InitialHeat => initialHeat;
        public float HeatLossPerSecond => heatLossPerSecond;
        /// <summary>
        /// Negative multipliers are floored to zero, so a loss step can never add heat.
        /// </summary>
        public float CurrentHeatLoss => Mathf.Max(0f, heatLossPerSecond*HeatLossMultiplier);
        public bool IsExtinguished { get; private set; }
        public bool ExternalClock { get; set; }
        public bool SimulationStopped { get; set; }
        public event Action<float> HeatChanged;
        public event Action Extinguished;
        public event Action Restarted;
        public Func<float,float> FuelHeatForStep { get; set; }

        private void Awake() { ResetFire(); }
        private void Update() { if (!ExternalClock) AdvanceHeat(Time.deltaTime); }

        public void AdvanceHeat(float deltaSeconds)
        {
            if (SimulationStopped || IsExtinguished || deltaSeconds <= 0f
                || float.IsNaN(deltaSeconds) || float.IsInfinity(deltaSeconds)) return;
            float remaining=deltaSeconds;
            while(remaining>0f&&!IsExtinguished)
            {
                // Steps are capped at 0.05 s: a delta of 0.12 runs as 0.05, 0.05 and 0.02, each
                // with its own fuel callback. With the default loss of 2.5 per second, a full step
                // removes 0.125 heat.
                float step=Mathf.Min(0.05f,remaining);
                // The callback returns an absolute heat amount for the given step length, not a
                // rate.
                float fuelHeat=FuelHeatForStep!=null?FuelHeatForStep(step):0f;
                ChangeHeat(Heat+fuelHeat-CurrentHeatLoss*step);remaining-=step;
            }
        }

        public void AddHeat(float amount)
        {
            if (SimulationStopped || IsExtinguished) return;
            ChangeHeat(Heat + amount);
        }

        public void ResetFire()
        {
            SimulationStopped = false; IsExtinguished = false;
            // Heat is assigned directly rather than through ChangeHeat, so both events fire on
            // every reset even when the heat is unchanged.
            Heat = Mathf.Clamp(initialHeat, 1f, MaximumHeat);
            HeatChanged?.Invoke(Heat);
            Restarted?.Invoke();
        }

        private void ChangeHeat(float value)
        {
            float clamped = Mathf.Clamp(value, 0f, MaximumHeat);
            // An unchanged value raises no event, so repeated clamping at 0 or 100 stays silent.
            if (clamped == Heat) return;
            Heat = clamped;
            // Zero heat latches IsExtinguished; after that AdvanceHeat and AddHeat do nothing
            // until ResetFire.
            bool wasExtinguished = Heat <= 0f;
            if (wasExtinguished) IsExtinguished = true;
            HeatChanged?.Invoke(Heat);
            if (wasExtinguished) Extinguished?.Invoke();
        }
    }
}
