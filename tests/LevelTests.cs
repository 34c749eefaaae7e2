/*
 * Plays whole levels of the game through typed commands, stick input and stepped frames, then
 * checks the resulting level state, camera position, loaded scene and music volume. Each test
 * starts a level with Boot.ToLevel, sometimes passing a set-up callback such as SpyCameras that
 * adds objects to the scene. It then alternates Program.Command or Program.Frames with assertions.
 * The tests share static game state such as the ready-pause setting, level progress and the music
 * slider, so the "game" collection keeps xunit from running them in parallel.
 */
using System;
using UnityEngine;
using Xunit;
using zaldeLix;

// A level played through the typed input, the world intros and the music.
[Collection("game")]
public class LevelTests
{
    /// <summary>
    /// Set-up callback for Boot.ToLevel: it adds a SpyCameraManager with two children, spycam0 at
    /// (0, 10, 0) and spycam1 at (5 * 1, 10, 0) = (5, 10, 0), which look mode is expected to visit
    /// in that order.
    /// </summary>
    static void SpyCameras()
    {
        var manager = Scenes.Obj("SpyCameraManager");
        for (int i = 0; i < 2; i++) Scenes.Obj("spycam" + i, manager.transform, 5 * i, 10, 0);
    }

    [Fact]
    public void The_ready_card_look_mode_restart_and_the_way_back_to_the_menu()
    {
        // With the ready pause off, the level goes straight to gsPlaying. With it on, the same
        // call stops on the gsReady card.
        UserProgressData.SetReadyPause(false);
        Boot.ToLevel("jumptest", "village");
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);

        UserProgressData.SetReadyPause(true);
        Boot.ToLevel("hotel", "city", SpyCameras);
        Assert.Equal(GameState.gsReady, LevelManagerScript.gameState);
        // Pressing y on the ready card enters look mode, and 70 frames later the camera sits at
        // the first spy camera. A second y moves it to the second one.
        Program.Command("y");
        Assert.True(LevelManagerScript.isLooking());
        Program.Frames(70);
        Assert.Equal(new Vector3(0, 10, 0), Camera.main.transform.position);
        Program.Command("y");
        Program.Frames(70);
        Assert.Equal(new Vector3(5, 10, 0), Camera.main.transform.position);
        // The third y leaves look mode.
        Program.Command("y");
        Assert.False(LevelManagerScript.isLooking());
        Program.Frames(60);
        // After a wait, A starts play from the ready card.
        Program.Command("a");
        Assert.Equal(GameState.gsPlaying, LevelManagerScript.gameState);

        // Holding the stick up for 20 frames walks the player forward along +z. X then restarts
        // the level on the ready card, with the player back at z = 0 to three decimals.
        Program.lStick = new Vector2(0, 1);
        Program.Frames(20);
        Program.lStick = Vector2.zero;
        Assert.True(LevelManagerScript.player.transform.position.z > 1);
        Program.Command("x");
        Assert.Equal(GameState.gsReady, LevelManagerScript.gameState);
        Assert.Equal(0, LevelManagerScript.player.transform.position.z, 3);

