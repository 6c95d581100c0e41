/*
 * Drives the Map screen's region picker. Each frame, Update places and fades every image in
 * ButtonList from the swiper's smoothed value. It also zooms the UI camera's orthographic size
 * between two scales after a region image is tapped. OnSelectImage starts that zoom and flips the
 * selected state, and Update then shows or hides the region's island object once the zoom ends.
 * Awake publishes the static Instance and loads the language JSON. GoToMarket and ChangeScene
 * behave differently while the tutorial runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Manages the level selection from the Map screen
/// </summary>
public class LevelSelectionScript : MonoBehaviour {
	[Serializable]
	public class SizeInterpolateParam {
		public float StartScale = 0.5f;
		public float EndScale = 0.75f;
		public float Duration = 0.5f;
	}

	//Level selection reference
	public static LevelSelectionScript Instance;

	//For internal visualization
	public Camera CameraUI;
	public ScrollRect ScrollRectPanel;
	public GameObject NextButton;
	public GameObject HomeButton;
	public GameObject IslandObject;
	public GameObject ButtonPrefab;
	public List<Button> RegionButtons = new List<Button> ();
	public List<Image> ButtonList = new List<Image> ();
	public float SpaceBetweenSprite = 1000f;
	public SwipeControlUnityUI Swiper;
	public SizeInterpolateParam SizeInterpolation;

	private int currIndex_;
	private Image selectedImg_;
	private GameObject selectedObject_;
	private bool isSelected_;
	private bool isInterpolating_;
	private float timeElapse_;
	private JSONObject loadedLanguage_;

	//For controls
	public JSONObject LoadedLanguage	{ get { return loadedLanguage_; } }

	void Awake ()
	{
		Instance = this;
		currIndex_ = 0;
		Swiper.Setup ();
		loadedLanguage_ = JSONObject.Create (JSONSerializer.LoadJSONFile ("IGM/" + GameData.Language + "/LevelSelectScene"));

		if (TutorialManager.InTutorial)
			HomeButton.SetActive (false);
	}

	void Update () {
		if (Swiper.enabled) {
			int i;

			//compare the status with current swipe controller's progress.
			for(i = 0; i < ButtonList.Count; ++i) {
				Color c = ButtonList[i].color;
				// Alpha is 1 on the swiper's index and drops to 0 one index away; smoothValue.x
				// 1.3 gives image 1 alpha 0.7, image 2 alpha 0.3 and image 0 alpha 0.
				c.a = Mathf.Clamp01 (1 - Mathf.Abs (Swiper.smoothValue.x - i));
				ButtonList[i].color = c;

				// Images sit SpaceBetweenSprite apart with the current one at x 0; i 2, smooth
				// value 1.5 and spacing 1000 put image 2 at x 500.
				float posX = (i - Swiper.smoothValue.x) * SpaceBetweenSprite;
				Vector3 trans = ButtonList[i].transform.localPosition;
				trans.x = posX;
				ButtonList[i].transform.localPosition = trans;
			}

			// The current index follows the nearest whole step of the swiper's unsmoothed value.
			int currX = Mathf.RoundToInt (Swiper.currentValue.x);
			if(currX != currIndex_)
			{
				currIndex_ = currX;
			}
		}

		if (isInterpolating_) {
			timeElapse_ += Time.deltaTime;
			// Runs from 0 to 1 over Duration; with Duration 0.5, delta is 0.5 after 0.25 seconds.
			float delta = Mathf.Clamp01(timeElapse_ / SizeInterpolation.Duration);

			if(isSelected_)
				CameraUI.orthographicSize = OddityInterpolate.Interpolate(delta, SizeInterpolation.StartScale, SizeInterpolation.EndScale, OddityInterpolate.Linear);
			else
				CameraUI.orthographicSize = OddityInterpolate.Interpolate(delta, SizeInterpolation.EndScale, SizeInterpolation.StartScale, OddityInterpolate.Linear);

			// The island object is switched on only when a zoom-in ends, so it stays hidden during
			// the zoom and after a zoom-out.
			if(delta >= 1)
			{
				isInterpolating_ = false;
				selectedObject_.SetActive(isSelected_);
			}
		}
	}

	public void OnSelectRegion(string regionfile)
	{
		if (isInterpolating_)
			return;
		

	}

	public void OnSelectObject(GameObject obj)
	{
		if (isInterpolating_)
			return;

	}

	public void OnSelectImage(RegionButton region)
	{
		// During the tutorial, taps count only on page 2, and there they also advance the
		// tutorial.
		if (TutorialManager.InTutorial && TutorialManager.CurrentPage != 2)
			return;

		if(isInterpolating_)
			return;

		if(TutorialManager.InTutorial) {
			TutorialManager.Instance.TutorialPanel.NextClicked ();
		}

		selectedImg_ = region.ButtonImage;

		// Each tap toggles the selection, so a second tap zooms back out; scrolling stays off
		// while a region is selected.
		isSelected_ = !isSelected_;
		isInterpolating_ = true;
		ScrollRectPanel.enabled = !isSelected_;
		timeElapse_ = 0;
		selectedObject_ = region.IslandObject;
		selectedObject_.SetActive (false);
		// Moves the swiper onto the tapped image so Update centres it; if the image is not in
		// ButtonList, the index is left unchanged.
		for (int i = 0; i < ButtonList.Count; ++i) {
			if(selectedImg_ == ButtonList[i]) {
				currIndex_ = i;
				Swiper.smoothValue.x = i;
				break;
			}
		}
	}

	public void DisableRegionButtons ()
	{
		foreach (Button rb in RegionButtons) {
			rb.enabled = false;
		}
	}

	/// <summary>
	/// Goes to the market screen.
	/// Target name is region file name
	/// </summary>
	/// <param name="levelname">target region's file name</param>
	public void GoToMarket(string levelname)
	{
		if (TutorialManager.InTutorial) {
			// In the tutorial, only "PyroCity" is accepted, and the tutorial advances instead of a
			// scene change; otherwise scene 2 loads.
			if(levelname != "PyroCity")
				return;
			GameData.LevelFile = levelname;
			TutorialManager.Instance.TutorialPanel.NextClicked ();
		} else {
			GameData.LevelFile = levelname;
			GameManager.Instance.ChangeScene (2);
		}
	}

	public void ChangeScene(int sceneIndex)
	{
		// Scene changes are ignored for the whole tutorial.
		if (TutorialManager.InTutorial)
			return;

		GameManager.Instance.ChangeScene (sceneIndex);
	}
}
