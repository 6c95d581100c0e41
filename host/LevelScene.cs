/*
 * Builds the level scene's objects in code. Build makes the scene's controllers, cameras, canvas
 * and panels, then fills MainLevelScript's fields with the objects and prefabs that the helper
 * methods below return. Data flows one way: from each helper's return value into fields of the
 * level, game panel, disaster controller, toolkit or explore panel. The helpers share no state
 * except the TOOL_COSTS table, which Build and ExplorePanel both walk by index. Many pieces are
 * switched off right after they are made, so the scene starts with them hidden; a child object is
 * made while its parent is still active and the parent is hidden last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Scene 3, the level: MainLevelScript and everything it drives, the level's prefabs, the pre-game panel,
// the toolkit, the game panel, the pause menu and the tutorial panel.
public static class LevelScene
{
    /// <summary>
    /// Cost per tool, indexed by MarketPrefabScript.ToolType value: entry i is the cost of
    /// (ToolType)i, so entry 0 pairs the key ((ToolType)0).ToString() with cost 300. Its 20 entries
    /// set how many ToolParam entries Build adds and how many tool buttons ExplorePanel makes. An
    /// index with no named ToolType value would give its digits as the key, since C# enum ToString
    /// does that.
    /// </summary>
    static readonly int[] TOOL_COSTS = { 300, 500, 400, 800, 200, 300, 1000, 300, 100, 600, 400, 100, 300, 500, 100, 300, 0, 400, 400, 600 };

    /// <summary>
    /// Runs top to bottom once. The level manager is made early, because the game panel's
    /// evacuation buttons need its click methods. Its remaining fields are filled after the game
    /// panel and toolkit exist.
    /// </summary>
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Level);
        Kit.Data();
        Kit.Sound();
        Jukebox();
        // The train stop gets only an Animator here; this file assigns it no controller or clips.
        Make<TrainStop>("TrainStop").gameObject.AddComponent<Animator>();

        // cameras and background
        Camera ui = Kit.Cam("UICamera", 540.0f, false);
        // The world camera (last argument true, unlike the UI camera) carries CameraControlScript,
        // which is handed the UI camera and the background renderer below.
        Camera main = Kit.Cam("Main Camera", 5.0f, true);
        CameraControlScript cameraControl = main.gameObject.AddComponent<CameraControlScript>();
        cameraControl.CameraUI = ui;
        cameraControl.BackgroundRatio = Kit.Make<SpriteRenderer>("Background");
        cameraControl.BackgroundRatio.sprite = Kit.Art("Background", 3200.0f, 1080.0f);

        // Made before the canvas exists, so its game-over fader can only be attached at the end of
        // Build, once the canvas transform c is there.
        DisasterController disaster = Disaster();
        MainLevelScript level = Kit.Make<MainLevelScript>("MainLevelScript");
        Canvas canvas = Kit.Make<Canvas>("Canvas");
        // The same UI camera is also passed to RedMarker and Toolkit below.
        canvas.worldCamera = ui;
        Transform c = canvas.transform;

        // the game panel and its UI markers
        GamePanelScript gamePanel = Kit.Make<GamePanelScript>("GamePanel", c);
        // GameUI sits directly under the canvas, not under the game panel, so hiding the panel at
        // the end of this block leaves GameUI active.
        gamePanel.GameUiParent = Kit.New("GameUI", c, typeof(RectTransform)).transform;
        gamePanel.GameUiPrefabs = UiPrefabs();
        gamePanel.ButtonImages.PauseSprite = Kit.Art("Pause");
        gamePanel.ButtonImages.PlaySprite = Kit.Art("Play");
        // Two fast-forward sprites, in the order Speed1, Speed2.
        gamePanel.ButtonImages.FastForwardSprites.AddRange(new[] { Kit.Art("Speed1"), Kit.Art("Speed2") });
        gamePanel.PauseButton = Kit.Btn("Pause", gamePanel.PauseButtonClicked, gamePanel.transform);
        gamePanel.FastForwardButton = Kit.Btn("FastForward", gamePanel.FastForwardButtonClicked, gamePanel.transform);
        // Both evacuation buttons call methods on the level manager, not on the game panel,
        // although they are children of the panel.
        gamePanel.EvacuationButton = Kit.Btn("Evacuate", level.EvacuateClicked, gamePanel.transform);
        gamePanel.RedEvacuationButton = Kit.Btn("RedEvacuate", level.RedEvacuateClicked, gamePanel.transform);
        // Hidden from the start; the same Button is also stored on the level as
        // EvacButtons.RedderButton.
        gamePanel.RedEvacuationButton.gameObject.SetActive(false);
        // The pause menu is parented to the canvas, not to the game panel, so it is not hidden
        // along with the panel.
        gamePanel.PauseMenu = PauseMenu(c);
        gamePanel.ObservatoryPanel = Kit.Make<ObservatoryPanelScript>("ObservatoryPanel", c);
        // DeepMonitor is the child that holds both warning lights. Only it is hidden, while the
        // observatory panel object itself stays active.
        gamePanel.ObservatoryPanel.Panel = Kit.New("DeepMonitor", gamePanel.ObservatoryPanel.transform);
        gamePanel.ObservatoryPanel.WarningLight0 = Kit.Img("WarningLight0", gamePanel.ObservatoryPanel.Panel.transform);
        gamePanel.ObservatoryPanel.WarningLight1 = Kit.Img("WarningLight1", gamePanel.ObservatoryPanel.Panel.transform);
        gamePanel.ObservatoryPanel.Panel.SetActive(false);
        // The toolkit is a child of the game panel, so it is inactive in the hierarchy for as long
        // as the panel is.
        ToolkitScript toolkit = Toolkit(gamePanel.transform, ui);
        // Deactivated only after all of its children have been made.
        gamePanel.gameObject.SetActive(false);

        // the level manager's inspector
        level.CameraControl = cameraControl;
        level.Toolkit = toolkit;
        level.Panels.GamePanel = gamePanel;
        level.EvacButtons.RedderButton = gamePanel.RedEvacuationButton;
        // Starts hidden.
        level.HUD.MonitoringHUD = Kit.New("MonitoringHUD", c);
        level.HUD.MonitoringHUD.SetActive(false);
        level.HUD.IGM = Kit.Make<IGMScript>("IGM", c);
        level.HUD.IGM.MessageText = Kit.Label("Message", level.HUD.IGM.transform);
        // The message label starts hidden, while its IGM parent stays active.
        level.HUD.IGM.MessageText.gameObject.SetActive(false);
        level.HUD.TimeText = Kit.Label("Time", c);
        // The results panel stays active until its last child, the level-name label, has been
        // added, and is hidden after that.
        level.HUD.ResultPanel = Kit.New("Results", c);
        level.HUD.ResultText = Kit.Label("ResultText", level.HUD.ResultPanel.transform);
        // An empty object at the scene root, with no parent.
        level.PathTable = Kit.New("PathTable").transform;
        // A prefab carrying only a SpriteRenderer and no art.
        level.DisasterNodePrefab = Kit.Prefab("DisasterNode", typeof(SpriteRenderer));
        // Both red markers get the same follower, image and size setup; only their names differ.
        level.TheRedLine = RedMarker("RedLine", c, ui);
        level.TheRedBar = RedMarker("RedBar", c, ui);
        level.ToolPrefabs = ToolPrefabs();
        level.LevelPrefabs = LevelPrefabs();
        level.VehicleCowSprite = Kit.Art("CowInTruck");
        // Five colours by index: 0 red, 1 orange (1, 0.5, 0), 2 yellow, 3 cyan, 4 green.
        foreach (Color color in new[] { Color.red, new Color(1.0f, 0.5f, 0.0f), Color.yellow, Color.cyan, Color.green })
        {
            level.AwarenessCircleColors.Add(color);
        }
        // One VehicleSpriteParam per VillagerEnum value below TOTAL. Entry i uses art named with
        // i, so entry 0 uses Truck0, Driver0 and Passenger0.
        for (int i = 0; i < (int)VillagerLogic.VillagerEnum.TOTAL; ++i)
        {
            level.VehicleSpriteLibrary.Add(new MainLevelScript.VehicleSpriteParam { TruckSprite = Kit.Art("Truck" + i), Driver = Kit.Art("Driver" + i), Passenger = Kit.Art("Passenger" + i) });
        }
        // Father has weight 2.0 and the other two have 1.0 each. Of the total weight of 4.0,
        // Father therefore holds half and each of the others a quarter.
        level.VillagerList.Add(new MainLevelScript.VillagersWeightParam { VillagerPrefab = Villager("Father", VillagerLogic.VillagerEnum.Father, false), Weight = 2.0f });
        level.VillagerList.Add(new MainLevelScript.VillagersWeightParam { VillagerPrefab = Villager("Grandma", VillagerLogic.VillagerEnum.Grandma, false), Weight = 1.0f });
        // The Worker, of type WorkGangman, is the only villager built with a seismometer child.
        level.VillagerList.Add(new MainLevelScript.VillagersWeightParam { VillagerPrefab = Villager("Worker", VillagerLogic.VillagerEnum.WorkGangman, true), Weight = 1.0f });
        // For each cost, the key is the tool type's name and the icon is the art "Tool" plus that
        // key. With a key of Road, for example, the icon would be ToolRoad.
        for (int i = 0; i < TOOL_COSTS.Length; ++i)
        {
            string key = ((MarketPrefabScript.ToolType)i).ToString();
            level.Tools.Add(new MainLevelScript.ToolParam { Key = key, Cost = TOOL_COSTS[i], Icon = Kit.Art("Tool" + key) });
        }
        // Registers the prefabs that the level fetches by path. This happens before the explore
        // panel is made.
        LevelAssets();

        // the pre-game panel, after the level manager: it reads what the level loaded
        ExplorePanelScript explore = ExplorePanel(c, level);
        level.Panels.ExplorePanel = explore;
        // The label lives inside the results panel but is owned by the explore panel script, which
        // is why it can only be set once that script exists.
        explore.ResultScreenLevelName = Kit.Label("LevelName", level.HUD.ResultPanel.transform);
        level.HUD.ResultPanel.SetActive(false);

        // A* test: Go sends the level's villagers (made as it loads, so handed in then) to the node typed in Destination
        AStarTest astar = Make<AStarTest>("AStarTest", c);
        astar.DestInput = Make<InputField>("Destination", c);
        Kit.Btn("Go", () =>
        {
            astar.VillagerList = new List<VillagerLogic>(UnityEngine.Object.FindObjectsOfType<VillagerLogic>());
            astar.TriggerGo();
        }, c);

        // The fader comes from Fader, so it starts inactive.
        disaster.GSFadeOut = Fader("GameOverFade", c);
        Kit.Tutorial("Level", c);
    }

    /// <summary>
    /// A shorthand for Kit.Make with the same name and parent; a parent of null is passed on
    /// unchanged.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return Kit.Make<T>(name, parent);
    }

    /// <summary>
    /// The track list holds Calm at index 0 and Danger at index 1. The music source starts on index
    /// 0 and loops, and TrackToPlayOnStart is also 0, so both point at Calm. A separate root object
    /// holds the drum layer with MusicSync.
    /// </summary>
    static void Jukebox()
    {
        OddityJukebox jukebox = Make<OddityJukebox>("Jukebox");
        jukebox.Tracks.Add(AudioClip.Create("Calm", 60.0f));
        jukebox.Tracks.Add(AudioClip.Create("Danger", 60.0f));
        jukebox.MusicSource = jukebox.gameObject.AddComponent<AudioSource>();
        jukebox.MusicSource.clip = jukebox.Tracks[0];
        jukebox.MusicSource.loop = true;
        // This index has to stay within the two tracks added above.
        jukebox.gameObject.AddComponent<JukeboxTrackChanger>().TrackToPlayOnStart = 0;
        AudioSource layer = Kit.Make<AudioSource>("MusicLayer");
        layer.clip = AudioClip.Create("Drums", 60.0f);
        layer.gameObject.AddComponent<MusicSync>();
    }

    /// <summary>
    /// An image that carries OddityFaderUI and starts inactive; this file makes three of them
    /// (GameOverFade, FadeOut).
    /// </summary>
    static OddityFaderUI Fader(string name, Transform parent)
    {
        OddityFaderUI fader = Kit.Img(name, parent).gameObject.AddComponent<OddityFaderUI>();
        fader.gameObject.SetActive(false);
        return fader;
    }

    /// <summary>
    /// A follower image sized 10 by 40 in sizeDelta units that is told about the UI camera. It
    /// returns the GameObject rather than the component, because the level's fields take objects.
    /// </summary>
    static GameObject RedMarker(string name, Transform parent, Camera ui)
    {
        PointUIFollower follower = Make<PointUIFollower>(name, parent);
        follower.CameraUI = ui;
        follower.gameObject.AddComponent<Image>();
        follower.GetComponent<RectTransform>().sizeDelta = new Vector2(10.0f, 40.0f);
        return follower.gameObject;
    }

    /// <summary>
    /// active defaults to true. The hazard effects that start off pass false explicitly.
    /// </summary>
    static ParticleSystem Particles(string name, Transform parent, bool active = true)
    {
        ParticleSystem particles = Make<ParticleSystem>(name, parent);
        particles.gameObject.SetActive(active);
        return particles;
    }

    #region Hazards
    /// <summary>
    /// Builds the disaster controller and its hazards. The three observatory colours go green,
    /// yellow, red by index, each with Color0 and Color1 equal. The pyroclastic flow starts at x =
    /// -100, z = -6 with its effects off. The ash overlay is made with its three particle children
    /// active but is itself hidden, so they are inactive in the hierarchy until it is shown.
    /// </summary>
    static DisasterController Disaster()
    {
        DisasterController disaster = Make<DisasterController>("DisasterController");
        foreach (Color color in new[] { Color.green, Color.yellow, Color.red })
        {
            disaster.ObservatoryColorList.Add(new DisasterController.ObservatoryColorParam { Color0 = color, Color1 = color });
        }

        disaster.PyroclasticFlow = Make<PyroclasticFlowLogic>("PyroclasticFlow");
        disaster.PyroclasticFlow.transform.position = new Vector3(-100.0f, 0.0f, -6.0f);
        disaster.PyroclasticFlow.Effects = Particles("Effects", disaster.PyroclasticFlow.transform, false);

        GameObject craterGas = Kit.Prefab("CraterGas", typeof(CraterGasLogic));
        // GasNode returns the same component it is given, so the crater gas prefab gets its two
        // gas particle children in this same call.
        disaster.CraterGasPrefab = GasNode(craterGas.GetComponent<CraterGasLogic>());

        // The rain overlay is a root particle object with RainOverlayController added to it.
        disaster.RainOverlay = Particles("RainOverlay", null).gameObject.AddComponent<RainOverlayController>();
        disaster.AshOverlay = Make<AshOverlayController>("AshOverlay");
        disaster.AshOverlay.OverlayTexture = Kit.Renderer(Kit.New("AshTexture", disaster.AshOverlay.transform), "AshTexture");
        disaster.AshOverlay.AshfallParticle = Particles("Ashfall", disaster.AshOverlay.transform);
        disaster.AshOverlay.RainCloudParticle = Particles("RainCloud", disaster.AshOverlay.transform);
        disaster.AshOverlay.BlackCloudParticle = Particles("BlackCloud", disaster.AshOverlay.transform);
        disaster.AshOverlay.gameObject.SetActive(false);

        disaster.FallingRockList.Add(SpritePrefab("Rock", typeof(FallingRockScript)));
        disaster.AshPrefabs.Add(SpritePrefab("RoofAsh", typeof(AshAttachScript)));
        disaster.GroundAshPrefabs.Add(SpritePrefab("GroundAsh", typeof(GroundAshUpdater)));
        // Ground ash starts with alpha 0, so it is fully transparent at first.
        disaster.GroundAshPrefabs[0].GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        return disaster;
    }

    /// <summary>
    /// Adds two inactive particle children, UpperGas and RadiusGas, and returns the same component,
    /// so that it can be chained as at the crater gas and gas node prefabs.
    /// </summary>
    static T GasNode<T>(T gas) where T : GasNodeLogic
    {
        gas.UpperGas = Particles("UpperGas", gas.transform, false);
        gas.RadiusGas = Particles("RadiusGas", gas.transform, false);
        return gas;
    }

    // a prefab with placeholder art
    static GameObject SpritePrefab(string name, params Type[] components)
    {
        // The art has the same name as the prefab, so a prefab named Rock gets the art named Rock.
        GameObject prefab = Kit.Prefab(name, components);
        Kit.Renderer(prefab, name);
        return prefab;
    }

    // a moving figure: art, animator, depth from its feet
    static GameObject Walker(string name, params Type[] components)
    {
        // A Walker is a SpritePrefab with an Animator and a ZUpdater added, on top of whatever
        // components the caller passes in.
        GameObject prefab = SpritePrefab(name, components);
        prefab.AddComponent<Animator>();
        prefab.AddComponent<ZUpdater>();
        return prefab;
    }
    #endregion

    #region Level prefabs
    /// <summary>
    /// Node has art, Path has none, and the cow gets four clips named Cow plus Idle, Run, Swim and
    /// Faint.
    /// </summary>
    static MainLevelScript.LevelPrefabsParam LevelPrefabs()
    {
        MainLevelScript.LevelPrefabsParam prefabs = new MainLevelScript.LevelPrefabsParam();
        prefabs.NodePrefab = SpritePrefab("Node", typeof(NodeScript));
        prefabs.PathPrefab = Kit.Prefab("Path", typeof(PathScript));
        prefabs.CowPrefab = Walker("Cow", typeof(CowLogic));
        CowLogic cow = prefabs.CowPrefab.GetComponent<CowLogic>();
        cow.AnimationClips.IdleClip = Kit.Clip("CowIdle");
        cow.AnimationClips.RunClip = Kit.Clip("CowRun");
        cow.AnimationClips.SwimClip = Kit.Clip("CowSwim");
        cow.AnimationClips.FaintClip = Kit.Clip("CowFaint");
        prefabs.GasNodePrefab = GasNode(Kit.Prefab("GasNode", typeof(GasNodeLogic)).GetComponent<GasNodeLogic>()).gameObject;
        prefabs.SpawnerPrefab = Kit.Prefab("Spawner", typeof(SpawnerLogic));
        return prefabs;
    }

    /// <summary>
    /// Builds a villager prefab of the given type. Clip names are the prefab name plus a suffix, so
    /// Father gets FatherIdle through FatherThrowMask. The mask always exists but starts hidden. A
    /// seismometer child is made only when hasSeismometer is true and also starts hidden.
    /// </summary>
    static GameObject Villager(string name, VillagerLogic.VillagerEnum type, bool hasSeismometer)
    {
        GameObject prefab = Walker(name, typeof(VillagerLogic), typeof(ColorBlinker));
        VillagerLogic villager = prefab.GetComponent<VillagerLogic>();
        villager.VillagerType = type;
        villager.Mask = Kit.New("Mask", prefab.transform);
        villager.Mask.SetActive(false);
        if (hasSeismometer)
        {
            villager.Seismometer = Kit.New("Seismometer", prefab.transform);
            villager.Seismometer.SetActive(false);
        }
        villager.AwarenessCircle = Kit.Renderer(Kit.New("AwarenessCircle", prefab.transform), "AwarenessCircle");
        VillagerLogic.AnimationParam clips = villager.AnimationClips;
        clips.IdleClip = Kit.Clip(name + "Idle");
        clips.RunClip = Kit.Clip(name + "Run");
        clips.SwimClip = Kit.Clip(name + "Swim");
        clips.FaintClip = Kit.Clip(name + "Faint");
        clips.ReviveClip = Kit.Clip(name + "Revive");
        clips.ThrowMaskClip = Kit.Clip(name + "ThrowMask");
        return prefab;
    }

    // the prefabs the level loads by path
    static void LevelAssets()
    {
        GameObject house = SpritePrefab("House", typeof(BuildingLogic), typeof(ZUpdater));
        BuildingLogic building = house.GetComponent<BuildingLogic>();
        // The radius centre is raised 0.5 on y above the house's origin.
        building.RadiusOffset.Offset = new Vector3(0.0f, 0.5f, 0.0f);
        building.DestructionSprite = Kit.Art("HouseRuins");
        Kit.Asset("Prefab/Buildings/House", house);

        GameObject centre = SpritePrefab("CommunityCenter", typeof(CommunityCenterLogic), typeof(ZUpdater));
        CommunityCenterLogic cc = centre.GetComponent<CommunityCenterLogic>();
        // The community centre uses radius 1.5 and the same 0.5 upward offset as the house.
        cc.Radius = 1.5f;
        cc.Offset = new Vector3(0.0f, 0.5f, 0.0f);
        cc.StarSprite.StarRenderer = Kit.Renderer(Kit.New("Stars", centre.transform), "Stars0");
        // The loop runs from 0 up to and including MAX_EDUCATION_LEVEL, so there are
        // MAX_EDUCATION_LEVEL + 1 star sprites, Stars0 to StarsN. The renderer starts on Stars0,
        // which is entry 0.
        for (int i = 0; i <= CommunityCenterLogic.MAX_EDUCATION_LEVEL; ++i)
        {
            cc.StarSprite.StarSpriteList.Add(Kit.Art("Stars" + i));
        }
        cc.CommunityCenterSprites.Glow = Kit.Art("CommunityCenterGlow");
        cc.CommunityCenterSprites.NoGlow = Kit.Art("CommunityCenter");
        cc.SirenObject = Kit.New("Siren", centre.transform);
        cc.SirenObject.SetActive(false);
        cc.SwimmingIcon = Kit.Prefab("SwimmingIcon", typeof(RectTransform), typeof(Image), typeof(WorldUIFollower));
        GameObject pizza = Kit.Prefab("SeismometerPizza", typeof(RectTransform), typeof(WorldUIFollower), typeof(SeismometerPizzaLogic));
        SeismometerPizzaLogic pizzaLogic = pizza.GetComponent<SeismometerPizzaLogic>();
        pizzaLogic.SeismometerIcon = Kit.Img("SeismometerIcon", pizza.transform).gameObject;
        pizzaLogic.PizzaBase = Kit.Img("PizzaBase", pizza.transform).gameObject;
        // Four slices, Slice0 to Slice3, all children of the pizza object.
        for (int i = 0; i < 4; ++i)
        {
            pizzaLogic.Slices.Add(Kit.Img("Slice" + i, pizza.transform).gameObject);
        }
        cc.SeismometerPizza = pizza;
        Kit.Asset("Prefab/Buildings/CommunityCenter", centre);

        Kit.Asset("Prefab/PassivePrefabs/Tree", SpritePrefab("Tree", typeof(ZUpdater), typeof(DepthCorrector)));
        Kit.Asset("Prefab/VolcanoBoat", SpritePrefab("VolcanoBoat", typeof(VolcanoBoatLogic)));
        Kit.Asset("Prefab/Disaster/Fire/Fire", SpritePrefab("Fire", typeof(FireAttachScript)));
        // Each effect prefab gets one Particles child whose velocity over lifetime is a constant
        // 1.0 on x.
        foreach (string effect in new[] { "Mudflow", "Pyroflow", "Lava" })
        {
            GameObject fx = Kit.Prefab(effect, typeof(ParticlesController));
            // Particle modules are handles onto their system, so setting x on this local copy
            // still changes the child's particle system.
            ParticleSystem.VelocityOverLifetimeModule velocity = Particles("Particles", fx.transform).velocityOverLifetime;
            velocity.x = new ParticleSystem.MinMaxCurve(1.0f);
            Kit.Asset("Prefab/Effects/" + effect, fx);
        }
    }
    #endregion

    #region Tools
    /// <summary>
    /// Builds every tool prefab. Vehicles get an AudioSource and a sound script, their clips get
    /// animation events, and an animator controller is built from those clips. The stairs run from
    /// (-0.5, -0.5) to (0.5, 0.5), one unit across and one unit up.
    /// </summary>
    static MainLevelScript.ToolPrefabsParam ToolPrefabs()
    {
        MainLevelScript.ToolPrefabsParam tools = new MainLevelScript.ToolPrefabsParam();
        tools.RoadPrefab = SpritePrefab("Road", typeof(ZUpdater), typeof(RoadTiling));
        tools.BridgePrefab = SpritePrefab("Bridge", typeof(ZUpdater));
        tools.StairsPrefab = SpritePrefab("Stairs", typeof(ZUpdater), typeof(StairsLogic));
        StairsLogic stairs = tools.StairsPrefab.GetComponent<StairsLogic>();
        stairs.Points.Start = new Vector3(-0.5f, -0.5f, 0.0f);
        stairs.Points.End = new Vector3(0.5f, 0.5f, 0.0f);
        tools.EvacSignPrefab = SpritePrefab("EvacSign");
        tools.SirenPrefab = SpritePrefab("NodeSiren", typeof(SirenLogic));
        tools.SaboDamPrefab = SpritePrefab("SaboDam");

        tools.EscapeTruckPrefab = Walker("Truck", typeof(EscapeTruckLogic), typeof(AudioSource), typeof(TruckSound));
        EscapeTruckLogic truck = tools.EscapeTruckPrefab.GetComponent<EscapeTruckLogic>();
        truck.GenericSpriteObject = SpritePrefab("TruckSeat");
        // Event returns the clip it is given, so nesting the calls stacks two events on TruckIdle:
        // TruckIdling at time 0 and TruckReving at 0.5.
        truck.AnimationClips.IdleClip = Event(Event(Kit.Clip("TruckIdle"), 0.0f, "TruckIdling"), 0.5f, "TruckReving");
        truck.AnimationClips.MoveClip = Event(Kit.Clip("TruckMove"), 0.0f, "TruckMoving");
        // The clips must have their events before they are handed to Vehicle.
        Vehicle(tools.EscapeTruckPrefab, truck.AnimationClips.IdleClip, truck.AnimationClips.MoveClip);
        tools.EscapeTruckPrefab.GetComponent<TruckSound>().Idle = AudioClip.Create("TruckIdle", 2.0f);
        tools.EscapeTruckPrefab.GetComponent<TruckSound>().Move = AudioClip.Create("TruckMove", 2.0f);

        tools.MotorbikePrefab = Walker("Motorbike", typeof(MotorbikeLogic), typeof(AudioSource), typeof(MotorbikeSound));
        MotorbikeLogic bike = tools.MotorbikePrefab.GetComponent<MotorbikeLogic>();
        // All four seats start hidden; see Seat.
        bike.Passengers.Driver = Seat("Driver", bike.transform);
        bike.Passengers.Passenger1 = Seat("Passenger1", bike.transform);
        bike.Passengers.Passenger2 = Seat("Passenger2", bike.transform);
        bike.Passengers.BabySit = Seat("BabySit", bike.transform);
        bike.AnimationClips.IdleClip = Event(Kit.Clip("BikeIdle"), 0.0f, "MotorbikeIdling");
        bike.AnimationClips.MoveClip = Event(Kit.Clip("BikeMove"), 0.0f, "MotorbikeMoving");
        Vehicle(tools.MotorbikePrefab, bike.AnimationClips.IdleClip, bike.AnimationClips.MoveClip);
        tools.MotorbikePrefab.GetComponent<MotorbikeSound>().Idle = AudioClip.Create("BikeIdle", 2.0f);
        tools.MotorbikePrefab.GetComponent<MotorbikeSound>().Move = AudioClip.Create("BikeMove", 2.0f);

        tools.GasSensorPrefab = SpritePrefab("GasSensor", typeof(GasSensorLogic));
        tools.GasSensorPrefab.GetComponent<GasSensorLogic>().ScreenSprite = Kit.Renderer(Kit.New("Screen", tools.GasSensorPrefab.transform), "GasSensorScreen");

        tools.LeaderPrefab = Walker("Leader", typeof(LeaderLogic));
        LeaderLogic.AnimationClipsParam leaderClips = tools.LeaderPrefab.GetComponent<LeaderLogic>().AnimationClips;
        leaderClips.Run = Kit.Clip("LeaderRun");
        leaderClips.Help = Kit.Clip("LeaderHelp");
        leaderClips.Swim = Kit.Clip("LeaderSwim");

        tools.ParamedicPrefab = Walker("Paramedic", typeof(ParamedicLogic));
        ParamedicLogic.AnimationClipsParam medicClips = tools.ParamedicPrefab.GetComponent<ParamedicLogic>().AnimationClips;
        medicClips.Run = Kit.Clip("ParamedicRun");
        medicClips.Help = Kit.Clip("ParamedicHelp");
        medicClips.Sit = Kit.Clip("ParamedicSit");
        medicClips.Stand = Kit.Clip("ParamedicStand");
        medicClips.Swim = Kit.Clip("ParamedicSwim");
        return tools;
    }

    // an animation event calling that function of the object at that time of the clip
    static AnimationClip Event(AnimationClip clip, float time, string function)
    {
        // Events are added to the clip that is passed in, not to a copy, and that same clip is
        // returned for chaining.
        clip.AddEvent(new AnimationEvent { time = time, functionName = function });
        return clip;
    }

    // a vehicle's animator plays its idle clip (the default state), then its move clip; their events set its looping engine sound
    static void Vehicle(GameObject vehicle, AnimationClip idle, AnimationClip move)
    {
        // Requires the prefab to already have an Animator and an AudioSource. Walker adds the
        // first, and the callers' component lists add the second.
        vehicle.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(idle, move);
        vehicle.GetComponent<AudioSource>().loop = true;
    }

    /// <summary>
    /// A hidden renderer child whose art has the same name as the seat.
    /// </summary>
    static SpriteRenderer Seat(string name, Transform bike)
    {
        SpriteRenderer seat = Kit.Renderer(Kit.New(name, bike), name);
        seat.gameObject.SetActive(false);
        return seat;
    }

    /// <summary>
    /// The ghost objects are made at the scene root, not under the toolkit, and start hidden. There
    /// are MAX_TOOL slots in a row at y = -450, with x = -700 + 200i. Slot 0 sits at -700 and slot
    /// 3 at -100. Each slot image gets its own DragAndDropScript.
    /// </summary>
    static ToolkitScript Toolkit(Transform parent, Camera ui)
    {
        ToolkitScript toolkit = Make<ToolkitScript>("Toolkit", parent);
        toolkit.CameraUI = ui;
        toolkit.DragCursor = Kit.Img("DragCursor", toolkit.transform);
        toolkit.GhostObject = Kit.Renderer(Kit.New("GhostObject"), "GhostObject");
        toolkit.GhostRoad = Kit.Renderer(Kit.New("GhostRoad"), "GhostRoad").gameObject;
        toolkit.GhostStair = Make<StairsLogic>("GhostStair");
        toolkit.GhostObject.gameObject.SetActive(false);
        toolkit.GhostRoad.SetActive(false);
        toolkit.GhostStair.gameObject.SetActive(false);
        for (int i = 0; i < GameData.MAX_TOOL; ++i)
        {
            Image slot = Kit.Img("Slot" + i, toolkit.transform);
            slot.gameObject.At(-700.0f + i * 200.0f, -450.0f);
            toolkit.ToolList.Add(new ToolkitScript.ToolParam { DragImage = slot, DragAndDrop = slot.gameObject.AddComponent<DragAndDropScript>() });
        }
        return toolkit;
    }
    #endregion

    #region UI
    /// <summary>
    /// Builds the world-following UI prefabs for the game panel. ReinforceInfo and RoofInfo each
    /// get the same three bars. The roof's four parts, its three bars and the damage label, are
    /// also collected into RoofComponents.
    /// </summary>
    static GamePanelScript.GamePanelPrefabsParam UiPrefabs()
    {
        GamePanelScript.GamePanelPrefabsParam prefabs = new GamePanelScript.GamePanelPrefabsParam();
        prefabs.DeathTracker = Kit.Prefab("DeathTracker", typeof(RectTransform), typeof(WorldUIFollower), typeof(DeathTrackerScript));
        prefabs.DeathTracker.GetComponent<DeathTrackerScript>().DeathValue = Kit.Label("Deaths", prefabs.DeathTracker.transform);

        prefabs.ReinforceUI = Kit.Prefab("ReinforceInfo", typeof(RectTransform), typeof(WorldUIFollower), typeof(ReinforceInfoScript));
        ReinforceInfoScript reinforce = prefabs.ReinforceUI.GetComponent<ReinforceInfoScript>();
        reinforce.MaskTransform = Bar("Mask", reinforce.transform);
        reinforce.BorderTransform = Bar("Border", reinforce.transform);
        reinforce.OverlayTransform = Bar("Overlay", reinforce.transform);

        prefabs.RoofUI = Kit.Prefab("RoofInfo", typeof(RectTransform), typeof(WorldUIFollower), typeof(RoofInfoScript));
        RoofInfoScript roof = prefabs.RoofUI.GetComponent<RoofInfoScript>();
        roof.MaskTransform = Bar("Mask", roof.transform);
        roof.BorderTransform = Bar("Border", roof.transform);
        roof.OverlayTransform = Bar("Overlay", roof.transform);
        roof.IntegrityValue = Kit.Label("RoofDamage", roof.transform);
        roof.RoofComponents.AddRange(new[] { roof.MaskTransform.gameObject, roof.BorderTransform.gameObject, roof.OverlayTransform.gameObject, roof.IntegrityValue.gameObject });

        prefabs.GasSensorFlag = Kit.Prefab("GasSensorFlag", typeof(RectTransform), typeof(Image), typeof(WorldUIFollower));
        prefabs.BuildingTargetCircle = Kit.Prefab("TargetCircle", typeof(RectTransform), typeof(Image), typeof(WorldUIFollower), typeof(BuildingTargetScript));
        prefabs.InspectionCircle = Kit.Prefab("InspectionCircle", typeof(RectTransform), typeof(Image), typeof(WorldUIFollower), typeof(InspectionCircleScript));
        prefabs.InspectionCircle.GetComponent<InspectionCircleScript>().InspectionText = Kit.Label("BuildingDamage", prefabs.InspectionCircle.transform);
        return prefabs;
    }

    /// <summary>
    /// An image that is 20 wide and 100 tall in sizeDelta units.
    /// </summary>
    static RectTransform Bar(string name, Transform parent)
    {
        RectTransform bar = Kit.Img(name, parent).rectTransform;
        bar.sizeDelta = new Vector2(20.0f, 100.0f);
        return bar;
    }

    /// <summary>
    /// FadeOut and Confirmation are children of the canvas, not of the menu, so hiding the menu
    /// does not hide them. Confirmation is hidden on its own instead. Yes calls Confirm and No only
    /// hides the confirmation panel.
    /// </summary>
    static PauseMenuScript PauseMenu(Transform canvas)
    {
        PauseMenuScript menu = Make<PauseMenuScript>("PauseMenu", canvas);
        Transform m = menu.transform;
        menu.FadeOut = Fader("FadeOut", canvas);
        menu.ConfirmationPanel = Make<PauseConfirmationScript>("Confirmation", canvas);
        menu.ConfirmationPanel.Message = Kit.Label("ConfirmMessage", menu.ConfirmationPanel.transform);
        Kit.Btn("Yes", menu.ConfirmationPanel.Confirm, menu.ConfirmationPanel.transform);
        Kit.Btn("No", () => menu.ConfirmationPanel.gameObject.SetActive(false), menu.ConfirmationPanel.transform);
        menu.ConfirmationPanel.gameObject.SetActive(false);
        Kit.Btn("Map", menu.MapClick, m);
        Kit.Btn("Market", menu.MarketClick, m);
        Kit.Btn("Restart", menu.RestartClick, m);
        Kit.Btn("ChangeDifficulty", menu.ChangeDifficultyClick, m);
        Kit.Btn("Quit", menu.QuitClick, m);
        menu.DifficultySelectionPanel = Kit.New("DifficultySelection", m);
        string[] difficulties = Enum.GetNames(typeof(GameData.DifficultyEnum));
        for (int i = 0; i < difficulties.Length; ++i)
        {
            // A fresh copy per pass. Capturing i itself would give every lambda the one shared
            // loop variable, which ends at difficulties.Length.
            int difficulty = i;
            // Each button is named after its difficulty and passes that difficulty's index in the
            // enum's name order.
            Kit.Btn(difficulties[i], () => menu.SelectDifficultyClick(difficulty), menu.DifficultySelectionPanel.transform);
        }
        menu.DifficultySelectionPanel.SetActive(false);
        menu.gameObject.SetActive(false);
        return menu;
    }

    /// <summary>
    /// Start calls the level directly. Toolbox and Explore are made with no handler and are wired
    /// only after ExplorePanelScript has been added, because their handlers are methods on that
    /// script.
    /// </summary>
    static ExplorePanelScript ExplorePanel(Transform canvas, MainLevelScript level)
    {
        GameObject panel = Kit.New("ExplorePanel", canvas);
        Transform p = panel.transform;
        Button start = Kit.Btn("Start", level.StartGame, p);
        Button toolbox = Kit.Btn("Toolbox", null, p);
        Button explore = Kit.Btn("Explore", null, p);
        GameObject toolboxPanel = Kit.New("ToolboxPanel", p);
        ExplorePanelScript script = panel.AddComponent<ExplorePanelScript>();
        script.StartButton = start.GetComponent<RectTransform>();
        toolbox.onClick.AddListener(script.ToolboxClick);
        explore.onClick.AddListener(script.ExploreClick);
        script.PanelObjects.ToolboxPanel = toolboxPanel;
        script.PanelObjects.ButtonList.AddRange(new[] { toolbox, explore });

        script.StaticTexts.TopLeftText = Kit.Label("ToolsForLevel", p);
        script.StaticTexts.TopRightText = Kit.Label("MaxUnits", p);
        script.StaticTexts.ActiveTool = Kit.Label("ActiveTools", p);
        script.StaticTexts.InfraLabel = Kit.Label("Infrastructure", toolboxPanel.transform);
        script.StaticTexts.TechLabel = Kit.Label("Technology", toolboxPanel.transform);
        script.StaticTexts.EduLabel = Kit.Label("EducationAndServices", toolboxPanel.transform);
        script.LevelVariableDisplay.LevelName = Kit.Label("Level", p);
        script.LevelVariableDisplay.Population = Kit.Label("Population", p);
        script.LevelVariableDisplay.Outsiders = Kit.Label("Outsiders", p);
        script.LevelVariableDisplay.Difficulty = Kit.Label("Difficulty", p);
        script.LevelVariableDisplay.BudgetAllocation = Kit.Label("Budget", p);
        script.ToolDescription.Title = Kit.Label("ToolTitle", toolboxPanel.transform);
        script.ToolDescription.Description = Kit.Label("ToolDescription", toolboxPanel.transform);
        script.ToolDescription.Cost = Kit.Label("ToolCost", toolboxPanel.transform);
        script.ToolDescription.CostTxt = Kit.Label("CostLabel", toolboxPanel.transform);

        script.ToolsActive.ActiveColor = Color.green;
        script.ToolsActive.InactiveColor = Color.white;
        // One light per toolkit slot, MAX_TOOL in all, shown green when active and white when
        // inactive.
        for (int i = 0; i < GameData.MAX_TOOL; ++i)
        {
            script.ToolsActive.Lights.Add(Kit.Img("Light" + i, p));
        }
        // One button per TOOL_COSTS entry, in the same index order and with the same keys as the
        // level's tool list. Each button has a Border child and a label named after its key plus
        // Name.
        for (int i = 0; i < TOOL_COSTS.Length; ++i)
        {
            string key = ((MarketPrefabScript.ToolType)i).ToString();
            Button button = Kit.Btn(key, null, toolboxPanel.transform);
            GameObject border = Kit.New("Border", button.transform);
            script.ToolList.Add(new ExplorePanelScript.ToolButtonParam { Key = key, Border = border, ButtonScript = button, ToolTitle = Kit.Label(key + "Name", button.transform) });
        }
        return script;
    }
    #endregion
}
