/*
 * Builds a market villager from a JSON entry and handles clicks on its button. Load sets the
 * villager's position and scale, registers any tool suggestion with GameData, and places a UI
 * button over the villager. It also turns escape sequences in the conversation text into real
 * characters and uses SpriteID to pick the button size and animator from the scene's VillagerList.
 * Clicking the button calls PopConversation. That method enforces the tutorial rules, plays a
 * voice clip, and fills the shared conversation panel. The portrait is happy or angry depending on
 * whether the suggested tool exists.
 */
using UnityEngine;
using UnityEngine.UI;
public class MarketVillagerScript : MonoBehaviour {

    private string conversation_;
    private SpriteRenderer renderer_;
    private int villagerIndex_;
    private MarketPrefabScript.ToolType toolSuggestion_;
    private Animator animator_;
    public Button VillagerButton;

    private void Awake () 
    {
        renderer_ = GetComponent<SpriteRenderer> ();
    }

    private void Start () {
        // Reparenting happens in Start, so the villager ends up under the market's villager
        // container after it is spawned.
        transform.SetParent (MarketSceneScript.Instance.VillagerContainer);
    }

    public void Load (JSONObject jsonObj)
    {
        transform.position = JSONSerializer.LoadPosition(jsonObj);
        transform.localScale = JSONSerializer.LoadScale(jsonObj);
        // A value of NONE means the villager suggests no tool, and nothing is added to GameData.
        toolSuggestion_ = (MarketPrefabScript.ToolType)jsonObj["ToolSuggestion"].AsInt;
        if (toolSuggestion_ != MarketPrefabScript.ToolType.NONE)
            GameData.Instance.AddSuggestion((int)toolSuggestion_);

        VillagerButton.transform.SetParent(MarketSceneScript.Instance.VillagerButtonsContainer);
        // Converts the villager's world position to screen space with the main camera, then back
        // to world space with the UI camera, so the button sits over the sprite.
        VillagerButton.transform.position = MarketSceneScript.Instance.CameraUI.ScreenToWorldPoint(Camera.main.WorldToScreenPoint(transform.position));
        VillagerButton.onClick.AddListener(() => {
            PopConversation();
        });

        string conv = jsonObj["Conversation"].str;
        // Set after a backslash so the next character is read as an escape: an "n" becomes a
        // newline, a quote stays a quote, and any other character is dropped along with the
        // backslash. For example, Hi\nBob becomes "Hi", a line break, then "Bob".
        bool stringBackSlash = false;
        foreach (var item in conv)
        {
            if (stringBackSlash)
            {
                switch (item)
                {
                    case 'n':
                        conversation_ += '\n';
                        break;
                    
                    case '"':
                        conversation_ += '"';
                        break;
                }
                stringBackSlash = false;
                continue;
            }
            else if (item =='\\')
            {
                stringBackSlash = true;
                continue;
            }

            if(!stringBackSlash)
                conversation_ += item;
        }

        animator_ = GetComponent<Animator>();
        // SpriteID is used directly as an index into VillagerList for the button size and the
        // animator controller.
        villagerIndex_ = jsonObj["SpriteID"].AsInt;
        VillagerButton.GetComponent<RectTransform>().SetSize(MarketSceneScript.Instance.VillagerList[villagerIndex_].ButtonSize);
        animator_.runtimeAnimatorController = MarketSceneScript.Instance.VillagerList[villagerIndex_].VillagerAnimator;
    }

    private void PopConversation () {

        if (TutorialManager.InTutorial)
        {
            // During the tutorial, only the Grandma villager on tutorial page 5 responds. Every
            // other click is ignored before any sound plays.
            if (TutorialManager.CurrentPage != 5 || villagerIndex_ != (int)MarketPrefabScript.SpriteType.Grandma)
                return;
        }
		
		// The integer Random.Range excludes its upper bound, so the clip suffix runs from 1 to 11.
		SoundEmitter.Instance.PlaySound("EG2_VOX_" + (UnityEngine.Random.Range(0,11) + 1), 10);

        // The cow plays a voice clip but never opens the conversation panel.
        if(villagerIndex_ == (int)MarketPrefabScript.SpriteType.Cow)
            return;

        if (TutorialManager.InTutorial)
        {
            TutorialManager.Instance.TutorialPanel.NextClicked();
        }

        MarketSceneScript.Instance.EGBubble.SetActive(false);
        MarketSceneScript.Instance.EGText.gameObject.SetActive(false);
        ConversationPanelScript conversationPanel = MarketSceneScript.Instance.ConversationPanel;
        conversationPanel.Conversation.text = conversation_;
        var VillagerList = MarketSceneScript.Instance.VillagerList;
        // Records which villager is speaking so drag-and-drop code can read it from the scene.
        MarketSceneScript.Instance.DragAndDropProperties.CurrentVillagerID = villagerIndex_;
		// The villager doesn't have a tool suggestion
        if (toolSuggestion_ == MarketPrefabScript.ToolType.NONE) {
            conversationPanel.ToolSuggestion.SetActive(false);
            conversationPanel.gameObject.SetActive(true);
            // Range(0, Count) picks any valid index in the angry list.
            int exprIdx = UnityEngine.Random.Range(0, VillagerList[villagerIndex_].AngryExpressionList.Count);
            conversationPanel.Portrait.sprite = VillagerList[villagerIndex_].AngryExpressionList[exprIdx];
            GameData.SetImageSizeRatio(conversationPanel.Portrait, 1.0f);
        }
		// There is a tool suggestion
        else {
            conversationPanel.ToolSuggestion.SetActive(true);
            conversationPanel.ToolImage.sprite = MarketSceneScript.Instance.ToolList[(int)toolSuggestion_];
            conversationPanel.ToolSuggestionID = (int) toolSuggestion_;

            // The portrait is happy only if the suggested tool already exists in GameData.
            if (GameData.Instance.ToolExist(conversationPanel.ToolSuggestionID)) {
                int exprIdx = UnityEngine.Random.Range(0, VillagerList[villagerIndex_].HappyExpressionList.Count);
                conversationPanel.Portrait.sprite = VillagerList[villagerIndex_].HappyExpressionList[exprIdx];
            }
            else {
                int exprIdx = UnityEngine.Random.Range(0, VillagerList[villagerIndex_].AngryExpressionList.Count);
                conversationPanel.Portrait.sprite = VillagerList[villagerIndex_].AngryExpressionList[exprIdx];
            }

            conversationPanel.gameObject.SetActive(true); 
            GameData.SetImageSizeRatio(conversationPanel.Portrait, 1.0f);
        }
    }
}
