/*
 * Puts tools into the level's toolbox, starts the level and drops each tool at world coordinates.
 * It then checks budget, pathfinding, disaster nodes, villagers and end-of-game counters.
 * StartWith is the shared setup for every test except the toolbox one. Expected budgets are
 * written as 8000 minus each charge, so every deduction the test relies on is visible in the
 * expression.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The toolbox and the toolkit's tools dragged onto the level.
public class ToolTests
{
    static MainLevelScript Level
    {
        get { return MainLevelScript.Instance; }
    }

    /// <summary>
    /// Loads scene 3 and clicks each named tool in order to add it to the toolbox. It then presses
    /// Start and waits 1 s, so the level is running before any drag.
    /// </summary>
    static void StartWith(params string[] tools)
    {
        Play.Start(3);
        Play.Do(tools.Select(tool => "click " + tool).ToArray());
        Play.Do("click Start", "wait 1");
    }

    [Fact]
    public void TheToolboxHoldsEightToolsAndDescribesThem()
    {
        Play.Start(3);
        // Nine tools are clicked. Once NumberOfTools reaches GameData.MAX_TOOL, Truck is refused,
        // yet the description panel still shows its title and cost.
        Play.Do("click Road", "click Bridge", "click Stairs", "click SaboDam", "click Roof", "click Reinforce", "click Inspect", "click Siren", "click Truck");
        ExplorePanelScript panel = ExplorePanelScript.Instance;

        Assert.Equal(GameData.MAX_TOOL, GameData.Instance.NumberOfTools);
        Assert.False(GameData.Instance.ToolExist("Truck"));
        Assert.All(panel.ToolsActive.Lights, light => Assert.Equal(panel.ToolsActive.ActiveColor, light.color));
        Assert.Equal("Truck", panel.ToolDescription.Title.text);
        Assert.Equal("$600", panel.ToolDescription.Cost.text);

        // Clicking Road a second time turns light 7 back to InactiveColor.
        Play.Do("click Road");
        Assert.Equal(panel.ToolsActive.InactiveColor, panel.ToolsActive.Lights[7].color);
    }

    [Fact]
    public void InfrastructureIsBuiltOnItsTargetOnlyAndPaid()
    {
        StartWith("Road", "Bridge", "Roof", "SaboDam");
        // Road at (0, 3) and Bridge at (-10.5, -2) hit no valid target, so the budget is
        // untouched.
        Play.Do("drag Road 0 3", "drag Bridge -10.5 -2");
        Assert.Equal(8000, Level.Budget);

        Play.Do("drag Bridge -1.5 -2", "drag Road -10.5 -2", "drag Roof -7 -0.5", "drag SaboDam -8 -2.2");
        // The four charges total 1800, leaving 6200. This equals BudgetSpentOnInfrastructure, and
        // only one road counts in RoadSent.
        Assert.Equal(8000 - 500 - 300 - 200 - 800, Level.Budget);
        Assert.Equal(AStarAlgorithm.PathType.Normal, AStarAlgorithm.Instance.GetPathType(3, 4));
        Assert.Equal(GameData.Instance.SpeedData.RoadSpeed, AStarAlgorithm.Instance.GetPathSpeed(0, 1));
        Assert.True(DisasterController.Instance.DisasterNodeDictionary[1].HasDam);
        Assert.Equal(1, EndGameData.Instance.RoadSent);
        Assert.Equal(1800, EndGameData.Instance.BudgetSpentOnInfrastructure);

        // A second road on the same spot is refused with a message, and RoadSent stays 1.
        Play.Do("drag Road -10.5 -2");
        Assert.Equal("There is already a road here.", Level.HUD.IGM.MessageText.text);
        Assert.Equal(1, EndGameData.Instance.RoadSent);
    }

    [Fact]
    public void TechnologyToolsWorkOnTheCommunityCentreAndNodes()
    {
        StartWith("Observatory", "Inspect", "GasSensor", "EarlyWarn");
        Play.Do("drag EarlyWarn 4 0.5", "drag Observatory 4 0.5", "drag Observatory 4 0.5", "drag Inspect -1 -0.5", "drag GasSensor -9 -2");

        // Five drops are made but four charges are expected. The repeated Observatory drop at the
        // same spot is expected to cost nothing.
        Assert.Equal(8000 - 1000 - 100 - 400 - 600, Level.Budget);
        Assert.True(Level.DeepMonitorEnabled);
        Assert.True(ObservatoryPanelScript.Instance.Panel.activeSelf);
        Assert.True(Level.EvacButtons.RedderButton.gameObject.activeSelf);
        // The inspection circle reads 0, and the sensor at (-9, -2) detects exactly one gas node.
        Assert.Equal("0", Object.FindObjectOfType<InspectionCircleScript>().InspectionText.text);
        Assert.Single(Object.FindObjectOfType<GasSensorLogic>().DetectedGasNodes);
        // Single throws unless exactly one villager is a technician.
        VillagerLogic technician = Object.FindObjectsOfType<VillagerLogic>().Single(villager => villager.IsTechnician);
        // a rock falling where the technician walks kills him, as it kills the villagers
        Level.RockDestruction(technician.transform.position, 0.5f);
        Assert.True(technician.IsDead);

        Play.Do("wait 15");
        // After 15 s the observatory's first warning light shows the controller's current Color0.
        Assert.Equal(DisasterController.Instance.CurrentWarningColors.Color0, ObservatoryPanelScript.Instance.WarningLight0.color);
    }

    [Fact]
    public void TheGasSensorWarnsOfTheCraterGasAtTheGasHeight()
    {
        // the crater gas crosses at y -2 from 40 s and reaches the sensor at (-3, -2) at 70 s, wherever the disaster controller stands
        StartWith("GasSensor");
        DisasterController.Instance.transform.position = new Vector3(0.0f, 10.0f, 0.0f);
        // The 74 s wait leaves 4 s past the gas's arrival for the screen to turn to Warning.
        Play.Do("drag GasSensor -3 -2", "wait 74");
        Assert.Equal(Level.GasSensorFlagColors.Warning, Object.FindObjectOfType<GasSensorLogic>().ScreenSprite.color);
    }

    [Fact]
    public void TheDangerSirenCallsTheEvacuationOnce()
    {
        // the observatory raises the siren; sounded again and again, it must not turn the villagers back each time
        StartWith("Observatory");
        Play.Do("drag Observatory 4 0.5");
        // SoundDanger runs before each of 900 frames. Evacuation must still be on at the end, and
        // at least one villager must be saved.
        for (int i = 0; i < 900; ++i)
        {
            Level.CommunityCenter.SoundDanger();
            Engine.Frame();
        }

        Assert.True(Level.ShouldEvacuate);
        Assert.True(EndGameData.Instance.SavedVillagers > 0);
    }

    [Fact]
    public void ServicesReachTheVillagers()
    {
        StartWith("Education", "Swimming", "Bandana", "Leader", "Truck", "EscapeSign");
        // Truck is dropped twice, the second time at (20, 20). TruckSent stays 1, and the budget
        // expects six charges for seven drops.
        Play.Do("drag Education 4 0.5", "drag Swimming 4 0.5", "drag Bandana 0 -2", "drag Leader -6 -2", "drag Truck -6 -2", "drag EscapeSign -3 -2", "drag Truck 20 20");

        Assert.Equal(1, Level.CommunityCenter.EducationLevel);
        Assert.True(Level.CommunityCenter.SwimmingLearnt);
        // At least one villager must be both flagged masked and showing its Mask object.
        Assert.Contains(Object.FindObjectsOfType<VillagerLogic>(), villager => villager.IsMasked && villager.Mask.activeSelf);
        Assert.NotNull(Object.FindObjectOfType<LeaderLogic>());
        // The truck at (-6, -2) is recorded on node 2 and the sign at (-3, -2) on node 3.
        Assert.True(Level.GetNode(2).EscapeTruck);
        Assert.True(Level.GetNode(3).HasEvacSign);
        Assert.Equal(1, EndGameData.Instance.TruckSent);
        Assert.Equal(8000 - 500 - 400 - 100 - 300 - 600 - 100, Level.Budget);
    }

    [Fact]
    public void TheBikeSavesItsBabyAndAStupidVillagerThrowsTheMaskAway()
    {
        // a villager drives the bike off node 4, a baby takes the baby seat: both are saved at the evac point
        StartWith("Bike");
        Play.Do("drag Bike 0 -2");
        // Only villagers outside buildings and spawners are candidates. Both are made not stupid,
        // and the second becomes a Baby before both board.
        VillagerLogic[] outside = Object.FindObjectsOfType<VillagerLogic>().Where(v => !v.InBuilding && !v.InSpawner).ToArray();
        MotorbikeLogic bike = Object.FindObjectOfType<MotorbikeLogic>();
        outside[0].IsStupid = false;
        outside[1].IsStupid = false;
        outside[1].VillagerType = VillagerLogic.VillagerEnum.Baby;
        bike.BoardBike(outside[0]);
        bike.BoardBike(outside[1]);
        Play.Do("wait 20");
        Assert.True(outside[0].IsSaved);
        Assert.True(outside[1].IsSaved);

        // a stupid villager handed a mask on its way to its first node throws it, then runs on
        StartWith("Bandana");
        // StartWith reloads scene 3, so this half starts fresh. The villager picked is the first
        // outside one right of x 0.
        VillagerLogic villager = Object.FindObjectsOfType<VillagerLogic>().First(v => !v.InBuilding && !v.InSpawner && v.transform.position.x > 0);
        villager.IsStupid = true;
        Play.Do("click Evacuate", "drag Bandana 0 -2");
        Assert.Equal(villager.AnimationClips.ThrowMaskClip.name, villager.GetComponent<Animator>().CurrentState);
        // The lines Play.Logged yields for the 1.5 s wait must include none starting with Error.
        // The villager must then be in its run state.
        Assert.DoesNotContain(Play.Logged("wait 1.5"), line => line.StartsWith("Error"));
        Assert.Equal(villager.AnimationClips.RunClip.name, villager.GetComponent<Animator>().CurrentState);
    }

    [Fact]
    public void NothingIsBuiltWithoutTheBudget()
    {
        StartWith("Observatory");
        Level.Budget = 999;
        // With the budget set to 999 the drop is refused: deep monitoring stays off and nothing is
        // spent.
        Play.Do("drag Observatory 4 0.5");

        Assert.False(Level.DeepMonitorEnabled);
        Assert.Equal(999, Level.Budget);
    }
}
