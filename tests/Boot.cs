using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using zaldeLix;
using zaldeLix.Helpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("LibraryFirst", "Tests")]

// The library binds its helpers in static constructors, so a run shares one boot: first the library alone, as
// IntroTitleScript.Awake boots it, then the whole game from introscene, as the host does.
[CollectionDefinition("library")]
public class LibraryCollection : ICollectionFixture<Boot> { }

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<GameBoot> { }

/// <summary>
/// Sorts "game" last (key 1) and every other collection first (key 0). OrderBy is stable, so the
/// others keep their order and the library boot always runs before the game boot.
/// </summary>
public class LibraryFirst : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
    {
        return collections.OrderBy(c => c.DisplayName == "game" ? 1 : 0);
    }
}

public class Boot
{
    public static string saveDir;
    public static Controllers.Controller gamePad;

    /// <summary>
    /// A fresh directory per run, named by a 32-digit hex Guid, so no run ever reads another run's
    /// saves.
    /// </summary>
    public Boot() { Start(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"))); }

    public static void Start(string dir)
    {
        EngineHost.echoLog = Environment.GetEnvironmentVariable("ECHO") != null;
        saveDir = dir;
        Application.persistentDataPath = saveDir;
        tinyManager.Initialize();
        // The handler is never removed, so a later connect with id 5 replaces gamePad.
        Controllers.onConnect += c => { if (c.id == 5) gamePad = c; };
        // Remotes that never answered count as connected for the first probes; let that settle.
        Program.Frames(150);
    }

    // Joins the player whose controller presses A next (the GamePad, or Wii Remote N).
    public static Players.Player Join(int remote = 0)
    {
        Players.Player joined = null;
        // Subscribed only for the one command, so later join requests are not auto-joined.
        // `joined` stays null if no request arrives during it.
        Players.PlayersReqEventDelegate join = (p, c) => { p.Join(c); joined = p; };
        Players.onPlayerJoinRequest += join;
        Program.Command(remote == 0 ? "a" : "r" + remote + " a");
        Players.onPlayerJoinRequest -= join;
        return joined;
    }

    public static Players.Player JoinInitialized()
    {
        var player = Join();
        // The assertion runs inside the callback, so it checks only if Initialize reports a code.
        player.Initialize(code => Assert.Equal(Players.User.USERINIT_RESULT_CODE.SUCCESS, code));
        return player;
    }

    // The signed-in player's count of level attempts: a restart counts one more.
    public static int Attempts { get { return GameManagerScript.player.GetStat("StatTotalAttempts", 0); } }

    // Loads a level of a world; the objects that `objects` builds join the level layout, as a level scene would hold them.
    public static void ToLevel(string level, string world, Action objects = null)
    {
        // Registered before loadLevel, so the load finds the built objects instead of the plain
        // layout.
        if (objects != null) EngineHost.RegisterScene(level, () => Scenes.Level(objects));
        GameManagerScript.currentWorld = world;
        GameManagerScript.loadLevel(level);
        Program.Frames(2);
        Scenes.RegisterLevels();
        Assert.Equal(level, Application.loadedLevelName);
    }

    // Plays on a fresh save (a guest's progress starts with no gun part), then brings the signed-in player's progress back.
    public static void OnAFreshSave(Action play)
    {
        var player = GameManagerScript.player;
        player.InitializeAsGuest();
        try
        {
            UserProgressData.LoadProgress(player, c => { });
            play();
        }
        finally
        {
            player.Initialize(c => { });
            UserProgressData.LoadProgress(player, c => { });
        }
    }

    // The Wii U process helper raising one of its events (OnSuspend, OnResume, OnConstrain), as the system would.
    public static void RaiseProcessEvent(string name)
    {
        var helper = Registry.Get("WiiUProcessHelper");
        // GetMethod returns null for an unknown name, so a misspelt event fails at Invoke with a
        // NullReferenceException.
        typeof(ProcessHelper).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
    }

    // Lets the pending saves reach the disk: the Wii U storage flushes at most once a minute, when flushing is allowed.
    public static void Flush()
    {
        // 3700 frames is just over a minute at 60 frames a second (about 61.7 s), past the flush
        // interval. Allowing the flush then needs one more frame to write.
        Program.Frames(3700);
        Title.AllowFlush();
        Program.Frames(1);
    }

    // Runs a fresh session of the library in another process (this test program, started with a script name).
    public static string Session(string script, string dir)
    {
        return Run(typeof(Boot).Assembly.Location, script + " \"" + dir + "\"", "");
    }

    // Runs the program as its users run it, typing the input; it prints what `show` shows.
    public static string Host(string dir, string input, string args = "")
    {
        // The directory is quoted so a path with spaces stays one argument.
        return Run(typeof(Program).Assembly.Location, "\"" + dir + "\" --quiet " + args, input);
    }

    static string Run(string dll, string args, string input)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        using (var p = System.Diagnostics.Process.Start(info))
        {
            // Closing stdin gives the child end of input. Without it, a host that reads to the end
            // would wait forever.
            p.StandardInput.Write(input);
            p.StandardInput.Close();
            // Output is read to the end before waiting, so a full pipe cannot block the child from
            // exiting.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // On a non-zero exit the child's output becomes the failure message.
            Assert.True(p.ExitCode == 0, output);
            return output;
        }
    }
}

// The whole game, booted as the host boots it, brought to the main menu with a signed-in player.
public class GameBoot
{
    public GameBoot()
    {
        EngineHost.echoLog = Environment.GetEnvironmentVariable("ECHO") != null;
        // Reuses the library boot's directory when that ran first, so both boots share one save.
        // Otherwise it takes a fresh one.
        if (Boot.saveDir == null) Application.persistentDataPath = Boot.saveDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Program.Boot();
        Program.Frames(1500);
        // "a" joins the player at the title; the 600 frames after it let the main menu load.
        Program.Command("a");
        Program.Frames(600);
        Assert.Equal("mainmenu", Application.loadedLevelName);
    }
}