        Program.Frames(60);
        Program.Command("a");
        // The first minus leaves hotel loaded, while a second minus one frame later loads
        // mainmenu.
        Program.Command("minus");
        Program.Frames(1);
        Assert.Equal("hotel", Application.loadedLevelName);
        Program.Command("minus");
        Program.Frames(1);
        Assert.Equal("mainmenu", Application.loadedLevelName);
    }

    [Fact]
    public void The_end_shows_the_finish_card_and_A_moves_on_to_the_next_level_or_world()
    {
        Boot.ToLevel("twotier", "city");
        // Fires with zr before walking, then walks forward for 150 frames to the finish. After 400
        // frames the finish card lists all three stars, so the single shot was not counted as
        // wasted.
        Program.Command("zr");
        Program.Frames(30);
        Program.lStick = new Vector2(0, 1);
        Program.Frames(150);
        Program.lStick = Vector2.zero;
        Assert.Equal(GameState.gsFinished, LevelManagerScript.gameState);
        Program.Frames(400);
        Assert.Contains("star: completed | star: in time | star: no shot wasted", Program.Show());
        // A on the finish card loads the next level, corridors.
        Program.Command("a");
        Program.Frames(1);
        Assert.Equal("corridors", Application.loadedLevelName);

        // Marks only the first ten city levels with 1 and every other level with 0, so that
        // checkWorldCompletion sees the city progress before thewaydown is finished.
        foreach (var world in GameManagerScript.worldLevelHashtable)
            for (int i = 0; i < world.Value.Length; i++) UserProgressData.SetLevelDataForLevel(world.Value[i], world.Key == "city" && i < 10 ? 1 : 0);
        GameManagerScript.checkWorldCompletion();
        UserProgressData.SetReadyPause(false);
        Boot.ToLevel("thewaydown", "city");
        // Counts every enemy as defeated before calling exitReached, so the level ends without
        // being played.
        LevelManagerScript.enemiesDefeated = LevelManagerScript.numEnemies;
        LevelManagerScript.exitReached();
        Program.Frames(400);
        Program.Command("a");
        Program.Frames(2);
        Assert.Equal("mainmenu", Application.loadedLevelName);
        var worlds = GameObject.Find("WorldMenu").GetComponent<MenuScript>();
        // The world menu is expected to offer two worlds, with the second one highlighted.
        Assert.Equal(2, worlds.getActiveLength());
        Assert.Equal(1, worlds.getHighlight());
    }

    [Fact]
    public void A_world_intro_runs_its_shots_A_skips_one_and_B_skips_to_the_first_level()
    {
        GameManagerScript.currentWorld = "forest";
        // Loads the forest world's intro scene directly. One frame in, the blackness overlay is
        // fully opaque; fifteen frames later it is part-faded and the camera has begun moving
        // along x.
        Application.LoadLevel("world3Intro");
        Program.Frames(1);
        var blackness = GameObject.Find("blackness").GetComponent<Renderer>().material;
        Assert.Equal(1f, blackness.color.a);
        Program.Frames(15);
        Assert.InRange(blackness.color.a, 0.01f, 0.99f);
        Assert.InRange(Camera.main.transform.position.x, 0.01f, 2f);
        // A jumps to the next shot, with camera x between 10 and 12. B skips the rest of the intro
        // and loads torpedointro.
        Program.Command("a");
        Assert.InRange(Camera.main.transform.position.x, 10f, 12f);
        Program.Command("b");
        Program.Frames(1);
        Assert.Equal("torpedointro", Application.loadedLevelName);

        Application.LoadLevel("world3Intro");
        // Left alone, the intro reaches torpedointro within 6 * 60 + 10 = 370 frames.
        Program.Frames(6 * 60 + 10);
        Assert.Equal("torpedointro", Application.loadedLevelName);
    }

    [Fact]
    public void Each_world_has_its_track_muted_by_prompts_and_suspend_at_the_options_level()
    {
        var music = GameManagerScript.gameMusic.GetComponent<AudioSource>();
        Boot.ToLevel("jumpad", "village");
        // Each world's track is named music/ followed by the world name.
        Assert.Equal("music/village", music.clip.name);
        Boot.ToLevel("hetro", "mountains");
        Assert.Equal("music/mountains", music.clip.name);

        // With the slider at 0.5, the volume settles at 0.65 * 0.5 = 0.325 within 120 frames.
        GameManagerScript.gameMusic.setSlider(0.5f);
        Program.Frames(120);
        Assert.Equal(0.65f * 0.5f, music.volume, 3);
        // A ControllerRecovery prompt mutes the music within 70 frames, and clearing the prompt
        // with None brings back 0.325.
        GameManagerScript.ShowPrompt(MessagePromptType.ControllerRecovery);
        Program.Frames(70);
        Assert.Equal(0f, music.volume);
        GameManagerScript.ShowPrompt(MessagePromptType.None);
        Program.Frames(70);
        Assert.Equal(0.65f * 0.5f, music.volume, 3);

        // Suspend mutes the music and sets timeScale to 0, and resume restores both.
        Boot.RaiseProcessEvent("OnSuspend");
        Program.Frames(70);
        Assert.Equal(0f, music.volume);
        Assert.Equal(0f, Time.timeScale);
        Boot.RaiseProcessEvent("OnResume");
        Program.Frames(70);
        Assert.Equal(0.65f * 0.5f, music.volume, 3);
        Assert.Equal(1f, Time.timeScale);

        // A pan given no length still reaches its level.
        GameManagerScript.gameMusic.panVolume(0, 0);
        Program.Frames(70);
        Assert.Equal(0f, music.volume);
        // Pans back up and resets the slider to 1, so later tests in the collection don't start at
        // 0.5.
        GameManagerScript.gameMusic.panVolume(1, 0);
        Program.Frames(70);
        GameManagerScript.gameMusic.setSlider(1f);
    }
}
