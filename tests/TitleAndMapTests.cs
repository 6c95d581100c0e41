/*
 * Exercises the title and map by clicking named buttons and reading the LevelSelectionScript
 * singleton and its region buttons. Zoom is read from the UI camera's orthographicSize, 1.0 zoomed
 * out and 0.5 zoomed in, and short waits land inside the transition. The tutorial test shows that
 * region and zoom input is ignored until TutorialManager.CurrentPage reaches the page that allows
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Scenes 0 and 1: the title's difficulty and start, the map's regions, levels and tutorial gates.
public class TitleAndMapTests
{
    static LevelSelectionScript Map
    {
        get { return LevelSelectionScript.Instance; }
    }

    /// <summary>
    /// Takes the RegionButton component from the map's RegionButtons entry at index; an index past
    /// the end throws.
    /// </summary>
    static RegionButton Region(int index)
    {
        return Map.RegionButtons[index].GetComponent<RegionButton>();
    }

    [Fact]
    public void TheChosenDifficultyHoldsAndPlayGoesToTheMap()
    {
        Play.Start(0);
        Play.Do("click Difficulty");
        // GameObject.Find returns null when nothing matches, which converts to false, so these
        // asserts test whether MainPanel is present.
        Assert.False(GameObject.Find("MainPanel"));
        Play.Do("click Hard");

        Assert.Equal(GameData.DifficultyEnum.Hard, GameData.Difficulty);
        Assert.True(GameObject.Find("MainPanel"));
        Play.Do("click Play");
        // Play keeps the tutorial off, and the chosen difficulty survives the scene change.
        Assert.Equal(1, Play.Scene);
        Assert.False(TutorialManager.InTutorial);
        Assert.Equal(GameData.DifficultyEnum.Hard, GameData.Difficulty);
    }

    [Fact]
    public void SelectingARegionZoomsTheCameraInThenOut()
    {
        Play.Start(1);
        // At 0.25 s the size lies between 0.55 and 0.95 and the island is still hidden. By 0.75 s
        // the size is 0.5 and the island shows.
        Play.Do("click Region0", "wait 0.25");
        Assert.InRange(Map.CameraUI.orthographicSize, 0.55f, 0.95f);
        Assert.False(Region(0).IslandObject.activeSelf);

        Play.Do("wait 0.5");
        Assert.Equal(0.5f, Map.CameraUI.orthographicSize, 3);
        Assert.True(Region(0).IslandObject.activeSelf);
        Play.Do("click Zoom0");
        Assert.Equal("TAP TO ZOOM OUT", Region(0).textshowed.text);
        Assert.True(Region(0).DisappearingPanel.activeSelf);
        Assert.False(Region(0).LocationText.activeSelf);

        // Selecting the region and tapping Zoom0 again reverses the zoom: size back to 1.0, island
        // hidden, zoom-in prompt and location text back.
        Play.Do("click Region0", "click Zoom0", "wait 1");
        Assert.Equal(1.0f, Map.CameraUI.orthographicSize, 3);
        Assert.False(Region(0).IslandObject.activeSelf);
        Assert.Equal("TAP TO ZOOM IN", Region(0).textshowed.text);
        Assert.True(Region(0).LocationText.activeSelf);
    }

    [Fact]
    public void SwipingBringsTheNextRegionInAndFadesTheOther()
    {
        Play.Start(1);
        Image first = Map.ButtonList[0];
        Image second = Map.ButtonList[1];
        Assert.Equal(1.0f, first.color.a);
        Assert.Equal(0.0f, second.color.a);

        // A swipe from (2, 0) to (-2, 0) moves the swiper to 1. The first sprite slides left by
        // SpaceBetweenSprite and fades out, while the second centres at x 0 and becomes opaque.
        Play.Do("swipe 2 0 -2 0", "wait 1");

        Assert.Equal(1.0f, Map.Swiper.currentValue.x);
        Assert.Equal(0.0f, first.color.a, 2);
        Assert.Equal(1.0f, second.color.a, 2);
        Assert.Equal(-Map.SpaceBetweenSprite, first.transform.localPosition.x, 0);
        Assert.Equal(0.0f, second.transform.localPosition.x, 0);
    }

    [Fact]
    public void ALevelOfTheSelectedRegionLeadsToItsMarketAndHomeToTheTitle()
    {
        // Even when started with PyroCity, region 1's HillVillage button sets LevelFile to
        // HillVillage and loads scene 2.
        Play.Start(1, level: "PyroCity");
        Play.Do("click Region1", "wait 1", "click HillVillage");

        Assert.Equal("HillVillage", GameData.LevelFile);
        Assert.Equal(2, Play.Scene);

        Play.Start(1);
        Play.Do("click Home");
        Assert.Equal(0, Play.Scene);
    }

    [Fact]
    public void InTheTutorialRegionsOpenOnlyOnPageTwoAndZoomTextsOnlyOnPageThree()
    {
        Play.Start(0);
        // With the tutorial on, Home is hidden. On page 0, region and zoom clicks leave the camera
        // at 1.0, and calling ChangeScene(0) directly leaves the page at 0.
        Play.Do("click Tutorial");
        Assert.False(Map.HomeButton.activeSelf);
        Play.Do("click Region0", "click Zoom0", "wait 1");
        Assert.Equal(1.0f, Map.CameraUI.orthographicSize);
        Assert.Equal("TAP TO ZOOM IN", Region(0).textshowed.text);
        Map.ChangeScene(0);
        Assert.Equal(0, TutorialManager.CurrentPage);

        // On page 2, Zoom0 alone still does nothing. Only after Region0 is selected does Zoom0
        // zoom in and advance to page 3.
        Play.Do("click Next", "click Next", "click Zoom0");
        Assert.Equal(2, TutorialManager.CurrentPage);
        Assert.Equal("TAP TO ZOOM IN", Region(0).textshowed.text);

        Play.Do("click Region0", "wait 1", "click Zoom0");
        Assert.Equal(3, TutorialManager.CurrentPage);
        Assert.Equal(0.5f, Map.CameraUI.orthographicSize, 3);
        Assert.Equal("TAP TO ZOOM OUT", Region(0).textshowed.text);

        // On page 3, clicking the region again does not zoom back out, and the map stays in scene
        // 1.
        Play.Do("click Region0", "wait 1");
        Assert.Equal(0.5f, Map.CameraUI.orthographicSize, 3);
        Assert.Equal(1, Play.Scene);
    }
}
