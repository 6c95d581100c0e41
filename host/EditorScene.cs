/*
 * Builds the level editor scene by creating its objects and filling in the inspector values the
 * editor scripts read. It first makes the scene root, GameData, a camera and a background sprite.
 * It then registers the level prefabs and effects the editor prefabs take their looks from, and
 * sets up four editors under the GameScene: paths, layout, disasters and market. Last comes the
 * canvas: a drag area, Save and Load buttons, and a dropdown whose buttons pick one of four
 * panels. The panels go into PanelList in the same order as the dropdown indices, so index 0 is
 * Paths and index 3 is Market.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Scene: Editor
public static class EditorScene
{
    public static void Build()
    {
        // BeginScene has to run first because it sets Kit.Scene, and every New or Make call below
        // without a parent is placed under that GameScene.
        Kit.BeginScene(GameManager.GameState.Editor);
        Kit.Data();
        Camera cam = Kit.Cam("Main Camera", 5.0f, true);
        // The Background renderer, the drag area's Image and the drag control's BackgroundRatio
        // all share this one sprite object.
        Sprite background = Kit.Art("EditorBackground", 3840.0f, 1080.0f);
        Kit.New("Background").AddComponent<SpriteRenderer>().sprite = background;
        Transform canvas = Kit.New("Canvas", null, typeof(Canvas)).transform;

        // the level prefabs the editor prefabs take their looks from
        foreach (string path in new[] { "Buildings/House", "Buildings/CommunityCenter", "PassivePrefabs/Tree", "VolcanoBoat" })
        {
            // The prefab is named after the last path segment, so "Buildings/House" gives "House",
            // and that name also picks its placeholder art; the full path is used only to register
            // it for loading.
            GameObject prefab = Kit.Prefab(path.Substring(path.LastIndexOf('/') + 1), typeof(ZUpdater));
            Kit.Renderer(prefab, prefab.name);
            Kit.Asset("Prefab/" + path, prefab);
        }
        foreach (string effect in new[] { "Mudflow", "Pyroflow", "Lava" })
        {
            // Each effect prefab is registered under its name, for example "Prefab/Effects/Lava".
            Kit.Asset("Prefab/Effects/" + effect, Kit.Effect(effect));
        }

        EditorController controller = Kit.Make<EditorController>("EditorController");
        controller.Filename = "HillVillage";
        controller.Difficulty = GameData.DifficultyEnum.Normal;

        // path map: nodes under the node table, lines under the line table
        PathNodeEditorScript paths = Kit.Make<PathNodeEditorScript>("NodeTable");
        paths.Filename = "HillVillage";
        paths.LineTable = Kit.New("LineTable");
        paths.NodePrefab = Kit.Prefab("Node", typeof(SpriteRenderer), typeof(EditorNode));
        Kit.Renderer(paths.NodePrefab, "Node");
        // The TextID child is created under the node prefab after Kit.Prefab has already called
        // MakePrefab.
        paths.NodePrefab.GetComponent<EditorNode>().TextID = Kit.New("TextID", paths.NodePrefab.transform, typeof(TextMesh)).GetComponent<TextMesh>();
        // MakePrefab is called again now that the child exists, the same way Kit.Effect does after
        // adding its Particles child.
        Engine.MakePrefab(paths.NodePrefab);
        paths.LinePrefab = Kit.Prefab("Line", typeof(SpriteRenderer), typeof(ZUpdater));
        Kit.Renderer(paths.LinePrefab, "Line");

        // layout: an editor prefab per PrefabType
        PrefabEditorScript layout = Kit.Make<PrefabEditorScript>("PrefabTable");
        // Each prefab's name comes from casting its index to PrefabType, so entry i pairs with
        // that enum value and the order here must follow the enum; the first two entries both use
        // EditorBuildingScript.
        Type[] scripts = { typeof(EditorBuildingScript), typeof(EditorBuildingScript), typeof(EditorPrefabScript), typeof(EditorVillagerScript),
            typeof(EditorGasNodeScript), typeof(EditorCowScript), typeof(EditorBoatScript), typeof(EditorSpawnerScript) };
        for (int i = 0; i < scripts.Length; ++i)
        {
            // The name is "Editor" plus the enum value's name; an index with no defined PrefabType
            // value would print as its number instead.
            string name = "Editor" + (EditorPrefabScript.PrefabType)i;
            GameObject prefab = Kit.Prefab(name, typeof(SpriteRenderer), typeof(ZUpdater), scripts[i]);
            Kit.Renderer(prefab, name);
            // EditorPrefabs ends up with one prefab per script entry, in enum order.
            layout.EditorPrefabs.Add(prefab);
        }
        layout.VillagerSprites.Add(Kit.Art("Villager0"));
        layout.VillagerSprites.Add(Kit.Art("Villager1"));

        // disasters: node tables, flow nodes and sequences, rocks and ash piles
        DisasterEditor disasters = Kit.Make<DisasterEditor>("DisasterEditor");
        // Each flow kind (mud, pyro, lava) gets a node prefab here and a sequence prefab below.
        disasters.FlowRelatedPrefabs.DisasterNodePrefab = Kit.Prefab("MudNode", typeof(EditorDisasterNode));
        disasters.FlowRelatedPrefabs.PyroNodePrefab = Kit.Prefab("PyroNode", typeof(EditorPyroflowNode));
        disasters.FlowRelatedPrefabs.LavaNodePrefab = Kit.Prefab("LavaNode", typeof(EditorLavaflowNode));
        disasters.FlowRelatedPrefabs.MudflowSequencePrefab = Kit.Prefab("MudflowSequence", typeof(EditorMudflowSequence));
        disasters.FlowRelatedPrefabs.PyroflowSequencePrefab = Kit.Prefab("PyroflowSequence", typeof(EditorPyroflowSequence));
        disasters.FlowRelatedPrefabs.LavaflowSequencePrefab = Kit.Prefab("LavaflowSequence", typeof(EditorLavaflowSequence));
        // RockSequence is a prefab with no components at all.
        disasters.EmptyTransform = Kit.Prefab("RockSequence");
        disasters.EditorBoulder = Kit.Prefab("Boulder", typeof(SpriteRenderer), typeof(EditorRockScript));
        disasters.EditorAsh = Kit.Prefab("AshPile", typeof(SpriteRenderer), typeof(EditorAshPileScript));
        disasters.DisasterNodeTable = Kit.New("DisasterNodeTable");
        disasters.PyroflowNodeTable = Kit.New("PyroflowNodeTable");
        disasters.LavaflowNodeTable = Kit.New("LavaflowNodeTable");
        disasters.AshPileParent = Kit.New("AshPiles").transform;

        // market: a villager prefab and a sprite per SpriteType
        MarketEditorController market = Kit.Make<MarketEditorController>("MarketEditor");
        market.Filename = "HillVillage";
        market.Prefab = Kit.Prefab("MarketVillager", typeof(SpriteRenderer), typeof(MarketPrefabScript));
        market.ContainerTransform = Kit.New("MarketVillagers").transform;
        market.BackgroundTransform = Kit.Renderer(Kit.New("MarketBackground"), "MarketBackground").transform;
        // The loop covers every SpriteType value below TOTAL, in ascending order, and adds the art
        // named after each value to SpriteList.
        for (MarketPrefabScript.SpriteType type = 0; type < MarketPrefabScript.SpriteType.TOTAL; ++type)
        {
            market.SpriteList.Add(Kit.Art(type.ToString()));
        }

        // the canvas: camera drag, save and load, the panel dropdown and its panels
        EditorCamControl drag = Kit.Make<EditorCamControl>("CamDrag", canvas);
        drag.gameObject.AddComponent<Image>().sprite = background;
        // The drag area is sized to the screen in pixels when the scene is built.
        drag.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, Screen.height);
        drag.MainCamTransform = cam.transform;
        drag.MinClamp = new Vector3(0.0f, -2.0f);
        drag.MaxClamp = new Vector3(0.0f, 2.0f);
        drag.BackgroundRatio = background;
        Kit.Btn("Save", controller.Save, canvas);
        Kit.Btn("Load", controller.Load, canvas);

        // EditorCanvas sits on the canvas object itself, and the dropdown reports its value to
        // OnDropdownChange.
        EditorCanvas editorCanvas = canvas.gameObject.AddComponent<EditorCanvas>();
        Dropdown dropdown = Kit.Make<Dropdown>("PanelDropdown", canvas);
        dropdown.onValueChanged.AddListener(editorCanvas.OnDropdownChange);
        string[] panels = { "Paths", "Layout", "Disasters", "Market" };
        for (int i = 0; i < panels.Length; ++i)
        {
            // Each lambda captures its own copy of the index. If it captured the loop variable,
            // every button would run after the loop and set the value 4.
            int index = i;
            // The panel buttons sit under the dropdown and set its value to their panel's index.
            Kit.Btn(panels[i], () => dropdown.value = index, dropdown.transform);
            GameObject panel = Kit.New(panels[i] + "Panel", canvas);
            // The title is the upper-cased panel name, for example "PATHS EDITOR".
            Kit.Label("PanelTitle", panel.transform, panels[i].ToUpper() + " EDITOR");
            // Only the Paths panel starts out active.
            panel.SetActive(i == 0);
            editorCanvas.PanelList.Add(panel);
        }
        // PanelList[0] is the Paths panel because the panels were added in array order.
        Transform pathPanel = editorCanvas.PanelList[0].transform;
        Kit.Btn("CreateNode", paths.CreateNode, pathPanel);
        Kit.Btn("RefreshPaths", paths.RefreshPath, pathPanel);
        Kit.Btn("TidyPaths", paths.TidyPaths, pathPanel);
        // Index 3 is the Market panel, the fourth entry in the panels array.
        Transform marketPanel = editorCanvas.PanelList[3].transform;
        Kit.Btn("SaveMarket", market.Save, marketPanel);
        Kit.Btn("LoadMarket", market.Load, marketPanel);
    }
}
