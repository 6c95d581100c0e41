/*
 * On Start, clears GameData's suggestion and reads Market/<Language>/<Difficulty>/<LevelFile>. An
 * optional BGPosition moves the background, and each Villagers entry becomes an instance of
 * VillagerPrefab that loads itself from that entry. GoToLevel switches to scene 3, the Level
 * scene, unless the tutorial is on.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

//Market scene: loads the villagers of the level's market and goes on to the level
public class MarketSceneScript : MonoBehaviour
{
    public const string MARKET_DIR = "Market/";

    #region Param
    [System.Serializable]
    public class VillagerParam
    {
        public Vector2 ButtonSize;
        public RuntimeAnimatorController VillagerAnimator;
        public List<Sprite> HappyExpressionList = new List<Sprite>();
        public List<Sprite> AngryExpressionList = new List<Sprite>();
    }

    [System.Serializable]
    public class DragAndDropParam
    {
        public int CurrentVillagerID;
    }
    #endregion

    public static MarketSceneScript Instance;

    public Camera CameraUI;
    public Transform VillagerContainer;
    public Transform VillagerButtonsContainer;
    public Transform BackgroundTransform;
    public GameObject VillagerPrefab;
    public GameObject EGBubble;
    public Text EGText;
    public ConversationPanelScript ConversationPanel;
    public DragAndDropParam DragAndDropProperties;
    //indexed by MarketPrefabScript.SpriteType
    public List<VillagerParam> VillagerList = new List<VillagerParam>();
    //indexed by MarketPrefabScript.ToolType
    public List<Sprite> ToolList = new List<Sprite>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        GameData.Instance.ClearSuggestion();
        Load();
    }

    //Loads the villagers of Market/<Language>/<Difficulty>/<LevelFile>
    private void Load()
    {
        string retrieveJSON = JSONSerializer.LoadJSONFile(MARKET_DIR + GameData.Language + "/" + GameData.Difficulty.ToString() + "/" + GameData.LevelFile);
        // With no file, nothing is spawned and the background stays where it is.
        if (string.IsNullOrEmpty(retrieveJSON))
            return;

        JSONObject retrieveObj = JSONObject.Create(retrieveJSON);

        if (BackgroundTransform != null && retrieveObj.HasField("BGPosition"))
        {
            JSONObject bgPos = retrieveObj["BGPosition"];
            // Reads Z as well, with no default value.
            BackgroundTransform.position = new Vector3(bgPos["X"].f, bgPos["Y"].f, bgPos["Z"].f);
        }

        JSONObject villObj = retrieveObj["Villagers"];
        // No Villagers field means no villagers are spawned.
        if (villObj == null)
            return;

        for (int i = 0; i < villObj.Count; ++i)
        {
            GameObject villager = Instantiate(VillagerPrefab);
            // Each entry goes to its own villager's MarketVillagerScript.Load, in file order.
            villager.GetComponent<MarketVillagerScript>().Load(villObj[i]);
        }
    }

    //Button: go on to the level
    public void GoToLevel()
    {
        //the tutorial's own Next moves on
        if (TutorialManager.InTutorial)
            return;

        // Index 3 is the Level scene in the scene registration.
        GameManager.Instance.ChangeScene(3);
    }
}
