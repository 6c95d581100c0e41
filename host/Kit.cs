/*
 * Gives the scene builders helpers for objects, prefabs, placeholder art, UI elements and the
 * setup several scenes share. The static Scene, set by BeginScene, is the default parent for New
 * and so for Make, Label, Img, Btn and Cam, while Prefab leaves its objects unparented. Art caches
 * sprites by name and size, so repeated calls share one Sprite. Asset registers prefabs under
 * Resources paths, and Sound and Tutorial build on the object and UI helpers to set up the shared
 * sound emitter and tutorial panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// What the Unity editor holds for the scenes: GameObjects, components, inspector values, button listeners and
// placeholder art. The scene builders of the start use these helpers.
public static class Kit
{
    /// <summary>
    /// The cache is keyed by the sprite's name and size together, so the same name at two sizes
    /// yields two sprites.
    /// </summary>
    static readonly Dictionary<string, Sprite> sprites_ = new Dictionary<string, Sprite>();

    // the GameScene of the scene being built: new objects go under it
    public static Transform Scene;

    #region Objects
    // the root of every scene: a GameManager with its GameScene
    public static GameScene BeginScene(GameManager.GameState state)
    {
        GameObject root = new GameObject("GameManager");
        root.AddComponent<GameManager>();
        GameObject scene = new GameObject("GameScene");
        // Passing false to SetParent keeps the child's local position unchanged instead of
        // preserving its world position.
        scene.transform.SetParent(root.transform, false);
        // Scene is set before anything else is built, and a later BeginScene replaces it, so
        // objects made after that go under the new GameScene.
        Scene = scene.transform;
        GameScene gameScene = scene.AddComponent<GameScene>();
        gameScene.GameState = state;
        return gameScene;
    }

    public static GameObject New(string name, Transform parent = null, params Type[] components)
    {
        GameObject obj = new GameObject(name);
        // An explicit parent wins. Otherwise the object goes under Scene, and if no scene has been
        // begun it stays at the root.
        Transform to = parent != null ? parent : Scene;
        if (to != null)
        {
            obj.transform.SetParent(to, false);
        }
        // Components are added in the order given.
        foreach (Type type in components)
        {
            obj.AddComponent(type);
        }
        return obj;
    }

    public static T Make<T>(string name, Transform parent = null) where T : Component
    {
        return New(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Returns the same object so calls can chain, for example New("Rock").At(2, -2).
    /// </summary>
    public static GameObject At(this GameObject obj, float x, float y, float z = 0.0f)
    {
        obj.transform.localPosition = new Vector3(x, y, z);
        return obj;
    }

    // a prefab: built once, never live, cloned by Instantiate
    public static GameObject Prefab(string name, params Type[] components)
    {
        // Prefab does not go through New, so a prefab is never placed under Scene.
        GameObject prefab = new GameObject(name);
        foreach (Type type in components)
        {
            prefab.AddComponent(type);
        }
        // MakePrefab runs once the components are added; callers that add children afterward call
        // it again.
        Engine.MakePrefab(prefab);
        return prefab;
    }

    // an effect prefab: a ParticlesController with its ParticleSystem as child 0
    public static GameObject Effect(string name)
    {
        GameObject prefab = Prefab(name, typeof(ParticlesController));
        ParticleSystem particles = New("Particles", prefab.transform).AddComponent<ParticleSystem>();
        ParticleSystem.VelocityOverLifetimeModule velocity = particles.velocityOverLifetime;
        // The module is a struct that refers back to its particle system, so setting x on this
        // local copy still gives the particles a constant x velocity of 1.0.
        velocity.x = new ParticleSystem.MinMaxCurve(1.0f);
        // MakePrefab is called again now that the Particles child exists.
        Engine.MakePrefab(prefab);
        return prefab;
    }

    // a prefab the code loads by path (Resources.Load)
    public static GameObject Asset(string path, GameObject prefab)
    {
        // Callers pass the full load path, for example "Prefab/Audio/Ambient/Lava".
        Resources.Register(path, prefab);
        return prefab;
    }
    #endregion

    #region Art and sound placeholders
    public static Sprite Art(string name, float width = 64.0f, float height = 64.0f)
    {
        // With the default size the key for "Villager0" is "Villager064x64", because 64.0f prints
        // as "64".
        string key = name + width + "x" + height;
        // The cached sprite is rebuilt if it has been destroyed, since a destroyed Unity object
        // tests false.
        if (!sprites_.TryGetValue(key, out Sprite sprite) || !sprite)
        {
            sprite = Sprite.Create(name, width, height);
            sprites_[key] = sprite;
        }
        return sprite;
    }

    public static SpriteRenderer Renderer(GameObject obj, string art)
    {
        // An existing SpriteRenderer is reused and its sprite replaced by the named art at the
        // default 64 by 64.
        SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>() ?? obj.AddComponent<SpriteRenderer>();
        renderer.sprite = Art(art);
        return renderer;
    }

    public static AnimationClip Clip(string name, float length = 1.0f)
    {
        AnimationClip clip = new AnimationClip(length);
        clip.name = name;
        return clip;
    }
    #endregion

    #region UI
    public static Text Label(string name, Transform parent = null, string text = "")
    {
        Text label = Make<Text>(name, parent);
        label.text = text;
        return label;
    }

    public static Image Img(string name, Transform parent = null)
    {
        Image image = Make<Image>(name, parent);
        // An Img shows the placeholder art named after the object, so Img("EGBubble") shows the
        // "EGBubble" art.
        image.sprite = Art(name);
        return image;
    }

    public static Button Btn(string name, UnityAction onClick, Transform parent = null)
    {
        // A button is an Img plus a Button, so its art is also its name.
        Image image = Img(name, parent);
        Button button = image.gameObject.AddComponent<Button>();
        // With a null onClick the button has no listener, which lets callers add their own once
        // they have what it needs, as MapScene does for regions.
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    public static Camera Cam(string name, float size, bool isMain, Transform parent = null)
    {
        Camera cam = Make<Camera>(name, parent);
        cam.orthographicSize = size;
        // The position is set in world space, so even a camera made under a canvas sits at z -10.
        cam.transform.position = new Vector3(0.0f, 0.0f, -10.0f);
        if (isMain)
        {
            // The MainCamera tag is what Camera.main finds, and Program uses Camera.main to turn
            // world points into screen points.
            cam.gameObject.tag = "MainCamera";
        }
        return cam;
    }
    #endregion

    #region Shared by the scenes
    // GameData's inspector values; its statics carry over between scenes
    public static GameData Data()
    {
        GameData data = Make<GameData>("GameData");
        data.EmptyTexture = Art("Empty");
        data.VillagerData = new GameData.VillagerHealthParam();
        data.SpeedData = new GameData.SpeedDataParam();
        // ToolStrings gets the name of every ToolType value except NONE, in value order.
        foreach (MarketPrefabScript.ToolType tool in Enum.GetValues(typeof(MarketPrefabScript.ToolType)))
        {
            if (tool != MarketPrefabScript.ToolType.NONE)
            {
                data.ToolStrings.Add(tool.ToString());
            }
        }
        return data;
    }

    static readonly string[] SOUNDS = {
        "Hazards/AshCloudStart", "Hazards/LaharStart", "Hazards/PyroflowStart", "Hazards/LavaStart", "Hazards/HeavyRainStart",
        "Hazards/GasStart", "Hazards/RockLaunch0", "Hazards/RockLaunch1", "Hazards/RockLaunch2", "Hazards/RockSmall",
        "Hazards/RockMedium", "Hazards/RockLarge", "NewTools/Truck/Truck_Rev", "NewTools/MBike/MBike_Rev", "EG_SFX_Siren", "Click" };
    static readonly string[] AMBIENTS = { "AshCloud", "Lahar", "Pyroflow", "Lava", "HeavyRain", "SteamVent", "Gas" };

    // the sound emitter, with the pooled sounds and the ambient loops it loads by path
    public static SoundEmitter Sound()
    {
        List<string> sounds = new List<string>(SOUNDS);
        // Voice clips are numbered 1 up to TOTAL_VOICE_SFX inclusive; a total of 3 adds
        // "EG2_VOX_1" to "EG2_VOX_3".
        for (int i = 1; i <= GameData.TOTAL_VOICE_SFX; ++i)
        {
            sounds.Add("EG2_VOX_" + i);
        }
        foreach (string sound in sounds)
        {
            // Each prefab is named with the full sound string, and the subfolder stays in its
            // path, for example "Prefab/Audio/Sound/Hazards/RockSmall".
            GameObject prefab = Prefab(sound, typeof(AudioSource), typeof(GameEntity), typeof(SoundScript));
            prefab.GetComponent<AudioSource>().clip = AudioClip.Create(sound, 1.0f);
            prefab.GetComponent<GameEntity>().DisableOnStart = true;
            Asset("Prefab/Audio/Sound/" + sound, prefab);
        }
        foreach (string ambient in AMBIENTS)
        {
            GameObject prefab = Prefab(ambient, typeof(AudioSource), typeof(AmbientScript));
            AudioSource audio = prefab.GetComponent<AudioSource>();
            // Ambient clips last 10 seconds and loop, while the pooled sounds above last 1 second
            // and don't.
            audio.clip = AudioClip.Create(ambient, 10.0f);
            audio.loop = true;
            prefab.GetComponent<AmbientScript>().FadeProperty = new AmbientScript.FadeParam();
            Asset("Prefab/Audio/Ambient/" + ambient, prefab);
        }
        // All the sound and ambient prefabs are registered before the emitter object is made.
        return Make<SoundEmitter>("SoundEmitter");
    }

    // the tutorial manager and its panel (speech, portrait, fingers, Next, and the conclusion's Replay and Play)
    public static TutorialManager Tutorial(string initKey, Transform canvas)
    {
        TutorialManager manager = Make<TutorialManager>("TutorialManager");
        // Adds three portrait expressions, "EGExpression0" to "EGExpression2".
        for (int i = 0; i < 3; ++i)
        {
            manager.EGExpressions.Add(Art("EGExpression" + i));
        }
        manager.TheFinger = Prefab("Finger", typeof(RectTransform), typeof(Image), typeof(FingerAutoFlipper));
        manager.TheAdvanceFinger = Prefab("AdvanceFinger", typeof(RectTransform), typeof(Image), typeof(AdvanceFingerScript));
        manager.TheInvisibleButton = Prefab("InvisibleButton", typeof(RectTransform), typeof(Image), typeof(Button));

        // The tutorial camera object is placed under the canvas and given its own Camera.
        Make<TutorialCamera>("TutorialCamera", canvas).gameObject.AddComponent<Camera>();
        TutorialPanelScript panel = Make<TutorialPanelScript>("TutorialPanel", canvas);
        Transform panelTransform = panel.transform;
        // Each scene passes its own key, for example "Map" or "Market".
        panel.InitKey = initKey;
        panel.Rect = panel.gameObject.GetComponent<RectTransform>();
        panel.ElementRect = New("Elements", panelTransform, typeof(RectTransform)).GetComponent<RectTransform>();
        panel.EGTextbox = New("EGTextbox", panelTransform, typeof(RectTransform)).GetComponent<RectTransform>();
        panel.EGPortrait = Img("EGPortrait", panel.EGTextbox);
        panel.Conversation = Label("TutorialSpeech", panel.EGTextbox);
        panel.Element = Img("Element", panelTransform);
        // NextButton stores the Image of the Next button, not the Button itself.
        panel.NextButton = Btn("Next", panel.NextClicked, panelTransform).image;
        panel.ConclusionButtons = New("ConclusionButtons", panelTransform);
        Btn("Replay", panel.ReplayClicked, panel.ConclusionButtons.transform);
        Btn("Play", panel.PlayClicked, panel.ConclusionButtons.transform);
        // The Replay and Play buttons are built and then hidden.
        panel.ConclusionButtons.SetActive(false);
        return manager;
    }
    #endregion
}
