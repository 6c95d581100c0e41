/*
 * Drives the level editor scene with Play's scripted clicks, waits, drags and swipes, and checks
 * each editor's file through a save and load round trip. xUnit makes a new EditorTests for every
 * test, so the constructor runs Play.CopyData and starts scene 4 before each test, and Dispose
 * runs Play.RestoreData after it. Saved reads a file straight from disk under Resources.
 * SaveLoadSave compares that text before and after a reload, so a test passes only when the editor
 * writes the same JSON twice. One test edits a saved map by hand, and another goes on to play the
 * saved map in scene 3.
 */
using IDisposable = System.IDisposable;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Scene 4, the level editor: each editor saves and loads back its file, the camera drag and the panels.
public class EditorTests : IDisposable
{
    public EditorTests()
    {
        Play.CopyData();
        Play.Start(4);
    }

    public void Dispose()
    {
        Play.RestoreData();
    }

    static string Saved(string file)
    {
        // The name may hold slashes: "PathMap/HillVillage" reads
        // Resources/PathMap/HillVillage.json under Application.dataPath.
        return File.ReadAllText(Path.Combine(Application.dataPath, "Resources", file + ".json"));
    }

    // saves, loads back and saves again: the two saves must match
    static string SaveLoadSave(string file, string editor = "")
    {
        // The editor suffix picks the buttons: "Market" gives SaveMarket and LoadMarket, and ""
        // gives Save and Load. The first save's text is returned so that callers can search it.
        Play.Do("click Save" + editor);
        string saved = Saved(file);
        Play.Do("click Load" + editor, "wait 0.1", "click Save" + editor);
        Assert.Equal(saved, Saved(file));
        return saved;
    }

    [Fact]
    public void ThePathMapLoadsBackWhatItSavedWithACreatedNodeAndItsPath()
    {
        PathNodeEditorScript paths = PathNodeEditorScript.Instance;
        // The map starts with 14 nodes, so the created node gets ID 14. It lands at the camera's x
        // and y with z 0, which gives (3, 1, 0) after the reload.
        Assert.Equal(14, paths.NodeDictionary.Count);
        Camera.main.transform.position = new Vector3(3, 1, -10);
        Play.Do("click CreateNode");
        EditorNode created = paths.RetrieveNode(14);
        created.IsEvacPoint = true;
        // This adds a 17th path to the map's 16. The reload must keep both the path and one
        // LineTable child per path.
        paths.PathList.Add(new PathNodeEditorScript.PathParam { Start = paths.RetrieveNode(13), End = created, Type = PathNodeEditorScript.PathParam.PathType.Water });

        SaveLoadSave("PathMap/HillVillage");
        EditorNode loaded = paths.RetrieveNode(14);
        // Loading builds new node objects, so the node has to be fetched again by its ID.
        Assert.NotSame(created, loaded);
        Assert.Equal(new Vector3(3, 1, 0), loaded.transform.position);
        Assert.True(loaded.IsEvacPoint);
        Assert.Equal(15, paths.NodeDictionary.Count);
        Assert.Contains(paths.PathList, p => p.Start.NodeID == 13 && p.End == loaded && p.Type == PathNodeEditorScript.PathParam.PathType.Water);
        Assert.Equal(17, paths.PathList.Count);
        Assert.Equal(17, paths.LineTable.transform.childCount);
    }

    [Fact]
    public void APathMapSavedByTheEditorLeavesTheNodeToolsToTheLevel()
    {
        // This round-trips the unchanged map, then plays it in scene 3, where dragging the truck
        // to (-6, -2) must make node 2 its escape node.
        Play.Do("click Load", "wait 0.1", "click Save");

        Play.Start(3);
        Play.Do("click Truck", "click Start", "wait 1", "drag Truck -6 -2");
        Assert.True(MainLevelScript.Instance.GetNode(2).EscapeTruck);
    }

    [Fact]
    public void APathMapIsSavedWithOnePathPerNodePair()
    {
        // 1->0 is the map's 0->1 reversed, listed after 1->2 has made node 1 a start
        string file = Path.Combine(Application.dataPath, "Resources", "PathMap", "HillVillage.json");
        JsonNode map = JsonNode.Parse(File.ReadAllText(file));
        // A raw path is appended to the file on disk before it is loaded.
        map["Paths"].AsArray().Add(new JsonObject { ["PathType"] = 0, ["IsUpgraded"] = false, ["OffsetFoot"] = 0, ["StartID"] = 1, ["EndID"] = 0 });
        File.WriteAllText(file, map.ToJsonString());

        Play.Do("click Load", "wait 0.1", "click Save");
        JsonArray paths = JsonNode.Parse(Saved("PathMap/HillVillage"))["Paths"].AsArray();
        // After the save there are 16 paths, not 17. The Min/Max test counts the 0-1 pair in
        // either direction, so only one of the two reversed paths can remain.
        Assert.Equal(16, paths.Count);
        Assert.Single(paths, p => Mathf.Min((int)p["StartID"], (int)p["EndID"]) == 0 && Mathf.Max((int)p["StartID"], (int)p["EndID"]) == 1);
    }

