/*
 * Controls game speed and pause from the HUD buttons and creates in-game UI markers from prefabs.
 * Time.timeScale is the shared state: pausing sets it to 0 and shows the pause menu, while
 * fast-forward switches between two levels and also ends a pause. Each Create method instantiates
 * a prefab, parents it under GameUiParent and returns its component for the caller to set up.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GamePanelScript : MonoBehaviour 
{
    [System.Serializable]
    public class ButtonImageParam
    {
        public Sprite PauseSprite;
        public Sprite PlaySprite;
        /// <summary>
        /// Indexed by fastForwardLevel_, so it needs MAX_FF entries.
        /// </summary>
        public List<Sprite> FastForwardSprites = new List<Sprite>();
    }

    [System.Serializable]
    public class GamePanelPrefabsParam
    {
        public GameObject DeathTracker;
        public GameObject ReinforceUI;
        public GameObject RoofUI;
        public GameObject GasSensorFlag;
        public GameObject BuildingTargetCircle;
        public GameObject InspectionCircle;
    }

    public PauseMenuScript PauseMenu;
    public ObservatoryPanelScript ObservatoryPanel;
    
    public GamePanelPrefabsParam GameUiPrefabs;
    public Transform GameUiParent;
    public ButtonImageParam ButtonImages;

    public Button FastForwardButton;
    public Button PauseButton;
    public Button EvacuationButton;
    public Button RedEvacuationButton;
    // Contains max 2 speeds of FF
    const int MAX_FF = 2;
    /// <summary>
    /// The real time scale while fast-forward is on; fastForward_ only marks on or off. Example:
    /// level 1 gives fastForward_ 2, which maps to timeScale 4.
    /// </summary>
    const float MAX_SPEED = 4;
    int fastForwardLevel_;
    bool isPause_;

    float fastForward_ = 1;

    public void PauseButtonClicked()
    {
        isPause_ = !isPause_;
        if (isPause_)
        {
            PauseButton.image.sprite = ButtonImages.PlaySprite;
            Time.timeScale = 0;
        }
        else
        {
            PauseButton.image.sprite = ButtonImages.PauseSprite;
            // Resuming restores the selected speed rather than always 1.
            Time.timeScale = (fastForward_ == 1) ? fastForward_ : MAX_SPEED;
        }
        PauseMenu.gameObject.SetActive(isPause_);
    }

    public void FastForwardButtonClicked()
    {
        fastForwardLevel_++;
        // The level cycles 0, 1, 0, so fastForward_ is 1 or 2.
        fastForwardLevel_ %= MAX_FF;
        fastForward_ = (1 + fastForwardLevel_);

        // Always start at play button
        PauseButton.image.sprite = ButtonImages.PauseSprite;
        // Modify fast forward buttons
        FastForwardButton.image.sprite = ButtonImages.FastForwardSprites[fastForwardLevel_];

        // Fast-forwarding always resumes play, so isPause_ is cleared to make the next pause click
        // pause again.
        isPause_ = false;
        Time.timeScale = (fastForward_ == 1) ? fastForward_ : MAX_SPEED;
    }

    public DeathTrackerScript CreateDeathTracker()
    {
        var obj = Instantiate(GameUiPrefabs.DeathTracker);
        // SetParent keeps the world position by default.
        obj.transform.SetParent(GameUiParent);
        return obj.GetComponent<DeathTrackerScript>();
    }

    public ReinforceInfoScript CreateReinforceInfo()
    {
        var obj = Instantiate(GameUiPrefabs.ReinforceUI);
        obj.transform.SetParent(GameUiParent);
        return obj.GetComponent<ReinforceInfoScript>();
    }

    public RoofInfoScript CreateRoofInfo()
    {
        var obj = Instantiate(GameUiPrefabs.RoofUI);
        obj.transform.SetParent(GameUiParent);
        return obj.GetComponent<RoofInfoScript>();
    }

    public InspectionCircleScript CreateInspectionCircle()
    {
        var obj = Instantiate(GameUiPrefabs.InspectionCircle);
        obj.transform.SetParent(GameUiParent);
        return obj.GetComponent<InspectionCircleScript>();
    }

    public Image CreateGasSensorFlag()
    {
        var obj = Instantiate(GameUiPrefabs.GasSensorFlag);
        obj.transform.SetParent(GameUiParent);
        return obj.GetComponent<Image>();
    }
}
