/*
 * Builds the map scene: the root, GameData, sound prefabs, the main camera and a canvas with a
 * level selection on it. The selection gets a second UI camera, a scroll strip with a swipe
 * control and one region button per island. Each region owns an island object holding one button
 * per level, and a level button calls GoToMarket with that level's name. levels and locations are
 * parallel arrays indexed by region, and the tutorial is added last under the key "Map".
 */
using UnityEngine;
using UnityEngine.UI;

// Scene: Map
public static class MapScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Map);
        Kit.Data();
        Kit.Sound();
        Kit.Cam("Main Camera", 5.0f, true);
        Transform canvas = Kit.New("Canvas", null, typeof(Canvas)).transform;

        // the level selection with its swiped region strip
        LevelSelectionScript selection = Kit.Make<LevelSelectionScript>("LevelSelection", canvas);
        // CameraUI is a second camera under the canvas, not tagged as main, with size 1.
        selection.CameraUI = Kit.Cam("CameraUI", 1.0f, false, canvas);
        selection.SizeInterpolation.StartScale = 1.0f;
        selection.SizeInterpolation.EndScale = 0.5f;
        selection.ScrollRectPanel = Kit.Make<ScrollRect>("Regions", canvas);
        selection.Swiper = selection.ScrollRectPanel.gameObject.AddComponent<SwipeControlUnityUI>();
        selection.NextButton = Kit.Img("NextArrow", canvas).gameObject;
        // The Home button calls ChangeScene(0).
        selection.HomeButton = Kit.Btn("Home", () => selection.ChangeScene(0), canvas).gameObject;
        selection.IslandObject = Kit.New("Island", canvas);
        selection.ButtonPrefab = Kit.Prefab("LevelButton", typeof(Image), typeof(Button));

        // a region per island, each island holding its levels' buttons
        string[][] levels = { new[] { "PyroCity" }, new[] { "HillVillage" } };
        string[] locations = { "Pyro City", "Hill Village" };
        // MaxValue is the index of the last region, so two regions give 1.
        selection.Swiper.MaxValue = levels.Length - 1;
        for (int i = 0; i < levels.Length; ++i)
        {
            // The button starts with no listener; its listener is added once the RegionButton it
            // passes exists.
            Button button = Kit.Btn("Region" + i, null, selection.ScrollRectPanel.transform);
            RegionButton region = button.gameObject.AddComponent<RegionButton>();
            // region is declared inside the loop, so each button's listener captures its own
            // region.
            button.onClick.AddListener(() => selection.OnSelectImage(region));
            region.ButtonImage = button.image;
            region.IslandObject = Kit.New("Island" + i, selection.IslandObject.transform);
            region.LocationText = Kit.Label("Location" + i, button.transform, locations[i]).gameObject;
            region.EG = Kit.Img("EG" + i, button.transform).gameObject;
            region.DisappearingPanel = Kit.Img("ZoomPanel" + i, button.transform).gameObject;
            // The zoom panel starts hidden.
            region.DisappearingPanel.SetActive(false);
            Button zoom = Kit.Btn("Zoom" + i, region.changeText, button.transform);
            region.textshowed = Kit.Label("ZoomText" + i, zoom.transform, "TAP TO ZOOM IN");
            foreach (string level in levels[i])
            {
                // In C# each foreach iteration has its own level variable, so each button passes
                // its own level name.
                Button levelButton = Kit.Btn(level, () => selection.GoToMarket(level), region.IslandObject.transform);
                Kit.Label("LevelName", levelButton.transform, level);
            }
            // The island is hidden, and the region's button and image go into RegionButtons and
            // ButtonList at the same index.
            region.IslandObject.SetActive(false);
            selection.RegionButtons.Add(button);
            selection.ButtonList.Add(button.image);
        }

        Kit.Tutorial("Map", canvas);
    }
}
