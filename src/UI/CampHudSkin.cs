/*
 * Restyles the camp HUD every LateUpdate. It sizes the event card from screen width, colors the
 * heat state and the heat bar, chooses whether the axe hint shows, fills the fuel slots from the
 * drag items and the burn system, and keeps a result button selected for navigation. Several
 * labels (phase, context, axe) are read back and rewritten in place, so the output depends on the
 * exact wording and format of text written elsewhere. Each rewrite is built so that applying it
 * again to its own output changes nothing from frame to frame.
 */
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(100)]
    public sealed class CampHudSkin : MonoBehaviour
    {
        private static readonly Color Ivory = new Color(0.95f, 0.93f, 0.86f, 1f);
        private static readonly Color Secondary = new Color(0.7f, 0.73f, 0.65f, 1f);
        private static readonly Color Amber = new Color(1f, 0.69f, 0.33f, 1f);
        private static readonly Color Muted = new Color(0.43f, 0.46f, 0.39f, 0.9f);

        public FireController fire;
        public NightRunController run;
        public FuelConveyor conveyor;
        public FuelDragController drag;
        public FuelBurnSystem burn;
        public MouseAxe tool;
        public GameObject axeHintRoot;
        public CampNightEvents nightEvents;
        public TravelerQuest traveler;
        public RectTransform eventCard, pauseControl;
        public Text eventTitle, eventDetail, stateLabel, deliveryLabel, axeLabel, contextLabel, phaseLabel;
        public Image heatFill;
        public CampIconGraphic stateIcon;
        public CampPanelGraphic[] slotPanels;
        public CampIconGraphic[] slotIcons;
        public Text[] slotStatus;
        public Text[] slotTitles;
        public Text[] slotNumbers;
        public Image[] legacySlotFeedback;
        public Button[] resultButtons;
        public Outline[] focusOutlines;

        /// <summary>
        /// Only a change of kind marks the graphic fully dirty. The tint is assigned on every call.
        /// </summary>
        private void SetIcon(CampIconGraphic graphic, CampIconKind kind, Color tint)
        {
            if (graphic.kind != kind)
            {
                graphic.kind = kind;
                graphic.SetAllDirty();
            }
            graphic.color = tint;
        }

        private void LateUpdate()
        {
            var rect = ((RectTransform)transform).rect;
            var width = rect.width;
            if (eventCard)
            {
                // The card is clamped to 400–600 px. Width 1280 gives 400, 1400 gives 520, and
                // 1920 gives 600. The text fields are 96 px narrower than the card.
                var cardWidth = Mathf.Min(600f, Mathf.Max(400f, width - 880f));
                eventCard.sizeDelta = new Vector2(cardWidth, 80f);
                eventTitle.rectTransform.sizeDelta = new Vector2(cardWidth - 96f, 30f);
                eventDetail.rectTransform.sizeDelta = new Vector2(cardWidth - 96f, 28f);
                eventDetail.fontSize = 20;
            }
            // The pause control sits 24 px down on screens narrower than 1700 px, and 96 px down
            // otherwise.
            if (pauseControl) pauseControl.anchoredPosition = new Vector2(0f, width < 1700f ? -24 : -96);
            // Critical includes heat 0, so a dead fire is also colored as critical.
            var critical = fire.Heat <= 20f;
            if (phaseLabel)
            {
                phaseLabel.color = run.Elapsed >= 150f ? Amber : Ivory;
                var text = phaseLabel.text;
                // This compares against the all-caps form, so it must run before the casing step
                // below. After that step it no longer matches.
                if (text == "СТАНОВИТСЯ ХОЛОДНЕЕ") text = "ХОЛОДАЕТ";
                // The text becomes sentence case. Running it on its own output leaves the text
                // unchanged.
                if (!string.IsNullOrEmpty(text)) phaseLabel.text = char.ToUpperInvariant(text[0]) + text.Substring(1).ToLowerInvariant();
            }
            stateLabel.fontSize = 22;
            // The thresholds are ≤0, ≤20 and ≤45. For example, heat 30 selects the third message.
            stateLabel.text = fire.Heat <= 0f ? "Огонь погас" : critical ? "Огонь гаснет" : fire.Heat <= 45f ? "Пламя слабеет" : "Костёр горит";
            if (contextLabel)
            {
                var overSlot = false;
                foreach (var item in drag.Items) if (item && item.IsHovered) { overSlot = true; break; }
                var contextText = contextLabel.text;
                // Result messages are recognised by substrings of the label's own text. Changing
                // that wording elsewhere changes when the label stays visible.
                var resultFeedback = contextText.Contains("в костре") || contextText.Contains("возвращ")
                    || contextText.StartsWith("Мимо") || contextText.StartsWith("На ленте") || contextText.StartsWith("Костёр заполнен");
                contextLabel.enabled = drag.Held || overSlot || resultFeedback;
                contextLabel.text = contextText.Trim().TrimEnd('.');
                // The label turns amber while a held item has any placement warning.
                contextLabel.color = drag.Held && burn.PlacementWarning(drag.Held).Length > 0 ? Amber : Ivory;
            }
            stateLabel.color = critical ? new Color(1f, 0.47f, 0.28f) : Ivory;
            SetIcon(stateIcon, CampIconKind.Flame, critical ? new Color(1f, 0.52f, 0.28f) : new Color(0.62f, 0.79f, 0.34f));
            // Heat at or below 15 gives the red-orange end and heat at or above 65 gives amber.
            // Heat 40 lands halfway between them.
            heatFill.color = Color.Lerp(new Color(1f, 0.41f, 0.23f), Amber, Mathf.InverseLerp(15f, 65f, fire.Heat));
            deliveryLabel.text = run.Outcome != NightOutcome.Playing ? (run.Outcome == NightOutcome.Won ? "Огонь сохранён" : "Ночь не пережита") : "Бумага через " + Mathf.CeilToInt(conveyor.SecondsToDelivery) + " с";
            var currentTool = axeLabel.text;
            // Matches the axe label both in its raw all-caps form and after this component's
            // colored rewrite, which contains ">Топор:".
            var toolOccupied = currentTool.StartsWith("ТОПОР:") || currentTool.Contains(">Топор:");
            // During critical heat or a wind warning or gust, the axe hint is suppressed entirely.
            var axeFocused = critical || nightEvents && (nightEvents.WarningActive || nightEvents.GustActive);
            var questTutorial = traveler && traveler.State == TravelerQuestState.Active;
            var eventTutorial = nightEvents && (nightEvents.Held || nightEvents.Feedback.Length > 0);
            if (nightEvents) foreach (var ember in nightEvents.embers) if (ember && ember.CanPick) eventTutorial = true;
            // The first-axe hint applies only in the first 10 s, before any successful hit, and
            // while no quest or ember tutorial is active.
            var firstAxeHint = run.Elapsed < 10f && tool && tool.SuccessfulHits == 0 && !questTutorial && !eventTutorial;
            if (tool && axeHintRoot)
                axeHintRoot.SetActive(run.Outcome == NightOutcome.Playing && !run.Training && !drag.Held && !axeFocused
                    && (tool.IsHeld || (!toolOccupied && !questTutorial) || firstAxeHint));
            // The colon must sit at index 1–9, so only a short prefix gets wrapped. The "<color"
            // check stops a label from being wrapped twice.
            var separator = currentTool.IndexOf(':');
            if (separator > 0 && separator < 10 && !currentTool.Contains("<color"))
            {
                var prefix = currentTool.Substring(0, separator);
                if (prefix == "ТОПОР") prefix = "Топор";
                else if (prefix == "ЗАМАХ") prefix = "Замах";
                axeLabel.text = "<color=#FFB65C><b>" + prefix + ":</b></color>" + currentTool.Substring(separator + 1);
            }
            // The loop length comes from slotStatus. slotIcons, slotPanels and legacySlotFeedback
            // are indexed without bounds checks, so they must be at least that long.
            for (var slot = 0; slot < slotStatus.Length; slot++)
            {
                FuelItem item = null;
                // The first active item with a matching SlotIndex fills the slot.
                foreach (var candidate in drag.Items) if (candidate && candidate.gameObject.activeSelf && candidate.SlotIndex == slot) { item = candidate; break; }
                var panelColor = new Color(0.45f, 0.47f, 0.4f, 0.55f);
                var hasTitle = slotTitles != null && slot < slotTitles.Length && slotTitles[slot];
                if (hasTitle)
                {
                    // An empty slot shows its 1-based number in the title, and the separate number
                    // field is blanked.
                    slotTitles[slot].text = item ? item.DisplayName : "Место " + (slot + 1);
                    if (slotNumbers != null && slot < slotNumbers.Length && slotNumbers[slot])
                        slotNumbers[slot].text = item ? (slot + 1).ToString() : "";
                }
                if (!item)
                {
                    slotStatus[slot].text = "свободно";
                    SetIcon(slotIcons[slot], CampIconKind.EmptySlot, Muted);
                }
                else
                {
                    var itemStatus = burn.SlotLabel(item);
                    var statusBreak = itemStatus.IndexOf('\n');
                    // With a title present, the burn label's first line is dropped, so "A\nB"
                    // shows as "B".
                    slotStatus[slot].text = hasTitle && statusBreak >= 0 ? itemStatus.Substring(statusBreak + 1) : itemStatus;
                    // Dry and wet logs get their own icons. Every other kind shows the paper icon.
                    SetIcon(slotIcons[slot], item.Kind == FuelKind.DryLog ? CampIconKind.Logs : item.Kind == FuelKind.WetLog ? CampIconKind.WetLogs : CampIconKind.Paper, Ivory);
                    switch (burn.StateOf(item))
                    {
                        case FuelBurnState.Drying: panelColor = new Color(0.42f, 0.64f, 0.62f, 0.85f); break;
                        case FuelBurnState.WaitingForHeat: panelColor = new Color(0.84f, 0.5f, 0.27f, 0.95f); break;
                        default: panelColor = new Color(0.64f, 0.56f, 0.4f, 0.75f); break;
                    }
                }
                // Font size is 19 only for an occupied slot without a title, and 20 otherwise.
                slotStatus[slot].fontSize = hasTitle || !item ? 20 : 19;
                slotStatus[slot].color = item ? Ivory : Secondary;
                var legacyColor = legacySlotFeedback[slot].color;
                // When the legacy feedback image's red and green both exceed 0.6, the border turns
                // bright amber, overriding the burn-state color.
                if (legacyColor.r > 0.6f && legacyColor.g > 0.6f) panelColor = new Color(1f, 0.74f, 0.38f, 1f);
                if (slotPanels[slot].borderTint != panelColor)
                {
                    slotPanels[slot].borderTint = panelColor;
                    slotPanels[slot].SetVerticesDirty();
                }
            }
            if (resultButtons != null && EventSystem.current)
            {
                for (var index = 0; index < resultButtons.Length; index++)
                {
                    var button = resultButtons[index];
                    var buttonActive = button && button.gameObject.activeInHierarchy;
                    var selected = EventSystem.current.currentSelectedGameObject;
                    // The selection is read again on each pass. Once the first active button has
                    // been selected, later buttons do not take it over.
                    if (buttonActive && (!selected || !selected.activeInHierarchy))
                        EventSystem.current.SetSelectedGameObject(button.gameObject);
                    if (focusOutlines != null && index < focusOutlines.Length && focusOutlines[index])
                        focusOutlines[index].enabled = buttonActive && EventSystem.current.currentSelectedGameObject == button.gameObject;
                }
            }
        }
    }
}
