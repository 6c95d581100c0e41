/*
 * Checks scene 2, the market, where villagers from a market file for each difficulty stand in the
 * scene, suggest tools and change mood with the tools chosen, and where GoOn leads on to the
 * level. Villagers are sorted by x so each test can refer to them by index.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Scene 2: the market's villagers, what they say and suggest, and the way on to the level.
public class MarketTests
{
    static MarketVillagerScript[] Villagers()
    {
        // Sorting by x gives a fixed order, leftmost first, whatever order the scene returns them
        // in.
        return Object.FindObjectsOfType<MarketVillagerScript>().OrderBy(v => v.transform.position.x).ToArray();
    }

    [Fact]
    public void TheVillagersOfTheMarketFileStandInTheMarketAndSuggestTheirTools()
    {
        Play.Start(1, difficulty: GameData.DifficultyEnum.Normal);
        // The market is reached from the map, scene 1, by picking Region1 and then Hill Village.
        Play.Do("click Region1", "wait 1", "click HillVillage", "wait 0.1");
        string file = Path.Combine(Application.dataPath, "Resources/Market/English/Normal/HillVillage.json");
        JSONObject market = JSONObject.Create(File.ReadAllText(file));

        MarketVillagerScript[] villagers = Villagers();
        Assert.Equal(market["Villagers"].Count, villagers.Length);
        Assert.Equal(new Vector3(-5, -1.5f), villagers[0].transform.position);
        Assert.All(villagers, v => Assert.Equal(MarketSceneScript.Instance.VillagerContainer, v.transform.parent));
        // Sorted so the check does not depend on the order in which the suggestions were added.
        Assert.Equal(new[] { "Bandana", "Road", "Roof" }, GameData.Instance.SuggestedTools.OrderBy(t => t).ToArray());
    }

    [Fact]
    public void TappingAVillagerShowsHisWordsAndAMoodThatFollowsTheChosenTools()
    {
        Play.Start(2, difficulty: GameData.DifficultyEnum.Normal);
        // Play.Start has just cleared the tools, so Roof is the only tool chosen.
        GameData.Instance.ToggleTools((int)MarketPrefabScript.ToolType.Roof);
        ConversationPanelScript panel = MarketSceneScript.Instance.ConversationPanel;
        MarketVillagerScript[] villagers = Villagers();

        Play.TapOn(villagers[0]);
        Assert.True(panel.gameObject.activeSelf);
        Assert.False(MarketSceneScript.Instance.EGBubble.activeSelf);
        Assert.Equal("The path to the town is all mud and stones.\nA proper road would get us out much faster.", panel.Conversation.text);
        Assert.StartsWith("FatherAngry", panel.Portrait.sprite.name);
        // The first villager asks for Road, which is not chosen, and is angry; the second suggests
        // Roof, the chosen tool, and is happy.
        Assert.Equal("Road", panel.ToolImage.sprite.name);

        Play.TapOn(villagers[1]);
        Assert.StartsWith("AuntieHappy", panel.Portrait.sprite.name);
        Assert.Equal((int)MarketPrefabScript.ToolType.Roof, panel.ToolSuggestionID);

        Play.TapOn(villagers[2]);
        // The third villager shows no tool suggestion.
        Assert.False(panel.ToolSuggestion.activeSelf);
        Assert.StartsWith("UncleAngry", panel.Portrait.sprite.name);

        Play.Do("click Close");
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(MarketSceneScript.Instance.EGBubble.activeSelf);
    }

    [Fact]
    public void GoOnGoesToTheLevel()
    {
        Play.Start(2);
        Play.Do("click GoOn");

        Assert.Equal(3, Play.Scene);
    }
}
