/*
 * Menu button handlers: one swaps panels to show the difficulty choice, and the other stores the
 * chosen difficulty globally in GameData.
 */
using UnityEngine;

public class DifficultySelection : MonoBehaviour {

    public GameObject difficultySelectionPanel;
    public GameObject ojPanel;

    public void popupPanel()
    {
        difficultySelectionPanel.SetActive(true);
        ojPanel.SetActive(false);
    }

    public void SelectDifficulty(int difficulty)
    {
        // The int is cast without a range check, so it must match a DifficultyEnum value; C# casts
        // an out-of-range int without throwing.
        GameData.Difficulty = (GameData.DifficultyEnum)difficulty;
    }
}
