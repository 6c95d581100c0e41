/*
 * Handles the pause menu buttons, each of which first goes through the shared confirmation panel,
 * passing a localized, upper-cased label and a private action to run on confirm. Each confirmed
 * action turns on the fader object and gives it a finish callback, so the restart, scene change or
 * quit is handed to the fader instead of running at once. Changing difficulty takes two steps: a
 * selection panel is shown, and the chosen value is held in a field and written to GameData only
 * when the confirmation runs RestartSceneDifficulty.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuScript : MonoBehaviour {

    public OddityFaderUI FadeOut;
    public PauseConfirmationScript ConfirmationPanel;
    public GameObject DifficultySelectionPanel;
    private GameData.DifficultyEnum pendingDifficulty_;

    public void MapClick()
    {
        ConfirmationPanel.ActivateConfirmation(MainLevelScript.Instance.LoadedLanguage["Map"].str.ToUpper(), GoToMap);
    }

    public void MarketClick()
    {
        ConfirmationPanel.ActivateConfirmation(MainLevelScript.Instance.LoadedLanguage["Market"].str.ToUpper(), GoToMarket);
    }

    public void RestartClick()
    {
        ConfirmationPanel.ActivateConfirmation(MainLevelScript.Instance.LoadedLanguage["Restart"].str.ToUpper(), RestartScene);
    }

    public void ChangeDifficultyClick()
    {
        DifficultySelectionPanel.SetActive(true);
    }

    /// <summary>
    /// The int comes from the selection button and is cast directly to the difficulty enum.
    /// </summary>
    public void SelectDifficultyClick(int difficulty)
    {
        ConfirmationPanel.ActivateConfirmation(MainLevelScript.Instance.LoadedLanguage["ChangeDifficulty"].str.ToUpper(), RestartSceneDifficulty);
        // Stored here and read only by RestartSceneDifficulty, so cancelling the confirmation
        // leaves GameData.Difficulty unchanged.
        pendingDifficulty_ = (GameData.DifficultyEnum)difficulty;
        DifficultySelectionPanel.SetActive(false);
    }

    public void QuitClick()
    {
        ConfirmationPanel.ActivateConfirmation(MainLevelScript.Instance.LoadedLanguage["Quit"].str.ToUpper(), QuitGame);
    }

    private void RestartScene()
    {
        FadeOut.gameObject.SetActive(true);
        // Assigning the restart as the fader's callback hands the scene reload to the fader.
        FadeOut.OnFinishedCallback = GameManager.Instance.RestartScene;
    }

    private void RestartSceneDifficulty()
    {
        FadeOut.gameObject.SetActive(true);
        // Written before the restart callback is set, so the reloaded scene sees the new
        // difficulty.
        GameData.Difficulty = pendingDifficulty_;
        FadeOut.OnFinishedCallback = GameManager.Instance.RestartScene;
    }

    private void GoToMap()
    {
        FadeOut.gameObject.SetActive(true);
        FadeOut.OnFinishedCallback = ChangeScene;
    }

    private void ChangeScene()
    {
        // Scene index 1 is the target of the Map confirmation.
        GameManager.Instance.ChangeScene(1);
    }

    private void GoToMarket()
    {
        FadeOut.gameObject.SetActive(true);
        FadeOut.OnFinishedCallback = ChangeSceneMarket;
    }

    private void ChangeSceneMarket()
    {
        // Scene index 2 is the target of the Market confirmation.
        GameManager.Instance.ChangeScene(2);
    }

    private void QuitGame()
    {
        FadeOut.gameObject.SetActive(true);
        FadeOut.OnFinishedCallback = GameManager.Instance.QuitGame;
    }
}
