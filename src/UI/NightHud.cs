/*
 * Draws the night timer, the progress marker, the fuel delivery status and the victory panel. It
 * also moves the scene light, ambient light, fog and camera background from night to dawn colours
 * as the run progresses. It redraws on every progress or outcome event and once on enable. The
 * retry button either continues a campaign after a first-night win or resets the fire.
 */
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(40)]
    [DisallowMultipleComponent]
    public sealed class NightHud : MonoBehaviour
    {
        [SerializeField] private NightRunController run;
        [SerializeField] private FireController fire;
        [SerializeField] private FuelConveyor conveyor;
        [SerializeField] private Text timeLabel; [SerializeField] private Text deliveryLabel;
        [SerializeField] private RectTransform progressMarker;
        [SerializeField] private GameObject victoryPanel;
        [SerializeField] private Text victoryStats; [SerializeField] private Button retryButton;
        [SerializeField] private Light moon; [SerializeField] private Camera viewCamera;
        public NightCampaign campaign;
        private Vector2 progressStart;

        public void Configure(NightRunController night, FireController source, FuelConveyor supply, Text time, Text delivery, RectTransform marker, GameObject victory, Text stats, Button retry, Light sceneLight, Camera camera)
        {
            run = night; fire = source; conveyor = supply; timeLabel = time; deliveryLabel = delivery; progressMarker = marker; victoryPanel = victory; victoryStats = stats; retryButton = retry; moon = sceneLight; viewCamera = camera;
        }

        /// <summary>
        /// The marker's start position is captured once, and later refreshes offset from this base.
        /// </summary>
        private void Awake() => progressStart = progressMarker.anchoredPosition;
        private void OnEnable()
        {
            run.ProgressChanged += Refresh; run.OutcomeChanged += OnOutcome; retryButton.onClick.AddListener(Retry);
            Refresh();
        }
        private void OnDisable()
        {
            run.ProgressChanged -= Refresh; run.OutcomeChanged -= OnOutcome; retryButton.onClick.RemoveListener(Retry);
        }
        private void Retry()
        {
            // A won first night of a campaign moves on to the next night. Every other case,
            // including when no campaign is set, resets the fire.
            if (campaign&&campaign.CurrentNight==1&&run.Outcome==NightOutcome.Won) campaign.StartNextNight();
            else fire.ResetFire();
        }
        private void OnOutcome(NightOutcome _) => Refresh();

        private void Refresh()
        {
            int seconds=Mathf.CeilToInt(run.Remaining);
            // The time rounds up to whole seconds. For example, 125.2 remaining becomes 126 and
            // reads "02:06".
            timeLabel.text=(seconds/60).ToString("00")+":"+(seconds%60).ToString("00");
            // The marker slides 620 units to the right as progress goes from 0 to 1.
            progressMarker.anchoredPosition=progressStart+Vector2.right*(620f*run.Progress);
            deliveryLabel.text=run.Outcome==NightOutcome.Playing?"НОВОЕ ТОПЛИВО: "+Mathf.CeilToInt(conveyor.SecondsToDelivery)+" с  •  ПРОПУЩЕНО: "+conveyor.MissedCount:run.Outcome==NightOutcome.Won?"РАССВЕТ • ОГОНЬ СОХРАНЁН":"НОЧЬ НЕ ПЕРЕЖИТА";
            // The panel appears on any win without a campaign, and on a campaign win only when the
            // current night is not 2.
            victoryPanel.SetActive(run.Outcome==NightOutcome.Won&&(!campaign||campaign.CurrentNight!=2));
            if(run.Outcome==NightOutcome.Won)
                victoryStats.text="Ночь "+(campaign?campaign.CurrentNight:1)+": 03:00   •   Жар: "+Mathf.CeilToInt(fire.Heat)+" / 100\nДоставлено: "+conveyor.DeliveredCount+"   •   Пропущено: "+conveyor.MissedCount;
            // Dawn colours start only at 75% progress. For example, progress 0.875 gives
            // InverseLerp 0.5, which smoothsteps to a blend of 0.5.
            float blend=Mathf.SmoothStep(0f,1f,Mathf.InverseLerp(.75f,1f,run.Progress));
            moon.color=Color.Lerp(new Color(.67f,.77f,.87f),new Color(1f,.83f,.61f),blend);
            moon.intensity=Mathf.Lerp(.85f,1.3f,blend);
            RenderSettings.ambientLight=Color.Lerp(new Color(.4f,.47f,.53f),new Color(.7f,.73f,.65f),blend);
            RenderSettings.fogColor=Color.Lerp(new Color(.078f,.14f,.18f),new Color(.64f,.7f,.67f),blend);
            viewCamera.backgroundColor=Color.Lerp(new Color(.078f,.14f,.18f),new Color(.73f,.8f,.75f),blend);
        }
    }
}
