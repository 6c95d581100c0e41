/*
 * Runs the level's pause panel through clicks and checks Time.timeScale, the disaster clock and
 * the scene each choice loads. StartPaused starts the level and pauses it, and
 * EachChoiceWaitsForYesThenFadesOut repeats this for every choice.
 */
using UnityEngine;
using Xunit;

// The level's pause panel: pause, fast-forward and the choices behind the confirmation.
public class PauseTests
{
    static GamePanelScript Panel
    {
        get { return MainLevelScript.Instance.Panels.GamePanel; }
    }

    static void StartPaused()
    {
        Play.Start(3);
        Play.Do("click Start", "click Pause");
    }

    [Fact]
    public void PauseStopsTheGameUntilPressedAgainAndFastForwardSpeedsItUp()
    {
        Play.Start(3);
        Play.Do("click Start", "click Pause");
        float timeLeft = DisasterController.Instance.CurrentTimeLeft;
        Play.Do("wait 2");

        Assert.Equal(0.0f, Time.timeScale);
        Assert.True(Panel.PauseMenu.gameObject.activeSelf);
        // With the time scale at 0, the disaster clock does not move over a 2 s wait.
        Assert.Equal(timeLeft, DisasterController.Instance.CurrentTimeLeft);

        Play.Do("click Pause");
        Assert.Equal(1.0f, Time.timeScale);
        Assert.False(Panel.PauseMenu.gameObject.activeSelf);

        Play.Do("click FastForward");
        Assert.Equal(4.0f, Time.timeScale);
        Play.Do("click Pause", "click Pause");
        // Pausing and resuming keeps the 4x speed, and a second FastForward goes back to 1.
        Assert.Equal(4.0f, Time.timeScale);
        Play.Do("click FastForward");
        Assert.Equal(1.0f, Time.timeScale);
    }

    [Fact]
    public void EachChoiceWaitsForYesThenFadesOut()
    {
        string[] choices = { "Restart", "Map", "Market", "Quit" };
        // Matched by index: Restart reloads 3, Map goes to 1, Market to 2, and Quit stays on 3 but
        // requests the quit.
        int[] scenes = { 3, 1, 2, 3 };
        for (int i = 0; i < choices.Length; ++i)
        {
            StartPaused();
            Play.Do("click " + choices[i], "wait 1");
            Assert.True(Panel.PauseMenu.ConfirmationPanel.gameObject.activeSelf);
            Assert.Contains(choices[i].ToUpper(), Panel.PauseMenu.ConfirmationPanel.Message.text);
            Assert.Equal(MainLevelScript.GameState.Game, MainLevelScript.Instance.CurrentState);

            Play.Do("click Yes", "wait 0.2");
            // 0.2 s after Yes only the fade has begun; the scene change or quit comes within the
            // next second.
            Assert.True(Panel.PauseMenu.FadeOut.gameObject.activeSelf);
            Assert.Equal(3, Play.Scene);
            Assert.False(Application.isQuitRequested);

            Play.Do("wait 1");
            Assert.Equal(scenes[i], Play.Scene);
            Assert.Equal(choices[i] == "Quit", Application.isQuitRequested);
            if (choices[i] == "Restart")
            {
                Assert.Equal(MainLevelScript.GameState.Explore, MainLevelScript.Instance.CurrentState);
            }
        }
    }

    [Fact]
    public void ChangingTheDifficultyRestartsTheLevelOnTheNewOne()
    {
        StartPaused();
        Play.Do("click ChangeDifficulty", "click Hard");
        // Picking Hard only asks; the difficulty stays Easy until Yes.
        Assert.Equal(GameData.DifficultyEnum.Easy, GameData.Difficulty);

        Play.Do("click Yes", "wait 1");
        Assert.Equal(GameData.DifficultyEnum.Hard, GameData.Difficulty);
        Assert.Equal(MainLevelScript.GameState.Explore, MainLevelScript.Instance.CurrentState);
        // Hard shows as ADVANCED, as Easy shows as BEGINNER on the level's panel.
        Assert.Contains("Difficulty: ADVANCED", Play.Do("look"));
    }
}
