/*
 * Drives scene 3, the Hill Village level, through Play's text commands and then reads back the
 * singletons MainLevelScript, AStarAlgorithm, DisasterController and EndGameData. Each test calls
 * Play.Start first, so it gets a freshly built level on Easy unless it asks for Hard. Many tests
 * lean on the same layout: houses at x -7 and -1, evacuation nodes 8 and 12, a water path between
 * nodes 3 and 4, and 15 villagers in all, which DeadCount helps account for.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Scene 3: the level loads, starts, evacuates, suffers its hazards and ends.
public class LevelTests
{
    /// <summary>
    /// Read on each access, so it always points at the level Play.Start built most recently.
    /// </summary>
    static MainLevelScript Level
    {
        get { return MainLevelScript.Instance; }
    }

    /// <summary>
    /// Picks a building by its x position within Mathf.Approximately; First throws if no building
    /// stands there, so a moved house fails loudly.
    /// </summary>
    static BuildingLogic House(float x)
    {
        return Object.FindObjectsOfType<BuildingLogic>().First(b => Mathf.Approximately(b.transform.position.x, x));
    }

    [Fact]
    public void LoadsTheLevelAndShowsThePreGamePanel()
    {
        Play.Start(3);
        string screen = Play.Do("look");

        Assert.Equal(MainLevelScript.GameState.Explore, Level.CurrentState);
        // The keys are sorted because dictionary order is not fixed.
        Assert.Equal(new[] { 8, 12 }, Level.EvacPoints.Keys.OrderBy(k => k).ToArray());
        // Single also fails if the level has more than one stupid point.
        Assert.Equal(9, Level.StupidPoints.Single().NodeID);
        Assert.Equal(16, Object.FindObjectsOfType<PathScript>().Length);
        // Later routing tests rely on this water path between nodes 3 and 4.
        Assert.Equal(AStarAlgorithm.PathType.Water, AStarAlgorithm.Instance.GetPathType(3, 4));
        Assert.Equal(2, Object.FindObjectsOfType<BuildingLogic>().Length);
        Assert.NotNull(Level.CommunityCenter);
        Assert.Contains("Level: Hill Village", screen);
        // 13 residents plus 2 outsiders make the 15 villagers that
        // EvacuationSendsVillagersToTheEvacPoints accounts for.
        Assert.Contains("Population: Population: 13", screen);
        Assert.Contains("Outsiders: Outsiders: 2", screen);
        Assert.Contains("Difficulty: BEGINNER", screen);
        Assert.Contains("Budget: 8000", screen);
    }

    [Fact]
    public void ExploreModeLetsTheCameraPan()
    {
        Play.Start(3);
        Play.Do("click Explore");
        Vector3 before = Camera.main.transform.position;
        // A swipe from x 2 to x -1 drags leftward, and the camera must move right in response.
        Play.Do("swipe 2 0 -1 0");

        Assert.True(Camera.main.transform.position.x > before.x);
    }

    [Fact]
    public void StartFillsTheToolkitAndTheBuildingsAndRunsTheClock()
    {
        Play.Start(3);
        Play.Do("click Road", "click Truck", "click Start", "wait 2");

        Assert.Equal(MainLevelScript.GameState.Game, Level.CurrentState);
        ToolkitScript toolkit = Object.FindObjectOfType<ToolkitScript>();
        // The tools picked before Start come first in the toolkit, in the order they were clicked.
        Assert.Equal(new[] { "Road", "Truck" }, toolkit.ToolList.Take(2).Select(t => t.ReleaseEvent).ToArray());
        // The clock starts at 3:00 and must have moved after 2 seconds of play.
        Assert.NotEqual("3:00", Level.HUD.TimeText.text);

        // called out, the houses and the spawner let out the residents Start put in them
        Play.Do("click Evacuate", "wait 2.5");
        VillagerLogic[] outside = Object.FindObjectsOfType<VillagerLogic>();
        // 5 from the house at -7, 4 from the house at -1 and 4 from the spawner make 13, the
        // panel's population.
        Assert.Equal(5, outside.Count(villager => villager.BuildingReside == House(-7)));
        Assert.Equal(4, outside.Count(villager => villager.BuildingReside == House(-1)));
        Assert.Equal(4, outside.Count(villager => villager.InSpawner));
    }

    [Fact]
    public void EvacuationSendsVillagersToTheEvacPoints()
    {
        Play.Start(3);
        Play.Do("click Start", "click Evacuate", "wait 3");
        Assert.True(Level.ShouldEvacuate);
        // After 3 seconds at least one villager has both its evacuating flag set and the run
        // animation playing.
        Assert.Contains(Object.FindObjectsOfType<VillagerLogic>(), villager => villager.IsEvacuating
            && villager.GetComponent<Animator>().CurrentState == villager.AnimationClips.RunClip.name);

        Play.Do("wait 27");
        Assert.True(EndGameData.Instance.SavedVillagers > 0);
        // The saved, those still on the level and every cause in DeadCount must add up to the 15
        // villagers.
        Assert.Equal(15, EndGameData.Instance.SavedVillagers + Level.CurrentPopulation + DeadCount());
    }

    [Fact]
    public void WhoIsSentToATruckPastTheChasmRunsToTheNodeBeforeIt()
    {
        // the truck waits on node 8, which only the chasm from node 7 reaches
        Play.Start(3);
        Play.Do("click Truck", "click Start", "wait 1", "drag Truck 12 -2");
        EscapeTruckLogic truck = Object.FindObjectOfType<EscapeTruckLogic>();
        // A villager already out on the level, so neither a house nor the spawner holds it when
        // Evacuate is called.
        VillagerLogic villager = Object.FindObjectsOfType<VillagerLogic>().First(v => !v.InBuilding && !v.InSpawner);
        CowLogic cow = Object.FindObjectOfType<CowLogic>();
        // Stupidity is cleared and swimming allowed, leaving the chasm as what decides where it
        // stops.
        villager.IsStupid = false;
        villager.IsSwimmer = true;
        villager.TargetedTruck = truck;
        cow.TargetedTruck = truck;
        villager.Evacuate();
        cow.Evacuate();
        Play.Do("wait 50");

        // Both stop short at node 7; the cow is checked by its x position to two decimal places.
        Assert.Equal(7, villager.CurrentNode);
        Assert.Equal(AStarAlgorithm.Instance.GetNodePosition(7).x, cow.transform.position.x, 2);
    }

    [Fact]
    public void TheRedZoneOrderOnlyMovesWhatIsLeftOfTheLine()
    {
        Play.Start(3);
        // The Observatory is set at (4, 0.5) before the red-zone order is given.
        Play.Do("click Observatory", "click Start", "wait 1", "drag Observatory 4 0.5", "click RedEvacuate");

        Assert.True(Level.RedIsEvacuating);
        // Only the house at -7 is emptied; the one at -1 stays as it was.
        Assert.True(House(-7).IsEvacuated);
        Assert.False(House(-1).IsEvacuated);
    }

    [Fact]
    public void NonSwimmersGoAroundTheWater()
    {
        Play.Start(3);
        Play.Do("click Start", "wait 1");
        VillagerLogic villager = Object.FindObjectsOfType<VillagerLogic>().First();
        villager.IsStupid = false;
        villager.IsSwimmer = false;
        AStarAlgorithm.Instance.GenerateFakeTime(100.0f);
        float eta;
        int firstWater;
        var route = AStarAlgorithm.Instance.CalculateOptimal(out eta, out firstWater, villager, 3, 12);

        Assert.Equal(12, route.Last());
        // Each consecutive pair a, b is packed into a*100+b, so 304 is the step from 3 to 4 and
        // 403 its reverse; this holds while node IDs stay below 100.
        Assert.DoesNotContain(route.Zip(route.Skip(1), (a, b) => a * 100 + b), step => step == 304 || step == 403);
        // The first water node reported is 3, the route's start, where the water path to 4 begins.
        Assert.Equal(3, firstWater);
    }

    [Fact]
    public void RoutesEndAtTheDestinationWhenTwoWaysAreEquallyShort()
    {
        // from node 6 to node 11 over 10 or over 7: both 6 long
        Play.Start(3);
        Play.Do("click Start", "wait 1");
        AStarAlgorithm.Instance.GenerateFakeTime(100.0f);
        float eta;
        int blocked;

        // Checked for a villager, a cow and the real-time search: each must end on 11 despite the
        // tie, with an eta of 6 matching both routes.
        Assert.Equal(11, AStarAlgorithm.Instance.CalculateOptimal(out eta, out blocked, Object.FindObjectsOfType<VillagerLogic>().First(), 6, 11).Last());
        Assert.Equal(6.0f, eta);
        Assert.Equal(11, AStarAlgorithm.Instance.CalculateOptimal(out eta, out blocked, Object.FindObjectOfType<CowLogic>(), 6, 11).Last());
        Assert.Equal(6.0f, eta);
        Assert.Equal(11, AStarAlgorithm.Instance.CalculateOptimalReal(out eta, out blocked, 6, 11).Last());
        Assert.Equal(6.0f, eta);
        // The vehicle search must also find a way between the same nodes.
        Assert.True(AStarAlgorithm.Instance.FindVehiclePath(6, 11));
    }

    [Fact]
    public void DeathsAreCountedByCause()
    {
        // the rock falls on the spawner's people walking up to the stupid point at (3, 1), the mudflow runs over the villager at -5
        Play.Start(3);
        // By 58 s the rock has killed someone while the house at -7 still stands.
        Play.Do("click Start", "wait 58");
        int killedByRock = EndGameData.Instance.VillagersKilledByRock;
        Assert.True(killedByRock > 0);
        Assert.False(House(-7).IsDestroyed);

        Play.Do("wait 27");
        Assert.Equal(1, EndGameData.Instance.VillagersKilledByMudflow);
        // The dead are the rock count plus the one mudflow death, so by 85 s no other cause has
        // killed anyone.
        Assert.Equal(killedByRock + 1, DeadCount());
        // The same 15-villager balance as the evacuation test, rearranged to give the population
        // left.
        Assert.Equal(15 - DeadCount() - EndGameData.Instance.SavedVillagers, Level.CurrentPopulation);
    }

    [Fact]
    public void NobodyGoesOverAPathTheMudflowDestroyed()
    {
        // the mudflow from (-14, 0) to (-2, -3) cuts the paths 1-2 and 2-13: from node 0 the way out stops at node 1
        Play.Start(3);
        Play.Do("click Start", "wait 95");
        float eta;
        int blocked;
        // Asked 95 s in, once the mudflow has run.
        var route = AStarAlgorithm.Instance.CalculateOptimalReal(out eta, out blocked, 0, 12);

        Assert.Equal(new[] { 0, 1 }, route);
        // The out value names node 1 as where the way is blocked; the villager, cow and vehicle
        // searches agree.
        Assert.Equal(1, blocked);
        Assert.Equal(new[] { 0, 1 }, AStarAlgorithm.Instance.CalculateOptimal(out eta, out blocked, Object.FindObjectsOfType<VillagerLogic>().First(), 0, 12));
        Assert.Equal(new[] { 0, 1 }, AStarAlgorithm.Instance.CalculateOptimal(out eta, out blocked, Object.FindObjectOfType<CowLogic>(), 0, 12));
        Assert.False(AStarAlgorithm.Instance.FindVehiclePath(0, 12));
    }

    [Fact]
    public void GasHurtsNoMoreOnceOutOfTheCloud()
    {
        // the gas node at (-8, -1.5) leaks from 20 s over the weak house: its residents come out through it
        Play.Start(3);
        // Residents are called out at 20 s, as the gas starts, and given 6 s to pass through the
        // cloud.
        Play.Do("click Start", "wait 20", "click Evacuate", "wait 6");
        VillagerLogic[] residents = Object.FindObjectsOfType<VillagerLogic>().Where(v => v.BuildingReside == House(-7)).ToArray();
        float[] before = residents.Select(v => v.Health).ToArray();
        Play.Do("wait 1");

        // All five residents of the house at -7 are found, as in
        // StartFillsTheToolkitAndTheBuildingsAndRunsTheClock.
        Assert.Equal(5, residents.Length);
        Assert.All(residents, v => Assert.Empty(v.GasList));
        // Health lost in that extra second must stay between 0 and 1 for each of them.
        Assert.All(before.Zip(residents, (health, v) => health - v.Health), loss => Assert.InRange(loss, 0.0f, 1.0f));
    }

    [Fact]
    public void TheTimelineBringsItsHazards()
    {
        // Hard difficulty, against which the timeline's ashfall and house collapse below are
        // checked.
        Play.Start(3, difficulty: GameData.DifficultyEnum.Hard);
        SpriteRenderer groundAsh = Object.FindObjectOfType<GroundAshUpdater>().GetComponent<SpriteRenderer>();
        // the crater gas's particles last its whole travel, from its radius left of -20 to 50 at 0.5 a second
        Assert.Equal((50.0f + 22.0f) / 0.5f, DisasterController.Instance.CraterGas.RadiusGas.main.duration);
        Play.Do("click Start", "wait 30");
        // The ground ash is still invisible at 30 s and fully opaque by 42 s.
        Assert.Equal(0.0f, groundAsh.color.a);
        Play.Do("wait 12");
        Assert.Equal(1.0f, groundAsh.color.a);
        Assert.True(DisasterController.Instance.IsFallingAsh);
        // While it falls, ash is attached to two objects.
        Assert.Equal(2, Object.FindObjectsOfType<AshAttachScript>().Length);

        Play.Do("wait 25");
        // At 67 s the house at -7 is down and the one at -1 still stands.
        Assert.True(House(-7).IsDestroyed);
        Assert.False(House(-1).IsDestroyed);

        Play.Do("wait 8");
        Assert.Contains(Object.FindObjectsOfType<ParticlesController>(), fx => fx.name.StartsWith("Mudflow"));
        Play.Do("wait 30");
        // At 105 s the jukebox has moved on to its second track, index 1.
        Assert.Equal(1, OddityJukebox.Instance.CurrentTrackIndex);
    }

    [Fact]
    public void AFlowForkingAtANodeRunsEachPathOnce()
    {
        // each flow forks at node 0 to nodes 1 and 2, and goes on from 1 to 2: three paths, however the two branches end
        string file = Path.Combine(Play.CopyData(), "Resources/Disaster/Easy/HillVillage.json");
        // Works on a temporary copy of the JSON data so the project's own files stay untouched;
        // the finally block restores the path and deletes the copy even when an assert fails.
        try
        {
            JsonNode data = JsonNode.Parse(File.ReadAllText(file));
            foreach (string flow in new[] { "Mudflow", "Pyroflow", "Lavaflow" })
            {
                // Only the first sequence of each flow is rewritten; its first path's effects
                // prefab is kept for the new paths.
                JsonArray paths = data[flow + "Sequences"][0]["Path"].AsArray();
                string fx = (string)paths[0]["EffectsPrefab"];
                paths.Clear();
                foreach (string path in new[] { "0, \"End\": 1", "0, \"End\": 2", "1, \"End\": 2" })
                {
                    // For the first entry this builds {"Start": 0, "End": 1, "EffectsPrefab": fx}.
                    paths.Add(JsonNode.Parse("{\"Start\": " + path + ", \"EffectsPrefab\": \"" + fx + "\"}"));
                }
            }
            // Node 2 is added to the pyroflow and lava tables so the paths ending at 2 have a
            // position to reach; the mudflow table is left unchanged.
            data["PyroflowNodeTable"].AsArray().Add(JsonNode.Parse("{\"ID\": 2, \"Position\": {\"X\": -7, \"Y\": -1, \"Z\": 0}}"));
            data["LavaflowNodeTable"].AsArray().Add(JsonNode.Parse("{\"ID\": 2, \"Position\": {\"X\": -8, \"Y\": -3, \"Z\": 0}}"));
            File.WriteAllText(file, data.ToJsonString());

            Play.Start(3);
            Play.Do("click Start", "wait 130");
            DisasterController disaster = DisasterController.Instance;
            // One interpolation per path: forking at node 0 and meeting again at node 2 must not
            // run any path twice.
            Assert.Equal(new[] { 3, 3, 3 },
                new[] { disaster.MudflowInterpolations.Count, disaster.PyroflowInterpolations.Count, disaster.LavaflowInterpolations.Count });
        }
        finally
        {
            Play.RestoreData();
        }
    }

    [Fact]
    public void OnHardTheWeakHouseNeedsTwoRoofsAgainstTheAshAndReinforceAgainstTheQuake()
    {
        // once the ashfall (30 to 90 s) and the eruption's quake (60 s) are over: with no Roof or one, the ash collapsed the roof on its residents
        WeakHouseOnHard();
        // With no Roof four villagers die under the collapsing roof, and with one Roof the same
        // four do.
        Assert.Equal(4, EndGameData.Instance.VillagersKilledByCollapseRoof);
        WeakHouseOnHard("drag Roof -7 -0.5");
        Assert.Equal(4, EndGameData.Instance.VillagersKilledByCollapseRoof);

        // two Roofs hold the roof, but the magnitude-5 quake fells the house unless it is reinforced
        WeakHouseOnHard("drag Roof -7 -0.5", "drag Roof -7 -0.5");
        Assert.Equal(0, EndGameData.Instance.VillagersKilledByCollapseRoof);
        // With the roof holding, the same four are counted under PeopleDedInBuildings instead, and
        // the house is destroyed.
        Assert.Equal(4, EndGameData.Instance.PeopleDedInBuildings);
        Assert.True(House(-7).IsDestroyed);
        WeakHouseOnHard("drag Roof -7 -0.5", "drag Roof -7 -0.5", "drag Reinforce -7 -0.5");
        // Adding Reinforce leaves no deaths of either kind and the house standing.
        Assert.Equal(0, EndGameData.Instance.VillagersKilledByCollapseRoof + EndGameData.Instance.PeopleDedInBuildings);
        Assert.False(House(-7).IsDestroyed);

        // called out just before the roof or the house falls, one of the five is out: of the four inside, one lives
        WeakHouseOnHard("wait 52.8", "click Evacuate");
        // The extra wait comes after the 1 s start, so the call goes out at 53.8 s and the roof
        // deaths drop from 4 to 3.
        Assert.Equal(3, EndGameData.Instance.VillagersKilledByCollapseRoof);
        WeakHouseOnHard("drag Roof -7 -0.5", "drag Roof -7 -0.5", "wait 58.5", "click Evacuate");
        // With two Roofs and the call at 59.5 s, the deaths in the building drop from 4 to 3.
        Assert.Equal(3, EndGameData.Instance.PeopleDedInBuildings);
    }

    /// <summary>
    /// Each call restarts the level on Hard and picks Roof and Reinforce before Start, so the drags
    /// can place them at 1 s. Any wait among the drags pushes the final 95 s wait later.
    /// </summary>
    static void WeakHouseOnHard(params string[] drags)
    {
        Play.Start(3, difficulty: GameData.DifficultyEnum.Hard);
        Play.Do("click Roof", "click Reinforce", "click Start", "wait 1");
        Play.Do(drags);
        Play.Do("wait 95");
    }

    [Fact]
    public void TheLevelEndsWhenTheTimeIsOverWithItsFigures()
    {
        Play.Start(3);
        // The clock starts at 3:00, which is 180 s, so 185 s passes the end.
        Play.Do("click Start", "wait 185");

        Assert.Equal(MainLevelScript.GameState.End, Level.CurrentState);
        // The ended level freezes time.
        Assert.Equal(0.0f, Time.timeScale);
        Assert.True(Level.HUD.ResultPanel.activeSelf);
        Assert.Contains("Saved: " + EndGameData.Instance.SavedVillagers, Level.HUD.ResultText.text);
        // Play.Do returns what the command prints, here the end screen's level name.
        Assert.Contains("LevelName: Hill Village", Play.Do("look"));
    }

    [Fact]
    public void TheLevelEndsWhenNobodyIsLeft()
    {
        // a leader sets off the stupid villagers waiting at their point
        Play.Start(3);
        // At 31 s the Leader is placed on the stupid point at (3, 1), and the level is checked 25
        // s later.
        Play.Do("click Leader", "click Start", "click Evacuate", "wait 30", "drag Leader 3 1", "wait 25");

        Assert.Equal(MainLevelScript.GameState.End, Level.CurrentState);
        Assert.Equal(15, EndGameData.Instance.SavedVillagers);
        // More than 120 of the 180 s remain, so the level ended within its first 60 s, before the
        // clock ran out.
        Assert.True(DisasterController.Instance.CurrentTimeLeft > 120);
    }

    [Fact]
    public void TheRedLineStandsOnTheZoneAndAWeakVillagerBlinks()
    {
        Play.Start(3);
        Play.Do("click Start", "wait 1");
        Camera ui = Level.CameraControl.CameraUI;
        // The red line is drawn by the UI camera, so its screen x is compared with where the zone
        // boundary falls on the main camera, to within a pixel.
        Assert.Equal(Camera.main.WorldToScreenPoint(new Vector3(DisasterController.Instance.ZoneSeperation, 0)).x,
            ui.WorldToScreenPoint(Level.TheRedLine.transform.position).x, 1);

        VillagerLogic villager = Object.FindObjectsOfType<VillagerLogic>().First();
        SpriteRenderer renderer = villager.GetComponent<SpriteRenderer>();
        // One below the warning health.
        villager.Health = GameData.Instance.VillagerData.WarnHealth - 1;
        float lowest = 1.0f;
        // Over 15 frames the sprite's alpha must dip below 0.5 at least once.
        for (int i = 0; i < 15; ++i)
        {
            Engine.Frame();
            lowest = Mathf.Min(lowest, renderer.color.a);
        }
        Assert.True(lowest < 0.5f);
    }

    /// <summary>
    /// Sums the seven causes of death EndGameData counts; together with the saved and the remaining
    /// population it must reach 15.
    /// </summary>
    static int DeadCount()
    {
        EndGameData data = EndGameData.Instance;
        return data.VillagersKilledByRock + data.VillagersKilledByMudflow + data.VillagersKilledByPyroflow + data.VillagersKilledByLava
            + data.VillagersOutOfOxygen + data.PeopleDedInBuildings + data.VillagersKilledByCollapseRoof;
    }
}
