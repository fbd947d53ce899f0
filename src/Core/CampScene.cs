/*
 * Builds the whole playable camp from code once the game starts. A static entry point runs after
 * the first scene loads. It creates the world objects, lights, sound sources and UI under one
 * deactivated root, then hands each component the references it needs before switching the root
 * on. Small helpers make coloured primitives, lights, particle systems, audio sources and anchored
 * UI pieces, and the shared static font has to be loaded before any text helper runs. Several
 * Text, Image and Button objects are handed to more than one component, so those components hold
 * the same UI element.
 */
using ElraNix.Audio;
using ElraNix.Events;
using ElraNix.Fire;
using ElraNix.Fuel;
using ElraNix.Tools;
using ElraNix.UI;
using ElraNix.Visuals;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace ElraNix.Core
{
    /// <summary>
    /// The project's start. Engine scenes are not written, so this builds the whole camp in code under
    /// one inactive root, sets every reference the components read and then activates the root, so
    /// that Awake and OnEnable run in execution order with everything in place.
    /// World layout (y up, the camera looks from −z): the fire at the origin, the belt in front of it
    /// (z −5…−2.8), the axe on its rack to the right (y 1 is its swing plane), five trees behind, the
    /// shelter on the left and the traveler's basket on the right.
    /// </summary>
    public static class CampScene
    {
        /// <summary>
        /// Shorthand anchor and pivot points in normalised UI space, where (0,0) is bottom-left and
        /// (1,1) top-right; for example TL is the top-left corner and BC the middle of the bottom
        /// edge.
        /// </summary>
        static readonly Vector2 TL = new Vector2(0, 1), TC = new Vector2(.5f, 1), TR = Vector2.one, MC = new Vector2(.5f, .5f), ML = new Vector2(0, .5f), MR = new Vector2(1, .5f), BC = new Vector2(.5f, 0);
        /// <summary>
        /// Shared palette for UI text, panels and scenery; Track is the only colour with alpha
        /// below 1 and serves as the dark background of bars, checkboxes and slot lights.
        /// </summary>
        static readonly Color Ivory = new Color(.95f, .93f, .86f), Muted = new Color(.7f, .73f, .65f), Amber = new Color(1f, .69f, .33f), Ink = new Color(.1f, .09f, .08f),
            Track = new Color(.12f, .13f, .12f, .9f), Bark = new Color(.33f, .22f, .14f), Needles = new Color(.13f, .27f, .18f), Stone = new Color(.38f, .37f, .35f);
        /// <summary>
        /// Set once at the start of Build and read by every Label call, so it must be assigned
        /// before the first text element is created.
        /// </summary>
        static Font font;

        /// <summary>
        /// Unity calls this automatically once at startup, after the first scene has loaded, so no
        /// scene object or manual call is needed to start the game.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void Build()
        {
            // Everything created below is parented under this inactive root, so no component added
            // later runs Awake or OnEnable until the final SetActive(true).
            var root = new GameObject("Camp"); root.SetActive(false); var r = root.transform;
            // Loaded here rather than on first use because Label reads the static field directly
            // and would otherwise assign a null font.
            font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");

            // Camera, moon, input.
            var cam = Node("Main Camera", r, P(0, 11, -12.5f)).AddComponent<Camera>();
            // The MainCamera tag lets Camera.main find this camera. From (0, 11, −12.5) it looks
            // down and forward at a point just in front of the fire, giving a steep top-down view
            // of the belt and the camp.
            cam.tag = "MainCamera"; cam.transform.LookAt(P(0, 0, -1.2f)); cam.fieldOfView = 50;
            // The single listener sits on the camera; every AudioSource made by Sound is fully 2D,
            // so the listener's position does not change what is heard.
            cam.gameObject.AddComponent<AudioListener>();
            // For a directional light only the rotation affects lighting; the position is just
            // where the object sits in the hierarchy.
            var moon = Node("Moon", r, P(0, 12, 0)).AddComponent<Light>(); moon.type = LightType.Directional; moon.transform.rotation = Quaternion.Euler(50, -30, 0);
            // uGUI buttons, sliders and toggles receive pointer input only when an EventSystem
            // with an input module exists; this module reads the Input System package.
            var eventSystem = Node("EventSystem", r, Vector3.zero); eventSystem.AddComponent<EventSystem>(); eventSystem.AddComponent<InputSystemUIInputModule>();

            // The fire: controller and night clock on one object, slots, drop rings, flames, coals and light.
            var fireGo = Node("Campfire", r, Vector3.zero); var ft = fireGo.transform;
            // The fire controller, night clock and fire visuals share one object, so anything that
            // looks up a sibling component on the campfire finds all three.
            var fire = fireGo.AddComponent<FireController>(); var run = fireGo.AddComponent<NightRunController>(); var firePresentation = fireGo.AddComponent<FirePresentation>();
            // Four coals set out as a 2×2 grid: i % 2 picks the x side and i < 2 picks the z row,
            // so coal 1 sits at (−.25, −.2), coal 2 at (.25, −.2), coal 3 at (−.25, .22) and coal
            // 4 at (.25, .22).
            var coals = new Renderer[4];
            for (int i = 0; i < coals.Length; i++)
                coals[i] = Glow(Shape(PrimitiveType.Sphere, "Coal " + (i + 1), ft, P(i % 2 == 0 ? -.25f : .25f, .08f, i < 2 ? -.2f : .22f), P(.26f, .14f, .24f), new Color(.35f, .08f, .03f)), new Color(2f, .7f, .16f));
            // The three flame capsules are children of one Flames transform; that transform, not
            // the capsules, goes to the fire presentation and the weather, so they can move or
            // scale all the flames together.
            var flames = Node("Flames", ft, P(0, .3f, 0)).transform;
            Shape(PrimitiveType.Capsule, "Flame 1", flames, P(0, .45f, 0), P(.5f, .5f, .5f), new Color(1f, .45f, .1f));
            Shape(PrimitiveType.Capsule, "Flame 2", flames, P(-.18f, .35f, .1f), P(.34f, .38f, .34f), new Color(1f, .62f, .2f));
            Shape(PrimitiveType.Capsule, "Flame 3", flames, P(.2f, .33f, -.08f), P(.3f, .34f, .3f), new Color(1f, .8f, .35f));
            var fireLight = Lamp("Fire light", ft, P(0, 1.2f, 0), 2.4f, 9);
            // Three empty anchor points around the fire: two to the sides slightly behind, one in
            // front towards the camera. They carry no visuals of their own.
            var slots = new[] { Node("Fire slot 1", ft, P(-.55f, .35f, .25f)).transform, Node("Fire slot 2", ft, P(.55f, .35f, .25f)).transform, Node("Fire slot 3", ft, P(0, .35f, -.45f)).transform };
            // The two side slots are yawed by −25° and +25°, and the front slot keeps the fire's
            // orientation.
            slots[0].localRotation = Quaternion.Euler(0, -25, 0); slots[1].localRotation = Quaternion.Euler(0, 25, 0);
            // A default cylinder is 1 unit wide and 2 high, so the scale (3.2, .005, 3.2) gives a
            // flat disc 3.2 across and .01 thick; Shape also strips its collider, so the disc
            // never blocks picking.
            var dropRing = Shape(PrimitiveType.Cylinder, "Drop ring", ft, P(0, .04f, 0), P(3.2f, .005f, 3.2f), new Color(.45f, .85f, .56f)).GetComponent<Renderer>();
            // Same disc as the drop ring, lifted slightly higher so the two never z-fight. It is
            // hidden here and later handed to the night events rather than to the drag controller.
            var emberRing = Shape(PrimitiveType.Cylinder, "Ember ring", ft, P(0, .07f, 0), P(3.2f, .005f, 3.2f), new Color(1f, .6f, .25f)).GetComponent<Renderer>();
            emberRing.gameObject.SetActive(false);

            // The belt: its own transform is the conveyor's track (origin, no rotation); marks, rollers, return surface.
            var beltGo = Node("Belt", r, Vector3.zero); var belt = beltGo.transform;
            // The conveyor and the emberwood presentation share the belt object. The conveyor
            // receives this same transform as its track, so moving or rotating the Belt object
            // changes the track.
            var conveyor = beltGo.AddComponent<FuelConveyor>(); var emberwood = beltGo.AddComponent<EmberwoodPresentation>();
            // Centre x −.5 with width 8.6 spans x −4.8 to 3.8, which matches the two roller
            // positions below. Centre z −3.9 with depth 2.2 spans z −5 to −2.8.
            Shape(PrimitiveType.Cube, "Belt surface", belt, P(-.5f, .225f, -3.9f), P(8.6f, .45f, 2.2f), new Color(.16f, .15f, .14f));
            var marks = new Transform[6];
            // All six marks are created at one local position; nothing here spreads them along the
            // belt.
            for (int i = 0; i < marks.Length; i++) marks[i] = Shape(PrimitiveType.Cube, "Belt mark " + (i + 1), belt, P(0, .55f, -3.8f), P(.06f, .02f, 1.9f), new Color(.42f, .36f, .27f)).transform;
            var rollers = new Transform[2];
            // Rotating a cylinder 90° about x lays its axis along z. The y scale 1.12 then gives a
            // length of 2.24, just over the 2.2-deep belt, with rollers at x −4.8 and x 3.8.
            for (int i = 0; i < 2; i++) rollers[i] = Shape(PrimitiveType.Cylinder, "Belt roller " + (i + 1), belt, P(i == 0 ? -4.8f : 3.8f, .225f, -3.9f), P(.46f, 1.12f, .46f), Stone, P(90, 0, 0)).transform;
            // An invisible trigger with the belt surface's footprint and 0.6 tall (y 0 to .6),
            // passed to the drag controller as the return surface and to the quest bubble as an
            // area to keep clear.
            var returnSurface = Node("Belt return area", belt, Vector3.zero).AddComponent<BoxCollider>();
            returnSurface.isTrigger = true; returnSurface.center = P(-.5f, .3f, -3.9f); returnSurface.size = P(8.6f, .6f, 2.2f);

            // Fuel handling (drag and burn share an object) and the pool: eight papers, eight logs.
            var fuelGo = Node("Fuel handling", r, Vector3.zero);
            // Drag and burn sit on one object; the burn system receives the drag controller
            // through Configure, not by looking it up.
            var drag = fuelGo.AddComponent<FuelDragController>(); var burn = fuelGo.AddComponent<FuelBurnSystem>();
            // The pool array is fixed at 16: indices 0–7 are papers and 8–15 are logs, because
            // paper i and log i are filled in the same loop pass at i and 8 + i.
            var pool = Node("Fuel pool", r, Vector3.zero).transform; var items = new FuelItem[16];
            for (int i = 0; i < 8; i++)
            {
                // The paper's pick box (.7 × .08 × .5) is slightly larger than its sheet (.68 ×
                // .06 × .48), so the clickable volume fully covers what is drawn.
                var paper = items[i] = Fuel("Paper " + (i + 1), pool, P(.7f, .08f, .5f));
                Shape(PrimitiveType.Cube, "Paper sheet", paper.transform, Vector3.zero, P(.68f, .06f, .48f), new Color(.93f, .9f, .8f));
                // Only logs get an explicit kind; papers keep whatever kind a FuelItem starts
                // with.
                var log = items[8 + i] = Fuel("Log " + (i + 1), pool, P(1f, .3f, .3f)); log.Configure(FuelKind.DryLog);
                // The cylinder is turned 90° about z, so its axis lies along x: y scale .5 gives a
                // length of 1 and the x/z scale gives a diameter of .3, which matches the log's 1
                // × .3 × .3 pick box.
                Shape(PrimitiveType.Cylinder, "Log wood", log.transform, Vector3.zero, P(.3f, .5f, .3f), new Color(.55f, .36f, .2f), P(0, 0, 90));
                // The two moisture droplets start hidden; nothing here shows them.
                Shape(PrimitiveType.Sphere, "Moisture 1", log.transform, P(-.22f, .17f, .05f), P(.09f, .09f, .09f), new Color(.46f, .7f, .9f)).SetActive(false);
                Shape(PrimitiveType.Sphere, "Moisture 2", log.transform, P(.24f, .16f, -.06f), P(.08f, .08f, .08f), new Color(.46f, .7f, .9f)).SetActive(false);
            }

            // The axe on its rack: the handle points at the camera, its end is the grip, the blade strikes.
            var axeGo = Node("Axe", r, P(3.2f, 1f, -1.9f)); var at = axeGo.transform; at.localRotation = Quaternion.Euler(0, -20, 0);
            // The Rigidbody is read back, not added, so this line depends on adding MouseAxe
            // having created one; if not, body is null and the next line throws.
            var axe = axeGo.AddComponent<MouseAxe>(); var body = axeGo.GetComponent<Rigidbody>();
            // Kinematic and gravity-free, so physics never moves the axe by itself; the angular
            // damping only matters if the body is later made non-kinematic.
            body.useGravity = false; body.isKinematic = true; body.angularDamping = 2f;
            // These constraints keep the axe at its height of 1 and let it turn only about the
            // vertical axis.
            body.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            // The handle runs along local z from −.67 to .63; with the −20° yaw, local −z points
            // roughly towards the camera, which sits at negative z.
            Shape(PrimitiveType.Cube, "Axe handle", at, P(0, 0, -.02f), P(.09f, .09f, 1.3f), new Color(.6f, .42f, .24f), solid: true);
            // The grip overlaps the handle's near end (z −.83 to −.61). The grip, the handle and
            // the blade pass solid: true, so they keep their box colliders.
            var grip = Shape(PrimitiveType.Cube, "Axe grip", at, P(0, 0, -.72f), P(.16f, .16f, .22f), new Color(.96f, .86f, .62f), solid: true);
            // Only the blade's collider is handed to the axe component, which keeps it separate
            // from the grip and handle colliders.
            var blade = Shape(PrimitiveType.Cube, "Axe blade", at, P(0, 0, .6f), P(.56f, .12f, .26f), new Color(.78f, .8f, .82f), solid: true).GetComponent<Collider>();

            // Choppable trees whose trunks cross the axe plane inside its ±5 square, and swaying pines behind.
            var forest = Node("Forest", r, Vector3.zero).transform;
            // Five trunk positions, all behind the fire (z 1.4 to 3.6) and within x ±4.3.
            Vector3[] treeAt = { P(-2.6f, 0, 3f), P(0, 0, 3.6f), P(2.6f, 0, 3f), P(-4.3f, 0, 1.4f), P(4.3f, 0, 1.4f) };
            var trees = new ChoppableTree[treeAt.Length];
            for (int i = 0; i < trees.Length; i++)
            {
                var treeGo = Node("Tree " + (i + 1), forest, treeAt[i]);
                // The capsule spans y 0 to 3.2 with radius .3 and stands upright (direction 1 is
                // the y axis), so the swing plane at y 1 crosses every trunk. It stays on the
                // tree's root object, apart from the visuals.
                var trunk = treeGo.AddComponent<CapsuleCollider>(); trunk.center = P(0, 1.6f, 0); trunk.radius = .3f; trunk.height = 3.2f; trunk.direction = 1;
                var visual = Node("Tree visual", treeGo.transform, Vector3.zero).transform;
                // The cylinder is scaled to height 3.2 and diameter .6, so the visible trunk
                // matches the capsule collider exactly.
                Shape(PrimitiveType.Cylinder, "Trunk", visual, P(0, 1.6f, 0), P(.6f, 1.6f, .6f), Bark);
                Shape(PrimitiveType.Sphere, "Crown", visual, P(0, 3.4f, 0), P(1.8f, 1.8f, 1.8f), Needles);
                // Three cut marks stacked at y .86, .98 and 1.10 on the camera-facing side of the
                // trunk (z −.29, just inside the .3 radius). All start hidden.
                var cuts = new GameObject[3];
                for (int k = 0; k < cuts.Length; k++)
                { cuts[k] = Shape(PrimitiveType.Cube, "Cut mark " + (k + 1), visual, P(0, .86f + k * .12f, -.29f), P(.34f, .05f, .06f), new Color(.86f, .7f, .46f)); cuts[k].SetActive(false); }
                trees[i] = treeGo.AddComponent<ChoppableTree>();
                // The visual transform is passed separately from the tree object, so the trunk
                // collider stays where it is whatever is done to the visual.
                trees[i].Configure(run, fire, conveyor, visual, trunk, cuts, Particles("Wood chips", treeGo.transform, P(0, 1, 0)));
            }
            // Seven decorative pines farther back; Shape strips their colliders, so they never
            // take part in picking or chopping.
            Vector3[] pineAt = { P(-6.5f, 0, 6f), P(-3.6f, 0, 7.2f), P(-.8f, 0, 7.8f), P(2.2f, 0, 7.4f), P(5f, 0, 6.6f), P(7.2f, 0, 4.4f), P(-7.4f, 0, 3.8f) };
            var pines = new Transform[pineAt.Length];
            for (int i = 0; i < pines.Length; i++)
            {
                pines[i] = Node("Pine " + (i + 1), forest, pineAt[i]).transform;
                Shape(PrimitiveType.Cylinder, "Pine trunk", pines[i], P(0, .8f, 0), P(.35f, .8f, .35f), Bark);
                // The pine crown is a stretched capsule, whereas the choppable trees use a sphere
                // crown; this keeps the two kinds distinct on screen.
                Shape(PrimitiveType.Capsule, "Pine crown", pines[i], P(0, 2.6f, 0), P(1.6f, 2f, 1.6f), new Color(.1f, .22f, .15f));
            }

            // Escaped embers, hidden until a gust or the schedule throws one.
            var emberRoot = Node("Embers", r, Vector3.zero).transform; var embers = new EscapedEmber[5];
            for (int i = 0; i < embers.Length; i++)
            {
                // Each ember object is made inactive before its components are added, so its
                // EscapedEmber stays asleep even after the root is switched on, until something
                // activates the ember.
                var emberGo = Node("Ember " + (i + 1), emberRoot, P(0, .1f, 0)); emberGo.SetActive(false); var et = emberGo.transform;
                // The pick sphere (radius .35) starts disabled as well, so an inactive or not yet
                // landed ember cannot be clicked by accident.
                var pick = emberGo.AddComponent<SphereCollider>(); pick.radius = .35f; pick.enabled = false;
                var visual = Node("Ember visual", et, Vector3.zero).transform;
                var glow = Shape(PrimitiveType.Sphere, "Ember glow", visual, Vector3.zero, P(.24f, .18f, .22f), new Color(1f, .37f, .06f)).GetComponent<Renderer>();
                var core = Shape(PrimitiveType.Sphere, "Ember core", visual, P(0, .04f, 0), P(.12f, .1f, .12f), new Color(1f, .75f, .3f)).GetComponent<Renderer>();
                var ember = embers[i] = emberGo.AddComponent<EscapedEmber>();
                // Ember fields are assigned directly, with no Configure call. The glow and the
                // core are grouped so both renderers can be driven together.
                ember.visual = visual; ember.glow = new[] { glow, core }; ember.pickCollider = pick;
                // A default quad faces along z; the 90° x rotation lays it flat just below the
                // ember as a ground marker.
                ember.marker = Shape(PrimitiveType.Quad, "Ember marker", et, P(0, -.08f, 0), Vector3.one, Amber, P(90, 0, 0)).GetComponent<Renderer>();
                // The optional colour is given here, so this light is orange from the start,
                // unlike the fire light, whose colour is left to its component.
                ember.emberLight = Lamp("Ember light", et, P(0, .25f, 0), .65f, 1.6f, new Color(1f, .45f, .15f));
            }

            // The drying shelter: "Shelter" stands at the centre of the drop box's top face.
            var shelterGo = Node("Shelter", r, P(-3.9f, 1f, -1.2f)); var st = shelterGo.transform;
            // The box centre at −.5 with height 1 puts the trigger from local y −1 to 0. With the
            // shelter at y 1, it spans world y 0 to 1, and its top face sits on the Shelter
            // origin.
            var dropArea = shelterGo.AddComponent<BoxCollider>(); dropArea.isTrigger = true; dropArea.center = P(0, -.5f, 0); dropArea.size = P(1.9f, 1f, 1.5f);
            var shelter = shelterGo.AddComponent<DryingShelter>();
            // The grate sits at local y −.52, .06 thick (−.55 to −.49), so the two drying places
            // at −.45 rest just above it.
            Shape(PrimitiveType.Cube, "Shelter grate", st, P(0, -.52f, 0), P(1.7f, .06f, 1.3f), new Color(.42f, .3f, .18f));
            var shelterPlaces = new[] { Node("Shelter place 1", st, P(-.45f, -.45f, 0)).transform, Node("Shelter place 2", st, P(.45f, -.45f, 0)).transform };
            var shelterLabel = Node("Shelter label anchor", st, P(0, 1.2f, 0)).transform;

            // The traveler with his lantern, the basket and its target ring, all shown while he visits.
            var visitor = Node("Traveler", r, P(5.9f, 0, -.3f)); visitor.SetActive(false); var vt = visitor.transform;
            Shape(PrimitiveType.Capsule, "Traveler body", vt, P(0, .9f, 0), P(.6f, .9f, .6f), new Color(.3f, .33f, .38f));
            var lantern = Lamp("Lantern", vt, P(-.42f, 1.1f, -.2f), .5f, 3, new Color(1f, .78f, .45f));
            var basket = Shape(PrimitiveType.Cylinder, "Basket", vt, P(-.7f, .2f, -.7f), P(.6f, .2f, .6f), new Color(.62f, .46f, .26f)).transform;
            // The ring has a collider-free disc shape like the fire's drop ring but 1.8 across,
            // laid under the basket as its target.
            var basketRing = Shape(PrimitiveType.Cylinder, "Basket ring", vt, P(-.7f, .02f, -.7f), P(1.8f, .005f, 1.8f), Amber).GetComponent<Renderer>();

            // Night systems, weather, quests, the game flow, sound and music.
            var nightGo = Node("Night systems", r, Vector3.zero);
            // Difficulty, events and rain share one object but are wired separately below; none
            // looks up the others here.
            var difficulty = nightGo.AddComponent<NightDifficulty>(); var events = nightGo.AddComponent<CampNightEvents>(); var rain = nightGo.AddComponent<CampRain>();
            var weatherGo = Node("Weather", r, Vector3.zero);
            var weather = weatherGo.AddComponent<CampWeatherPresentation>(); var rainShow = weatherGo.AddComponent<CampRainPresentation>();
            // Both particle systems start with zero continuous emission (see Particles), so rain
            // drops and wind flecks appear only when their presentation components change that.
            var drops = Particles("Rain", weatherGo.transform, P(0, 9, -1)); var rainAudio = Sound("Rain sound", weatherGo.transform);
            var windFlecks = Particles("Wind", weatherGo.transform, P(-6, 1.5f, 0)); var windAudio = Sound("Wind sound", weatherGo.transform);
            var questGo = Node("Quests", r, Vector3.zero);
            var progression = questGo.AddComponent<AxeProgression>(); var treeQuest = questGo.AddComponent<TreeChoppingQuest>();
            var traveler = questGo.AddComponent<TravelerQuest>(); var secondQuests = questGo.AddComponent<SecondNightQuests>();
            var gameGo = Node("Game", r, Vector3.zero);
            // The menu, campaign, ending and tutorial share the Game object; each receives the
            // others through its fields below.
            var menu = gameGo.AddComponent<CampMenuController>(); var campaign = gameGo.AddComponent<NightCampaign>();
            var ending = gameGo.AddComponent<CampEnding>(); var tutorial = gameGo.AddComponent<CampTutorial>();
            var audioGo = Node("Camp audio", r, Vector3.zero); var sounds = audioGo.transform; var campAudio = audioGo.AddComponent<CampAudio>();
            var music = Node("Music", r, Vector3.zero).AddComponent<BackgroundMusic>();
            // Three 30-second silent clips, each 661,500 samples at 22,050 Hz; every one plays as
            // silence.
            music.Configure(new[] { Silence("Night theme 1", 30), Silence("Night theme 2", 30), Silence("Night theme 3", 30) }, .6f);
            var marker = Node("Tutorial marker", r, Vector3.zero).AddComponent<LineRenderer>();
            // A world-space line with 49 points and a flat amber lit material, hidden until the
            // tutorial enables it.
            marker.positionCount = 49; marker.useWorldSpace = true; marker.startWidth = marker.endWidth = .06f; marker.material = Mat(Amber);
            marker.gameObject.SetActive(false);

            // One screen-space canvas: the HUD, its cards, the ending and the menu on top.
            var canvasGo = new GameObject("Canvas", typeof(RectTransform)); var ui = (RectTransform)canvasGo.transform; ui.SetParent(r, false);
            // Screen-space overlay draws on top of the 3D view without a camera. The
            // GraphicRaycaster is what lets the EventSystem hit buttons and sliders on this
            // canvas.
            canvasGo.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay; canvasGo.AddComponent<GraphicRaycaster>(); canvasGo.AddComponent<CampWindowMotionRunner>();
            // The HUD fills the whole canvas; the skin and the event HUD sit on its root object,
            // which the menu later receives as the HUD object to show and hide.
            var hud = Stretch("Game HUD", ui); var skin = hud.gameObject.AddComponent<CampHudSkin>(); var eventHud = hud.gameObject.AddComponent<CampEventHud>();

            // Top-left anchored panel pushed 32 px in from the left and top edges; Line offsets
            // below are measured from its own top-left corner.
            var heatPanel = Panel("Heat panel", hud, TL, TL, V(32, -32), V(440, 140));
            var stateIcon = Icon("State icon", heatPanel, TL, V(24, -24), 44, CampIconKind.Flame, Amber);
            var heatText = Line("Heat", heatPanel, 84, 18, 200, 40, "", 32, Ivory);
            var stateText = Line("Fire state", heatPanel, 84, 62, 330, 30, "", 22, Muted);
            // The fill is a child of the bar track, anchored and pivoted at its left middle with
            // the track's full 250 × 14 size, so it starts as a full bar. Shrinking its width
            // empties it towards the left.
            var heatFill = Picture("Heat fill", Picture("Heat bar", heatPanel, TL, TL, V(84, -104), V(250, 14), Track).transform, ML, ML, Vector2.zero, V(250, 14), Amber);

            // The CanvasGroup lets this panel be faded or made non-interactive as a whole; the
            // tutorial receives it among its quiet HUD groups.
            var guide = Panel("Guidance panel", hud, TL, TL, V(32, -188), V(440, 250)); var guideGroup = guide.gameObject.AddComponent<CanvasGroup>();
            var phase = Line("Phase", guide, 24, 18, 392, 30, "", 22, Amber);
            var cold = Line("Cold", guide, 24, 54, 392, 28, "", 20, Muted);
            var tip = Line("Tip", guide, 24, 92, 392, 140, "", 20, Ivory);

            var nightPanel = Panel("Night panel", hud, TR, TR, V(-32, -32), V(700, 150)); var nightGroup = nightPanel.gameObject.AddComponent<CanvasGroup>();
            var nightLabel = Line("Night", nightPanel, 24, 16, 440, 28, "", 20, Muted);
            // Right-aligned so the clock's digits stay flush against the right edge of the night
            // panel as the text changes length.
            var clock = Line("Clock", nightPanel, 500, 10, 176, 44, "", 36, Ivory, TextAnchor.UpperRight);
            var delivery = Line("Delivery", nightPanel, 24, 54, 652, 28, "", 20, Ivory);
            // The marker's anchor is the left middle of a 620 px track and its pivot is its own
            // centre, so at x 0 it is centred on the track's left end; its x position moves it
            // along the track.
            var progressMarker = Picture("Progress marker", Picture("Night track", nightPanel, TL, TL, V(40, -110), V(620, 6), Track).transform, ML, MC, Vector2.zero, V(18, 18), Amber).rectTransform;

            // The label text out-parameter is discarded; the button itself goes to the menu and to
            // the skin, and is also listed as an area the quest bubble avoids.
            var pause = Press("Pause", hud, TC, TC, V(0, -96), V(180, 52), "Пауза", out _);

            // Hidden at start; the skin and the event HUD both receive this card and its title and
            // detail texts.
            var eventCard = Panel("Event card", hud, TC, TC, V(0, -166), V(600, 80)); eventCard.gameObject.SetActive(false);
            var eventIcon = Icon("Event icon", eventCard, ML, V(20, 0), 48, CampIconKind.Warning, Amber);
            var eventTitle = Line("Event title", eventCard, 84, 12, 504, 30, "", 24, Ivory);
            var eventDetail = Line("Event detail", eventCard, 84, 44, 504, 28, "", 20, Muted);

            // A 700 px row at the bottom centre. Slots sit at x 0, 240 and 480 with width 220, so
            // the last one ends exactly at 700 with 20 px gaps.
            var slotRow = Ui("Fire slots", hud, BC, BC, V(0, 24), V(700, 100));
            // Six parallel arrays indexed by slot number, so entry i of each belongs to the same
            // slot panel.
            var slotPanels = new CampPanelGraphic[3]; var slotImages = new Image[3]; var slotIcons = new CampIconGraphic[3]; var slotStatus = new Text[3]; var slotTitles = new Text[3]; var slotNumbers = new Text[3];
            for (int i = 0; i < 3; i++)
            {
                string n = "Slot " + (i + 1); var slot = Panel(n, slotRow, Vector2.zero, Vector2.zero, V(i * 240, 0), V(220, 100));
                slotPanels[i] = slot.GetComponent<CampPanelGraphic>();
                // These slot light images and the status texts are passed both to the drag
                // controller and to the skin, so both hold the same objects.
                slotImages[i] = Picture(n + " light", slot, TL, TL, V(12, -14), V(8, 72), Track);
                slotIcons[i] = Icon(n + " icon", slot, TL, V(28, -14), 40, CampIconKind.EmptySlot, Muted);
                slotNumbers[i] = Line(n + " number", slot, 28, 60, 40, 26, "", 18, Muted, TextAnchor.UpperCenter);
                slotTitles[i] = Line(n + " title", slot, 80, 14, 132, 28, "", 20, Ivory);
                slotStatus[i] = Line(n + " status", slot, 80, 44, 132, 50, "", 20, Muted);
            }
            // The instruction line is given to the drag controller and to the skin as its context
            // label.
            var instruction = Label("Instruction", hud, BC, BC, V(0, 136), V(1100, 36), "", 22, Ivory, TextAnchor.MiddleCenter);
            // The tool hint has its own root so the skin can show or hide the whole hint panel;
            // the label inside goes to the axe and to the skin.
            var toolHintRoot = Ui("Tool hint panel", hud, BC, BC, V(0, 180), V(1100, 40));
            var toolHint = Label("Tool hint", toolHintRoot, MC, MC, Vector2.zero, V(1100, 40), "", 20, Ivory, TextAnchor.MiddleCenter);

            // A 400 × 320 column under the night panel whose CanvasGroup is one of the tutorial's
            // quiet HUD groups.
            var questCards = Ui("Quest cards", hud, TR, TR, V(-32, -200), V(400, 320)); var questGroup = questCards.gameObject.AddComponent<CanvasGroup>();
            // The tree card and the drying card both sit at y 0; the tree card goes to the
            // campaign and the drying card to the second-night quests.
            var treeCard = QuestCard("Tree quest", questCards, 0, "Лесоруб", out var treeCounter, out var treeText, out var treeReward);
            var dryCard = QuestCard("Drying quest", questCards, 0, "Сушильщик", out var dryCounter, out var dryText, out var dryReward);
            // Placed at y 166 under a 150 px card, leaving a 16 px gap and ending at 316, inside
            // the 320 px column.
            var emberCard = QuestCard("Ember quest", questCards, 166, "Хранитель углей", out var emberCounter, out var emberText, out var emberReward);

            // The shelter card stays active; the shelter receives it together with the HUD rect,
            // its label anchor and the camera.
            var shelterCard = Panel("Shelter card", hud, MC, MC, Vector2.zero, V(280, 124));
            var shelterHeading = Line("Shelter title", shelterCard, 20, 12, 240, 26, "", 20, Amber);
            var shelterDetail = Line("Shelter places", shelterCard, 20, 42, 150, 52, "", 18, Ivory);
            var shelterBars = new Image[2];
            for (int i = 0; i < 2; i++)
            {
                var barTrack = Picture("Shelter bar " + (i + 1), shelterCard, TL, TL, V(170, -50 - i * 26), V(90, 10), Track).transform;
                // Progress bars start at width 0, so they read as empty until set; each sits on
                // its own 90 px track, 26 px below the previous one.
                shelterBars[i] = Picture("Shelter progress " + (i + 1), barTrack, ML, ML, Vector2.zero, V(0, 10), new Color(.46f, .7f, .76f));
            }

            var travelerCard = Panel("Traveler card", hud, MC, MC, V(560, -60), V(440, 224)); travelerCard.gameObject.SetActive(false);
            var travelerTitle = Line("Traveler title", travelerCard, 24, 18, 392, 30, "", 24, Amber);
            var travelerTimer = Line("Traveler timer", travelerCard, 24, 52, 392, 26, "", 20, Muted);
            var travelerDetail = Line("Traveler request", travelerCard, 24, 82, 392, 108, "", 20, Ivory);
            var travelerReward = Line("Traveler reward", travelerCard, 24, 188, 392, 26, "", 18, Amber);
            // The pointer uses a left-middle pivot, so it grows from one end when its width or
            // rotation changes; it starts hidden and belongs to the quest bubble.
            var connector = Picture("Traveler pointer", hud, MC, ML, Vector2.zero, V(10, 2), Amber).rectTransform; connector.gameObject.SetActive(false);

            // The accent flag is set only on the victory panel, tutorial card, ending caption,
            // home card and settings card.
            var victory = Panel("Victory panel", hud, MC, MC, V(0, 40), V(680, 330), true); victory.gameObject.SetActive(false);
            Line("Victory title", victory, 40, 28, 600, 50, "Рассвет", 40, Amber, TextAnchor.UpperCenter);
            var victoryStats = Line("Victory stats", victory, 40, 90, 600, 64, "", 22, Ivory, TextAnchor.UpperCenter);
            var victoryExplanation = Line("Victory explanation", victory, 40, 160, 600, 56, "", 20, Muted, TextAnchor.UpperCenter);
            // The victory button's label is empty here; its Text is handed to the campaign as the
            // victory action.
            var retry = Press("Next night", victory, BC, BC, V(0, 32), V(380, 64), "", out var victoryAction, true);

            var defeat = Panel("Defeat panel", hud, MC, MC, V(0, 40), V(600, 270)); defeat.gameObject.SetActive(false);
            Line("Defeat title", defeat, 40, 28, 520, 50, "Огонь погас", 40, new Color(1f, .47f, .28f), TextAnchor.UpperCenter);
            Line("Defeat text", defeat, 40, 92, 520, 60, "Жар упал до нуля — ночь проиграна.", 22, Ivory, TextAnchor.UpperCenter);
            // The restart button goes to the fire HUD with the defeat panel, and to the skin as a
            // result button.
            var restart = Press("Restart", defeat, BC, BC, V(0, 32), V(340, 64), "Начать заново", out _, true);

            var tutorialCard = Panel("Tutorial card", hud, TC, TC, V(0, -224), V(720, 210), true); tutorialCard.gameObject.SetActive(false);
            var tutorialStep = Line("Tutorial step", tutorialCard, 32, 22, 240, 24, "", 18, Amber);
            var tutorialTitle = Line("Tutorial title", tutorialCard, 32, 60, 656, 34, "", 28, Ivory);
            var tutorialBody = Line("Tutorial text", tutorialCard, 32, 100, 656, 96, "", 20, Muted);
            // The Next button's label is left empty and handed to the tutorial, which owns its
            // wording; Skip has fixed text.
            var tutorialNext = Press("Tutorial next", tutorialCard, TR, TR, V(-24, -14), V(220, 44), "", out var tutorialNextLabel, true);
            var tutorialSkip = Press("Tutorial skip", tutorialCard, TR, TR, V(-260, -14), V(170, 44), "Пропустить", out _);

            // The ending caption and its actions sit on the canvas root, not on the HUD, so hiding
            // the HUD object leaves them untouched.
            var caption = Panel("Ending caption", ui, TC, TC, V(0, -140), V(900, 150), true); caption.gameObject.SetActive(false);
            Line("Ending title", caption, 40, 24, 820, 54, "Рассвет", 44, Amber, TextAnchor.UpperCenter);
            Line("Ending text", caption, 40, 88, 820, 40, "Две ночи позади. Огонь сохранён — дорога домой открыта.", 22, Ivory, TextAnchor.UpperCenter);
            var actions = Ui("Ending actions", ui, BC, BC, V(0, 96), V(720, 64)); actions.gameObject.SetActive(false);
            var replay = Press("Replay", actions, ML, ML, Vector2.zero, V(340, 64), "Повторить ночь", out _, true);
            var mainMenu = Press("Main menu", actions, MR, MR, Vector2.zero, V(340, 64), "Главное меню", out _);

            // Created after the HUD, so as the last sibling it draws over it. Its full-screen
            // image blocks pointer input from reaching HUD buttons beneath while the menu is
            // shown.
            var overlay = Stretch("Menu", ui); var overlayImage = overlay.gameObject.AddComponent<Image>();
            overlayImage.color = new Color(.03f, .05f, .06f, .72f); overlayImage.raycastTarget = true;
            var home = Panel("Home card", overlay, MC, MC, V(-432, 0), V(560, 624), true);
            Line("Game title", home, 48, 44, 464, 52, "Костёр до рассвета", 40, Ivory);
            var subtitle = Line("Subtitle", home, 48, 106, 464, 30, "", 24, Amber);
            var description = Line("Description", home, 48, 150, 464, 80, "", 20, Muted);
            // The night tabs start hidden and go to the campaign as its selection row.
            var selection = Ui("Night selection", home, TL, TL, V(48, -296), V(464, 56)); selection.gameObject.SetActive(false);
            var night1 = Tab("Night 1", selection, 0, "Ночь 1"); var night2 = Tab("Night 2", selection, 240, "Ночь 2");
            // The primary and third buttons get empty labels that the menu fills through
            // primaryLabel and thirdLabel. The menu buttons are stacked 80 px apart with 64 px
            // height.
            var play = Press("Play", home, TL, TL, V(48, -316), V(464, 64), "", out var playLabel, true);
            var settingsButton = Press("Settings", home, TL, TL, V(48, -396), V(464, 64), "Настройки", out _);
            var exit = Press("Exit", home, TL, TL, V(48, -476), V(464, 64), "", out var exitLabel);
            var replayTutorial = Press("Replay tutorial", home, TL, TL, V(48, -556), V(464, 64), "Повторить обучение", out _);
            Line("Hint", home, 48, 568, 464, 40, "Esc — пауза · ЛКМ — взять, перетащить, отпустить", 18, Muted);
            // Shares the home card's position and starts hidden; the menu receives both cards.
            var settings = Panel("Settings card", overlay, MC, MC, V(-432, 0), V(560, 520), true); settings.gameObject.SetActive(false);
            Line("Settings title", settings, 48, 44, 464, 48, "Настройки", 36, Ivory);
            Line("Music label", settings, 48, 124, 300, 28, "Музыка", 22, Ivory); var musicValue = Line("Music value", settings, 372, 124, 140, 28, "", 22, Amber, TextAnchor.UpperRight);
            // Both sliders run from 0 to 1; the value texts beside them are empty until the menu
            // writes to them.
            var musicSlider = Bar("Music volume", settings, 164);
            Line("Effects label", settings, 48, 224, 300, 28, "Эффекты", 22, Ivory); var effectsValue = Line("Effects value", settings, 372, 224, 140, 28, "", 22, Amber, TextAnchor.UpperRight);
            var effectsSlider = Bar("Effects volume", settings, 264);
            var fullscreen = Check("Fullscreen", settings, 330, "Полноэкранный режим");
            var back = Press("Back", settings, TL, TL, V(48, -424), V(464, 64), "Назад", out _);

            // Cards in this group get a window motion with sound off; the next call turns sound on
            // for the in-game cards.
            Motion(campAudio, false, home, settings, tutorialCard, victory, defeat, caption, actions);
            Motion(campAudio, true, eventCard, treeCard, dryCard, emberCard, travelerCard);
            // The bubble anchor works on the traveler card, follows the traveler's transform
            // through the camera, avoids the listed HUD rects and keeps clear of the fire and the
            // belt return area.
            var bubble = travelerCard.gameObject.AddComponent<QuestBubbleAnchor>();
            bubble.viewCamera = cam; bubble.target = vt; bubble.avoid = new[] { heatPanel, guide, nightPanel, questCards, eventCard, slotRow, (RectTransform)pause.transform, shelterCard };
            bubble.protectWorldTarget = ft; bubble.protectSupply = returnSurface; bubble.connector = connector;

            // Sound: one silent placeholder clip per CampSound with the library's default gain, interval and pitch; six voices.
            var library = ScriptableObject.CreateInstance<CampSoundLibrary>(); library.name = "Camp sounds";
            // One entry per CampSound value in enum order, so adding a value to the enum gives it
            // an entry automatically.
            var ids = (CampSound[])System.Enum.GetValues(typeof(CampSound)); library.entries = new CampSoundEntry[ids.Length];
            // Each clip is one silent second named after its enum value; only id and clip are set,
            // and the other entry fields keep their defaults.
            for (int i = 0; i < ids.Length; i++) library.entries[i] = new CampSoundEntry { id = ids[i], clip = Silence(ids[i].ToString(), 1) };
            campAudio.library = library; campAudio.fire = fire; campAudio.run = run; campAudio.fuel = drag; campAudio.burn = burn; campAudio.conveyor = conveyor;
            campAudio.axe = axe; campAudio.trees = trees; campAudio.events = events; campAudio.weather = weather; campAudio.menu = menu;
            campAudio.fireLoop = Sound("Fire loop", sounds); campAudio.beltLoop = Sound("Belt loop", sounds); campAudio.uiSource = Sound("Interface sound", sounds);
            campAudio.transitionSource = Sound("Transition sound", sounds); campAudio.resultSource = Sound("Result sound", sounds); campAudio.notificationSource = Sound("Notification sound", sounds);
            // A fixed pool of six voice sources, all 2D and none playing on awake.
            campAudio.voices = new AudioSource[6]; for (int i = 0; i < 6; i++) campAudio.voices[i] = Sound("Voice " + (i + 1), sounds);

            // Wiring.
            run.Configure(fire, drag, conveyor);
            // The drag controller receives the main drop ring; the ember ring goes only to the
            // night events further down.
            drag.Configure(cam, fire, items, slots, slotImages, slotStatus, instruction, dropRing); drag.ConfigureReturnSurface(returnSurface);
            burn.Configure(fire, drag);
            // The conveyor is given the Belt transform as its track and the six marks made at one
            // spot.
            conveyor.Configure(fire, drag, burn, belt, marks);
            difficulty.Configure(run, fire, conveyor, drag, burn);
            firePresentation.Configure(fire, flames, fireLight);
            emberwood.fire = fire; emberwood.conveyor = conveyor; emberwood.emberRenderers = coals; emberwood.rollers = rollers;
            // The axe's own grip transform and renderer, its blade collider and the shared
            // tool-hint text are passed in; progression is set afterwards as a field.
            axe.Configure(cam, run, fire, drag, grip.transform, blade, grip.GetComponent<Renderer>(), toolHint); axe.progression = progression;
            // Every tree shares the same AxeProgression instance, which also receives the tree
            // array.
            foreach (var tree in trees) tree.progression = progression;
            progression.fire = fire; progression.run = run; progression.trees = trees;

            events.fire = fire; events.run = run; events.fuel = drag; events.axe = axe; events.viewCamera = cam; events.embers = embers; events.dropRing = emberRing;
            // Four fixed landing offsets, each .1 above the ground and about 2 to 2.6 units from
            // the fire, two in front and two behind.
            events.landingOffsets = new[] { P(-2.3f, .1f, -1.4f), P(2.1f, .1f, 1.5f), P(-2.1f, .1f, 1.6f), P(1.5f, .1f, -2.1f) };
            rain.run = run; rain.fire = fire; rain.drag = drag; rain.burn = burn;
            rainShow.rain = rain; rainShow.weather = weather; rainShow.drops = drops; rainShow.rainAudio = rainAudio;
            // The weather presentation receives the flames transform as well as the pines, so it
            // holds the same flames object as the fire presentation.
            weather.events = events; weather.pines = pines; weather.flames = flames; weather.windAudio = windAudio; weather.windFlecks = windFlecks;

            shelter.run = run; shelter.fire = fire; shelter.drag = drag; shelter.burn = burn; shelter.viewCamera = cam; shelter.dropArea = dropArea; shelter.anchors = shelterPlaces;
            // The shelter gets both the card and the whole HUD rect, along with the world label
            // anchor above the shelter, so it has what it needs to place the card from a world
            // position.
            shelter.heading = shelterHeading; shelter.detail = shelterDetail; shelter.card = shelterCard; shelter.hud = hud; shelter.labelAnchor = shelterLabel; shelter.progressBars = shelterBars;

            treeQuest.fire = fire; treeQuest.run = run; treeQuest.conveyor = conveyor; treeQuest.trees = trees; treeQuest.audio = campAudio; treeQuest.progression = progression;
            treeQuest.counter = treeCounter; treeQuest.description = treeText; treeQuest.reward = treeReward;
            // The traveler quest holds the inactive visitor object, its card, basket, ring and
            // lantern, so those are only shown through it.
            traveler.fire = fire; traveler.run = run; traveler.fuel = drag; traveler.burn = burn; traveler.conveyor = conveyor; traveler.viewCamera = cam;
            traveler.visitor = visitor; traveler.card = travelerCard.gameObject; traveler.basket = basket; traveler.targetRing = basketRing; traveler.lantern = lantern;
            traveler.title = travelerTitle; traveler.timer = travelerTimer; traveler.detail = travelerDetail; traveler.reward = travelerReward; traveler.audio = campAudio; traveler.nightEvents = events;
            secondQuests.fire = fire; secondQuests.run = run; secondQuests.burn = burn; secondQuests.conveyor = conveyor; secondQuests.events = events; secondQuests.audio = campAudio;
            // The second-night quests hold the drying and ember cards as GameObjects, separately
            // from the campaign, which holds only the tree card.
            secondQuests.progression = progression; secondQuests.dryCard = dryCard.gameObject; secondQuests.emberCard = emberCard.gameObject;
            secondQuests.dryCounter = dryCounter; secondQuests.dryDescription = dryText; secondQuests.dryReward = dryReward;
            secondQuests.emberCounter = emberCounter; secondQuests.emberDescription = emberText; secondQuests.emberReward = emberReward;

            menu.tutorial = tutorial; menu.campaign = campaign; menu.ending = ending; menu.tutorialButton = replayTutorial;
            menu.fire = fire; menu.run = run; menu.axe = axe; menu.events = events; menu.music = music; menu.weather = weather;
            menu.gameHud = hud.gameObject; menu.overlay = overlay.gameObject; menu.homeCard = home.gameObject; menu.settingsCard = settings.gameObject;
            menu.primaryButton = play; menu.settingsButton = settingsButton; menu.thirdButton = exit; menu.backButton = back; menu.pauseButton = pause;
            menu.primaryLabel = playLabel; menu.thirdLabel = exitLabel; menu.subtitle = subtitle; menu.description = description;
            menu.musicValue = musicValue; menu.effectsValue = effectsValue; menu.musicSlider = musicSlider; menu.effectsSlider = effectsSlider; menu.fullscreenToggle = fullscreen;
            // Ten selectables that the menu can focus; the outline array built on the next line is
            // index-aligned with this list.
            menu.focusTargets = new Selectable[] { play, settingsButton, exit, replayTutorial, night1, night2, back, musicSlider, effectsSlider, fullscreen };
            // Each target gets a disabled Outline, so the focus highlight is invisible until the
            // menu enables it.
            menu.focusOutlines = new Outline[menu.focusTargets.Length]; for (int i = 0; i < menu.focusTargets.Length; i++) menu.focusOutlines[i] = Focus(menu.focusTargets[i]);
            campaign.menu = menu; campaign.run = run; campaign.treeQuest = treeQuest; campaign.traveler = traveler; campaign.secondQuests = secondQuests; campaign.progression = progression;
            campaign.treeCard = treeCard.gameObject; campaign.selectionRow = selection.gameObject; campaign.firstButton = night1; campaign.secondButton = night2;
            campaign.nightLabel = nightLabel; campaign.victoryAction = victoryAction; campaign.victoryExplanation = victoryExplanation;
            ending.campaign = campaign; ending.menu = menu; ending.run = run; ending.weather = weather; ending.viewCamera = cam; ending.fireplace = ft;
            ending.caption = caption.gameObject; ending.actions = actions.gameObject; ending.replayButton = replay; ending.menuButton = mainMenu;
            tutorial.menu = menu; tutorial.fire = fire; tutorial.run = run; tutorial.fuel = drag; tutorial.axe = axe; tutorial.trees = trees;
            tutorial.card = tutorialCard.gameObject; tutorial.title = tutorialTitle; tutorial.body = tutorialBody; tutorial.stepLabel = tutorialStep; tutorial.nextLabel = tutorialNextLabel;
            // The tutorial gets the night, guidance and quest CanvasGroups as the HUD parts it can
            // quiet.
            tutorial.next = tutorialNext; tutorial.skip = tutorialSkip; tutorial.marker = marker; tutorial.quietHud = new[] { nightGroup, guideGroup, questGroup };

            // The fire HUD also owns the defeat panel and its restart button; the state text and
            // heat fill are shared with the skin.
            heatPanel.gameObject.AddComponent<FireHud>().Configure(fire, heatText, stateText, heatFill, defeat.gameObject, restart);
            var nightHud = nightPanel.gameObject.AddComponent<NightHud>(); nightHud.campaign = campaign;
            // The night HUD gets the victory panel, its stats and its button, plus the moon and
            // the camera, next to the clock, delivery text and progress marker.
            nightHud.Configure(run, fire, conveyor, clock, delivery, progressMarker, victory.gameObject, victoryStats, retry, moon, cam);
            guide.gameObject.AddComponent<NightGuidance>().Configure(run, difficulty, fire, phase, cold, tip);
            skin.fire = fire; skin.run = run; skin.conveyor = conveyor; skin.drag = drag; skin.burn = burn; skin.tool = axe; skin.axeHintRoot = toolHintRoot.gameObject;
            skin.nightEvents = events; skin.traveler = traveler; skin.eventCard = eventCard; skin.pauseControl = (RectTransform)pause.transform;
            skin.eventTitle = eventTitle; skin.eventDetail = eventDetail; skin.stateLabel = stateText; skin.deliveryLabel = delivery; skin.axeLabel = toolHint;
            skin.contextLabel = instruction; skin.phaseLabel = phase; skin.heatFill = heatFill; skin.stateIcon = stateIcon;
            // The skin holds the same slot images that the drag controller holds, named here as
            // legacy slot feedback.
            skin.slotPanels = slotPanels; skin.slotIcons = slotIcons; skin.slotStatus = slotStatus; skin.slotTitles = slotTitles; skin.slotNumbers = slotNumbers; skin.legacySlotFeedback = slotImages;
            skin.resultButtons = new[] { retry, restart, replay, mainMenu };
            // The result-button outlines are built the same way as the menu's focus outlines and
            // share their index order.
            skin.focusOutlines = new Outline[skin.resultButtons.Length]; for (int i = 0; i < skin.resultButtons.Length; i++) skin.focusOutlines[i] = Focus(skin.resultButtons[i]);
            eventHud.events = events; eventHud.rain = rain; eventHud.progression = progression; eventHud.card = eventCard.gameObject;
            // The event HUD and the skin both hold the event card's title and detail texts, so
            // both components reach the same two texts.
            eventHud.title = eventTitle; eventHud.detail = eventDetail; eventHud.icon = eventIcon; eventHud.panel = eventCard.GetComponent<CampPanelGraphic>();

            // Must stay the last statement. Activating the root wakes every component at once, and
            // any reference assigned after this line would arrive after Awake and OnEnable had
            // already run.
            root.SetActive(true);
        }

        /// <summary>
        /// Short constructors that keep the long placement lists above readable.
        /// </summary>
        static Vector3 P(float x, float y, float z) => new Vector3(x, y, z);
        static Vector2 V(float x, float y) => new Vector2(x, y);

        /// <summary>Creates an empty object already under its parent, so components added to it wake with the root.</summary>
        static GameObject Node(string name, Transform parent, Vector3 local)
        { var go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.localPosition = local; return go; }

        /// <summary>A primitive with a "_BaseColor" material; only solid ones keep their collider.</summary>
        static GameObject Shape(PrimitiveType type, string name, Transform parent, Vector3 local, Vector3 scale, Color color, Vector3 euler = default, bool solid = false)
        {
            // CreatePrimitive puts the object at the scene root, active; reparenting under the
            // inactive root then makes it inactive in the hierarchy along with everything else.
            var go = GameObject.CreatePrimitive(type); go.name = name; go.transform.SetParent(parent, false);
            go.transform.localPosition = local; go.transform.localRotation = Quaternion.Euler(euler); go.transform.localScale = scale;
            // Reading renderer.material creates a per-renderer copy, so each shape gets its own
            // colour without changing the shared default material.
            go.GetComponent<Renderer>().material.SetColor("_BaseColor", color);
            // DestroyImmediate removes the collider at once rather than at the end of the frame,
            // so later GetComponent<Collider> calls in Build already see it gone.
            var collider = go.GetComponent<Collider>(); if (!solid && collider) Object.DestroyImmediate(collider);
            return go;
        }
        static Renderer Glow(GameObject go, Color emission)
        { var renderer = go.GetComponent<Renderer>(); renderer.material.EnableKeyword("_EMISSION"); renderer.material.SetColor("_EmissionColor", emission); return renderer; }
        /// <summary>
        /// Used only for the tutorial line; it sets the same _BaseColor property that Shape sets on
        /// primitives.
        /// </summary>
        static Material Mat(Color color) { var material = new Material(Shader.Find("Universal Render Pipeline/Lit")); material.SetColor("_BaseColor", color); return material; }
        /// <summary>A point light; its colour is left to the component that sets it where none is given.</summary>
        static Light Lamp(string name, Transform parent, Vector3 local, float intensity, float range, Color? color = null)
        { var light = Node(name, parent, local).AddComponent<Light>(); if (color.HasValue) light.color = color.Value; light.intensity = intensity; light.range = range; return light; }
        static ParticleSystem Particles(string name, Transform parent, Vector3 local)
        { var particles = Node(name, parent, local).AddComponent<ParticleSystem>(); var emission = particles.emission; emission.rateOverTime = 0f; return particles; }
        static AudioSource Sound(string name, Transform parent)
        { var source = Node(name, parent, Vector3.zero).AddComponent<AudioSource>(); source.playOnAwake = false; source.spatialBlend = 0f; return source; }
        /// <summary>
        /// Creates a mono, non-streamed clip at 22,050 Hz with round(22050 × seconds) samples; its
        /// data is left at zero, so it plays silence. A 1-second clip has 22,050 samples.
        /// </summary>
        static AudioClip Silence(string name, float seconds) => AudioClip.Create(name, Mathf.RoundToInt(22050 * seconds), 1, 22050, false);

        /// <summary>A pooled fuel piece: the root holds the pick box; its children are visuals without colliders.</summary>
        static FuelItem Fuel(string name, Transform parent, Vector3 size)
        { var go = Node(name, parent, Vector3.zero); go.SetActive(false); var item = go.AddComponent<FuelItem>(); go.GetComponent<BoxCollider>().size = size; return item; }

        static RectTransform Ui(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
        {
            // A new UI object with a RectTransform; the false in SetParent keeps its local layout
            // values.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform; rect.SetParent(parent, false);
            // With anchorMin equal to anchorMax, sizeDelta is the absolute size in pixels and
            // anchoredPosition is the pivot's offset from that anchor point.
            rect.anchorMin = rect.anchorMax = anchor; rect.pivot = pivot; rect.anchoredPosition = position; rect.sizeDelta = size; return rect;
        }
        /// <summary>
        /// Anchors stretched from (0,0) to (1,1) with a zero sizeDelta and zero offset make the
        /// rect fill its parent exactly.
        /// </summary>
        static RectTransform Stretch(string name, Transform parent) { var rect = Ui(name, parent, Vector2.zero, MC, Vector2.zero, Vector2.zero); rect.anchorMax = Vector2.one; return rect; }
        static RectTransform Panel(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size, bool accent = false)
        { var rect = Ui(name, parent, anchor, pivot, position, size); var panel = rect.gameObject.AddComponent<CampPanelGraphic>(); panel.raycastTarget = false; panel.accent = accent; return rect; }
        static Image Picture(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size, Color color)
        { var image = Ui(name, parent, anchor, pivot, position, size).gameObject.AddComponent<Image>(); image.color = color; image.raycastTarget = false; return image; }
        static CampIconGraphic Icon(string name, Transform parent, Vector2 anchor, Vector2 position, float size, CampIconKind kind, Color color)
        { var icon = Ui(name, parent, anchor, anchor, position, V(size, size)).gameObject.AddComponent<CampIconGraphic>(); icon.kind = kind; icon.color = color; icon.raycastTarget = false; return icon; }
        static Text Label(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size, string value, int fontSize, Color color, TextAnchor alignment = TextAnchor.UpperLeft)
        {
            var text = Ui(name, parent, anchor, pivot, position, size).gameObject.AddComponent<Text>();
            // Uses the static font loaded at the start of Build. Labels never catch pointer input.
            text.font = font; text.text = value; text.fontSize = fontSize; text.color = color; text.alignment = alignment; text.raycastTarget = false; return text;
        }
        /// <summary>A text placed from its parent's top-left corner, y counting down.</summary>
        static Text Line(string name, Transform parent, float x, float y, float width, float height, string value, int fontSize, Color color, TextAnchor alignment = TextAnchor.UpperLeft)
            => Label(name, parent, TL, TL, V(x, -y), V(width, height), value, fontSize, color, alignment);
        static Button Press(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size, string label, out Text text, bool primary = false)
        {
            var rect = Ui(name, parent, anchor, pivot, position, size); var image = rect.gameObject.AddComponent<Image>();
            // Primary buttons get an amber fill with dark Ink text and the others a dark green
            // fill with Ivory text; the image stays a raycast target so the button can be clicked.
            image.color = primary ? new Color(.86f, .55f, .24f, .96f) : new Color(.22f, .26f, .22f, .94f); image.raycastTarget = true;
            var button = rect.gameObject.AddComponent<Button>();
            // The label fills the whole button, and the caller receives it through the out
            // parameter to change its wording later.
            text = Label(name + " label", rect, MC, MC, Vector2.zero, size, label, 22, primary ? Ink : Ivory, TextAnchor.MiddleCenter); return button;
        }
        /// <summary>A night tab: its button graphic is a CampPanelGraphic and its child Text is the label.</summary>
        static Button Tab(string name, Transform parent, float x, string label)
        {
            var rect = Ui(name, parent, TL, TL, V(x, 0), V(224, 52)); var panel = rect.gameObject.AddComponent<CampPanelGraphic>();
            // The panel graphic is made a raycast target, unlike ordinary panels, so the tab's
            // whole area can be clicked.
            panel.raycastTarget = true; panel.radius = 14; panel.shadow = false; var button = rect.gameObject.AddComponent<Button>();
            Label(name + " label", rect, MC, MC, Vector2.zero, V(224, 52), label, 22, Ivory, TextAnchor.MiddleCenter); return button;
        }
        static Slider Bar(string name, Transform parent, float y)
        {
            // The track image is the raycast target for the whole 464 × 32 bar; no handle is
            // created, so the slider has only a track and a fill.
            var rect = Ui(name, parent, TL, TL, V(48, -y), V(464, 32)); var image = rect.gameObject.AddComponent<Image>(); image.color = Track; image.raycastTarget = true;
            // The fill starts with zero size inside an 8 px-high fill area. When the Slider
            // updates its visuals, it sets the fill's anchors to the value's fraction of that
            // area.
            var fill = Picture(name + " fill", Ui(name + " fill area", rect, ML, ML, Vector2.zero, V(464, 8)), ML, ML, Vector2.zero, Vector2.zero, Amber);
            // Values run from 0 to 1, matching the volume sliders.
            var slider = rect.gameObject.AddComponent<Slider>(); slider.minValue = 0; slider.maxValue = 1; slider.fillRect = fill.rectTransform; return slider;
        }
        static Toggle Check(string name, Transform parent, float y, string label)
        {
            // A near-transparent image (alpha .01) makes the whole row, label included, clickable
            // without drawing a visible background.
            var rect = Ui(name, parent, TL, TL, V(48, -y), V(464, 44)); var image = rect.gameObject.AddComponent<Image>(); image.color = new Color(0, 0, 0, .01f); image.raycastTarget = true;
            var box = Picture(name + " box", rect, ML, ML, V(4, 0), V(32, 32), Track).transform;
            Line(name + " label", rect, 52, 8, 400, 30, label, 22, Ivory);
            // The checkmark is the toggle's graphic, which the Toggle shows or hides with isOn; it
            // starts off.
            var toggle = rect.gameObject.AddComponent<Toggle>(); toggle.graphic = Picture(name + " checkmark", box, MC, MC, Vector2.zero, V(20, 20), Amber); toggle.isOn = false; return toggle;
        }
        static Outline Focus(Component target)
        { var outline = target.gameObject.AddComponent<Outline>(); outline.effectColor = new Color(1f, .72f, .35f, .95f); outline.effectDistance = V(3, -3); outline.enabled = false; return outline; }
        static RectTransform QuestCard(string name, Transform parent, float y, string title, out Text counter, out Text description, out Text reward)
        {
            // Every card is 400 × 150 and anchored at its top-left, so y is the card's distance
            // down from the top of the quest column.
            var card = Panel(name, parent, TL, TL, V(0, -y), V(400, 150));
            Line(name + " title", card, 24, 16, 260, 28, title, 22, Amber);
            // The counter is right-aligned at x 280 with a width of 96, ending 24 px from the
            // card's right edge, matching the 24 px left margin.
            counter = Line(name + " counter", card, 280, 14, 96, 32, "", 26, Ivory, TextAnchor.UpperRight);
            description = Line(name + " text", card, 24, 54, 352, 28, "", 20, Ivory);
            reward = Line(name + " reward", card, 24, 90, 352, 44, "", 18, Muted);
            return card;
        }
        static void Motion(CampAudio audio, bool sound, params RectTransform[] cards)
        {
            foreach (var card in cards)
            { var motion = card.gameObject.AddComponent<CampWindowMotion>(); motion.audio = audio; motion.scaleTarget = card; motion.sound = sound; }
        }
    }
}
