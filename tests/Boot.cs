using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.WiiU;
using Xunit;
using zaldeLix;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The library binds its helpers in static constructors, so the whole run shares one boot, as the host does it.
[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<Boot> { }

public class Boot
{
    public static string saveDir;
    public static Controllers.Controller gamePad;
    public static GamePadButton held;
    public static Vector2 lStick;
    public static readonly RemoteButton[] remoteHeld = new RemoteButton[4];

    public Boot() { Start(Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"))); }

    public static void Start(string dir)
    {
        EngineHost.echoLog = Environment.GetEnvironmentVariable("ECHO") != null;
        saveDir = dir;
        Application.persistentDataPath = saveDir;
        tinyManager.Initialize();
        Controllers.onConnect += c => { if (c.id == 5) gamePad = c; };
        // Remotes that never answered count as connected for the first probes; let that settle.
        Frames(150);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            GamePad.access.SetFrame(held, lStick, Vector2.zero);
            for (int r = 0; r < 4; r++) Remote.Access(r).SetFrame(remoteHeld[r]);
            EngineHost.Frame(1f / 60f);
        }
    }

    // Holds the buttons for one frame, then lets go for one frame.
    public static void Press(GamePadButton buttons)
    {
        held = buttons;
        Frames(1);
        held = 0;
        Frames(1);
    }

    // Joins the player whose controller presses A next (the GamePad, or Wii Remote N).
    public static Players.Player Join(int remote = 0)
    {
        Players.Player joined = null;
        Players.PlayersReqEventDelegate join = (p, c) => { p.Join(c); joined = p; };
        Players.onPlayerJoinRequest += join;
        if (remote == 0) Press(GamePadButton.A);
        else
        {
            remoteHeld[remote - 1] = RemoteButton.A;
            Frames(1);
            remoteHeld[remote - 1] = 0;
            Frames(1);
        }
        Players.onPlayerJoinRequest -= join;
        return joined;
    }

    public static Players.Player JoinInitialized()
    {
        var player = Join();
        player.Initialize(code => Assert.Equal(Players.User.USERINIT_RESULT_CODE.SUCCESS, code));
        return player;
    }

    // Runs a fresh session of the library in another process (this test program, started with a script name).
    public static string Session(string script, string dir)
    {
        var info = new ProcessStartInfo("dotnet", "\"" + typeof(Boot).Assembly.Location + "\" " + script + " \"" + dir + "\"")
        {
            RedirectStandardOutput = true,
            UseShellExecute = false
        };
        using (var p = System.Diagnostics.Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.True(p.ExitCode == 0, output);
            return output;
        }
    }
}
