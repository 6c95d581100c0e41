/*
 * Runs the explore panel. Awake wires the tool buttons and lights one indicator per chosen tool.
 * It then fills the labels from the Toolbox and LevelTitle JSON for GameData.Language and from
 * MainLevelScript's language table. The Toolbox and Explore tabs disable their own button, show or
 * hide the toolbox panel and switch camera control. Tool clicks toggle the tool in GameData,
 * adjust the lights from the change in tool count and show the tool's description and cost.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ExplorePanelScript : MonoBehaviour
{
    public static ExplorePanelScript Instance;

    public RectTransform StartButton;
    public Text ResultScreenLevelName;

    [System.Serializable]
    public class StaticTextParam
    {
        // Static UI from title screen, everything is language related
        public Text TopLeftText;        // TOOLS FOR LEVEL:
        public Text TopRightText;       // MAX UNITS OF TROOPS
        public Text ActiveTool;         // YOUR ACTIVE TOOLS
        public Text InfraLabel;         // INFRASTRUCTURE
        public Text TechLabel;          // TECHNOLOGY
        public Text EduLabel;           // EDUCATION / SERVICE
    }
    public StaticTextParam StaticTexts;

    [System.Serializable]
    public class LevelVariableParam
    {
        public Text LevelName;
        public Text Population;
        public Text Outsiders;
        public Text Difficulty;
        public Text BudgetAllocation;
    }
    public LevelVariableParam LevelVariableDisplay;

    [System.Serializable]
    public class ToolDescriptionParam
    {
        public Text Title;
        public Text Description;
        public Text Cost;
        public Text CostTxt;
    }
    public ToolDescriptionParam ToolDescription;

    [System.Serializable]
    public class ToolButtonParam
    {
        /// <summary>
        /// Used both for GameData tool lookups and as the key under "Tools" in the Toolbox JSON.
        /// </summary>
        public string Key;                  // IGM Key
        public GameObject Border;           // Button border
        public Button ButtonScript;         // Button
        public Text ToolTitle;

        /// <summary>
        /// The border starts visible only when GameData already holds this tool.
        /// </summary>
        public void InitButton(ExplorePanelScript explorePanel)
        {
            // defining onClick event handler
            ButtonScript.onClick.AddListener(() => ToolClick(explorePanel));

            // initialized to button border
            bool state = GameData.Instance.ToolExist(Key);
            Border.SetActive(state);
        }

        /// <summary>
        /// Lights fill from index 0: adding a tool with previous at 1 lights Lights[1], and
        /// removing one with current at 1 dims Lights[1]. Lights therefore needs an entry for every
        /// reachable count. The description is updated even when the toggle changes nothing.
        /// </summary>
        public void ToolClick(ExplorePanelScript explorePanel)
        {
            int previous = GameData.Instance.NumberOfTools;
            GameData.Instance.ToggleTools(Key, Border);
            int current = GameData.Instance.NumberOfTools;

            explorePanel.SetDescription(Key);

            // no changes, just return
            if (previous == current)
                return;

            // from none to tool, or switching between tools
            if (previous < current)
                explorePanel.ToolsActive.Lights[previous].color = explorePanel.ToolsActive.ActiveColor;
            // from active to none
            else
                explorePanel.ToolsActive.Lights[current].color = explorePanel.ToolsActive.InactiveColor;
        }
    }

    [System.Serializable]
    public class ExplorePanelParam
    {
        public GameObject ToolboxPanel;
        public List<Button> ButtonList = new List<Button>();        
    }
    public ExplorePanelParam PanelObjects;

    [System.Serializable]
    public class ToolsActiveParam
    {
        // Lit = Active, Non-Lit = Inactive
        public Color ActiveColor;
        public Color InactiveColor;

        public List<Image> Lights = new List<Image>();
    }
    public ToolsActiveParam ToolsActive;

    public List<ToolButtonParam> ToolList = new List<ToolButtonParam>();

    /// <summary>
    /// The enum values index PanelObjects.ButtonList, so that list must hold the Toolbox button
    /// first and then the Explore button.
    /// </summary>
    public enum ExploreState { Toolbox, Explore, TOTAL }
    private ExploreState currState_;
    public ExploreState CurrentState { get { return currState_; } }

    // Loaded JSON configuration
    private JSONObject loadedLanguage_;
    public JSONObject ToolBoxLanguage { get { return loadedLanguage_; } }

    void Awake()
    {
        Instance = this;

        // Initializes each button
        foreach (var tool in ToolList)
            tool.InitButton(this);

        // Light up the active tool indicators
        for (int i = 0; i < GameData.Instance.NumberOfTools; ++i)
            ToolsActive.Lights[i].color = ToolsActive.ActiveColor;

        // Preload Toolbox JSON 
        string filePath = "IGM/" + GameData.Language + "/Toolbox";
        string result = JSONSerializer.LoadJSONFile(filePath);
        loadedLanguage_ = JSONObject.Create(result, -2, false);

        // Until a tool is clicked, the description shows the "Default" entry; the cost fields are
        // first shown by SetDescription.
        ToolDescription.Title.text = loadedLanguage_["Default"]["Title"].str;
        ToolDescription.Description.text = loadedLanguage_["Default"]["Description"].str;

        filePath = "IGM/" + GameData.Language + "/LevelTitle";
        result = JSONSerializer.LoadJSONFile(filePath);
        JSONObject loadedResult = JSONObject.Create(result, -2, false);

        // MainLevelScript.Instance and its LoadedLanguage must already be set when this Awake
        // runs.
        LevelVariableDisplay.Difficulty.text = MainLevelScript.Instance.LoadedLanguage[GameData.DifficultyKey].str.ToUpper();
        Text LevelName = LevelVariableDisplay.LevelName;
        // The title is looked up by GameData.LevelFile and shared with the result screen.
        string temp = loadedResult[GameData.LevelFile].str;
        ResultScreenLevelName.text = temp;
        LevelName.text = temp;
        LevelVariableDisplay.BudgetAllocation.text = MainLevelScript.Instance.Budget + "";

        // Static UI
        StaticTexts.TopLeftText.text        = MainLevelScript.Instance.LoadedLanguage["TOOLS FOR LEVEL"].str;
        StaticTexts.TopRightText.text       = MainLevelScript.Instance.LoadedLanguage["MAX UNITS"].str;
        StaticTexts.ActiveTool.text         = MainLevelScript.Instance.LoadedLanguage["YOUR ACTIVE TOOLS"].str;
        StaticTexts.InfraLabel.text         = MainLevelScript.Instance.LoadedLanguage["INFRASTRUCTURE"].str;
        StaticTexts.TechLabel.text          = MainLevelScript.Instance.LoadedLanguage["TECHNOLOGY"].str;
        StaticTexts.EduLabel.text           = MainLevelScript.Instance.LoadedLanguage["EDUCATION and SERVICES"].str;


        // Initializes tool boxes
        foreach(var tool in ToolList)
            tool.ToolTitle.text = loadedLanguage_["Tools"][tool.Key]["Title"].str.ToUpper();
    }

    // Use this for initialization
    void Start()
    {
        // The counts are appended directly after the language prefixes, with no separator.
        LevelVariableDisplay.Population.text = MainLevelScript.Instance.LoadedLanguage["IntPop"].str + MainLevelScript.Instance.LocalPopulation;
        LevelVariableDisplay.Outsiders.text = MainLevelScript.Instance.LoadedLanguage["ExtPop"].str + MainLevelScript.Instance.FakePopulation;
    }

    /// <summary>
    /// Enables all tabs, then disables the one for the current state.
    /// </summary>
    void SetInteractable()
    {
        foreach(var button in PanelObjects.ButtonList)
            button.interactable = true;
        PanelObjects.ButtonList[(int)currState_].interactable = false;
    }

    public void SettingClick()
    {
    }

    public void ToolboxClick()
    {
        currState_ = ExploreState.Toolbox;
        SetInteractable();
        PanelObjects.ToolboxPanel.SetActive(true);
    }

    public void ExploreClick()
    {
        currState_ = ExploreState.Explore;
        SetInteractable();
        PanelObjects.ToolboxPanel.SetActive(false);
        MainLevelScript.Instance.CameraControl.IsEnabled = true;
    }

    /// <summary>
    /// Same toggle and light logic as ToolButtonParam.ToolClick, but with no description update. It
    /// also disables camera control whenever the tool count changes.
    /// </summary>
    public void ToolClick(string key, GameObject border)
    {
        int previous = GameData.Instance.NumberOfTools;
        GameData.Instance.ToggleTools(key, border);
        int current = GameData.Instance.NumberOfTools;

        if (previous == current)
            return;

        // from none to tool, or switching between tools
        if (previous < current)
            ToolsActive.Lights[previous].color = ToolsActive.ActiveColor;
        // from active to none
        else
            ToolsActive.Lights[current].color = ToolsActive.InactiveColor;

        MainLevelScript.Instance.CameraControl.IsEnabled = false;
    }

    public void SetDescription(string key)
    {
        ToolDescription.Title.text = loadedLanguage_["Tools"][key]["Title"].str;
        ToolDescription.Description.text = loadedLanguage_["Tools"][key]["Description"].str;
        // The "Cost:" label comes from the top level of the Toolbox JSON, not from the tool's own
        // entry.
        ToolDescription.CostTxt.text = loadedLanguage_["Cost:"].str;
        // Ye olde hack
        ToolDescription.Cost.text = "$" + (key == "Supply" ? MainLevelScript.Instance.EvacuationCost.ToString() : MainLevelScript.Instance.RetrieveCost(key).ToString());
        ToolDescription.CostTxt.gameObject.SetActive(true);
        ToolDescription.Cost.gameObject.SetActive(true);
    }
}
