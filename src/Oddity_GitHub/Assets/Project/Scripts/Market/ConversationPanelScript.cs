using UnityEngine;
using UnityEngine.UI;

//Market conversation panel: what the tapped villager says and the tool suggested
public class ConversationPanelScript : MonoBehaviour
{
    public Text Conversation;
    public Image Portrait;
    public GameObject ToolSuggestion;
    public Image ToolImage;
    public int ToolSuggestionID;

    //Button: close the panel and bring back EG's bubble
    public void CloseClicked()
    {
        gameObject.SetActive(false);
        MarketSceneScript.Instance.EGBubble.SetActive(true);
        MarketSceneScript.Instance.EGText.gameObject.SetActive(true);
    }
}
