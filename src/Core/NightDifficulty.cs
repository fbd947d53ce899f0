/*
 * Raises fire heat loss and conveyor pace as the night's elapsed time grows, and provides the
 * phase name and tip text for the current moment. Because ApplyAt is subscribed to
 * BeforeSimulationStep, the parameters are recomputed from run.Elapsed on every step, and a fire
 * restart sets them back to their values at time zero. While enabled, it owns the conveyor's
 * delivery-kind provider; disabling clears it and returns all three multipliers to 1. The
 * references, whether serialized or passed to Configure, must be set before the component is
 * enabled, because OnEnable uses them at once.
 */
using UnityEngine;
using ElraNix.Fire;
using ElraNix.Fuel;

namespace ElraNix.Core
{
    [DefaultExecutionOrder(35)]
    [DisallowMultipleComponent]
    public sealed class NightDifficulty : MonoBehaviour
    {
        [SerializeField] NightRunController run;
        [SerializeField] FireController fire;
        [SerializeField] FuelConveyor conveyor;
        [SerializeField] FuelDragController drag;
        [SerializeField] FuelBurnSystem burn;

        public void Configure(NightRunController night,FireController source,
            FuelConveyor supply,FuelDragController interaction,FuelBurnSystem combustion)
        { run=night;fire=source;conveyor=supply;drag=interaction;burn=combustion; }
        void OnEnable()
        {
            run.BeforeSimulationStep+=ApplyAt;
            fire.Restarted+=OnRestart;
            conveyor.DeliveryKindProvider=ChooseDelivery;
            // ApplyAt runs immediately so the values match the current time without waiting for
            // the next step.
            ApplyAt(run.Elapsed);
        }
        void OnDisable()
        {
            run.BeforeSimulationStep-=ApplyAt;fire.Restarted-=OnRestart;
            conveyor.DeliveryKindProvider=null;
            // This chained assignment sets all three multipliers back to 1.
            conveyor.IntervalMultiplier=fire.HeatLossMultiplier=conveyor.SpeedMultiplier=1;
        }
        void OnRestart() => ApplyAt(0);

        /// <summary>
        /// The phase changes at 30, 90 and 150 seconds.
        /// </summary>
        public string PhaseName => run.Elapsed<30 ? "ТИХАЯ НОЧЬ"
            : run.Elapsed<90
            ? "СТАНОВИТСЯ ХОЛОДНЕЕ"
            : run.Elapsed<150 ? "МОРОЗ КРЕПЧАЕТ" : "ПОСЛЕДНИЙ РЫВОК";

        /// <summary>
        /// The checks run in order, so the low-heat tip is only reached after 25 seconds. From then
        /// on, it overrides the time-based tips whenever heat is below 35.
        /// </summary>
        public string Tip
        {
            get
            {
                float t=run.Elapsed;
                if (t<12)
                    return "Сруби дерево ради полена.\nНа ленту поступает бумага.";
                if (t<25)
                    return "Улучшай топор за квесты:\nменьше ударов — быстрее рубка.";
                if (fire.Heat<35)
                    return "Добавь бумагу, затем полено.\nМокрые дрова сейчас опасны.";
                if (t<45)
                    return "Дождь намочит открытые дрова.\nНавес высушит их за 5\u00A0с.";
                if (t<90)
                    return "Под навесом два места.\nЗабирай сухие дрова ЛКМ.\nКрыша защищает от дождя.";
                if (t<115)
                    return "Мокрое полено: −12 жара.\nСушка в костре — при жаре 45.\nПосле сушки горит дольше.";
                if (t<150)
                    return "Руби деревья, суши запас\nпод навесом и подбрасывай\nдрова до угасания костра.";
                return "До рассвета совсем немного. Следи за остатком горения и подбрасывай заранее.";
            }
        }

        void ApplyAt(float seconds)
        {
            // Target loss in heat per second follows straight segments: 2.5 until 30 s, then 5 at
            // 75 s, 9 at 120 s, 12 at 150 s and 13.5 at 180 s. It holds 13.5 after that, because
            // InverseLerp clamps. For example, at 97.5 s the value is halfway from 5 to 9, which
            // is 7.
            float targetLoss=seconds<30?2.5f
                : seconds<75
                ? Mathf.Lerp(2.5f,5,Mathf.InverseLerp(30,75,seconds))
                : seconds<120
                ? Mathf.Lerp(5,9,Mathf.InverseLerp(75,120,seconds))
                : seconds<150
                ? Mathf.Lerp(9,12,Mathf.InverseLerp(120,150,seconds))
                : Mathf.Lerp(12,13.5f,Mathf.InverseLerp(150,180,seconds));
            // The target is converted into a multiplier of the fire's base rate. If
            // HeatLossPerSecond were 5, a target of 7 would give 1.4. A base rate of zero would
            // make the division infinite.
            fire.HeatLossMultiplier=targetLoss/fire.HeatLossPerSecond;
            // Between 30 and 150 s, speed rises from 1 to 1.5 and the interval shrinks from 0.95
            // to 0.85. At 90 s they are 1.25 and 0.9.
            conveyor.SpeedMultiplier=Mathf.Lerp(1,1.5f,Mathf.InverseLerp(30,150,seconds));
            conveyor.IntervalMultiplier=Mathf.Lerp(.95f,.85f,Mathf.InverseLerp(30,150,seconds));
        }
        FuelKind ChooseDelivery(int index)
        {
            // Every delivery index is answered with paper.
            return FuelKind.Paper;
        }
    }
}
