using UnityEngine;
using System.Collections.Generic;

//Runs the tutorial pages of each scene through the TutorialPanel
public class TutorialManager : MonoBehaviour
{
    private const string TUTORIAL_DIR = "Tutorial/";

    public static TutorialManager Instance;

    //the tutorial is on; it stays on across scenes
    public static bool InTutorial = false;
    //page number counted across the whole tutorial
    public static int CurrentPage = 0;

    public TutorialPanelScript TutorialPanel;
    public List<Sprite> EGExpressions = new List<Sprite>();
    public GameObject TheFinger;
    public GameObject TheAdvanceFinger;
    public GameObject TheInvisibleButton;

    private JSONObject pages_;
    private int firstPage_;

    public bool IsTutorial
    {
        get { return InTutorial; }
        set { InTutorial = value; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void InitPage(string key)
    {
        JSONObject tutorial = JSONObject.Create(JSONSerializer.LoadJSONFile(TUTORIAL_DIR + GameData.Language));

        //the pages of the keys before this one come first
        firstPage_ = 0;
        for (int i = 0; tutorial.keys[i] != key; ++i)
        {
            firstPage_ += tutorial.list[i].Count;
        }
        pages_ = tutorial[key];
        CurrentPage = firstPage_;

        TutorialPanel.EndNextDelegate = NextPage;
        TutorialPanel.ConclusionButtons.SetActive(false);
        ShowPage();
    }

    private void NextPage()
    {
        if (CurrentPage - firstPage_ >= pages_.Count)
        {
            return;
        }

        JSONObject page = pages_[CurrentPage - firstPage_];
        if (page.HasField("NextScene"))
        {
            GameManager.Instance.ChangeScene(page["NextScene"].AsInt);
            return;
        }

        ++CurrentPage;
        ShowPage();
    }

    private void ShowPage()
    {
        if (CurrentPage - firstPage_ < pages_.Count)
        {
            TutorialPanel.SetSpeech(pages_[CurrentPage - firstPage_]);
            return;
        }

        //end of the tutorial: Replay or Play
        TutorialPanel.NextButton.gameObject.SetActive(false);
        TutorialPanel.ConclusionButtons.SetActive(true);
    }
}
