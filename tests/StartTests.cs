/*
 * Drives the game end to end through Boot.Host, which gets a save directory and a script of typed
 * GamePad commands, and checks the text blocks printed by each `show`. Tests that pass one
 * directory to two Boot.Host calls check what a later run reads back from the first run's saves.
 * One test steers the loaded scene directly instead, setting progress through UserProgressData and
 * GameManagerScript and pressing buttons with Program.Command.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The program as its users run it: typed GamePad input, and what `show` prints.
[Collection("game")]
public class StartTests
{
    /// <summary>
    /// Script prefix that reaches the main menu: the first test shows the intro ends by frame 1400,
    /// and A plus 400 more frames opens the menu, so tests append their own commands after this.
    /// </summary>
    const string toMainMenu = "wait 1400\na\nwait 400\n";

    /// <summary>
    /// A new GUID folder under Boot.saveDir on each call, so no test reads another test's save
    /// files.
    /// </summary>
    static string NewSaveDir() { return Path.Combine(Boot.saveDir, Guid.NewGuid().ToString("N")); }

    // The blocks that `show` printed, one a call.
    static string[] Shows(string output)
    {
        // The marker is dropped from each piece, so a block starts with the scene name that the
        // StartsWith checks expect; RemoveEmptyEntries drops the empty piece left when the output
        // starts with a marker.
        return output.Split(new[] { "scene: " }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void The_intro_shows_its_phases_and_the_A_that_joins_leads_to_the_menu()
    {
        // The waits add up to frames 200, 680 and 1400 for the three intro shows, then A and 400
        // more frames reach the menu, which are the same 1400 and 400 that toMainMenu uses.
        var shows = Shows(Boot.Host(NewSaveDir(), "wait 200\nshow\nwait 480\nshow\nwait 720\nshow\na\nwait 400\nshow\n"));
        Assert.Contains("images: CompanyNameImage", shows[0]);
        Assert.Contains("images: PublisherNameImage", shows[1]);
        Assert.StartsWith("introscene", shows[2]);
        Assert.Contains("Press A", shows[2]);
        Assert.StartsWith("mainmenu", shows[3]);
    }

    [Fact]
    public void Loading_saves_a_signed_in_player_and_lets_nobody_signed_in_play_as_a_guest()
    {
        string dir = NewSaveDir();
        // Without an account argument, loading ends with no prompt and the progress file is
        // written under the zaldeLixSaveData folder.
        Assert.Contains("prompt: None", Boot.Host(dir, toMainMenu + "show\n"));
        Assert.True(File.Exists(Path.Combine(dir, "zaldeLixSaveData", "progress")));

        dir = NewSaveDir();
        // With --account 0, loading stops on the ProgressNotSaved prompt with time paused; B then
        // goes on to a running main menu, and no progress file is written.
        var shows = Shows(Boot.Host(dir, toMainMenu + "show\nb\nwait 5\nshow\n", "--account 0"));
        Assert.StartsWith("loadUserData\nprompt: ProgressNotSaved\ntime: paused", shows[0]);
        Assert.StartsWith("mainmenu\nprompt: None\ntime: running", shows[1]);
        Assert.False(File.Exists(Path.Combine(dir, "zaldeLixSaveData", "progress")));
    }

    [Fact]
    public void The_main_menu_opens_what_the_progress_unlocks()
    {
        // Progress is set directly: every city level at 0, the first three at 1, and the third
        // level's time at 777, which the menu prints as 7.77s.
        var city = GameManagerScript.worldLevelHashtable["city"];
        foreach (var level in city) UserProgressData.SetLevelDataForLevel(level, 0);
        for (int i = 0; i < 3; i++) UserProgressData.SetLevelDataForLevel(city[i], 1);
        UserProgressData.SetLevelTimeForLevel(city[2], 777);
        GameManagerScript.toWorldMenu = true;
        GameManagerScript.currentWorld = "city";
        Application.LoadLevel("mainmenu");
        Program.Frames(2);
        Func<string, MenuScript> menu = name => GameObject.Find(name).GetComponent<MenuScript>();

        Program.Command("right");
        Assert.Equal(0, menu("WorldMenu").getHighlight());
        Program.Command("a");
        Assert.Equal("city", GameManagerScript.currentWorld);
        // Five presses of right leave the highlight at 3 with three levels done, and the single
        // left below moves it to 2, the entry for 1-3.
        for (int i = 0; i < 5; i++) Program.Command("right");
        Assert.Equal(3, menu("World1").getHighlight());
        Program.Command("left");
        Assert.Contains("1-3 | best: completed | 7.77s", Program.Show());
        Program.Command("b");
        Assert.Equal("world", GameManagerScript.currentWorld);

        // With eleven city levels at 1 the world menu highlight goes to 1, A picks the village,
        // and a second A loads world2Intro one frame later.
        for (int i = 0; i < 11; i++) UserProgressData.SetLevelDataForLevel(city[i], 1);
        Application.LoadLevel("mainmenu");
        Program.Frames(2);
        Program.Command("right");
        Assert.Equal(1, menu("WorldMenu").getHighlight());
        Program.Command("a");
        Assert.Equal("village", GameManagerScript.currentWorld);
        Program.Command("a");
        Program.Frames(1);
        Assert.Equal("world2Intro", Application.loadedLevelName);
    }

    [Fact]
    public void Options_changed_in_the_menu_are_there_after_a_restart()
    {
        string dir = NewSaveDir();
        string options = "plus\nwait 5\na\nwait 5\n";
        // Run one prints the options before any change, then changes each row in turn and quits;
        // run two, on the same directory, must print every change.
        var shows = Shows(Boot.Host(dir, toMainMenu + options + "show\na\ndown\nright\ndown\nleft\ndown\na\ndown\na\ndown\na\nwait 5\nquit\n"));
        Assert.Contains("look normal | sensitivity 40 | music 100 | sfx on | timer off | ready pause YES", shows[0]);
        shows = Shows(Boot.Host(dir, toMainMenu + options + "show\n"));
        Assert.Contains("look inverted | sensitivity 90 | music 90 | sfx off | timer on | ready pause NO", shows[0]);
        Assert.Contains("music: music/menu at 0.53", shows[0]);
    }

    [Fact]
    public void A_finished_level_is_in_the_menu_of_the_next_run()
    {
        string dir = NewSaveDir();
        // After zr, the left stick held forward for 150 frames carries the player to the end of
        // level 1-1, which then shows the jumping scene and its star.
        var shows = Shows(Boot.Host(dir, toMainMenu + "a\na\nwait 600\nzr\nwait 30\nlstick 0 1\nwait 150\nlstick 0 0\nwait 300\nshow\n"));
        Assert.StartsWith("jumping", shows[0]);
        Assert.Contains("star: no shot wasted", shows[0]);
        // A second run on the same directory shows the stars won in the first run in the level
        // menu for 1-1.
        shows = Shows(Boot.Host(dir, toMainMenu + "a\nwait 5\nshow\n"));
        Assert.Contains("1-1 | best: completed | best: in time | best: no shot wasted", shows[0]);
    }

    // Joined on Wii Remote 1 with a Nunchuk, the player shoots with A, turns round with the pointer (25 degrees a frame
    // at full tilt: 36 frames make 900) and walks backwards to the End with the Nunchuk stick.
    [Fact]
    public void A_player_on_a_Wii_Remote_and_Nunchuk_turns_with_the_pointer_and_walks_with_the_stick()
    {
        var shows = Shows(Boot.Host(NewSaveDir(), "remote 1 on nunchuk\nwait 1400\nr1 a\nwait 400\nr1 a\nr1 a\nwait 600\nr1 a\nwait 30\n"
            + "r1 point 1 0\nwait 36\nr1 point 0 0\nr1 stick 0 -1\nwait 150\nr1 stick 0 0\nwait 300\nshow\n"));
        Assert.StartsWith("jumping", shows[0]);
        Assert.Contains("star: no shot wasted", shows[0]);
    }

    [Fact]
    public void A_lost_remote_pauses_behind_the_recovery_prompt_until_A_hands_over_a_controller()
    {
        // Turning remote 1 off in the main menu shows ControllerRecovery with time paused and
        // music at 0.00; A clears the prompt, time runs again and the music is no longer at 0.00.
        var shows = Shows(Boot.Host(NewSaveDir(), "remote 1 on\nwait 1400\nr1 a\nwait 400\nshow\nremote 1 off\nwait 120\nshow\na\nwait 60\nshow\n"));
        Assert.StartsWith("mainmenu\nprompt: None\ntime: running", shows[0]);
        Assert.Contains("prompt: ControllerRecovery\ntime: paused\nmusic: music/menu at 0.00", shows[1]);
        Assert.Contains("prompt: None\ntime: running", shows[2]);
        Assert.DoesNotContain("at 0.00", shows[2]);
    }
}
