/*
 * Tracks which of two nights is current and how far the player has unlocked, and keeps the unlock
 * in PlayerPrefs so it survives restarts. A non-training win of night 1 raises the unlock to 2.
 * After that, SelectNight (from the tab buttons, before a run starts) or StartNextNight (after
 * that win) changes CurrentNight, and ApplyNight switches the night-1 or night-2 quest components
 * and their cards. RefreshPresentation rewrites the labels every LateUpdate. While the camp menu's
 * home screen is showing, it also repositions the menu buttons to make room for the
 * night-selection row.
 */
using UnityEngine;
using UnityEngine.UI;
using ElraNix.Events;
using ElraNix.Tools;
using ElraNix.UI;

namespace ElraNix.Core
{
    /// <summary>Two-night route: the second night unlocks after the first is won,
    /// and each night switches on its own quests.
    /// </summary>
    [DefaultExecutionOrder(140)]
    public sealed class NightCampaign : MonoBehaviour
    {
        public const string UnlockedKey="ElraNix.UnlockedNight";
        public CampMenuController menu;
        public NightRunController run;
        public TreeChoppingQuest treeQuest;
        public TravelerQuest traveler;
        public SecondNightQuests secondQuests;
        public GameObject treeCard, selectionRow;
        public Button firstButton, secondButton;
        public Text nightLabel, victoryAction, victoryExplanation;
        public AxeProgression progression;
        public int CurrentNight { get; private set; }
        public int UnlockedNight { get; private set; }
        void Awake()
        {
            CurrentNight=1;
            // Missing keys read as 1, and stored values outside 1..2 are clamped so they can never
            // select a night with no quests: 0 becomes 1 and 5 becomes 2.
            UnlockedNight=Mathf.Clamp(PlayerPrefs.GetInt(UnlockedKey,1),1,2);
            firstButton.onClick.AddListener(()=>SelectNight(1));
            secondButton.onClick.AddListener(()=>SelectNight(2));
        }
        /// <summary>
        /// The subscription is paired with the removal in OnDisable, so a disabled campaign stops
        /// reacting to outcomes.
        /// </summary>
        void OnEnable() { run.OutcomeChanged+=OnOutcome; }
        void OnDisable() { run.OutcomeChanged-=OnOutcome; }
        void OnOutcome(NightOutcome outcome)
        {
            // Only a real win of night 1 unlocks night 2, so training runs never unlock it. The
            // UnlockedNight check keeps later wins from rewriting the preference, and Save writes
            // it out at once rather than waiting for the application to quit.
            if(outcome==NightOutcome.Won&&CurrentNight==1&&!run.Training&&UnlockedNight<2)
            {
                UnlockedNight=2;PlayerPrefs.SetInt(UnlockedKey,2);PlayerPrefs.Save();
            }
            // The labels are refreshed on every outcome change, including losses.
            RefreshPresentation();
        }
        public bool SelectNight(int number)
        {
            // Once a run exists, or if the number is outside 1..UnlockedNight, the call returns
            // false and leaves everything unchanged.
            if(menu.HasRun||number<1||number>UnlockedNight)return false;
            CurrentNight=number;
            ApplyNight(); RefreshPresentation(); return true;
        }
        public void StartNextNight()
        {
            if(CurrentNight!=1||run.Outcome!=NightOutcome.Won||UnlockedNight<2)return;
            // ApplyNight runs before StartOrResume, so the night-2 quests are enabled and reset
            // (through their OnEnable) before the run continues.
            CurrentNight=2;ApplyNight();menu.StartOrResume();RefreshPresentation();
        }
        public void ApplyNight()
        {
            // Any CurrentNight of 1 or less counts as the first night.
            bool first=CurrentNight<=1;
            treeQuest.enabled=first;
            treeCard.SetActive(first);
            // Disabling the traveler does not hide its visitor or card, so ResetQuest is called to
            // hide them and clear its state when leaving night 1.
            traveler.enabled=first;if(!first)traveler.ResetQuest();
            secondQuests.enabled=!first;
            // The second-night cards are switched from here, because SecondNightQuests does not
            // toggle them itself.
            secondQuests.dryCard.SetActive(!first);secondQuests.emberCard.SetActive(!first);
        }
        /// <summary>
        /// The y value is a distance down from the anchor. For example, 316 gives an anchored
        /// position of (48, -316).
        /// </summary>
        static void Place(Transform control,float y) { ((RectTransform)control).anchoredPosition=new Vector2(48,-y); }

        void Tab(Button button,bool selected)
        {
            // The selected tab gets a warm border and light text, and the other tab gets muted
            // colors. The border is only reassigned, and the mesh marked dirty, when its color
            // actually changes, which avoids rebuilding it every frame.
            CampPanelGraphic panel=button.GetComponent<CampPanelGraphic>();Color color=selected?new Color(.88f,.65f,.36f,.85f):new Color(.45f,.47f,.4f,.45f);
            if(panel.borderTint!=color){panel.borderTint=color;panel.SetVerticesDirty();}
            button.GetComponentInChildren<Text>(true).color=selected?new Color(.95f,.93f,.86f):new Color(.7f,.73f,.65f);
        }

        public void RefreshPresentation()
        {
            // Without a progression, the label falls back to level "I" and 3 hits, and the
            // singular word for hit is used only when HitsPerTree is exactly 1.
            nightLabel.text="Ночь "+CurrentNight+" · топор "+(progression?progression.RomanLevel:"I")+" · "+(progression?progression.HitsPerTree:3)+(progression&&progression.HitsPerTree==1?" удар":" удара");
            victoryAction.text=CurrentNight==1?"Следующая ночь":"Повторить ночь 2";
            victoryExplanation.text=CurrentNight==1?"Первая ночь позади. Впереди — новые задания.":"Обе ночи пройдены. Можно повторить вторую.";
            // The labels above always update, but the layout below only runs while the menu's home
            // screen is open and settings are closed.
            if(!menu.IsOpen||menu.SettingsOpen)return;
            // The selection row appears only before a run has started and after night 2 is
            // unlocked. When shown, it pushes everything down by 64: with the tutorial button
            // visible, the card grows from 704 to 768 and the primary button moves from 316 to
            // 380.
            bool showSelection=!menu.HasRun&&UnlockedNight>=2;
            selectionRow.SetActive(showSelection);
            float rowOffset=showSelection?64:0;
            bool tutorial=menu.tutorialButton.gameObject.activeSelf;
            ((RectTransform)menu.homeCard.transform).sizeDelta=new Vector2(560,(tutorial?704:624)+rowOffset);
            Place(menu.primaryButton.transform,316+rowOffset);Place(menu.settingsButton.transform,396+rowOffset);Place(menu.thirdButton.transform,476+rowOffset);Place(menu.tutorialButton.transform,556+rowOffset);
            Place(menu.homeCard.transform.Find("Hint"),(tutorial?648:568)+rowOffset);
            // While paused, only the subtitle changes. Before a run, the start label names the
            // selected night.
            if(menu.HasRun)menu.subtitle.text="Пауза · ночь "+CurrentNight;
            else if(showSelection){menu.primaryLabel.text=CurrentNight==1?"Начать первую ночь":"Начать вторую ночь";menu.description.text=CampMenuController.MainDescription;}
            Tab(firstButton,CurrentNight==1);Tab(secondButton,CurrentNight==2);
        }
        /// <summary>
        /// The layout is recomputed every frame, after scripts with a lower execution order such as
        /// the quest components.
        /// </summary>
        void LateUpdate(){RefreshPresentation();}
    }
}
