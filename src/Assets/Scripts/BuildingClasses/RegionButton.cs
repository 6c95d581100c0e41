/*
 * Toggles a region view between zoomed-in and zoomed-out states, swapping which UI objects are
 * visible and setting the prompt to the matching localized label in upper case.
 */
using UnityEngine;
using UnityEngine.UI;

public class RegionButton : MonoBehaviour
{
    public Image ButtonImage;
    public GameObject IslandObject;
    public GameObject LocationText;
    public GameObject EG;
    public GameObject DisappearingPanel;
    public Text textshowed;

    private bool isZoomIn;

    void Start()
    {
        // EG starts hidden while the tutorial is running.
        EG.SetActive(!TutorialManager.Instance.IsTutorial);
    }

	public void changeText()
	{
        // During the tutorial, toggling is allowed only on page 3.
        if (TutorialManager.InTutorial && TutorialManager.CurrentPage != 3)
        {
            return;
        }
		
        isZoomIn = !isZoomIn;

        LocationText.SetActive(!isZoomIn);

        EG.SetActive(!isZoomIn);

        DisappearingPanel.SetActive(isZoomIn);

        textshowed.text = (isZoomIn == false) ? LevelSelectionScript.Instance.LoadedLanguage["TapZoom"].str.ToUpper() : LevelSelectionScript.Instance.LoadedLanguage["TapZoomOut"].str.ToUpper();
	}
}
