// The Unity editor's part: builds the game scene the way its scene and asset files would hold it,
// with blank sprites and clips and plain, playable values. It is build scene 0.
using System;
using System.Linq;
using System.Reflection;
using _Scripts.Configs;
using _Scripts.Scriptable_Objects.Configs;
using _Scripts.UI;
using Data_transfer;
using DefaultNamespace;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds the whole playable scene in code: assets and templates first, then world objects, then
/// the UI, and last the GameLifetimeScope that ties them together. Private serialized fields are
/// filled through Set by name. A field renamed in a script must therefore be renamed in the string
/// here too, or Build throws. The public fields hold the objects Host reads and clicks.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Used both as the Block template's layer and in the legs' mask 1 &lt;&lt; 6 = 64, so changing
    /// it here moves both together.
    /// </summary>
    public const int BlockLayer = 6;
    /// <summary>
    /// Each name becomes one Sound with a single blank clip. SfxPlayer looks sounds up by exact
    /// name, and for a name missing here it logs a warning and plays nothing.
    /// </summary>
    static readonly string[] SoundNames =
        { "BlockHit", "BlockBreak", "GoldAdd", "SparkAdd", "WindowOpen", "ButtonClick", "CoreWindup", "CoreIgnite", "LegStep", "LegMove" };

    /// <summary>The objects of the scene loaded last.</summary>
    public static GameScene Current { get; private set; }

    /// <summary>
    /// Set during Build and null until scene 0 has loaded; Host reads them to describe the screen.
    /// </summary>
    public DrillController Drill;
    public SparkSystem Spark;
    public DepthTracker Depth;
    public BlockGenerator Generator;
    public Camera Camera;
    public CinemachineImpulseSource Impulses;
    public GameLifetimeScope Scope;
    public TMP_Text GoldText, DepthText, BriefingHeader, BriefingBody, BriefingLabel, StationGold, VictoryTime, VictoryBlocks;
    public Slider DepthSlider, SparkSlider;
    public CanvasGroup Cover, Flash;
    public SlidingPanelView BriefingPanel, StationPanel, DefeatPanel, VictoryPanel;
    public UpgradeCardView[] Cards;
    public AudioSource[] Ambience;

    /// <summary>
    /// Gives build scene 0 a loader that builds a fresh GameScene and stores it in Current, so
    /// after each load Current points at the newest objects.
    /// </summary>
    public static void Register() => UnityEngine.SceneManagement.SceneManager.AddScene(0, () => Current = new GameScene().Build());

    /// <summary>Sets a serialized field, private or an auto-property's backing field, as the deserializer would.</summary>
    public static T Set<T>(T target, string field, object value)
    {
        // Walks up through the base types because DeclaredOnly makes GetField see only the fields
        // one type declares itself. A private field of a base class is found only at the class
        // that declares it.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            // Tries the plain name first, then the backing field of an auto-property of that name,
            // so "Duration" reaches CameraShakePreset's property with its private setter.
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    ?? t.GetField($"<{field}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            f.SetValue(target, value);
            // Returning the target lets calls nest: Set(Set(x, "a", 1), "b", 2) sets a, then b, on
            // the same x.
            return target;
        }
        // Reached when no type in the chain has either field, as with a misspelled name, so Build
        // stops here instead of leaving a field unset.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static GameObject Go(string name, Transform parent, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the position below is local to the parent; a null parent
        // puts the object at the scene root.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static GameObject Ui(string name, Transform parent, float width = 200f, float height = 60f, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
    }

    static T Text<T>(string name, Transform parent, float y = 0f) where T : TMP_Text => Ui(name, parent, 600f, 60f, 0f, y).AddComponent<T>();

    static T Asset<T>(params object[] fields) where T : ScriptableObject, new()
    {
        var asset = ScriptableObject.CreateInstance<T>();
        // Reads the arguments as name, value pairs: ("Duration", 0.4f, "Strength", 0.6f) makes two
        // Set calls. An odd count throws at the last name. Fields not named keep the asset's own
        // defaults, as with SparkConfig below.
        for (int i = 0; i < fields.Length; i += 2) Set(asset, (string)fields[i], fields[i + 1]);
        return asset;
    }

    static CameraShakePreset Shake(float duration, float strength) => Asset<CameraShakePreset>("Duration", duration, "Strength", strength);

    /// <summary>
    /// Each clip is 8820 samples at 44100 Hz mono, which is 0.2 seconds, and the single layer plays
    /// at 0.8 volume.
    /// </summary>
    static Sound Sound(string name) => new()
    {
        name = name,
        layers = new[] { new SoundLayer { clips = new[] { AudioClip.Create(name, 8820, 1, 44100, false) }, volume = 0.8f } }
    };

    /// <summary>
    /// Each (cost, value) pair is one level, in order, so SparkCapacity's level 1 costs 10 and has
    /// the value 25. Every upgrade below has three levels, matching the three level segments on
    /// each card.
    /// </summary>
    static UpgradeConfig Upgrade(UpgradeType type, params (int cost, float value)[] levels) =>
        Asset<UpgradeConfig>("Type", type, "Levels", levels.Select(l => new UpgradeConfig.LevelData { Cost = l.cost, Value = l.value }).ToArray());

    (BackdropView, SlidingPanelView, Transform) Window(string name, Transform canvas, SlideDirection direction)
    {
        // The backdrop and the 800 by 600 panel are siblings under a full-screen root. Callers
        // fill the returned panel transform and put their view on its parent, the root.
        var root = Ui(name, canvas, 1920f, 1080f);
        var backdropGo = Ui(name + "Backdrop", root.transform, 1920f, 1080f);
        var backdrop = Set(backdropGo.AddComponent<BackdropView>(), "_canvasGroup", backdropGo.AddComponent<CanvasGroup>());
        var panelGo = Ui(name + "Panel", root.transform, 800f, 600f);
        var panel = panelGo.AddComponent<SlidingPanelView>();
        // _cg is the panel's only CanvasGroup. Host.Shown reads its alpha, and Host.Click refuses
        // any button under the panel while this group does not block raycasts or is not
        // interactable.
        Set(Set(Set(panel, "_rect", panelGo.transform), "_cg", panelGo.AddComponent<CanvasGroup>()), "_direction", direction);
        return (backdrop, panel, panelGo.transform);
    }

    Button RestartButton(string name, Transform parent)
    {
        // Host.Click finds buttons through GameObject.Find by name, so each restart button gets a
        // name of its own.
        var button = Ui(name, parent, 240f, 70f, 0f, -200f).AddComponent<Button>();
        Set(button.gameObject.AddComponent<SceneRestartButton>(), "_button", button);
        return button;
    }

    GameScene Build()
    {
        // An inactive root keeps every template under it inactive in the hierarchy, so the
        // templates neither run nor show.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Assets
        var sfxSource = Go("SfxSource", prefabs.transform).AddComponent<AudioSource>();
        // SfxPlayer copies this source for a layer whenever every earlier copy is still playing.
        var sfxConfig = Asset<SfxConfig>("SfxObject", sfxSource, "Sounds", SoundNames.Select(Sound).ToArray());
        var drillConfig = Asset<DrillConfig>("GripSpeedMultiplier", 0.35f);
        var sparkConfig = Asset<SparkConfig>();
        var stone = Asset<BlockConfig>("Sprite", new Sprite(), "HitParticleColor", new Color(0.55f, 0.45f, 0.35f), "BreakParticleColor", new Color(0.45f, 0.35f, 0.25f));
        var ore = Asset<ResourceConfig>("OverlaySprite", new Sprite(), "MineralReward", 5);
        var crystal = Asset<ResourceConfig>("OverlaySprite", new Sprite(), "SparkReward", 15f);
        // The cards are made once per UpgradeType value, not from this list.
        var database = Asset<UpgradeDatabase>("Upgrades", new[]
        {
            Upgrade(UpgradeType.SparkCapacity, (10, 25f), (30, 50f), (60, 100f)),
            Upgrade(UpgradeType.Mobility, (10, 1.5f), (25, 3f), (50, 5f)),
            Upgrade(UpgradeType.DrillingPower, (15, 1f), (35, 2f), (70, 3f))
        });

        // Prefabs
        ParticleSystem Particles(string name) => Go(name, prefabs.transform).AddComponent<ParticleSystem>();
        var blockGo = Go("Block", prefabs.transform);
        // Layer 6 puts every block inside the legs' _blockLayer mask.
        blockGo.layer = BlockLayer;
        blockGo.AddComponent<BoxCollider2D>();
        var block = blockGo.AddComponent<Block>();
        Set(block, "_baseRenderer", blockGo.AddComponent<SpriteRenderer>());
        Set(block, "_resourceRenderer", Go("Resource", blockGo.transform).AddComponent<SpriteRenderer>());
        Set(block, "_hitParticlesPrefab", Particles("HitParticles"));
        Set(block, "_breakParticlesPrefab", Particles("BreakParticles"));
        Set(block, "_breakShakePreset", Shake(0.15f, 0.4f));

        var module = Go("StationModule", prefabs.transform);
        module.AddComponent<SpriteRenderer>();

        var elevatorGo = Go("Elevator", prefabs.transform);
        var trigger = elevatorGo.AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        trigger.size = new Vector2(2f, 1f);
        var elevator = elevatorGo.AddComponent<StationElevator>();
        Set(Set(elevator, "_triggerCollider", trigger), "_railLine", elevatorGo.AddComponent<LineRenderer>());

        var coreGo = Go("EarthCore", prefabs.transform);
        var core = coreGo.AddComponent<EarthCore>();
        var coreCamera = Go("CoreCamera", coreGo.transform).AddComponent<CinemachineCamera>();
        // An orthographic size of 10 shows 20 units of height, since the size is half the view's
        // height.
        coreCamera.Lens.OrthographicSize = 10f;
        Set(core, "_surfacePoint", Go("SurfacePoint", coreGo.transform, 0f, 21f).transform);
        Set(core, "_coreCamera", coreCamera);
        Set(core, "_coreLight", coreGo.AddComponent<Light2D>());
        Set(core, "_igniteParticles", Particles("IgniteParticles"));
        Set(Set(core, "_windupShakePreset", Shake(0.4f, 0.6f)), "_igniteShakePreset", Shake(0.8f, 1.5f));

        // Scene objects
        var scope = new GameObject("GameLifetimeScope").AddComponent<GameLifetimeScope>();
        var world = new GameObject("World");

        var drillGo = Go("Drill", null, 0f, 1.5f);
        var body = drillGo.AddComponent<Rigidbody2D>();
        drillGo.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        Drill = drillGo.AddComponent<DrillController>();
        Set(Set(Drill, "_config", drillConfig), "_rb", body);
        Set(Set(Drill, "_visualRoot", Go("Visual", drillGo.transform).transform), "_hitShakePreset", Shake(0.1f, 0.2f));
        Spark = drillGo.AddComponent<SparkSystem>();
        Set(Set(Spark, "_config", sparkConfig), "_sparkLight", Go("SparkLight", drillGo.transform).AddComponent<Light2D>());
        Set(drillGo.AddComponent<SparkCollector>(), "_sparkSystem", Spark);
        var legs = drillGo.AddComponent<LegsController>();
        legs.body = drillGo.transform;
        ProceduralLeg Leg(string side, float x)
        {
            // For side x, the leg root sits at x / 2 and its foot target at (x, -0.5). The left
            // leg is at -0.3 with its foot at (-0.6, -0.5).
            var leg = Go("Leg" + side, drillGo.transform, x * 0.5f).AddComponent<ProceduralLeg>();
            Set(Set(leg, "_legsController", legs), "_ikTarget", Go("Foot" + side, drillGo.transform, x, -0.5f).transform);
            Set(Set(Set(leg, "_blockLayer", (LayerMask)(1 << BlockLayer)), "_stepSfx", "LegStep"), "_legMoveSfx", "LegMove");
            return leg;
        }
        Set(Set(legs, "groupA", new[] { Leg("Left", -0.6f) }), "groupB", new[] { Leg("Right", 0.6f) });

        Depth = Set(Set(new GameObject("DepthTracker").AddComponent<DepthTracker>(), "_drillTransform", drillGo.transform), "TargetDepth", 100);

        Generator = new GameObject("BlockGenerator").AddComponent<BlockGenerator>();
        // Sets each named BlockGenerator field from the pairs below, in order; a name that matches
        // no field throws, as in Set.
        foreach (var (field, value) in new (string, object)[]
        {
            ("_blockPrefab", block), ("_stoneConfig", stone), ("_stationPrefab", module), ("_elevatorPrefab", elevator),
            ("_corePrefab", core), ("_drillTransform", drillGo.transform), ("_spawnRoot", world.transform),
            ("_hardnessLayers", new[]
            {
                new BlockGenerator.HardnessLayerData { Hp = 2, Scale = 0.15f, Threshold = 0.6f },
                new BlockGenerator.HardnessLayerData { Hp = 3, Scale = 0.1f, Threshold = 0.7f, Offset = new Vector2(40f, 40f) }
            }),
            ("_resourceLayers", new[]
            {
                new BlockGenerator.ResourceLayerData { Resource = ore, Scale = 0.35f, Threshold = 0.65f, Offset = new Vector2(100f, 0f) },
                new BlockGenerator.ResourceLayerData { Resource = crystal, Scale = 0.3f, Threshold = 0.7f, Offset = new Vector2(0f, 200f) }
            })
        })
            Set(Generator, field, value);

        var cameraGo = new GameObject("Main Camera");
        Camera = cameraGo.AddComponent<Camera>();
        // Color keys sit at 0, 0.5 and 1; no alpha keys are given, so the gradient keeps its
        // default alpha keys.
        var gradient = new Gradient
        {
            colorKeys = new[]
            {
                new GradientColorKey(new Color(0.35f, 0.25f, 0.15f), 0f), new GradientColorKey(new Color(0.45f, 0.15f, 0.05f), 0.5f),
                new GradientColorKey(new Color(0.6f, 0.1f, 0.02f), 1f)
            }
        };
        Set(Set(cameraGo.AddComponent<DepthBackgroundController>(), "_camera", Camera), "_depthGradient", gradient);
        Impulses = new GameObject("ImpulseSource").AddComponent<CinemachineImpulseSource>();
        var followCamera = new GameObject("FollowCamera").AddComponent<CinemachineCamera>();
        followCamera.Priority = 10;

        var ambience = new GameObject("Ambience");
        Ambience = new[] { ("Wind", 0.6f), ("Hum", 0.3f) }.Select(a =>
        {
            // Each ambience clip is 441000 samples at 44100 Hz, which is 10 seconds, and it loops.
            // Wind plays at 0.6 volume and Hum at 0.3.
            var source = Go(a.Item1, ambience.transform).AddComponent<AudioSource>();
            (source.clip, source.volume, source.loop) = (AudioClip.Create(a.Item1, 441000, 1, 44100, false), a.Item2, true);
            return source;
        }).ToArray();
        Set(ambience.AddComponent<AudioSourcesFadeIn>(), "_audioSources", Ambience);

        // UI
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UiButtonAudioHandler), typeof(UiButtonScaleHandler));
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        var ui = canvas.transform;

        GoldText = Text<TextMeshProUGUI>("GoldText", ui, 500f);
        Set(Set(GoldText.gameObject.AddComponent<GoldView>(), "_goldText", GoldText), "_format", "{0} g");
        var depthView = Ui("DepthView", ui).AddComponent<DepthView>();
        DepthSlider = Ui("DepthSlider", depthView.transform).AddComponent<Slider>();
        // DepthText is assigned inside the Set call, so the public field and the view hold the
        // same text.
        Set(Set(depthView, "_depthText", DepthText = Text<TextMeshProUGUI>("DepthText", depthView.transform)), "_progressSlider", DepthSlider);
        SparkSlider = Ui("SparkSlider", ui).AddComponent<Slider>();
        Set(SparkSlider.gameObject.AddComponent<SparkView>(), "_chargeSlider", SparkSlider);
        Flash = Ui("ScreenFlash", ui, 1920f, 1080f).AddComponent<CanvasGroup>();
        Set(Flash.gameObject.AddComponent<ScreenFlashView>(), "_canvasGroup", Flash);

        var (backdrop, panel, panelRoot) = Window("Briefing", ui, SlideDirection.Bottom);
        BriefingPanel = panel;
        // The view sits on the window root, the panel's parent, as the other window views below
        // do.
        var briefing = panelRoot.parent.gameObject.AddComponent<MissionBriefingView>();
        // Content holds both the page text and the controls diagram. Host tells the pages apart by
        // whether TextContainer, BriefingHeader's parent, is active itself.
        var content = Ui("Content", panelRoot, 760f, 480f).AddComponent<CanvasGroup>();
        var textContainer = Ui("TextContainer", content.transform, 760f, 480f);
        BriefingHeader = Text<TMP_Text>("Header", textContainer.transform, 180f);
        BriefingBody = Text<TMP_Text>("Body", textContainer.transform);
        var controls = Ui("ControlsDiagram", content.transform, 600f, 400f);
        controls.AddComponent<Image>();
        var action = Ui("BriefingButton", panelRoot, 240f, 70f, 0f, -250f).AddComponent<Button>();
        BriefingLabel = Text<TMP_Text>("Label", action.transform);
        // The three pages come in order: mission, spark, and a page whose only content is the
        // controls diagram, with no header or body.
        foreach (var (field, value) in new (string, object)[]
        {
            ("_panel", panel), ("_backdrop", backdrop), ("_actionButton", action), ("_buttonLabel", BriefingLabel), ("_contentGroup", content),
            ("_textContainer", textContainer), ("_headerText", BriefingHeader), ("_bodyText", BriefingBody),
            ("_pages", new[]
            {
                new MissionBriefingView.BriefingPage { Header = "// mission", HeaderColor = new Color(1f, 0.8f, 0.3f), Body = "Drill down to the Earth's core and strike it." },
                new MissionBriefingView.BriefingPage { Header = "// spark", HeaderColor = new Color(0.3f, 0.9f, 1f), Body = "Your spark drains while you dig. Crystals and stations refill it; gold buys upgrades." },
                new MissionBriefingView.BriefingPage { CustomContent = controls }
            })
        })
            Set(briefing, field, value);

        (backdrop, panel, panelRoot) = Window("UpgradeStation", ui, SlideDirection.Right);
        StationPanel = panel;
        var station = panelRoot.parent.gameObject.AddComponent<UpgradeStationView>();
        StationGold = Text<TextMeshProUGUI>("StationGold", panelRoot, 250f);
        // One card is made per UpgradeType value, spaced 250 apart from x = -250; with three types
        // the cards sit at -250, 0 and 250.
        Cards = Enum.GetValues<UpgradeType>().Select((type, i) =>
        {
            var card = Ui("Card" + type, panelRoot, 220f, 300f, -250f + 250f * i).AddComponent<UpgradeCardView>();
            Set(Set(card, "Type", type), "_buyButton", Ui("Buy" + type, card.transform, 200f, 60f, 0f, -100f).AddComponent<Button>());
            Set(card, "_costText", Text<TextMeshProUGUI>("Cost" + type, card.transform, 0f));
            // Three segments sit at x -60, 0 and 60. Host counts a card's level as its Images
            // whose green is above 0.5, so these segments must stay the only Images under a card.
            return Set(card, "_levelSegments", Enumerable.Range(0, 3).Select(s => Ui($"Segment{type}{s}", card.transform, 50f, 20f, -60f + 60f * s, 100f).AddComponent<Image>()).ToArray());
        }).ToArray();
        var proceed = Ui("ProceedButton", panelRoot, 240f, 70f, 0f, -250f).AddComponent<Button>();
        foreach (var (field, value) in new (string, object)[] { ("_panel", panel), ("_backdrop", backdrop), ("_goldText", StationGold), ("_proceedButton", proceed), ("_cards", Cards) })
            Set(station, field, value);

        (backdrop, panel, panelRoot) = Window("Defeat", ui, SlideDirection.Top);
        DefeatPanel = panel;
        Set(Set(panelRoot.parent.gameObject.AddComponent<DefeatView>(), "_panel", panel), "_backdrop", backdrop);
        RestartButton("DefeatRestart", panelRoot);

        (backdrop, panel, panelRoot) = Window("Victory", ui, SlideDirection.Top);
        VictoryPanel = panel;
        VictoryTime = Text<TMP_Text>("VictoryTime", panelRoot, 100f);
        VictoryBlocks = Text<TMP_Text>("VictoryBlocks", panelRoot);
        var victory = panelRoot.parent.gameObject.AddComponent<VictoryView>();
        Set(Set(Set(Set(victory, "_panel", panel), "_backdrop", backdrop), "_timeText", VictoryTime), "_blocksText", VictoryBlocks);
        RestartButton("VictoryRestart", panelRoot);

        Cover = Ui("SceneTransition", ui, 1920f, 1080f).AddComponent<CanvasGroup>();
        // Created after every other UI child of the canvas, so in Unity it draws on top of them;
        // Host prints its alpha as cover.
        var transition = Set(Cover.gameObject.AddComponent<SceneTransitionView>(), "_canvasGroup", Cover);

        // The scope is wired last because it needs the drill, generator, depth tracker and spark
        // built above, plus the transition view from the UI.
        foreach (var (field, value) in new (string, object)[]
        {
            ("_drillController", Drill), ("_blockGenerator", Generator), ("_depthTracker", Depth), ("_sparkSystem", Spark),
            ("_impulseSource", Impulses), ("_camera", followCamera), ("_sceneTransitionView", transition), ("_sfxConfig", sfxConfig),
            ("_upgradeDatabase", database)
        })
            Set(scope, field, value);
        // Only the canvas, the drill and the main camera are listed here; World, DepthTracker,
        // BlockGenerator and the other roots are not.
        scope.autoInjectGameObjects.AddRange(new[] { canvas, drillGo, cameraGo });
        Scope = scope;
        return this;
    }
}
