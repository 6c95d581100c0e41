/*
 * Runs one page of a guided tutorial on a UI panel. On Start the panel shows itself only when the
 * tutorial is active, registers with TutorialManager and asks it to set up the page for InitKey.
 * SetSpeech fills the text, portrait and textbox position from a JSON object and creates finger,
 * advance-finger and invisible-button elements under ElementRect. NextClicked removes those
 * elements, runs the queued NextDelegates once, then calls EndNextDelegate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialPanelScript : MonoBehaviour
{
    public RectTransform Rect;
    public RectTransform ElementRect;
    public RectTransform EGTextbox;

    public Image EGPortrait;
    public Text Conversation;

    public List<OddityDelegate.VoidFn> NextDelegates = new List<OddityDelegate.VoidFn>();
    public OddityDelegate.VoidFn EndNextDelegate;

	// Current Init Key
	public string InitKey;
	public GameObject ConclusionButtons;

    public Image NextButton;
    public Image Element;
    public List<Button> ButtonList = new List<Button>();

    // Start is called before the first frame update
    void Start()
    {
        this.gameObject.SetActive(TutorialManager.Instance.IsTutorial);
        if (TutorialManager.Instance.IsTutorial)
        {
            // The panel is registered before InitPage runs, so the manager already holds this
            // panel during that call.
            TutorialManager.Instance.TutorialPanel = this;
            TutorialManager.Instance.InitPage(InitKey);
        }
    }

	public void ReplayClicked()
    {
		// The flag is set before the scene changes, so the next scene's panel reads the new value
		// in its Start.
		TutorialManager.Instance.IsTutorial = true;
		GameManager.Instance.ChangeScene(1);
	}

	public void PlayClicked()
    {
		TutorialManager.Instance.IsTutorial = false;
		GameManager.Instance.ChangeScene(0);
	}

    public void NextClicked()
    {
        int count = ElementRect.childCount;
        for (int i = 0; i < count; i++)
        {
            // Unity's Destroy takes effect at the end of the frame, so the children keep their
            // indices while this loop runs.
            Object.Destroy(ElementRect.GetChild(i).gameObject);
        }

        ButtonList.Clear();

        foreach (OddityDelegate.VoidFn fn in NextDelegates)
        {
            fn();
        }

        // The list is cleared after the callbacks run, so each one fires only once;
        // EndNextDelegate is never cleared and fires on every click.
        NextDelegates.Clear();
        if (EndNextDelegate != null)
        {
            EndNextDelegate();
        }
    }

    public void SetSpeech(JSONObject obj)
    {
        // This value indexes EGExpressions directly, so it must be a valid index into that
        // collection.
        int expression = obj["GrillExpression"].AsInt;
        string txt = obj["Conversation"].str;

        Conversation.text = txt;
        EGTextbox.localPosition = LoadOverallPosition(obj);
        EGPortrait.sprite = TutorialManager.Instance.EGExpressions[expression];

        // Proceed to create elements
        JSONObject fingers = obj["Fingers"];
        for (int i = 0; i < fingers.Count; i++)
        {
            GameObject gObj = Object.Instantiate(TutorialManager.Instance.TheFinger);
            gObj.transform.SetParent(ElementRect);
            // The scale is reset after parenting so each element keeps a scale of one under
            // ElementRect.
            gObj.transform.localScale = Vector3.one;
            gObj.transform.localPosition = JSONSerializer.LoadPosition(fingers[i]);
            gObj.transform.localRotation = Quaternion.Euler(0, 0, fingers[i]["Rotation"].f);
        }

        JSONObject advFingers = obj["AdvanceFingers"];
        for (int i = 0; i < advFingers.Count; i++)
        {
            GameObject gObj = Object.Instantiate(TutorialManager.Instance.TheAdvanceFinger);
            gObj.transform.SetParent(ElementRect);
            gObj.transform.localScale = Vector3.one;
            // Advance fingers get a target position rather than a local position.
            gObj.GetComponent<AdvanceFingerScript>().TargetInGamePosition = JSONSerializer.LoadPosition(advFingers[i]);
        }

        // Buttons is a count, not a list of entries; a value of 2 yields ButtonList[0] and
        // ButtonList[1], in the order they are created.
        int buttonCount = obj["Buttons"].AsInt;
        for (int i = 0; i < buttonCount; i++)
        {
            GameObject gObj = Object.Instantiate(TutorialManager.Instance.TheInvisibleButton);
            gObj.transform.SetParent(ElementRect);
            gObj.transform.localScale = Vector3.one;
            ButtonList.Add(gObj.GetComponent<Button>());
        }

    }

    public static Vector3 LoadOverallPosition(JSONObject jsonObj)
    {
        Vector3 value = Vector3.zero;
        JSONObject overall = jsonObj["OverallPosition"];

        value.x = overall["X"].f;
        value.y = overall["Y"].f;
        // Z is optional, so {"X":10,"Y":-5} gives (10, -5, 0).
        value.z = overall.HasField("Z") ? overall["Z"].f : 0.0f;

        return value;
    }
}
