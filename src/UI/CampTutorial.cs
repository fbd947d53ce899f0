/*
 * Runs a guided sequence on the first night that moves forward on events from the axe, the trees
 * and the fuel conveyor. Step 0 is a paused welcome card; steps 1 to 3 wait for an axe grab, a
 * chopped tree and a dry log placed in the fire; step 4 shows a closing note until Next or Skip
 * calls Finish. While active it hides the listed HUD groups, puts the run in training mode,
 * refuses non-log fuel through the placement restriction and each frame draws a ring marker over
 * the current target. The menu starts it with BeginIfNeeded and stops it with Cancel.
 * CampWindowGhost fades a canvas group out and then destroys its own object.
 */
using ElraNix.Core;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElraNix.UI
{
    // Guided learning card for the first night: take the axe, chop a tree,
    // feed the fire with the log, then a closing note about rain.
    [DefaultExecutionOrder(180)]
    public sealed class CampTutorial : MonoBehaviour
    {
        /// <summary>
        /// Finish sets this to 1; the menu reads it to offer the replay row.
        /// </summary>
        public const string SeenKey = "ElraNix.TutorialDone";

        public CampMenuController menu;
        public FireController fire;
        public NightRunController run;
        public FuelDragController fuel;
        public MouseAxe axe;
        public ChoppableTree[] trees;

        public GameObject card;
        public Text title, body, stepLabel, nextLabel;
        public Button next, skip;
        public LineRenderer marker;
        public CanvasGroup[] quietHud;

        /// <summary>
        /// Sized to quietHud in Awake and filled in BeginIfNeeded, so Cancel can restore each
        /// group's alpha.
        /// </summary>
        float[] previousAlpha;
        /// <summary>
        /// Set by Replay and consumed by the next BeginIfNeeded, bypassing the seen flag once.
        /// </summary>
        bool force;

        public bool Active { get; private set; }

        public int Step { get; private set; }
        /// <summary>
        /// settleAt is when step 4 starts pausing the run after the log is fed; rejectionUntil is
        /// when a rejection message gives way to the step text, with 0 meaning none pending.
        /// </summary>
        float settleAt;
        float rejectionUntil;

        void Awake()
        {
            next.onClick.AddListener(Next);
            skip.onClick.AddListener(Finish);
            previousAlpha = new float[quietHud.Length];
        }

        void OnEnable()
        {
            // Handlers are attached only while enabled, so a disabled tutorial never advances
            // steps.
            fuel.PlacedInFire += OnFuel;
            axe.Grabbed += OnGrip;
            fuel.PlacementRestriction = RestrictPlacement;
            fuel.PlacementRejected += OnRejected;
            foreach (var tree in trees) tree.Chopped += OnChopped;
        }

        void OnDisable()
        {
            fuel.PlacedInFire -= OnFuel;
            axe.Grabbed -= OnGrip;
            // The restriction is cleared only if it is still this one, so a restriction set by
            // another component is left alone.
            if (fuel.PlacementRestriction == RestrictPlacement)
                fuel.PlacementRestriction = null;
            fuel.PlacementRejected -= OnRejected;
            foreach (var tree in trees) if (tree) tree.Chopped -= OnChopped;
            // Disabling also restores the HUD and hides the card and marker.
            Cancel();
        }

        public void Replay()
        {
            if (menu.campaign) menu.campaign.SelectNight(1);
            // The replay row is shown only before a run, so StartOrResume begins a run with night
            // 1 selected and calls BeginIfNeeded, which sees force set.
            force = true; menu.StartOrResume();
        }

        public void BeginIfNeeded()
        {
            if (!force && PlayerPrefs.GetInt(SeenKey, 0) == 1) return;
            force = false; Active = true; Step = 0;
            rejectionUntil = 0f;
            // Current HUD alphas are saved before the groups are hidden, so Cancel can put them
            // back.
            for (int i = 0; i < quietHud.Length; i++)
            {
                previousAlpha[i] = quietHud[i].alpha;
                quietHud[i].alpha = 0;
            }
            // The run stays paused on the welcome card until Next.
            run.SetTraining(true); run.SetPaused(true);
            card.SetActive(true);
            Refresh();
        }

        public void Cancel()
        {
            // The guard stops a Cancel before any BeginIfNeeded from writing the unfilled zero
            // alphas into the HUD.
            if (Active)
            {
                for (int i = 0; i < quietHud.Length; i++)
                    if (quietHud[i]) quietHud[i].alpha = previousAlpha[i];
                Active = false;
                run.SetTraining(false);
            }
            // Card and marker are hidden even when inactive.
            if (card) card.SetActive(false);
            if (marker) marker.gameObject.SetActive(false);
        }

        public void Finish()
        {
            if (!Active) return;
            // A held log or axe is released before Cancel; the seen flag is saved at once, then
            // the night resumes with a reset fire.
            fuel.CancelDrag(); axe.Release(); Cancel();
            PlayerPrefs.SetInt(SeenKey, 1); PlayerPrefs.Save();
            run.SetPaused(false); fire.ResetFire();
        }

        public void Next()
        {
            if (!Active) return;
            // Next acts only on steps 0 and 4; steps 1 to 3 move on through events.
            if (Step == 0) { Step = 1; run.SetPaused(false); Refresh(); return; }
            if (Step == 4) Finish();
        }

        void OnFuel(FuelItem item)
        {
            // Only a dry log advances to step 4; the run keeps going for 0.3 s of real time before
            // LateUpdate pauses it again.
            if (Active && Step == 3 && item.Kind == FuelKind.DryLog)
            { Step = 4; settleAt = Time.unscaledTime + 0.3f; Refresh(); }
        }

        string RestrictPlacement(FuelItem item)
        {
            // A message is returned only for a non-log item during an active step 3.
            if (!Active || Step != 3 || !item || item.Kind == FuelKind.DryLog) return "";
            return "Для этого шага нужно подсвеченное сухое полено";
        }

        void OnRejected(FuelItem item, string message)
        {
            if (!Active || Step != 3) return;
            // The card animates, shows the reason, and LateUpdate restores the step text after 4
            // s.
            CampWindowMotion.RefreshWindow(card);
            body.text = message + ". Этот предмет вернулся обратно — попробуй взять сухое полено на ленте.";
            rejectionUntil = Time.unscaledTime + 4f;
        }

        void OnGrip()
        {
            if (Active && Step == 1) { Step = 2; Refresh(); }
        }

        void OnChopped()
        {
            if (!Active || Step != 2) return;
            // The axe is released so the next drag picks up the log.
            Step = 3; axe.Release(); Refresh();
        }

        void PositionCard()
        {
            // While the tree is chopped the card sits at the bottom edge;
            // otherwise it hangs from the top.
            var rt = (RectTransform)card.transform;
            bool targetNow = Step == 2;
            // Pivot and anchors move together, to bottom center on step 2 and top center
            // otherwise, so the offsets are 48 up from the bottom or 224 down from the top.
            rt.pivot = rt.anchorMin = rt.anchorMax = new Vector2(0.5f, targetNow ? 0 : 1);
            rt.anchoredPosition = targetNow ? new Vector2(0f, 48f) : new Vector2(0f, -224f);
        }

        void Refresh()
        {
            RefreshView(true);
        }

        void RefreshView(bool notify)
        {
            // Only step changes animate the card; restoring text after a rejection passes false
            // and updates silently.
            if (notify) CampWindowMotion.RefreshWindow(card);
            PositionCard();
            stepLabel.text = Step == 0 ? "Знакомство с лагерем" : Step == 4 ? "Можно начинать" : "Шаг " + Step + " / 3 · время не идёт";
            next.gameObject.SetActive(Step == 0 || Step == 4);
            nextLabel.text = Step == 0 ? "Показать как" : "Начать ночь";
            if (Step == 0) { title.text = "Не дай костру погаснуть"; body.text = "Продержись 3 минуты до рассвета. Если жар упадёт до нуля — ночь проиграна. Сначала попробуем управление без спешки."; }
            if (Step == 1) { title.text = "Возьми топор"; body.text = "Поленья добывают рубкой. Зажми ЛКМ на светлом конце рукояти топора и держи кнопку."; }
            if (Step == 2) { title.text = "Сруби дерево"; body.text = "Отведи топор и резко проведи лезвием через ствол. После 3 сильных ударов дерево даст сухое полено на ленте."; }
            if (Step == 3) { title.text = "Подбрось добытое полено"; body.text = "Зажми ЛКМ на подсвеченном сухом полене. Перетащи его с конвейера в круг костра и отпусти."; }
            if (Step == 4) { title.text = "Дождь намочит дрова"; body.text = "Мокрое полено можно высушить под навесом за 5 секунд. Или бросить в костёр: оно отнимет жар, зато горит дольше. Бумага спасает слабый огонь."; }
            // Next is selected when shown; otherwise the selection is cleared.
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(next.gameObject.activeSelf ? next.gameObject : null);
        }

        void LateUpdate()
        {
            if (!Active) { marker.gameObject.SetActive(false); return; }
            // The open menu hides the marker; the run stays paused beneath it.
            if (menu.IsOpen) { marker.gameObject.SetActive(false); return; }
            // Once the 4 s rejection note expires, the step text comes back without animating.
            if (Step == 3 && rejectionUntil > 0f && Time.unscaledTime >= rejectionUntil) { rejectionUntil = 0f; RefreshView(false); }
            // Keep the card button selected while it is the way forward.
            if ((Step == 0 || Step == 4) && EventSystem.current)
            {
                var selected = EventSystem.current.currentSelectedGameObject;
                // Next is reselected whenever the selection is lost or hidden, keeping keyboard
                // confirmation working.
                if (!selected || !selected.activeInHierarchy) EventSystem.current.SetSelectedGameObject(next.gameObject);
            }
            // Ring radii: 0.27 at the axe grip, 0.65 over the tree or a free log, 1.6 over the
            // fire while a log is held.
            Vector3 center = Vector3.zero; float radius = .65f;
            bool show = Step >= 1 && Step <= 3;
            if (Step == 3)
            {
                // A held log points at the fire; otherwise at the first free dry log.
                if (fuel.Held) { center = fire.transform.position + Vector3.up * .15f; radius = 1.6f; }
                else
                {
                    FuelItem log = null;
                    foreach (var item in fuel.Items)
                        if (item.gameObject.activeSelf && item.Kind == FuelKind.DryLog && item.SlotIndex < 0) { log = item; break; }
                    if (log) center = log.transform.position + Vector3.up * .05f;
                    else show = false;
                }
            }
            if (Step == 1) { center = axe.GripPoint; radius = .27f; }
            // Only the first tree in the array is marked.
            if (Step == 2) { center = trees[0].transform.position + Vector3.up * .1f; radius = .65f; }
            marker.gameObject.SetActive(show);
            if (show)
            {
                // i runs 0 to 48, giving 49 points with the last equal to the first, so the ring
                // closes; the marker needs at least 49 positions. It lies flat in the XZ plane.
                for (int i = 0; i <= 48; i++)
                {
                    float angle = i * Mathf.PI * 2f / 48f;
                    marker.SetPosition(i, center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius));
                }
            }
            // The welcome card keeps the night paused, and so does the closing
            // note once the fed log has settled.
            if (Step == 0 || (Step == 4 && Time.unscaledTime >= settleAt)) run.SetPaused(true);
        }
    }

    // Fades a CanvasGroup out along a smoothstep curve, then destroys its own object.
    public sealed class CampWindowGhost : MonoBehaviour
    {
        /// <summary>
        /// start is the alpha at Begin; the fade runs toward zero from it over at least 0.01 s of
        /// unscaled time.
        /// </summary>
        CanvasGroup group; float began, duration, start;
        public void Begin(CanvasGroup fade, float seconds) { group = fade; start = fade.alpha; began = Time.unscaledTime; duration = Mathf.Max(.01f, seconds); }
        void Update()
        {
            if (!group) return;
            float p = Mathf.Clamp01((Time.unscaledTime - began) / duration);
            // Smoothstep easing: at p = 0.5 the alpha is half of start, and at p = 1 it reaches 0
            // and the object is destroyed.
            group.alpha = start * (1f - p * p * (3f - 2f * p));
            if (p >= 1f) Destroy(gameObject);
        }
    }
}
