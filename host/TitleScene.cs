/*
 * Lays out the Title scene from code: Kit sets up the scene state, data, sound, a TutorialManager,
 * the camera, and a canvas holding the logo and two panels. The main panel starts the Map scene
 * (index 1), with or without the tutorial flag, or opens the difficulty choice. Each of the three
 * difficulty buttons passes its index, 0 to 2, to SelectDifficulty and returns to the main panel.
 * The difficulty panel starts hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// Scene: Title
public static class TitleScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
        Kit.Data();
        Kit.Sound();
        Kit.Make<TutorialManager>("TutorialManager");
        Kit.Cam("Main Camera", 5.0f, true);
        Transform canvas = Kit.New("Canvas", null, typeof(Canvas)).transform;
        Kit.Img("Logo", canvas);

        // every button clicks first, then does its job
        SoundForButton sound = canvas.gameObject.AddComponent<SoundForButton>();
        Button Btn(string name, UnityAction onClick, Transform parent)
        {
            // The click sound is the first listener, and UnityEvent listeners run in the order
            // they were added, so the sound plays before onClick.
            Button button = Kit.Btn(name, () => sound.PlaySound("Click"), parent);
            button.onClick.AddListener(onClick);
            return button;
        }

        // main panel: play, tutorial, difficulty
        DifficultySelection difficulty = Kit.Make<DifficultySelection>("DifficultySelection", canvas);
        difficulty.ojPanel = Kit.New("MainPanel", canvas);
        difficulty.difficultySelectionPanel = Kit.New("DifficultyPanel", canvas);
        Transform main = difficulty.ojPanel.transform;
        Btn("Play", () => GameManager.Instance.ChangeScene(1), main);
        Btn("Tutorial", () =>
        {
            TutorialManager.Instance.IsTutorial = true;
            GameManager.Instance.ChangeScene(1);
        }, main);
        Btn("Difficulty", difficulty.popupPanel, main);

        // difficulty panel: each choice sets the difficulty and goes back to the main panel
        string[] names = { "Easy", "Normal", "Hard" };
        for (int i = 0; i < names.Length; ++i)
        {
            // Copied on each pass because the lambdas would otherwise share i and all see 3 once
            // the loop ends.
            int level = i;
            Btn(names[i], () =>
            {
                difficulty.SelectDifficulty(level);
                difficulty.difficultySelectionPanel.SetActive(false);
                difficulty.ojPanel.SetActive(true);
            }, difficulty.difficultySelectionPanel.transform);
        }
        difficulty.difficultySelectionPanel.SetActive(false);
    }
}
