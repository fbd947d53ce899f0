/*
 * Shows the fire's heat as a number, a bar width, colours and a status line, and shows the defeat
 * panel once the fire is extinguished. It subscribes in OnEnable and redraws at once, so its
 * references must be set by then, either serialized or through Configure. The restart button
 * resets the fire through the same FireController.
 */
using ElraNix.Fire;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DisallowMultipleComponent]
    public sealed class FireHud : MonoBehaviour
    {
        [SerializeField] private float heatBarWidth = 250f;
        [SerializeField] private FireController fire;
        [SerializeField] private Text heatLabel;
        [SerializeField] private Text stateLabel;
        [SerializeField] private Image heatFill;
        [SerializeField] private GameObject defeatPanel;
        [SerializeField] private Button restartButton;

        public void Configure(FireController source, Text heat, Text state, Image fill, GameObject defeat, Button restart)
        {
            fire = source; heatLabel = heat; stateLabel = state; heatFill = fill; defeatPanel = defeat; restartButton = restart;
        }

        private void OnEnable()
        {
            fire.HeatChanged += Refresh;
            restartButton.onClick.AddListener(Restart);
            Refresh(fire.Heat);
        }

        private void OnDisable()
        {
            fire.HeatChanged -= Refresh;
            restartButton.onClick.RemoveListener(Restart);
        }

        public void Restart() => fire.ResetFire();

        private void Refresh(float heat)
        {
            // Rounding up keeps, for example, heat 0.2 showing as 1, so 0 appears only when the
            // heat is gone.
            heatLabel.text = Mathf.CeilToInt(heat) + " / 100";
            var size = heatFill.rectTransform.sizeDelta;
            // The bar scales with NormalizedHeat. For example, 0.5 gives 125 of the 250 width.
            size.x = heatBarWidth * fire.NormalizedHeat;
            heatFill.rectTransform.sizeDelta = size;
            var normal = new Color(0.96f, 0.38f, 0.22f); var warning = new Color(0.96f, 0.68f, 0.38f);
            // The colour stays at the first shade up to heat 20 and reaches the second at 65. Heat
            // 42.5 gives (42.5-20)/45=0.5, halfway between them.
            heatFill.color = Color.Lerp(normal, warning, Mathf.Clamp01((heat - 20f) / 45f));
            heatLabel.color = heat <= 20f ? normal : new Color(0.93f, 0.91f, 0.85f);
            // The bands are 0 or below, up to 20, up to 45, and above 45. The label and bar
            // colours switch at the same 20 threshold.
            stateLabel.text = heat <= 0 ? "Огонь погас" : heat <= 20f ? "Огонь вот-вот погаснет!" : heat <= 45f ? "Пламя слабеет" : "Костёр горит";
            stateLabel.color = heat <= 20f ? normal : new Color(0.55f, 0.6f, 0.61f);
            defeatPanel.SetActive(fire.IsExtinguished);
        }
    }
}
