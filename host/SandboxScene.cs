/*
 * Builds a sandbox scene, under the Editor game state, for behaviours the game scenes don't
 * include. It sets up a small path graph, a mud and lava tile grid, the line-drawing and
 * click-sound components, objects that use depth correction, an orb system, particle pooling and
 * effects, time control, a scene transition and stairs. The canvas buttons call straight into
 * these components, so each one can be triggered by a click.
 */
using UnityEngine;
using UnityEngine.UI;

// Scene: Sandbox (the prototypes and the small behaviours no game scene holds)
public static class SandboxScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Editor);
        Kit.Data();
        Kit.Sound();
        Kit.Cam("Main Camera", 5.0f, true);
        Transform canvas = Kit.New("Canvas", null, typeof(Canvas)).transform;

        // path table: a start, three ends, routes between them (keys 1-3 log the route to each end)
        PathTable table = Kit.Make<PathTable>("PathTable");
        // names and points are parallel arrays: node i is named names[i], sits at points[i] and
        // gets NodeID i, so "Square" is node 3 at (-4, 0).
        string[] names = { "Start", "Bridge", "Ford", "Square", "Harbour", "Hill", "Field" };
        Vector2[] points = { new Vector2(-8, 0), new Vector2(-6, 2), new Vector2(-6, -2), new Vector2(-4, 0), new Vector2(-2, 3), new Vector2(-2, -3), new Vector2(0, 0) };
        PathNode[] nodes = new PathNode[names.Length];
        for (int i = 0; i < names.Length; ++i)
        {
            nodes[i] = Kit.Make<PathNode>(names[i], table.transform);
            nodes[i].NodeID = i;
            nodes[i].transform.localPosition = points[i];
        }
        // Rows of links pair with speeds by index, so row 4, {1, 4}, becomes Bridge to Harbour at
        // speed 0.5. The loop runs over speeds.Length, so the two must have the same number of
        // entries, nine each.
        int[,] links = { { 0, 1 }, { 0, 2 }, { 1, 3 }, { 2, 3 }, { 1, 4 }, { 2, 5 }, { 3, 6 }, { 3, 4 }, { 5, 6 } };
        float[] speeds = { 1.0f, 2.0f, 1.0f, 1.0f, 0.5f, 1.0f, 1.0f, 2.0f, 0.5f };
        for (int i = 0; i < speeds.Length; ++i)
        {
            table.PathList.Add(new PathTable.Path { Start = nodes[links[i, 0]], End = nodes[links[i, 1]], Speed = speeds[i] });
        }
        // The route starts at "Start", and the end nodes are Harbour, Hill and Field, in that
        // order.
        table.DebugStart = nodes[0];
        table.EndNodes.AddRange(new[] { nodes[4], nodes[5], nodes[6] });

        // tile flow: mud and lava tiles spreading over the grid
        TileFlowController flow = Kit.Make<TileFlowController>("TileFlow");
        // The grid is 8 by 6, which makes 48 cells.
        flow.GridSize.NumberOfX = 8;
        flow.GridSize.NumberOfY = 6;
        foreach (TileFlowController.LiquidType type in new[] { TileFlowController.LiquidType.Mud, TileFlowController.LiquidType.Lava })
        {
            // The tile prefabs are named after the liquid, "MudTile" and "LavaTile", each with a
            // flow delay of 0.5, and are added to PrefabList in the order Mud, then Lava.
            GameObject tile = Kit.Prefab(type + "Tile", typeof(SpriteRenderer), typeof(TileFlowScript));
            Kit.Renderer(tile, type + "Tile");
            tile.GetComponent<TileFlowScript>().Type = type;
            tile.GetComponent<TileFlowScript>().FlowDelay = 0.5f;
            flow.PrefabList.Add(tile);
        }

        Kit.Make<DrawlineTest>("DrawlineTest");
        Kit.Make<MouseSoundClick>("MouseSoundClick");
        // The click sound is registered under the same "Prefab/Audio/Sound/" scheme Kit.Sound
        // uses, though it is not in Kit.Sound's list.
        GameObject click = Kit.Prefab("SoundClick", typeof(AudioSource), typeof(GameEntity), typeof(SoundScript));
        click.GetComponent<AudioSource>().clip = AudioClip.Create("SoundClick", 0.2f);
        click.GetComponent<GameEntity>().DisableOnStart = true;
        Kit.Asset("Prefab/Audio/Sound/SoundClick", click);

        // depth: a static rock, a bobbing bird, a hut on its foot
        Kit.Renderer(Kit.New("Rock").At(2, -2), "Rock").gameObject.AddComponent<DepthCorrector>().Feet = -0.5f;
        GameObject bird = Kit.New("Bird").At(3, 1);
        Kit.Renderer(bird, "Bird");
        OddityOscillation bob = bird.AddComponent<OddityOscillation>();
        // The bird bobs between 0.5 below and 0.5 above its position at speed 1.0.
        bob.MinOffset = new Vector3(0, -0.5f);
        bob.MaxOffset = new Vector3(0, 0.5f);
        bob.Speed = 1.0f;
        bird.AddComponent<DepthCorrector>().IsStatic = false;
        // The hut uses a ZUpdater with its Foot 0.5 below its position.
        Kit.Renderer(Kit.New("Hut").At(4, -1), "Hut").gameObject.AddComponent<ZUpdater>().Foot = new Vector3(0, -0.5f);

        // orbs popping out and flying to the corner
        OddityOrbSystem orbs = Kit.Make<OddityOrbSystem>("Orbs");
        orbs.OrbPrefab = Kit.Prefab("Orb", typeof(SpriteRenderer), typeof(OddityOrbChild));
        Kit.Renderer(orbs.OrbPrefab, "Orb");
        orbs.TargetVectors.Add(new Vector3(7, 4));
        // The Pop button calls Pop with 5, and the orbs get a single target at (7, 4).
        Kit.Btn("Pop", () => orbs.Pop(5), canvas);

        // particles: the pool's systems, the dust effect pooled by the special effect manager
        ParticleFXPool pool = Kit.Make<ParticleFXPool>("ParticleFXPool");
        // The pool holds two child particle systems, "Sparks" and "Smoke".
        pool.ParticleSystemList = new[] { Kit.New("Sparks", pool.transform, typeof(ParticleSystem)), Kit.New("Smoke", pool.transform, typeof(ParticleSystem)) };
        SpecialEffectManager effects = Kit.Make<SpecialEffectManager>("SpecialEffectManager");
        effects.DustPrefab = Kit.Effect("Dust");
        // The GameEntity is added to the dust prefab after Kit.Effect has built it, with
        // DisableOnStart set to true.
        effects.DustPrefab.AddComponent<GameEntity>().DisableOnStart = true;
        Kit.Btn("Dust", () => effects.EmitDust(new Vector3(1, -3)), canvas);
        Kit.Btn("Sleep", () => effects.Sleep(0.5f), canvas);

        // time, scene transition, stairs
        TimeManager time = Kit.Make<TimeManager>("TimeManager");
        // The Pause button passes the opposite of IsPause to SetPause.
        Kit.Btn("Pause", () => time.SetPause(!time.IsPause), canvas);
        SceneTransition transition = Kit.Make<SceneTransition>("SceneTransition");
        // The transition starts at its own OutPos value.
        transition.transform.position = transition.OutPos;
        transition.LoadingSprite = Kit.Renderer(Kit.New("Loading", transition.transform), "NowLoading");
        Kit.Btn("Transition", transition.StartTransition, canvas);
        StairsLogic stairs = Kit.Make<StairsLogic>("Stairs");
        Kit.Renderer(stairs.gameObject, "Stairs");
        stairs.Points.Start = new Vector3(-0.5f, -0.5f);
        stairs.Points.End = new Vector3(0.5f, 0.5f);
        stairs.StartPosition = new Vector3(6, 2);
        stairs.EndPosition = new Vector3(5, -2);
    }
}
