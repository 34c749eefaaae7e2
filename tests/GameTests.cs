/*
 * Drives the game's static managers (GameManagerScript, LevelManagerScript, UserProgressData)
 * through Boot and Program to check level order, world completion, saving and loading through the
 * player, how a level result is stored, achievements and stats, and the bullet pool. All tests
 * share static state in the "game" collection, so the tests that check stored progress first set
 * it themselves. Boot.ToLevel loads a level and Program.Frames advances the game; a level load
 * requested in code only shows in Application.loadedLevelName after a frame.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using zaldeLix;

// The game's own scripts, joined to zaldeLix, in the scenes the host builds.
[Collection("game")]
public class GameTests
{
    /// <summary>
    /// Writes both the stored flags and the best time for one level; data 0 with time 999999 is how
    /// these tests clear a level before checking what gets stored.
    /// </summary>
    static void SetProgress(string level, int data, uint time)
    {
        UserProgressData.SetLevelDataForLevel(level, data);
        UserProgressData.SetLevelTimeForLevel(level, time);
    }

    [Fact]
    public void World_tables_and_moving_on_from_level_to_level()
    {
        // The level counts of the five worlds, in that order: city 20, village 20, forest 22,
        // swamp 22, mountains 16.
        Assert.Equal(new[] { 20, 20, 22, 22, 16 }, Array.ConvertAll(new[] { "city", "village", "forest", "swamp", "mountains" }, w => GameManagerScript.worldLevelHashtable[w].Length));
        Boot.ToLevel("jumping", "city");
        Assert.True(GameManagerScript.gotoNextLevel());
        Program.Frames(1);
        Assert.Equal("shooting", Application.loadedLevelName);

        // From "thewaydown" the next step is the main menu, with the current world moved on to
        // "village".
        Boot.ToLevel("thewaydown", "city");
        Assert.True(GameManagerScript.gotoNextLevel());
        Program.Frames(1);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        Assert.Equal("village", GameManagerScript.currentWorld);

        // Every city level is cleared first, so the count below starts from zero whatever earlier
        // tests stored.
        foreach (var level in GameManagerScript.worldLevelHashtable["city"]) UserProgressData.SetLevelDataForLevel(level, 0);
        for (int i = 0; i < 10; i++) UserProgressData.SetLevelDataForLevel(GameManagerScript.worldLevelHashtable["city"][i], 1);
        GameManagerScript.checkWorldCompletion();
        Assert.False(GameManagerScript.getWorldProgressed("city"));
        // Ten of the eleven levels needed are done, so city is not yet counted as progressed.
        Assert.Equal("10/11", GameManagerScript.getWorldUnlockString("city"));
        UserProgressData.SetLevelDataForLevel(GameManagerScript.worldLevelHashtable["city"][10], 1);
        GameManagerScript.checkWorldCompletion();
        Assert.True(GameManagerScript.getWorldProgressed("city"));
        Assert.Equal("11/11", GameManagerScript.getWorldUnlockString("city"));
    }

    [Fact]
    public void Progress_is_saved_through_the_player_and_loaded_back()
    {
        var player = GameManagerScript.player;
        SetProgress("jumping", 7, 1234);
        UserProgressData.SetSecretUnlocked("GUNPART2");
        UserProgressData.SetGunColor(1);
        UserProgressData.SetMousePotential(-1);
        UserProgressData.SetMouseSensitivity(55);
        UserProgressData.SetTimerDisplay(true);
        UserProgressData.SetReadyPause(false);
        UserProgressData.SaveProgress();
        Boot.Flush();

        // The stored values are overwritten in memory, so the load below has to bring back the
        // saved 7, 1234 and gun colour 1.
        SetProgress("jumping", 0, 999999);
        UserProgressData.SetGunColor(0);
        // Starting from UNINITIALIZED lets the assertion show that the callback actually reported
        // SUCCESS.
        var code = Players.User.USERDATA_RESULT_CODE.UNINITIALIZED;
        UserProgressData.LoadProgress(player, c => code = c);
        Assert.Equal(Players.User.USERDATA_RESULT_CODE.SUCCESS, code);
        Assert.Equal(7, GameManagerScript.getDataForLevel("jumping"));
        Assert.Equal(1234, GameManagerScript.getTimeForLevel("jumping"));
        Assert.True(UserProgressData.GetSecretUnlocked("GUNPART2"));
        Assert.Equal(1, UserProgressData.GetGunColor());
        Assert.Equal(-1, UserProgressData.GetMousePotential());
        Assert.Equal(55f, UserProgressData.GetMouseSensitivity());
        Assert.True(UserProgressData.GetTimerDisplay());
        Assert.False(UserProgressData.GetReadyPause());

        // A guest has no saved data: the load reports BLOB_NOT_FOUND and falls back to defaults
        // (no level data, gun colour 0, ready pause on, timer off).
        player.InitializeAsGuest();
        try
        {
            UserProgressData.LoadProgress(player, c => code = c);
            Assert.Equal(Players.User.USERDATA_RESULT_CODE.BLOB_NOT_FOUND, code);
            Assert.Equal(0, GameManagerScript.getDataForLevel("jumping"));
            Assert.Equal(0, UserProgressData.GetGunColor());
            Assert.True(UserProgressData.GetReadyPause() && !UserProgressData.GetTimerDisplay());
            UserProgressData.SaveProgress();
            Boot.Flush();
        }
        finally { player.Initialize(c => { }); }
        // The data saved as a guest did not overwrite the player's own save, so "jumping" still
        // loads as 7.
        UserProgressData.LoadProgress(player, c => code = c);
        Assert.Equal(7, GameManagerScript.getDataForLevel("jumping"));
    }

    [Fact]
    public void Reaching_the_end_stores_the_level_result_only_when_every_enemy_is_defeated()
    {
        SetProgress("straightshooting", 0, 999999);
        Boot.ToLevel("straightshooting", "city");
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);
        Assert.Equal(1, LevelManagerScript.numEnemies);

        int attempts = Boot.Attempts;
        // A restart after a failure counts one more attempt and sets enemiesDefeated back to 0.
        LevelManagerScript.enemiesDefeated = 1;
        LevelManagerScript.restartAfterFailure(CauseOfDeath.codFall);
        Assert.Equal(attempts + 1, Boot.Attempts);
        Assert.Equal(0, LevelManagerScript.enemiesDefeated);
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);
        // Reaching the exit with 0 of 1 enemies defeated finishes the level but stores nothing.
        LevelManagerScript.exitReached();
        Assert.Equal(GameState.gsFinished, LevelManagerScript.gameState);
        Assert.Equal(0, GameManagerScript.getDataForLevel("straightshooting"));
        // A finished level stays finished; startPlaying does not put it back into play.
        LevelManagerScript.startPlaying();
        Assert.Equal(GameState.gsFinished, LevelManagerScript.gameState);

        Boot.ToLevel("straightshooting", "city");
        Program.Frames(30);
        LevelManagerScript.enemiesDefeated = LevelManagerScript.numEnemies;
        // With one bullet wasted the stored result gets flags 1 and 2 but not 4; the run below
        // wastes none and adds 4.
        LevelManagerScript.bulletsWasted = 1;
        LevelManagerScript.exitReached();
        Assert.Equal(1 | 2, GameManagerScript.getDataForLevel("straightshooting"));
        int best = GameManagerScript.getTimeForLevel("straightshooting");
        Assert.InRange(best, 40, 60);

        Boot.ToLevel("straightshooting", "city");
        Program.Frames(60);
        LevelManagerScript.enemiesDefeated = LevelManagerScript.numEnemies;
        LevelManagerScript.exitReached();
        Assert.Equal(1 | 2 | 4, GameManagerScript.getDataForLevel("straightshooting"));
        // The slower 60-frame run does not replace the best time set by the 30-frame run.
        Assert.Equal(best, GameManagerScript.getTimeForLevel("straightshooting"));
    }

    [Fact]
    public void Achievements_and_stats_follow_the_stored_progress()
    {
        foreach (var levels in GameManagerScript.worldLevelHashtable.Values)
            foreach (var level in levels) SetProgress(level, 0, 999999);
        // Every city level gets all three flags, 20 × 3 = 60 stars; "jumpad" with flag 1 adds one
        // village star, giving 61 in total.
        foreach (var level in GameManagerScript.worldLevelHashtable["city"]) SetProgress(level, 1 | 2 | 4, 100);
        SetProgress("jumpad", 1, 100);
        foreach (var secret in new[] { "GUNPART2", "GUNPART3", "GUNPART4", "GUNPART5", "PEARLDAGGER" }) UserProgressData.SetSecretUnlocked(secret);
        Boot.ToLevel("jumping", "city");
        Assert.True(GameManagerScript.player.isInActiveGameplay);

        GameManagerScript.checkWorldCompletion();
        GameManagerScript.checkAndAwardAchievements();
        var player = GameManagerScript.player;
        Assert.Equal(7, player.GetStat("StatWorld1Stats", -1));
        Assert.Equal(0, player.GetStat("StatWorld2Stats", -1));
        Assert.Equal(60, player.GetStat("StatWorld1Stars", -1));
        Assert.Equal(1, player.GetStat("StatWorld2Stars", -1));
        Assert.Equal(61, player.GetStat("StatTotalStars", -1));
        Assert.Equal(100f, player.GetAchievement("AchCity"));
        // That single village star is 1 of the village's 60 possible stars, so the achievement
        // stands at 100/60 percent.
        Assert.Equal(100f / 60f, player.GetAchievement("AchVillage"), 3);
        Assert.Equal(100f, player.GetAchievement("AchGunPart"));
        Assert.Equal(100f, player.GetAchievement("AchPearlDagger"));
        Assert.True(player.GetStat("StatSecretsCount", 0) >= 5);
    }

    [Fact]
    public void A_shot_buys_a_pooled_bullet_that_defeats_the_enemy_and_is_refunded()
    {
        Boot.ToLevel("twotier", "city");
        var dude = GameObject.Find("DudeGuy").GetComponent<DudeGuyScript>();
        // Facing down +z, auto-aim snaps to the DudeGuy's aimable; turned 90 degrees it finds
        // nothing.
        Assert.Same(dude.aimable, LevelManagerScript.autoAimSnap());
        var player = LevelManagerScript.player.transform;
        player.Rotate(0, 90, 0);
        Assert.Null(LevelManagerScript.autoAimSnap());
        player.Rotate(0, -90, 0);

        // A shot buys a bullet and counts it as wasted until it hits; the hit takes wasted back to
        // 0 and returns the bullet to the pool as inactive.
        LevelManagerScript.gun.pullTrigger();
        Assert.Equal(1, LevelManagerScript.bulletsPurchased);
        Assert.Equal(1, LevelManagerScript.bulletsWasted);
        Assert.Single(LevelManagerScript.bullets, b => b.gameObject.activeSelf);
        Program.Frames(40);
        Assert.Equal(0, dude.state);
        Assert.Equal(1, LevelManagerScript.enemiesDefeated);
        Assert.Equal(0, LevelManagerScript.bulletsWasted);
        Assert.DoesNotContain(LevelManagerScript.bullets, b => b.gameObject.activeSelf);
        // The defeated DudeGuy is no longer offered as an auto-aim target.
        Assert.Null(LevelManagerScript.autoAimSnap());
    }
}
