/*
 * Tests the sandbox scene 5 and a few level pieces: the scene transition, TimeManager's pause and
 * sleep, pooled dust and scene ownership, path-table logging, the tile flow, small movement
 * behaviours, the early-warn boat and GameData's geometry helpers. Most tests drive the sandbox's
 * buttons and keys through Play and read back positions, colours and counts. The scan and
 * time-text tests call static helpers directly, with no scene started.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The shared pieces and prototypes of the sandbox (scene 5) and the level: transition, time, effects, scene registration,
// path table, tile flow, small behaviours and GameData's scans.
public class SharedTests
{
    static GameObject[] ActiveDust()
    {
        // Dust is found by its name prefix among the live particle controllers.
        return Object.FindObjectsOfType<ParticlesController>().Select(p => p.gameObject).Where(o => o.name.StartsWith("Dust")).ToArray();
    }

    [Fact]
    public void TheSceneTransitionCoversThenUncovers()
    {
        Play.Start(5);
        SceneTransition transition = Object.FindObjectOfType<SceneTransition>();
        Assert.True(transition.Inactive);

        Play.Do("click Transition", "wait 0.5");
        Assert.True(transition.TransitToCover);
        // Halfway through covering, its y sits between 0.5 and half a unit short of OutPos.
        Assert.InRange(transition.transform.position.y, 0.5f, transition.OutPos.y - 0.5f);
        Play.Do("wait 0.6");
        Assert.True(transition.IsLoading);
        Assert.Equal(Vector3.zero, transition.transform.position);
        // While loading, it rests at the origin and the loading sprite is at least half opaque.
        Assert.InRange(transition.LoadingSprite.color.a, 0.5f, 1.0f);

        Play.Do("click Transition", "wait 0.5");
        Assert.True(transition.TransitToUncover);
        Play.Do("wait 0.6");
        Assert.True(transition.Inactive);
        // Uncovering returns it to OutPos and marks it inactive again.
        Assert.Equal(transition.OutPos, transition.transform.position);
    }

    [Fact]
    public void PauseRestoresThePreviousTimeScaleAndASleepEndsByItself()
    {
        Play.Start(5);
        Time.timeScale = 0.5f;
        Play.Do("click Pause");
        Assert.True(TimeManager.Instance.IsPause);
        Assert.Equal(0.0f, Time.timeScale);
        Assert.Equal(0.0f, TimeManager.Instance.ParticleTimeScale);
        Play.Do("click Pause");
        // Unpausing brings back the 0.5 set before, not 1.
        Assert.Equal(0.5f, Time.timeScale);
        TimeManager.Instance.SetPause(true);
        // Pausing twice in a row still keeps 0.5 as the scale to restore.
        TimeManager.Instance.SetPause(true);
        Play.Do("click Pause");
        Assert.Equal(0.5f, Time.timeScale);

        Play.Do("click Sleep", "wait 0.3");
        Assert.Equal(0.0f, Time.timeScale);
        Play.Do("wait 0.3");
        // A sleep holds the time scale at 0 for a short while and then resumes at 1, not at the
        // earlier 0.5.
        Assert.Equal(1.0f, Time.timeScale);
    }

    [Fact]
    public void DustComesFromThePoolAndSceneEntitiesGoWithTheirScene()
    {
        Play.Start(5);
        Assert.Empty(ActiveDust());
        Play.Do("click Dust", "click Dust", "wait 0.1");
        GameObject[] dust = ActiveDust();
        Assert.Equal(2, dust.Length);
        // Both dust effects appear at (1, -3) and belong to the current GameScene.
        Assert.All(dust, d => Assert.Equal(new Vector3(1, -3), d.transform.position));
        GameScene scene = GameManager.Instance.CurrentScene();
        Assert.Same(scene, dust[0].GetComponent<GameEntity>().ParentScene);

        GameObject stairs = Object.FindObjectOfType<StairsLogic>().gameObject;
        // Disabling the scene removes its entities by the next frame, while the stairs remain.
        scene.gameObject.SetActive(false);
        Engine.Frame();
        Assert.All(dust, d => Assert.True(d == null));
        Assert.True(stairs != null);
    }

    [Fact]
    public void ThePathTableKeysLogTheRouteToEachEnd()
    {
        Play.Start(5);
        // Each key logs one line naming the route from Start to one end.
        Assert.Equal(new[] { "Start -> Ford -> Hill" }, Play.Logged("key Alpha2"));
        Assert.Equal(new[] { "Start -> Ford -> Square -> Field" }, Play.Logged("key Alpha3"));
        Assert.Equal(new[] { "Start -> Ford -> Square -> Harbour" }, Play.Logged("key Alpha1"));
    }

    [Fact]
    public void TheTileFlowSpreadsOverTheWholeGrid()
    {
        Play.Start(5);
        Assert.Single(Object.FindObjectsOfType<TileFlowScript>());
        Play.Do("wait 0.55");
        // With the grid 8 wide and y = -2.5 + index / 8, these are cell 32 with the cells one row
        // on either side of it and one column to its right.
        Assert.Equal(new[] { 24, 32, 33, 40 }, Object.FindObjectsOfType<TileFlowScript>().Select(t => t.GridIndex).OrderBy(i => i).ToArray());

        // After 6 s more, all 48 cells are filled, each at (-3.5 + index % 8, -2.5 + index / 8);
        // index 24, for instance, sits at (-3.5, 0.5).
        Play.Do("wait 6");
        TileFlowScript[] tiles = Object.FindObjectsOfType<TileFlowScript>();
        Assert.Equal(Enumerable.Range(0, 48), tiles.Select(t => t.GridIndex).OrderBy(i => i));
        Assert.All(tiles, t => Assert.Equal(new Vector3(-3.5f + t.GridIndex % 8, -2.5f + t.GridIndex / 8, 0), t.transform.position));
    }

    [Fact]
    public void TheSmallBehavioursMoveScaleAndSortTheirObjects()
    {
        Play.Start(5);
        Assert.Equal(-2.5f, GameObject.Find("Rock").transform.position.z);
        // The rock and the hut carry their sort depth in z.
        Assert.Equal(-1.5f, GameObject.Find("Hut").transform.position.z);

        Transform orbs = Object.FindObjectOfType<OddityOrbSystem>().transform;
        Play.Do("click Pop", "wait 0.9");
        Assert.Equal(5, orbs.childCount);
        // 0.9 s after Pop, all five orbs are within a unit of the system's centre; 1.5 s later
        // they are hidden and parked at (7, 4).
        Assert.All(Enumerable.Range(0, 5), i => Assert.InRange((orbs.GetChild(i).position - orbs.position).magnitude, 0.0f, 1.0f));
        Play.Do("wait 1.5");
        Assert.All(Enumerable.Range(0, 5), i => Assert.False(orbs.GetChild(i).gameObject.activeSelf));
        Assert.All(Enumerable.Range(0, 5), i => Assert.Equal(new Vector3(7, 4), orbs.GetChild(i).position));

        Transform bird = GameObject.Find("Bird").transform;
        float low = float.MaxValue, high = float.MinValue;
        // Over 60 frames the bird bobs between y 0.5 and 1.5, and its z follows its y.
        for (int i = 0; i < 60; ++i)
        {
            Engine.Frame();
            low = Mathf.Min(low, bird.position.y);
            high = Mathf.Max(high, bird.position.y);
        }
        Assert.Equal(0.5f, low, 2);
        Assert.Equal(1.5f, high, 2);
        Assert.Equal(bird.position.y, bird.position.z);

        // the pool's systems emit 10 particles a second once three have passed: at 3 s and 4 s
        Assert.All(Object.FindObjectOfType<ParticleFXPool>().ParticleSystemList, fx => Assert.Equal(20, fx.GetComponent<ParticleSystem>().EmittedCount));

        StairsLogic stairs = Object.FindObjectOfType<StairsLogic>();
        // D moves the stairs to (5.5, 0) and stretches them to a height of 4.
        Play.Do("key D");
        Assert.Equal(new Vector3(5.5f, 0), stairs.transform.position);
        Assert.Equal(new Vector3(1, 4, 1), stairs.transform.localScale);

        // the early-warn technician walks to the volcano and sends the boat off; the seismometer is set up once it has gone
        Play.Start(3, "PyroCity");
        VolcanoBoatLogic boat = Object.FindObjectOfType<VolcanoBoatLogic>();
        Vector3 moored = boat.transform.position;
        // The early-warn technician is placed at (4, 0.5) right at Start, and the boat stays
        // moored for the first 15 s.
        Play.Do("click EarlyWarn", "click Start", "drag EarlyWarn 4 0.5", "wait 15");
        Assert.Equal(moored, boat.transform.position);
        Play.Do("wait 5");
        // By 20 s the boat has moved between 1 and 6 units left, and the seismometer is not there
        // yet.
        Assert.InRange(boat.transform.position.x, moored.x - 6, moored.x - 1);
        Assert.Null(Object.FindObjectOfType<SeismometerPizzaLogic>());
        Play.Do("wait 6");
        Assert.False(boat.gameObject.activeSelf);
        // By 26 s the boat is hidden and the seismometer exists.
        Assert.NotNull(Object.FindObjectOfType<SeismometerPizzaLogic>());
    }

    [Fact]
    public void TheAStarTestSendsTheLevelsVillagersToTheTypedNode()
    {
        Play.Start(3);
        Play.Do("click Start", "wait 20");
        // Without a typed destination, nobody is saved in the first 20 s.
        Assert.Equal(0, EndGameData.Instance.SavedVillagers);

        Play.Start(3);
        // Typing node 12, one of the level's evacuation points, and pressing Go gets villagers
        // saved within the same 20 s.
        Play.Do("click Start", "type Destination 12", "click Go", "wait 20");
        Assert.True(EndGameData.Instance.SavedVillagers > 0);
    }

    [Fact]
    public void TheScansFindHitsAndMisses()
    {
        // These cases put the scan's reach around the segment between 0.9 and 1.1: (2, 0.9) hits,
        // (2, 1.1) misses, and (4.8, 0) hits 0.8 past the end.
        Assert.True(GameData.CapsuleScan(new Vector3(0, 0, 0.5f), new Vector3(4, 0, 0.5f), new Vector3(2, 0.9f, 0.5f)));
        Assert.True(GameData.CapsuleScan(new Vector3(0, 0, 0.5f), new Vector3(4, 0, 0.5f), new Vector3(4.8f, 0, 0.5f)));
        Assert.False(GameData.CapsuleScan(new Vector3(0, 0, 0.5f), new Vector3(4, 0, 0.5f), new Vector3(2, 1.1f, 0.5f)));
        // This point is 1.2 before the start in x alone, already beyond the 1.1 that misses.
        Assert.False(GameData.CapsuleScan(new Vector3(0, 0, 0.5f), new Vector3(4, 0, 0.5f), new Vector3(-1.2f, 0, 0.1f)));

        // With radius 0.5, (-0.3, 0.2) is 0.36 from the start, (4.3, 4) is 0.3 from the end and
        // (2.2, 2) is about 0.14 from the line, all hits; (2, 3) is about 0.71 from the line and
        // (5, 5) about 1.41 past the end, both misses.
        Assert.True(GameData.PointTo2DCapsuleIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(-0.3f, 0.2f), 0.5f));
        Assert.True(GameData.PointTo2DCapsuleIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(4.3f, 4), 0.5f));
        Assert.True(GameData.PointTo2DCapsuleIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(2.2f, 2), 0.5f));
        Assert.False(GameData.PointTo2DCapsuleIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(2, 3), 0.5f));
        Assert.False(GameData.PointTo2DCapsuleIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(5, 5), 0.5f));

        // A circle counts as in the area when it overlaps it: centred 0.5 outside an edge with
        // radius 1 it hits, and 1.5 outside it misses.
        Assert.True(OddityUtility.CheckCircleInArea(new Vector2(0, 0), new Vector2(2, 2), new Vector2(1, -0.5f), 1));
        Assert.True(OddityUtility.CheckCircleInArea(new Vector2(0, 0), new Vector2(2, 2), new Vector2(-0.5f, 1), 1));
        Assert.False(OddityUtility.CheckCircleInArea(new Vector2(0, 0), new Vector2(2, 2), new Vector2(1, -1.5f), 1));

        Vector2 hit;
        // The diagonals of the 4 by 4 square cross at (2, 2).
        Assert.True(GameData.LineIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(0, 4), new Vector2(4, 0), out hit));
        Assert.Equal(new Vector2(2, 2), hit);
        // These lines would cross outside one of the segments, at (-3, -3) and at (2, 2), so only
        // crossings within both segments count; the last pair is parallel.
        Assert.False(GameData.LineIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(3, 0), new Vector2(5, 1), out hit));
        Assert.False(GameData.LineIntersection(new Vector2(0, 0), new Vector2(4, 4), new Vector2(0, 4), new Vector2(1, 3), out hit));
        Assert.False(GameData.LineIntersection(new Vector2(0, 0), new Vector2(4, 0), new Vector2(0, 1), new Vector2(4, 1), out hit));
    }

    [Fact]
    public void TheTimeTextIsPaddedWithAndWithoutHours()
    {
        // 303 s is 5 min 3 s, padded to two digits; with hours allowed, 3903 s is 1 h 5 min 3 s,
        // and under an hour the hours are left out.
        Assert.Equal("05:03", OddityTime.SecondsToTime(303));
        Assert.Equal("05:03", OddityTime.SecondsToTime(303, true));
        Assert.Equal("1:05:03", OddityTime.SecondsToTime(3903, true));
    }
}