    [Fact]
    public void TheLayoutLoadsBackWhatItSaved()
    {
        EditorBuildingScript house = Object.FindObjectsOfType<EditorBuildingScript>().First(b => b.Type == EditorPrefabScript.PrefabType.Building);
        // -6.5 and -1.25 are exact in binary, so the exact x == -6.5 test below finds this house
        // again after the reload.
        house.transform.position = new Vector3(-6.5f, -1.25f);
        house.Population = 7;
        house.IsBurnable = false;

        SaveLoadSave("Level/HillVillage");
        EditorPrefabScript[] layout = Object.FindObjectsOfType<EditorPrefabScript>();
        Assert.Equal(9, layout.Length);
        // All 9 loaded prefabs must be rebuilt under the PrefabEditorScript object.
        Assert.All(layout, p => Assert.Equal(PrefabEditorScript.Instance.transform, p.transform.parent));
        EditorBuildingScript loaded = Assert.IsType<EditorBuildingScript>(layout.Single(p => p.transform.position.x == -6.5f));
        Assert.Equal(new Vector2(-6.5f, -1.25f), (Vector2)loaded.transform.position);
        Assert.Equal(7, loaded.Population);
        Assert.False(loaded.IsBurnable);
        Assert.Equal(0, layout.OfType<EditorBuildingScript>().Single(b => b.Type == EditorPrefabScript.PrefabType.CommunityCenter).Population);
        Assert.Single(layout.OfType<EditorSpawnerScript>(), s => s.OutsiderRatio == 0.5f && s.Population == 4);
    }

    [Fact]
    public void TheDisasterFileLoadsBackWhatItSaved()
    {
        DisasterEditor disasters = DisasterEditor.Instance;
        disasters.ZoneSeperation = -3.5f;
        disasters.AshPileParent.GetChild(0).position = new Vector3(-5, -2.75f);
        disasters.RockSequences[0].GetChild(0).GetComponent<EditorRockScript>().FallTime = 57;

        string saved = SaveLoadSave("Disaster/Normal/HillVillage");
        Assert.Equal(-3.5f, disasters.ZoneSeperation);
        Assert.Equal(new Vector3(-5, -2.75f), disasters.AshPileParent.GetChild(0).position);
        Assert.Equal(57, disasters.RockSequences[0].GetChild(0).GetComponent<EditorRockScript>().FallTime);
        Assert.Equal(3, disasters.AshfallProperties.DensityList.Count);
        Assert.Single(disasters.MudflowSequences);
        Assert.Equal(2, disasters.DeepWarningFrames.Count);
        // The saved text must still hold a RainSequences key, which this test does not edit.
        Assert.Contains("\"RainSequences\"", saved);
        Assert.Equal(disasters.DisasterNodeDictionary.Count, disasters.DisasterNodeTable.transform.childCount);
    }

    [Fact]
    public void TheMarketLoadsBackWhatItSaved()
    {
        string before = Saved("Market/English/Normal/HillVillage");
        // The main Save must leave the market file byte for byte as it was.
        Play.Do("click Save");
        Assert.Equal(before, Saved("Market/English/Normal/HillVillage"));

        Play.Do("click Market", "click LoadMarket", "wait 0.1");
        // The leftmost villager is moved to x = -6 and is expected to remain first in x order
        // after the reload.
        MarketPrefabScript villager = Object.FindObjectsOfType<MarketPrefabScript>().OrderBy(v => v.transform.position.x).First();
        villager.transform.position = new Vector3(-6, -1, 0);
        villager.ToolSuggestion = MarketPrefabScript.ToolType.Siren;

        SaveLoadSave("Market/English/Normal/HillVillage", "Market");
        MarketPrefabScript[] market = Object.FindObjectsOfType<MarketPrefabScript>().OrderBy(v => v.transform.position.x).ToArray();
        Assert.Equal(4, market.Length);
        Assert.Equal(new Vector3(-6, -1, 0), market[0].transform.position);
        Assert.Equal(MarketPrefabScript.ToolType.Siren, market[0].ToolSuggestion);
        Assert.Equal(MarketPrefabScript.SpriteType.Father, market[0].SpriteID);
        Assert.Equal("Father", market[0].GetComponent<SpriteRenderer>().sprite.name);
        // The doubled backslash makes the expected text a literal backslash and n, not a line
        // break.
        Assert.Equal("The path to the town is all mud and stones.\\nA proper road would get us out much faster.", market[0].Conversation);
    }

    [Fact]
    public void DraggingTheBackgroundMovesTheCameraWithinItsBoundsAndTheDropdownSwitchesPanels()
    {
        EditorCamControl drag = Object.FindObjectOfType<EditorCamControl>();
        Vector3 start = Camera.main.transform.position;
        // A swipe of (-1, +1) moves the camera by (+1, -1), opposite to the drag. The checks are
        // rounded to 3 decimals.
        Play.Do("swipe 0 0 -1 1");
        Vector3 moved = Camera.main.transform.position;
        Assert.Equal(start.x + 1, moved.x, 3);
        Assert.Equal(start.y - 1, moved.y, 3);

        Play.Do("swipe 8 4 -8 -4");
        // The large second swipe would push past the bounds, so both axes stop at MaxClamp.
        Assert.Equal(drag.MaxClamp.x, Camera.main.transform.position.x, 3);
        Assert.Equal(drag.MaxClamp.y, Camera.main.transform.position.y, 3);

        Play.Do("click Layout");
        Assert.False(GameObject.Find("PathsPanel"));
        Assert.True(GameObject.Find("LayoutPanel"));
        // Once the Layout panel replaces the paths panel, the CreateNode button can no longer be
        // clicked.
        Assert.Equal("no button CreateNode\n", Play.Do("click CreateNode"));
    }
}
