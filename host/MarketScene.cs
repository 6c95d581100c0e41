/*
 * Builds the market scene: the root, GameData, sound prefabs, the main camera and a canvas drawn
 * through the market's own UI camera. MarketSceneScript gets its background, the containers for
 * villagers and their buttons, EG's bubble and text, and a GoOn button. Its villager list gets one
 * entry per SpriteType below TOTAL, and its tool art one sprite per ToolType below NONE. A hidden
 * conversation panel and the "Market" tutorial finish the scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// Scene: Market
public static class MarketScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Market);
        Kit.Data();
        Kit.Sound();
        Kit.Cam("Main Camera", 5.0f, true);
        Transform canvas = Kit.New("Canvas", null, typeof(Canvas)).transform;

        // the market: background, villagers and their buttons, EG's bubble
        MarketSceneScript market = Kit.Make<MarketSceneScript>("MarketScene");
        market.CameraUI = Kit.Cam("CameraUI", 5.0f, false, canvas);
        // The canvas draws through CameraUI, and Program's Under uses the canvas's worldCamera to
        // place UI rects on the screen.
        canvas.GetComponent<Canvas>().worldCamera = market.CameraUI;
        market.BackgroundTransform = Kit.Renderer(Kit.New("Background"), "MarketBackground").transform;
        market.VillagerContainer = Kit.New("Villagers").transform;
        market.VillagerButtonsContainer = Kit.New("VillagerButtons", canvas, typeof(RectTransform)).transform;
        market.EGBubble = Kit.Img("EGBubble", canvas).gameObject;
        market.EGText = Kit.Label("EGText", canvas, "Tap the villagers to hear what they need.");
        // The GoOn button calls GoToLevel.
        Kit.Btn("GoOn", market.GoToLevel, canvas);

        // the villager prefab: its button goes to the canvas when it loads
        market.VillagerPrefab = Kit.Prefab("Villager", typeof(SpriteRenderer), typeof(Animator), typeof(MarketVillagerScript));
        // The button is created as a child of the prefab, so MakePrefab is called again once that
        // child exists.
        market.VillagerPrefab.GetComponent<MarketVillagerScript>().VillagerButton = Kit.Btn("Villager", null, market.VillagerPrefab.transform);
        Engine.MakePrefab(market.VillagerPrefab);
        // TOTAL is skipped, so VillagerList gets one entry per real sprite type, in value order.
        foreach (MarketPrefabScript.SpriteType type in Enum.GetValues(typeof(MarketPrefabScript.SpriteType)))
        {
            if (type == MarketPrefabScript.SpriteType.TOTAL)
            {
                continue;
            }
            MarketSceneScript.VillagerParam villager = new MarketSceneScript.VillagerParam();
            // Every villager gets the same button size of 100 by 200.
            villager.ButtonSize = new Vector2(100.0f, 200.0f);
            // Each villager gets its own animator controller, named after its sprite type.
            villager.VillagerAnimator = new RuntimeAnimatorController();
            villager.VillagerAnimator.name = type.ToString();
            // Each type gets two happy and two angry faces, named by the type plus "Happy0",
            // "Happy1", "Angry0" and "Angry1".
            villager.HappyExpressionList.Add(Kit.Art(type + "Happy0"));
            villager.HappyExpressionList.Add(Kit.Art(type + "Happy1"));
            villager.AngryExpressionList.Add(Kit.Art(type + "Angry0"));
            villager.AngryExpressionList.Add(Kit.Art(type + "Angry1"));
            market.VillagerList.Add(villager);
        }
        // ToolList gets one sprite per ToolType value from 0 up to but not including NONE, in
        // ascending order.
        for (MarketPrefabScript.ToolType tool = 0; tool < MarketPrefabScript.ToolType.NONE; ++tool)
        {
            market.ToolList.Add(Kit.Art(tool.ToString()));
        }

        // the conversation panel: what the tapped villager says
        ConversationPanelScript panel = Kit.Make<ConversationPanelScript>("ConversationPanel", canvas);
        panel.Conversation = Kit.Label("Conversation", panel.transform);
        panel.Portrait = Kit.Img("Portrait", panel.transform);
        panel.ToolSuggestion = Kit.New("ToolSuggestion", panel.transform);
        panel.ToolImage = Kit.Img("ToolImage", panel.ToolSuggestion.transform);
        Kit.Btn("Close", panel.CloseClicked, panel.transform);
        // The panel is filled in first and then hidden before the market gets a reference to it.
        panel.gameObject.SetActive(false);
        market.ConversationPanel = panel;

        Kit.Tutorial("Market", canvas);
    }
}
