/*
 * Drives the camp's overlay menu. It switches between the home card, the settings card and the
 * in-game HUD, and pauses or resumes the night run as it does. Buttons and the Escape key lead to
 * a few entry points. ShowMain resets the fire and clears the run state, StartOrResume hides the
 * overlay and either begins a new run or unpauses the current one, and OpenHome relabels the home
 * card by whether a run has started. Volume and fullscreen preferences are read from PlayerPrefs
 * in Awake and applied to the music and weather components. They are written back on every change
 * and saved on Back, quit, application pause and disable. The shared hasRun flag decides the
 * labels, what Escape does and whether the third button returns to the menu or quits.
 */
using System.Collections;
using ElraNix.Audio;
using ElraNix.Core;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ElraNix.UI
{
    // Main and pause menu of the camp: home card, settings card and stored
    // volume and fullscreen preferences.
    [DefaultExecutionOrder(-150)]
    public sealed class CampMenuController : MonoBehaviour
    {
        /// <summary>
        /// Shown as the home card description only before a run has started; OpenHome swaps in a
        /// pause text once hasRun is true.
        /// </summary>
        public const string MainDescription = "Среди холода и темноты у тебя есть огонь.\nНе дай ему погаснуть.";

        /// <summary>
        /// PlayerPrefs keys: music and effects are stored as floats in 0..1, fullscreen as an int
        /// that is 1 for on and 0 for off.
        /// </summary>
        public const string MusicKey = "ElraNix.MusicVolume"; public const string EffectsKey = "ElraNix.EffectsVolume"; public const string FullscreenKey = "ElraNix.Fullscreen";

        public CampTutorial tutorial;
        public NightCampaign campaign;
        public CampEnding ending;
        // Optional row "Повторить обучение" on the home card.
        public Button tutorialButton;
        public FireController fire; public NightRunController run; public MouseAxe axe; public CampNightEvents events;
        public BackgroundMusic music; public CampWeatherPresentation weather;
        public GameObject gameHud; public GameObject overlay; public GameObject homeCard; public GameObject settingsCard;
        public Button primaryButton; public Button settingsButton; public Button thirdButton; public Button backButton; public Button pauseButton;
        public Text primaryLabel; public Text thirdLabel; public Text subtitle; public Text description;
        public Text musicValue; public Text effectsValue; public Slider musicSlider; public Slider effectsSlider; public Toggle fullscreenToggle;
        public Selectable[] focusTargets; public Outline[] focusOutlines;

        /// <summary>
        /// hasRun is set by StartOrResume when it begins a run and cleared by ShowMain; opening
        /// holds the running fade so it can be stopped before another one starts.
        /// </summary>
        InputAction escapeAction; bool hasRun; Coroutine opening;

        /// <summary>
        /// HandleEscape chooses its branch from these two active-state checks, settings first.
        /// </summary>
        public bool IsOpen => overlay.activeSelf; public bool SettingsOpen => settingsCard.activeSelf; public bool HasRun => hasRun;

        void Awake()
        {
            // The action is built in code rather than taken from an input asset, so this component
            // enables, disables and disposes it itself.
            escapeAction = new InputAction("Camp menu", InputActionType.Button, binding: "<Keyboard>/escape");
            escapeAction.performed += context => HandleEscape();
            primaryButton.onClick.AddListener(StartOrResume); settingsButton.onClick.AddListener(OpenSettings);
            thirdButton.onClick.AddListener(ThirdAction); backButton.onClick.AddListener(Back); pauseButton.onClick.AddListener(Pause);
            musicSlider.onValueChanged.AddListener(ChangeMusic); effectsSlider.onValueChanged.AddListener(ChangeEffects);
            fullscreenToggle.onValueChanged.AddListener(ChangeFullscreen);
            // The replay row is optional; when assigned it calls tutorial.Replay, which restarts
            // on night 1 through StartOrResume with the tutorial forced.
            if (tutorialButton) tutorialButton.onClick.AddListener(() => tutorial.Replay());
            // Loading in Awake sets the sliders, labels and volumes before Start shows the menu
            // for the first time.
            LoadPreferences();
        }

        /// <summary>
        /// Awake runs before OnEnable on the first activation, so the action already exists; the
        /// null checks cover calls when Awake has not run.
        /// </summary>
        void OnEnable() => escapeAction?.Enable();
        void OnDestroy() => escapeAction?.Dispose();

        void Start()
        {
            // Every session opens on a fresh main menu with a fade.
            ShowMain(); FadeIn();
        }

        void FadeIn()
        {
            // When the overlay carries CampWindowMotion, no fade is started here and its alpha is
            // left as it is.
            if (overlay.GetComponent<CampWindowMotion>()) return;
            // Stopping a running fade first keeps two coroutines from writing the same alpha.
            if (opening != null) StopCoroutine(opening);
            opening = StartCoroutine(FadeOverlay());
        }

        IEnumerator FadeOverlay()
        {
            var group = overlay.GetComponent<CanvasGroup>();
            if (!group) group = overlay.AddComponent<CanvasGroup>();
            float elapsed = 0f;
            group.alpha = 0f;
            // The fade lasts 0.12 s of unscaled time, so Time.timeScale does not affect it; for
            // example, after 0.06 s the alpha is SmoothStep(0, 1, 0.5) = 0.5.
            while (elapsed < 0.12f)
            {
                elapsed += Time.unscaledDeltaTime;
                group.alpha = Mathf.SmoothStep(0f, 1f, elapsed / 0.12f);
                yield return null;
            }
            group.alpha = 1f;
            opening = null;
        }

        public void LoadPreferences()
        {
            // Defaults are 60% music and full effects; Clamp01 pulls stored values outside 0..1
            // back into range.
            float music = Mathf.Clamp01(PlayerPrefs.GetFloat(MusicKey, 0.6f));
            float effects = Mathf.Clamp01(PlayerPrefs.GetFloat(EffectsKey, 1f));
            // With no stored value, the current screen mode is taken as the preference.
            bool fullscreen = PlayerPrefs.GetInt(FullscreenKey, Screen.fullScreen ? 1 : 0) == 1;
            this.music.SetVolume(music); weather.effectsVolume = effects;
            // The WithoutNotify setters keep the change handlers from firing, so loading does not
            // write the same values straight back.
            musicSlider.SetValueWithoutNotify(music); effectsSlider.SetValueWithoutNotify(effects); fullscreenToggle.SetIsOnWithoutNotify(fullscreen);
            UpdateValues();
            // At load the stored fullscreen mode is applied only in player builds that are not
            // WebGL.
            if (!Application.isEditor && Application.platform != RuntimePlatform.WebGLPlayer) Screen.fullScreen = fullscreen;
        }

        public void ChangeMusic(float value)
        {
            value = Mathf.Clamp01(value);
            // The value is applied and stored, but it reaches disk only on one of the later
            // PlayerPrefs.Save calls.
            music.SetVolume(value); PlayerPrefs.SetFloat(MusicKey, value); UpdateValues();
        }

        public void ChangeEffects(float value)
        {
            value = Mathf.Clamp01(value);
            weather.effectsVolume = value; PlayerPrefs.SetFloat(EffectsKey, value); UpdateValues();
        }

        public void ChangeFullscreen(bool value)
        {
            PlayerPrefs.SetInt(FullscreenKey, value ? 1 : 0);
            // In the editor only the preference is stored; the screen mode is left unchanged.
            if (!Application.isEditor) Screen.fullScreen = value;
        }

        void UpdateValues()
        {
            // The label reads the volume back from the music component, so 0.6 shows as "60%".
            musicValue.text = Mathf.RoundToInt(music.Volume * 100f) + "%";
            effectsValue.text = Mathf.RoundToInt(weather.effectsVolume * 100f) + "%";
        }

        void CancelInput()
        {
            // Drops a held axe, cancels any event drag and pauses the run, so no input carries
            // over into the menu.
            axe.Release(); events.CancelDrag(); run.SetPaused(true);
        }
        void OpenHome()
        {
            // Read before the overlay is activated, so the fade plays only when the menu was
            // hidden.
            bool wasClosed = !overlay.activeSelf;
            CancelInput(); overlay.SetActive(true); homeCard.SetActive(true); settingsCard.SetActive(false); gameHud.SetActive(false);
            primaryLabel.text = hasRun ? "Продолжить" : "Играть";
            thirdLabel.text = hasRun ? "В главное меню" : "Выход";
            subtitle.text = hasRun ? "Пауза · костёр подождёт" : "Сохрани огонь до рассвета";
            description.text = hasRun ? "Ночь на паузе.\nПродолжи, когда будешь готов." : MainDescription;
            // Before a run the third button quits, so it is hidden on WebGL; during a run it
            // returns to the main menu and is always shown.
            thirdButton.gameObject.SetActive(hasRun || Application.platform != RuntimePlatform.WebGLPlayer);
            // Once the tutorial has been seen, the row "Повторить обучение"
            // gets its own line on the larger card.
            bool canReplay = !hasRun && PlayerPrefs.GetInt(CampTutorial.SeenKey, 0) == 1;
            // With the replay row the card is 704 tall instead of 624, and the Hint below is moved
            // 80 units lower (-648 instead of -568) to match.
            if (tutorialButton) tutorialButton.gameObject.SetActive(canReplay);
            ((RectTransform)homeCard.transform).sizeDelta = new Vector2(560f, canReplay ? 704f : 624f);
            var hint = homeCard.transform.Find("Hint") as RectTransform;
            if (hint) hint.anchoredPosition = new Vector2(48f, canReplay ? -648f : -568f);
            // Focus goes to the primary button so keyboard navigation starts there.
            Focus(primaryButton); if (campaign) campaign.RefreshPresentation();
            if (wasClosed) FadeIn();
        }

        public void ShowMain()
        {
            // Ending, tutorial and campaign are optional; the tutorial is cancelled first so it
            // restores the HUD alphas it lowered before the HUD is hidden.
            if (ending) ending.Cancel();
            if (tutorial) tutorial.Cancel();
            if (campaign) campaign.ApplyNight();
            // hasRun is cleared before OpenHome so the card shows the start labels rather than the
            // pause labels.
            CancelInput(); hasRun = false; fire.ResetFire(); run.SetPaused(true); OpenHome();
        }

        public void StartOrResume()
        {
            if (ending) ending.Cancel();
            // A fade in progress is stopped and the alpha pinned at 1, so a later opening without
            // a fade, such as OpenSettings, is fully visible.
            if (opening != null) { StopCoroutine(opening); opening = null; }
            var group = overlay.GetComponent<CanvasGroup>();
            if (group && !overlay.GetComponent<CampWindowMotion>()) group.alpha = 1f;
            // A new run begins when none has started or the last one has ended; for example, after
            // a lost night the primary button starts over with a reset fire.
            bool begin = !hasRun || run.Outcome != NightOutcome.Playing;
            if (begin) { run.SetPaused(false); fire.ResetFire(); hasRun = true; }
            else run.SetPaused(false);
            settingsCard.SetActive(false); overlay.SetActive(false); gameHud.SetActive(true);
            // Clears the UI selection so no menu button stays selected during play.
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(null);
            // Guided learning starts only with a new run of the first night.
            if (begin && tutorial && (!campaign || campaign.CurrentNight == 1)) tutorial.BeginIfNeeded();
        }

        /// <summary>
        /// When the night has ended, Pause falls back to the main menu; otherwise it opens the
        /// pause card only if a run exists.
        /// </summary>
        public void Pause() { if (run.Outcome != NightOutcome.Playing) { ShowMain(); return; } if (hasRun) OpenHome(); }
        public void OpenSettings() { CancelInput(); overlay.SetActive(true); homeCard.SetActive(false); settingsCard.SetActive(true); gameHud.SetActive(false); Focus(musicSlider); }
        /// <summary>
        /// Flushes the preferences changed on the settings card.
        /// </summary>
        public void Back() { PlayerPrefs.Save(); OpenHome(); }
        /// <summary>
        /// During a run the third button leads back to the main menu; before one, it quits.
        /// </summary>
        void ThirdAction() { if (hasRun) ShowMain(); else Quit(); }
        public void Quit() { PlayerPrefs.Save(); Application.Quit(); }

        void HandleEscape()
        {
            // Escape priority: leave settings, then resume from an open menu if a run exists, then
            // pause a running night or return to main after it ended.
            if (SettingsOpen) { Back(); return; }
            if (IsOpen) { if (hasRun) StartOrResume(); return; }
            if (run.Outcome == NightOutcome.Playing) Pause(); else ShowMain();
        }

        static void Focus(Selectable selectable)
        {
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(selectable.gameObject);
        }

        void LateUpdate()
        {
            // Shift the home card to the left on wide screens, keeping a 60 px
            // margin and never moving it more than 432 px.
            var rt = (RectTransform)homeCard.transform; float width = ((RectTransform)overlay.transform).rect.width;
            // The offset is half the spare width minus 60, capped at 432. Width 1920 with a 560
            // card gives 620, capped to 432; width 1280 gives 300; at 680 or less it is 0.
            rt.anchoredPosition = new Vector2(-Mathf.Min(432f, Mathf.Max(0f, (width - rt.rect.width) * .5f - 60f)), 0f);
            if (!EventSystem.current) return;
            // Outlines pair with targets by index; each is lit only while its target is active and
            // selected, and targets without a matching outline are skipped.
            for (int i = 0; i < focusTargets.Length; i++)
                if (focusTargets[i] && i < focusOutlines.Length && focusOutlines[i])
                    focusOutlines[i].enabled = focusTargets[i].gameObject.activeInHierarchy && EventSystem.current.currentSelectedGameObject == focusTargets[i].gameObject;
        }

        void OnApplicationPause(bool paused) { if (paused) PlayerPrefs.Save(); }
        void OnApplicationQuit() => PlayerPrefs.Save();
        /// <summary>
        /// Disabling the menu saves preferences and, while playing, unpauses the run so it is not
        /// left paused by this component.
        /// </summary>
        void OnDisable() { escapeAction?.Disable(); PlayerPrefs.Save(); if (Application.isPlaying && run) run.SetPaused(false); }
    }
}
