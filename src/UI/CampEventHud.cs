/*
 * Each LateUpdate picks one notice for the event card by fixed priority: gust warning, active
 * gust, rain warning, active rain, axe upgrade, event feedback text, then the ember nearest to
 * expiring. Each branch sets a signature, a title, a hint, an icon kind and a tint. When the
 * signature changes while the card is already visible, CampWindowMotion.RefreshWindow is called on
 * the card. The card hides when no branch yields text, and also when the run is not Playing, which
 * clears the remembered signature. The icon and panel are marked dirty only when their kind or
 * border tint actually changes.
 */
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace ElraNix.UI
{
    [DefaultExecutionOrder(120)]
    public sealed class CampEventHud : MonoBehaviour
    {
        private static readonly Color Amber = new Color(1f, 0.69f, 0.33f, 1f);
        public CampNightEvents events;
        public CampRain rain;
        public AxeProgression progression;
        public GameObject card;
        public Text title, detail;
        public CampIconGraphic icon;
        public CampPanelGraphic panel;
        /// <summary>
        /// Empty means no notice was shown last frame.
        /// </summary>
        private string previousNotice = "";
        private void LateUpdate()
        {
            if (events.run.Outcome != NightOutcome.Playing)
            {
                // Clearing the signature makes the first notice after the run resumes count as a
                // change.
                previousNotice = "";
                card.SetActive(false);
                return;
            }
            var signature = "";
            var noticeText = "";
            var hintText = "";
            var kind = CampIconKind.Flame;
            var color = Amber;
            if (events.WarningActive)
            {
                signature = "warning";
                // Countdowns round up, so 2.1 seconds left shows as 3.
                noticeText = "Порыв ветра через " + Mathf.CeilToInt(events.SecondsToGust) + " с";
                hintText = "Приготовь топливо — ветер отнимет жар";
                kind = CampIconKind.Warning;
            }
            else if (events.GustActive)
            {
                signature = "gust";
                noticeText = "Порыв ветра";
                hintText = "Подбрось топливо, если огонь ослаб";
                kind = CampIconKind.Warning;
                color = new Color(1f, 0.55f, 0.3f);
            }
            else if (rain && rain.WarningActive)
            {
                signature = "rain-warning";
                noticeText = "Дождь через " + Mathf.CeilToInt(rain.SecondsToRain) + " с";
                hintText = "Открытые дрова намокнут. Навес защитит запас";
                kind = CampIconKind.WetLogs;
            }
            else if (rain && rain.Active)
            {
                signature = "rain";
                noticeText = "Короткий дождь · " + Mathf.CeilToInt(rain.Remaining) + " с";
                hintText = "Под навесом — сушка 5 с. Можно сразу в костёр";
                kind = CampIconKind.WetLogs;
                color = new Color(0.51f, 0.75f, 0.82f);
            }
            else if (progression && progression.NoticeActive)
            {
                // Putting the level into the signature makes each new upgrade count as a new
                // notice, even if the notice never went inactive in between.
                signature = "axe-upgrade:" + progression.Level;
                noticeText = "Топор улучшен · уровень " + progression.RomanLevel;
                hintText = "Дерево срубается за " + progression.HitDescription;
                kind = CampIconKind.Axe;
            }
            else if (events.Feedback.Length > 0)
            {
                // Putting the text into the signature means a different feedback message counts as
                // a new notice.
                signature = "feedback:" + events.Feedback;
                noticeText = events.Feedback;
                hintText = "Угольки не занимают места в костре";
            }
            else
            {
                // The held ember is the starting candidate even when it cannot be picked. Any
                // pickable ember with strictly less time left replaces it, and on a tie the
                // earlier one stays.
                var ember = events.Held;
                foreach (var item in events.embers)
                    if (item && item.CanPick && (!ember || item.Remaining < ember.Remaining)) ember = item;
                if (ember)
                {
                    signature = "ember";
                    noticeText = "Тлеющий уголёк · " + Mathf.CeilToInt(ember.Remaining) + " с";
                    // The hint changes depending on whether an ember is currently held.
                    hintText = events.Held ? "Отпусти в круге костра: +8 жара" : "Зажми ЛКМ и верни в костёр: +8 жара";
                }
            }
            var visible = noticeText.Length > 0;
            // Because activeInHierarchy is checked before SetActive, a card appearing from hidden
            // does not trigger RefreshWindow. Only a switch between notices on a visible card
            // does.
            if (visible && card.activeInHierarchy && signature != previousNotice)
                CampWindowMotion.RefreshWindow(card);
            previousNotice = signature;
            card.SetActive(visible);
            if (!visible) return;
            title.text = noticeText;
            detail.text = hintText;
            icon.color = color;
            if (icon.kind != kind)
            {
                icon.kind = kind;
                icon.SetVerticesDirty();
            }
            // The border uses the notice tint at alpha 0.65. Comparing first avoids rebuilding
            // vertices every frame.
            var borderColor = new Color(color.r, color.g, color.b, 0.65f);
            if (panel.borderTint != borderColor)
            {
                panel.borderTint = borderColor;
                panel.SetVerticesDirty();
            }
        }
    }
}
