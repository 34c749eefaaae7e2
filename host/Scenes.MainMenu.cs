using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The secret ids (GameManagerScript.checkAndAwardAchievements), split in list order: 5, 5, 5, 4, 4.
    static readonly string[][] worldSecrets =
    {
        new[] { "GUNPART2", "GUNPART3", "GUNPART4", "GUNPART5", "GOLDENPURSE" },
        new[] { "GOLDPHONE", "PINKCD", "PLANETSHRINE", "COLAGLASS", "HUNGRYSAMURAI" },
        new[] { "GRAVES", "GOLDENBOMBER", "HIDDENGUN", "GOLDENKATANA", "PEARLDAGGER" },
        new[] { "FORESTGUY", "DRINK", "SWAMPBUDDY", "HIDEOUT" },
        new[] { "BIRDSNEST", "TICKET", "RITUALDETAILS", "RITUAL" },
    };

    // mainmenu (SCENES.md §2.3): the camera with MainMenuScript, WorldMenu with the five worlds in a row along x
    // (10 apart) and World1..World5 with their levels in a row along x (3 apart), one row per world above it
    // (y = 10·N). The camera stands at (-5, 3, -10) from the highlighted item and looks at it.
    static void MainMenu()
    {
        var camera = Obj<Camera>("Main Camera", null, -5, 3, -10);
        camera.tag = "MainCamera";
        var menu = camera.gameObject.AddComponent<MainMenuScript>();
        menu.cameraSpeed = 5;
        menu.menuColors = new[] { new Color(0.2f, 0.6f, 0.9f), new Color(0.9f, 0.5f, 0.3f), new Color(0.5f, 0.8f, 0.4f) };

        // The level panel, which follows the cursor in a world's level menu: level number, scorecard,
        // leaderboard and the world's secret stars.
        var monitor = Obj("ModeMonitor", null, 7, 8, 30);
        menu.ModeMonitor = monitor;
        menu.LevelText = Obj<TextMesh>("LevelText", monitor.transform, 0, 4);
        menu.Scorecard = Scorecard("Scorecard", monitor.transform);
        menu.leaderboardText = Obj<TextMesh>("LeaderboardText", monitor.transform, 6, 4);
        menu.menuLB = Obj("MenuLB", monitor.transform, 6, 0).transform;
        menu.leaderboardName = Obj<TextMesh>("LeaderboardName", menu.menuLB, 0, 2);
        menu.leaderboardData = Obj<TextMesh>("LeaderboardData", menu.menuLB);
        var stars = Obj("Stars", monitor.transform, 0, -4).transform;
        for (int i = 1; i <= 6; i++)
        {
            Obj<MeshRenderer>("star" + i + "Dark", stars, i - 3.5f);
            Obj<MeshRenderer>("star" + i, stars, i - 3.5f);
        }

        menu.wcsScorecard = Scorecard("WorldScorecard", null);
        menu.ProgressIndicator = Obj<TextMesh>("ProgressIndicator", null);
        menu.unlockedParticles = Obj<ParticleEmitter>("UnlockedParticles");
        menu.ScreenUI = Obj<ScreenUIScript>("ScreenUI");
        menu.ScreenUI.backText = Obj<Text>("BackText", menu.ScreenUI.transform, -1);
        menu.ScreenUI.moveText = Obj<Text>("MoveText", menu.ScreenUI.transform, 0);
        menu.ScreenUI.selectText = Obj<Text>("SelectText", menu.ScreenUI.transform, 1);

        var worldMenu = Obj<MenuScript>("WorldMenu");
        for (int w = 0; w < 5; w++)
        {
            string world = GameManagerScript.getWorldFromWorldIndex(w);
            Obj(world, worldMenu.transform, 10 * w);
            var levelMenu = Obj<MenuScript>("World" + (w + 1), null, 0, 10 * (w + 1));
            levelMenu.secrets = worldSecrets[w];
            var levels = GameManagerScript.worldLevelHashtable[world];
            for (int i = 0; i < levels.Length; i++) Obj(levels[i], levelMenu.transform, 3 * i);
        }
    }
}
