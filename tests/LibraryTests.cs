/*
 * Runs zaldeLix end to end on the Wii U helpers. The tests cover process updates and delayed
 * calls, GamePad and Remote input, and connect and disconnect events. They also cover player
 * joining and user initialization, user and title save data, event-driven stats and achievements,
 * suspend and resume, the debug overlay and the UI input module. Tests step simulated frames with
 * Program.Frames or Program.Command and feed GamePad input through Program.held and
 * Program.lStick. Library state is static: event handlers, Config, Save.accountNo and the debug
 * flag. Most tests undo what they changed in finally blocks, and every test that joins a player
 * calls Leave. The "library" collection runs these tests one after another.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.WiiU;
using Xunit;
using zaldeLix;
using zaldeLix.Helpers;
using Controller = zaldeLix.Controllers.Controller;

// zaldeLix on the Wii U helpers that tinyManager selects.
[Collection("library")]
public class LibraryTests
{
    /// <summary>
    /// Host and target are both expected to be Wii U. The controller and storage helpers are
    /// registered under their type names, and onUpdate fires once per stepped frame, so three
    /// frames give three calls.
    /// </summary>
    [Fact]
    public void Initialize_binds_the_WiiU_helpers_and_updates_the_process_each_frame()
    {
        Assert.Equal(Platforms.WiiU, Platforms.host);
        Assert.Equal(Platforms.WiiU, Platforms.target);
        Assert.IsType<WiiUControllerHelper>(Registry.Get("WiiUControllerHelper"));
        Assert.IsType<WiiUStorageHelper>(Registry.Get("WiiUStorageHelper"));
        int updates = 0;
        Action count = () => updates++;
        // The counter is detached right after stepping, so updates from other tests' frames don't
        // add to it.
        zaldeLix.Process.onUpdate += count;
        Program.Frames(3);
        zaldeLix.Process.onUpdate -= count;
        Assert.Equal(3, updates);

        // A delayed call runs a static method too.
        zaldeLix.Process.DelayCall(CountDelayedCall);
        // Two frames are stepped before checking. delayedCalls is static and only CountDelayedCall
        // raises it, so exactly one run leaves it at 1.
        Program.Frames(2);
        Assert.Equal(1, delayedCalls);
    }

    /// <summary>
    /// Static counter, because DelayCall is given a static method here rather than a lambda.
    /// </summary>
    static int delayedCalls;
    static void CountDelayedCall() { delayedCalls++; }

    [Fact]
    public void GamePad_buttons_dpad_and_sticks_reach_the_controller()
    {
        var pad = Boot.gamePad;
        Assert.True(pad.isConnected);
        Assert.Equal(Controllers.ControllerType.WiiUGamePad, pad.controllerType);
        // Button state is checked over three frames. On the first, B and Right are both held and
        // down; on the second, B is held but not down; after release, both report up.
        Program.held = GamePadButton.B | GamePadButton.Right;
        Program.Frames(1);
        Assert.True(pad.GetButton(Controller.Button.B) && pad.GetButtonDown(Controller.Button.B));
        Assert.True(pad.GetDPad(Controller.DPadDirection.Right) && pad.GetDPadDown(Controller.DPadDirection.Right));
        Assert.False(pad.GetButton(Controller.Button.A));
        Program.Frames(1);
        Assert.True(pad.GetButton(Controller.Button.B) && !pad.GetButtonDown(Controller.Button.B));
        Program.held = 0;
        Program.Frames(1);
        Assert.True(pad.GetButtonUp(Controller.Button.B) && pad.GetDPadUp(Controller.DPadDirection.Right));

        // A raw stick reading of 0.1 comes back unchanged while the processed axis reads 0. At 0.6
        // the processed axis reads 0.5.
        Program.lStick = new Vector2(0.1f, 0f);
        Program.Frames(1);
        Assert.Equal(0.1f, pad.GetAxisRaw(Controller.Axis.LeftStickX), 3);
        Assert.Equal(0f, pad.GetAxis(Controller.Axis.LeftStickX), 3);
        Program.lStick = new Vector2(0.6f, 0f);
        Program.Frames(1);
        Assert.Equal(0.5f, pad.GetAxis(Controller.Axis.LeftStickX), 3);
        // Centres the stick before the test ends, so later frames see no input.
        Program.lStick = Vector2.zero;
        Program.Frames(1);
    }

    [Fact]
    public void A_remote_connecting_and_disconnecting_raises_the_events()
    {
        Controller connected = null, disconnected = null;
        int typeChanges = 0;
        // onType counts type changes only for controller id 3, the one that remote index 2
        // becomes.
        Controllers.ControllersEventDelegate onConnect = c => connected = c, onDisconnect = c => disconnected = c, onType = c => typeChanges += c.id == 3 ? 1 : 0;
        Controllers.onConnect += onConnect;
        Controllers.onDisconnect += onDisconnect;
        // Within 40 frames, remote index 2 appears as controller id 3 of type WiiNunchuk.
        Remote.Access(2).Connect(RemoteDevType.NUNCHUK);
        Program.Frames(40);
        Assert.Equal(3, connected.id);
        Assert.Equal(Controllers.ControllerType.WiiNunchuk, connected.controllerType);
        // The disconnect is not reported at once: there is still no event after 10 frames, but by
        // 120 frames there is one, and the controller reads as disconnected.
        Remote.Access(2).Disconnect();
        Program.Frames(10);
        Assert.Null(disconnected);
        Program.Frames(110);
        Assert.Equal(3, disconnected.id);
        Assert.False(connected.isConnected);
        // Once gone, its type is not reported as changing again and again.
        Controllers.onControllerTypeChange += onType;
        Program.Frames(120);
        Controllers.onControllerTypeChange -= onType;
        Assert.Equal(0, typeChanges);

        // A Classic Controller's D-pad is not its sticks' buttons.
        Remote.Access(3).Connect(RemoteDevType.CLASSIC);
        Program.Frames(40);
        // connected now holds the Classic Controller, and the handlers are removed so it stays
        // that way.
        Controllers.onConnect -= onConnect;
        Controllers.onDisconnect -= onDisconnect;
        // After "r4 left", the Left D-pad reports a release while the LeftStick button does not.
        Program.Command("r4 left");
        Assert.True(connected.GetDPadUp(Controller.DPadDirection.Left));
        Assert.False(connected.GetButtonUp(Controller.Button.LeftStick));
        Remote.Access(3).Disconnect();
        // Waits 120 frames, the time the earlier disconnect took to be reported, so this one
        // completes before the next test.
        Program.Frames(120);
    }

    [Fact]
    public void Join_button_requests_a_join_then_initialize_loads_the_user()
    {
        Players.Player requested = null;
        Controller from = null;
        Players.PlayersReqEventDelegate request = (p, c) => { requested = p; from = c; };
        Players.onPlayerJoinRequest += request;
        // Pressing A raises no join request; the request comes on the frame A is released, and it
        // names the GamePad as its controller.
        Program.held = GamePadButton.A;
        Program.Frames(1);
        Assert.Null(requested);
        Program.held = 0;
        Program.Frames(1);
        Players.onPlayerJoinRequest -= request;
        Assert.Equal(Boot.gamePad, from);

        var player = Boot.Join();
        try
        {
            Assert.Equal(Boot.gamePad, player.controller);
            Assert.False(player.isInitialized);
            // Starts from DATA_INIT_FAILED, so the assertion shows the callback ran with SUCCESS
            // before Initialize returned.
            Players.User.USERINIT_RESULT_CODE result = Players.User.USERINIT_RESULT_CODE.DATA_INIT_FAILED;
            player.Initialize(code => result = code);
            Assert.Equal(Players.User.USERINIT_RESULT_CODE.SUCCESS, result);
            Assert.True(player.isInitialized && !player.isGuest);
            // The user id matches the account number set in Save.
            Assert.Equal(Save.accountNo, (int)player.GetUser().id);
            Assert.Equal(0, player.GetStat("StatTotalWins", 0));
            // After InitializeAsGuest the player stays initialized as a guest, and saving user
            // data is answered with SAVE_ERROR.
            player.InitializeAsGuest();
            Assert.True(player.isGuest && player.isInitialized);
            player.SaveData("guest", new byte[] { 1 }, code => Assert.Equal(Players.User.USERDATA_RESULT_CODE.SAVE_ERROR, code));
        }
        finally { player.Leave(); }
    }

    [Fact]
    public void A_user_signing_out_while_the_stats_load_gets_an_answer_and_can_initialize_again()
    {
        // Keeps the account number to restore in finally. Account 5 is the user that the sign-out
        // and sign-in events name.
        int account = Save.accountNo;
        Save.accountNo = 5;
        var player = Boot.Join();
        // Raises OnSignOut for user 5 as soon as the library logs that it is loading stats, so the
        // sign-out lands in the middle of Initialize.
        Application.LogCallback signOut = (text, trace, type) => { if (text.StartsWith("[zaldeLix] Loading stats")) RaiseUserEvent("OnSignOut", 5); };
        try
        {
            var result = Players.User.USERINIT_RESULT_CODE.SUCCESS;
            bool answered = false;
            Application.logMessageReceived += signOut;
            // Initialize still answers, with DATA_INIT_FAILED, and after OnSignIn the same player
            // initializes with SUCCESS.
            player.Initialize(code => { answered = true; result = code; });
            Application.logMessageReceived -= signOut;
            Assert.True(answered);
            Assert.Equal(Players.User.USERINIT_RESULT_CODE.DATA_INIT_FAILED, result);
            RaiseUserEvent("OnSignIn", 5);
            player.Initialize(code => result = code);
            Assert.Equal(Players.User.USERINIT_RESULT_CODE.SUCCESS, result);
        }
        finally
        {
            // Removing the listener again covers a failure before the first removal; removing a
            // handler that isn't attached does nothing.
            Application.logMessageReceived -= signOut;
            player.Leave();
            Save.accountNo = account;
        }
    }

    // The Wii U user helper raising one of its events (OnSignIn, OnSignOut), as the system would.
    static void RaiseUserEvent(string name, ulong userId)
    {
        // Looks up the non-public instance method by name on UserHelper and invokes it on the
        // registered WiiUUserHelper with the id as its only argument. An unknown name makes
        // GetMethod return null, so Invoke throws NullReferenceException.
        typeof(UserHelper).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Registry.Get("WiiUUserHelper"), new object[] { userId });
    }

    [Fact]
    public void A_lost_controller_is_reported_and_the_next_join_press_replaces_it()
    {
        // Remote index 0 shows up as controller id 1, and the player joins on that controller.
        Remote.Access(0).Connect(RemoteDevType.BASIC);
        Program.Frames(40);
        var player = Boot.Join(1);
        Assert.Equal(1, player.controller.id);
        Players.Player lost = null, changed = null;
        Players.PlayersEventDelegate onLoss = p => lost = p, onChange = p => changed = p;
        Players.onControllerLoss += onLoss;
        Players.onControllerChange += onChange;
        try
        {
            // Once the remote drops, onControllerLoss names the player within 120 frames and the
            // player's controller becomes null.
            Remote.Access(0).Disconnect();
            Program.Frames(120);
            Assert.Equal(player, lost);
            Assert.Null(player.controller);

            // ChangeController takes the next join press: A on the GamePad gives the player the
            // GamePad and raises onControllerChange.
            player.ChangeController();
            Program.Command("a");
            Assert.Equal(player, changed);
            Assert.Equal(Boot.gamePad, player.controller);
        }
        finally
        {
            Players.onControllerLoss -= onLoss;
            Players.onControllerChange -= onChange;
            player.Leave();
        }
    }

    [Fact]
    public void User_data_reaches_a_file_once_flushing_is_allowed_and_loads_back()
    {
        var player = Boot.JoinInitialized();
        try
        {
            // UNINITIALIZED is a value neither callback should report, so each assertion shows
            // that a callback ran.
            var code = Players.User.USERDATA_RESULT_CODE.UNINITIALIZED;
            string loaded = null;
            Action load = () => player.LoadData("notes", (data, c) => { loaded = Encoding.UTF8.GetString(data); code = c; });
            player.SaveData("notes", Encoding.UTF8.GetBytes("level 3"), c => code = c);
            Assert.Equal(Players.User.USERDATA_RESULT_CODE.SUCCESS, code);
            load();
            Assert.Equal(Players.User.USERDATA_RESULT_CODE.SUCCESS, code);
            Assert.Equal("level 3", loaded);
            // Data stays in memory until Boot.Flush: after two frames there is still no file.
            // Flush writes it to the notes file under zaldeLixSaveData in the save folder.
            string file = Path.Combine(Boot.saveDir, "zaldeLixSaveData", "notes");
            Program.Frames(2);
            Assert.False(File.Exists(file));
            Boot.Flush();
            Assert.Equal("level 3", File.ReadAllText(file));

            // A newer save read back before the next flush stays the newer one: the older bytes on disk don't come back over it.
            player.SaveData("notes", Encoding.UTF8.GetBytes("level 4"), c => code = c);
            load();
            Assert.Equal("level 4", loaded);
            Boot.Flush();
            Assert.Equal("level 4", File.ReadAllText(file));
            // A name that was never saved gives BLOB_NOT_FOUND.
            player.LoadData("never-saved", (data, c) => code = c);
            Assert.Equal(Players.User.USERDATA_RESULT_CODE.BLOB_NOT_FOUND, code);
        }
        finally { player.Leave(); }
    }

    [Fact]
    public void Stats_achievements_and_data_saved_on_quit_are_read_by_a_new_session()
    {
        string dir = Path.Combine(Boot.saveDir, "sessions");
        // Runs Sessions in two separate processes over one folder. The "save" run sets
        // StatTotalWins to 7 and AchCity to 100, saves the blob "saved" and the title data, then
        // quits. The "load" run prints stat, achievement and blob, so its output ends in "7 100
        // saved".
        Boot.Session("save", dir);
        Assert.True(File.Exists(Path.Combine(dir, "common", "zaldeLixSaveData", "title")));
        Assert.EndsWith("7 100 saved", Boot.Session("load", dir).Trim());
    }

    [Fact]
    public void Title_data_is_stored_under_the_common_account_path()
    {
        // Starts from ERROR, so the assertion shows that SaveData answered SUCCEED.
        var code = Title.TITLEDATA_RESULT_CODE.ERROR;
        Title.SaveData("volume", BitConverter.GetBytes(0.25f), c => code = c);
        Assert.Equal(Title.TITLEDATA_RESULT_CODE.SUCCEED, code);
        Boot.Flush();
        // Title data is written under the common account path, not the player's folder.
        Assert.True(File.Exists(Path.Combine(Save.commonAccountPath, "zaldeLixSaveData", "volume")));
        float volume = 0;
        // The float goes through BitConverter both ways in one process, so the byte order matches
        // and 0.25 comes back exactly.
        Title.LoadData("volume", (data, c) => { code = c; volume = BitConverter.ToSingle(data, 0); });
        Assert.Equal(Title.TITLEDATA_RESULT_CODE.SUCCEED, code);
        Assert.Equal(0.25f, volume);
        Title.LoadData("missing", (data, c) => code = c);
        // A name that was never saved gives NOT_FOUND.
        Assert.Equal(Title.TITLEDATA_RESULT_CODE.NOT_FOUND, code);
    }

    [Fact]
    public void An_event_updates_its_stats_and_the_achievements_that_use_them()
    {
        // Keeps the configured events and achievements to restore in finally. It then installs one
        // event, Shots, whose Sum rule adds its shots parameter to StatTotalShotsFired.
        var events = Config.eventsConfig.events;
        var achievements = Config.achievementsConfig.achievements;
        Config.eventsConfig.events = new[] { new Events.Event("Shots", new[] { new Events.StatRule("StatTotalShotsFired", 0, "shots", Players.Stat.Operator.Sum) }) };
        Config.achievementsConfig.achievements = new[]
        {
            new Players.Achievement("AchShooter", new[] { new Events.AchievementRule("StatTotalShotsFired", 10, Events.AchievementRule.Comparator.Min) }),
            new Players.Achievement("AchCity"),
            new Players.Achievement("AchParry", new[] { new Events.AchievementRule("StatTotalShotsFired", 10, Events.AchievementRule.Comparator.Min), new Events.AchievementRule("StatTotalHardParries", 1, Events.AchievementRule.Comparator.Min) })
        };
        var player = Boot.JoinInitialized();
        try
        {
            // The stat may hold a value from earlier tests, so the first send adds 5 - before to
            // land on exactly 5; for example, with before = 3 it sends 2.
            int before = player.GetStat("StatTotalShotsFired", 0);
            Events.GetEvent("Shots").SetParam("shots", 5 - before).Send(player);
            Assert.Equal(5, player.GetStat("StatTotalShotsFired", 0));
            // AchShooter needs a minimum of 10 shots, so 5 shots is 50 percent. AchCity has no
            // rules and reads 0.
            Assert.Equal(50f, player.GetAchievement("AchShooter"));
            Assert.Equal(0f, player.GetAchievement("AchCity"));
            // A rule on a stat never set counts as no progress.
            Assert.Equal(0f, player.GetAchievement("AchParry"));
            Events.GetEvent("Shots").SetParam("shots", 7).Send(player);
            // Adding 7 gives 12, or 120 percent of the goal, but progress reads 100.
            Assert.Equal(12, player.GetStat("StatTotalShotsFired", 0));
            Assert.Equal(100f, player.GetAchievement("AchShooter"));
        }
        finally
        {
            player.Leave();
            Config.eventsConfig.events = events;
            Config.achievementsConfig.achievements = achievements;
        }
    }

    [Fact]
    public void Suspend_and_resume_from_the_process_helper_reach_the_process_events()
    {
        // The handlers append to one string, so both which events fired and their order are
        // checked.
        string seen = "";
        Action suspend = () => seen += "suspend ", resume = () => seen += "resume ", constrain = () => seen += "constrain ";
        zaldeLix.Process.onSuspend += suspend;
        zaldeLix.Process.onResume += resume;
        zaldeLix.Process.onConstrain += constrain;
        try
        {
            // OnSuspend stops the process and leaves it in Suspending until ReadyToSuspend moves
            // it to Suspended. OnResume sets it running again.
            Boot.RaiseProcessEvent("OnSuspend");
            Assert.False(zaldeLix.Process.isRunning);
            Assert.Equal(zaldeLix.Process.ExecutionState.Suspending, zaldeLix.Process.executionState);
            zaldeLix.Process.ReadyToSuspend();
            Assert.Equal(zaldeLix.Process.ExecutionState.Suspended, zaldeLix.Process.executionState);
            Boot.RaiseProcessEvent("OnResume");
            Assert.True(zaldeLix.Process.isRunning);
            // The Wii U helper never reports a constrained process, so a constrain changes nothing.
            Boot.RaiseProcessEvent("OnConstrain");
            Assert.True(zaldeLix.Process.isRunning && !zaldeLix.Process.isConstrained);
            // onConstrain never fired, so only suspend and resume appear, in that order.
            Assert.Equal("suspend resume ", seen);
        }
        finally
        {
            zaldeLix.Process.onSuspend -= suspend;
            zaldeLix.Process.onResume -= resume;
            zaldeLix.Process.onConstrain -= constrain;
        }
    }

    [Fact]
    public void The_debug_overlay_draws_the_log_and_switches_to_the_check_list()
    {
        // With isDebugBuild on, a logged line shows in GUI.drawn after one frame, and "x y right"
        // switches the overlay to the check list, which no longer shows the log line.
        UnityEngine.Debug.isDebugBuild = true;
        try
        {
            UnityEngine.Debug.Log("overlay line");
            Program.Frames(1);
            Assert.Contains(GUI.drawn, text => text.Contains("overlay line"));
            Program.Command("x y right");
            Assert.Contains(GUI.drawn, text => text.Contains("Initial player join"));
            Assert.DoesNotContain(GUI.drawn, text => text.Contains("overlay line"));
        }
        finally
        {
            // Undoes "x y right" before clearing the flag. With the flag off, the next frame draws
            // nothing.
            Program.Command("x y left");
            UnityEngine.Debug.isDebugBuild = false;
        }
        Program.Frames(1);
        Assert.Empty(GUI.drawn);
    }

    [Fact]
    public void The_input_module_follows_the_player_and_submits_the_selected_button()
    {
        // EventSystem.current outlives a single test, so the EventSystem and the custom input
        // module are created only when none exists yet.
        if (EventSystem.current == null)
        {
            var es = new GameObject("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<MyStandaloneInputModule>();
        }
        MyStandaloneInputModule.classAudio = new GameObject("audio").AddComponent<AudioSource>();
        var first = new GameObject("first").AddComponent<Button>();
        var second = new GameObject("second").AddComponent<Button>();
        // second sits one unit below first, which is the direction the "down" command is expected
        // to move the selection.
        second.transform.position = new Vector3(0, -1, 0);
        string clicked = "";
        first.onClick.AddListener(() => clicked += "first ");
        second.onClick.AddListener(() => clicked += "second ");
        var player = Boot.JoinInitialized();
        try
        {
            // With no player set, a held A is not a submit. Once the joined player is set, the
            // same held A reads as submit down without another frame.
            MyStandaloneInputModule.SetPlayer(null);
            Program.held = GamePadButton.A;
            Program.Frames(1);
            Assert.False(MyStandaloneInputModule.GetSubmitKeyDown());
            MyStandaloneInputModule.SetPlayer(player);
            Assert.True(MyStandaloneInputModule.GetSubmitKeyDown());
            // Releases A and steps two frames, so no held A carries into the navigation and click
            // below.
            Program.held = 0;
            Program.Frames(2);

            EventSystem.current.SetSelectedGameObject(first.gameObject);
            Program.Command("down");
            Assert.Equal(second.gameObject, EventSystem.current.currentSelectedGameObject);
            Program.Command("a");
            Assert.Equal("second ", clicked);
        }
        finally
        {
            // Clears the static player and destroys both buttons, then steps a frame because Unity
            // finishes Destroy at the end of a frame.
            MyStandaloneInputModule.SetPlayer(null);
            player.Leave();
            UnityEngine.Object.Destroy(first.gameObject);
            UnityEngine.Object.Destroy(second.gameObject);
            Program.Frames(1);
        }
    }
}
