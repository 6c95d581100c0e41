/*
 * Walks one tutorial run end to end, checking TutorialManager's page counter and the panel text
 * after each step. Pages are counted across scenes: the map's pages lead to page 4 on reaching the
 * market, and page 6 becomes 7 on entering scene 3.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial's pages from the title through map, market and level to its conclusion.
public class TutorialTests
{
    static TutorialPanelScript Panel
    {
        get { return TutorialManager.Instance.TutorialPanel; }
    }

    [Fact]
    public void TheTutorialLeadsFromTheMapThroughTheMarketToTheLevelAndEnds()
    {
        Play.Start(0, level: "PyroCity");
        Play.Do("click Tutorial");
        Assert.Equal(1, Play.Scene);
        Assert.True(TutorialManager.InTutorial);
        Assert.Equal(0, TutorialManager.CurrentPage);
        Assert.StartsWith("Hello! I am Grill.", Panel.Conversation.text);

        Play.Do("click Next");
        Assert.Equal(1, TutorialManager.CurrentPage);
        Assert.Equal("This is the map. Swipe to look at the regions.", Panel.Conversation.text);

        Play.Do("click Next", "click Region0", "wait 1", "click PyroCity");
        Assert.Equal(2, Play.Scene);
        Assert.Equal(4, TutorialManager.CurrentPage);
        Assert.Equal("This is the market. The villagers tell you what they need.", Panel.Conversation.text);

        Play.Do("click Next");
        Assert.Equal(5, TutorialManager.CurrentPage);
        Assert.Single(Panel.ButtonList);
        // Villagers are sorted by x, so index 0 is the leftmost. Tapping index 2 keeps page 5 with
        // the panel closed, while index 0 followed by GoOn reaches page 6.
        MarketVillagerScript[] villagers = Object.FindObjectsOfType<MarketVillagerScript>().OrderBy(v => v.transform.position.x).ToArray();
        Play.TapOn(villagers[2]);
        Assert.Equal(5, TutorialManager.CurrentPage);
        Assert.False(MarketSceneScript.Instance.ConversationPanel.gameObject.activeSelf);

        Play.TapOn(villagers[0]);
        Play.Do("click GoOn");
        Assert.Equal(6, TutorialManager.CurrentPage);
        Assert.True(MarketSceneScript.Instance.ConversationPanel.gameObject.activeSelf);
        Assert.Equal(2, Play.Scene);

        Play.Do("click Next");
        Assert.Equal(3, Play.Scene);
        Assert.Equal(7, TutorialManager.CurrentPage);
        Play.Do("click Next", "click Next");
        Assert.Equal("That is all! Play the tutorial again, or play the game.", Panel.Conversation.text);

        // The last Next hides the Next button and shows Replay. Play then ends the tutorial and
        // returns to scene 0.
        Play.Do("click Next");
        Assert.False(Panel.NextButton.gameObject.activeSelf);
        Assert.True(GameObject.Find("Replay"));
        Play.Do("click Play");
        Assert.False(TutorialManager.InTutorial);
        Assert.Equal(0, Play.Scene);
    }
}
