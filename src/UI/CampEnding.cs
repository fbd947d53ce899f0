/*
 * Plays a closing sequence when a night is won on campaign night 2 outside training. The camera
 * glides toward a point above the fireplace and narrows its view, the weather calms and music
 * ducking falls, and then a caption and the replay and menu buttons appear. The component listens
 * to the run's outcome event while enabled. Begin snapshots the camera and Cancel restores that
 * snapshot, so a cancel that follows a begin puts the camera back where it was. Advance runs each
 * frame on unscaled time and is public, so it can also be stepped by hand.
 */
using ElraNix.Core;
using ElraNix.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElraNix.UI
{
    /// <summary>
    /// An execution order of 200 runs this Update after components with lower order values in the
    /// same frame.
    /// </summary>
    [DefaultExecutionOrder(200)]
    public sealed class CampEnding : MonoBehaviour
    {
        public NightCampaign campaign;
        public CampMenuController menu;
        public NightRunController run;
        public CampWeatherPresentation weather;
        public Camera viewCamera;
        public Transform fireplace;
        public GameObject caption;
        public GameObject actions;
        public Button replayButton;
        public Button menuButton;
        /// <summary>
        /// All three times are seconds of unscaled time counted from Begin.
        /// </summary>
        public float cameraSeconds = 7f;
        public float captionAt = 3.5f;
        public float actionsAt = 6.5f;

        public bool Active { get; private set; }
        public bool Ready { get; private set; }
        /// <summary>
        /// Cancel resets this to 1. During the ending it moves from the music's ducking at Begin to
        /// 0.2 over 2.5 seconds.
        /// </summary>
        public float MusicDucking { get; private set; } = 1f;

        private Vector3 originalPosition;
        private Vector3 finalPosition;
        private Quaternion originalRotation;
        private float originalFov;
        private float originalSize;
        private float elapsed;
        private float startMusicDucking;

        private void Awake()
        {
            // Begin takes these values again, and Cancel restores only after an active Begin, so
            // the Begin snapshot is the one that gets restored.
            originalPosition = viewCamera.transform.position;
            originalRotation = viewCamera.transform.rotation;
            originalFov = viewCamera.fieldOfView;
            originalSize = viewCamera.orthographicSize;
            replayButton.onClick.AddListener(menu.StartOrResume);
            menuButton.onClick.AddListener(menu.ShowMain);
        }

        private void OnEnable()
        {
            run.OutcomeChanged += OnOutcome;
        }

        private void OnDisable()
        {
            run.OutcomeChanged -= OnOutcome;
            // Disabling mid-sequence restores the camera and hides the caption and actions.
            Cancel();
        }

        private void OnOutcome(NightOutcome outcome)
        {
            // Playing or Lost cancels the sequence. Any other outcome, or a win on another night
            // or in training, leaves the current state as it is.
            if (outcome == NightOutcome.Won && campaign.CurrentNight == 2 && !run.Training)
                Begin();
            else if (outcome == NightOutcome.Playing || outcome == NightOutcome.Lost)
                Cancel();
        }

        private void Begin()
        {
            // Without this guard, a second win event would re-snapshot the mid-glide camera as the
            // "original" position.
            if (Active) return;
            Active = true; Ready = false; elapsed = 0f;
            startMusicDucking = menu.music.Ducking;
            MusicDucking = startMusicDucking;
            originalPosition = viewCamera.transform.position;
            originalRotation = viewCamera.transform.rotation;
            originalFov = viewCamera.fieldOfView;
            originalSize = viewCamera.orthographicSize;
            var target = fireplace.position + Vector3.up * 0.8f;
            var distance = Vector3.Distance(originalPosition, target);
            // The camera moves back along its current forward from the target. If it already faces
            // the target from 10 units away, it ends 8.6 units short of it, which is 14% closer.
            // Rotation is kept as it is.
            finalPosition = target - viewCamera.transform.forward * distance * 0.86f;
            // The HUD is hidden here. Cancel re-shows it only under the conditions at its end.
            menu.gameHud.SetActive(false);
            caption.SetActive(false);
            actions.SetActive(false);
            // Clearing the selection stops a button from holding keyboard focus before the actions
            // appear.
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Smoothstep: 0, 0.5 and 1 map to themselves, and 0.25 maps to 0.15625.
        /// </summary>
        private static float Ease(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        private void Update()
        {
            // Unscaled time keeps the sequence moving when timeScale is 0.
            Advance(Time.unscaledDeltaTime);
        }

        public void Advance(float seconds)
        {
            // Zero, negative, NaN and infinite steps are ignored, so elapsed only grows by finite
            // amounts.
            if (!Active || seconds <= 0f || float.IsNaN(seconds) || float.IsInfinity(seconds)) return;
            elapsed += seconds;
            // The 0.1 floor avoids dividing by zero. With cameraSeconds 7, elapsed 3.5 gives
            // Ease(0.5) = 0.5, the midpoint of the glide.
            var progress = Ease(elapsed / Mathf.Max(0.1f, cameraSeconds));
            viewCamera.transform.SetPositionAndRotation(Vector3.Lerp(originalPosition, finalPosition, progress), originalRotation);
            // Orthographic size shrinks to 78% and field of view to 93% as progress reaches 1.
            if (viewCamera.orthographic) viewCamera.orthographicSize = Mathf.Lerp(originalSize, originalSize * 0.78f, progress);
            else viewCamera.fieldOfView = Mathf.Lerp(originalFov, originalFov * 0.93f, progress);
            // The weather calm multiplier and the music ducking both finish their change 2.5 s in,
            // well before the glide ends.
            weather.CalmMultiplier = 1f - Ease(elapsed / 2.5f);
            MusicDucking = Mathf.Lerp(startMusicDucking, 0.2f, Ease(elapsed / 2.5f));
            if (elapsed >= captionAt && !caption.activeSelf) caption.SetActive(true);
            // The Ready latch sets the selection once, not every frame after actionsAt.
            if (elapsed >= actionsAt && !Ready)
            {
                Ready = true;
                actions.SetActive(true);
                if (EventSystem.current) EventSystem.current.SetSelectedGameObject(replayButton.gameObject);
            }
        }

        public void Cancel()
        {
            var wasActive = Active;
            // Flags and ducking are reset on every call. The camera is restored only when a
            // sequence was running.
            Active = Ready = false; elapsed = 0f; MusicDucking = 1f;
            if (wasActive && viewCamera)
            {
                viewCamera.transform.SetPositionAndRotation(originalPosition, originalRotation);
                viewCamera.fieldOfView = originalFov;
                viewCamera.orthographicSize = originalSize;
            }
            // Unity-object null checks let this run even when references are unassigned or already
            // destroyed.
            if (weather) weather.CalmMultiplier = 1f;
            if (caption) caption.SetActive(false);
            if (actions) actions.SetActive(false);
            // The HUD returns only after an active sequence, with the run back in Playing and the
            // menu closed.
            if (wasActive && run && run.Outcome == NightOutcome.Playing && menu && !menu.IsOpen) menu.gameHud.SetActive(true);
        }
    }
}
