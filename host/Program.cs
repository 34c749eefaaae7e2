using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.WiiU;

// The start: plays Unity's part for the game and no more. It loads introscene, then runs frames at a fixed step,
// taking GamePad input typed on standard input, one command a line (see README).
public static class Program
{
    const float step = 1f / 60f;
    public static GamePadButton held;
    public static Vector2 lStick, rStick;
    public static readonly RemoteButton[] remoteHeld = new RemoteButton[4];

    // game [save folder] [--debug] [--account N] [--quiet]
    public static int Main(string[] args)
    {
        var rest = new List<string>(args);
        Debug.isDebugBuild = rest.Remove("--debug");
        EngineHost.echoLog = !rest.Remove("--quiet");
        int i = rest.IndexOf("--account");
        if (i >= 0)
        {
            Save.accountNo = int.Parse(rest[i + 1]);
            rest.RemoveRange(i, 2);
        }
        Application.persistentDataPath = Path.GetFullPath(rest.Count > 0 ? rest[0] : Path.Combine(AppContext.BaseDirectory, "save"));

        Boot();
        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
            if (!Command(line.Trim().ToLowerInvariant())) Console.WriteLine("? " + line);
        EngineHost.Quit();
        return 0;
    }

    public static void Boot()
    {
        Scenes.Register();
        EngineHost.LoadScene("introscene");
        Frames(1);
        Scenes.RegisterLevels();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !EngineHost.quitRequested; i++)
        {
            GamePad.access.SetFrame(held, lStick, rStick);
            for (int r = 0; r < 4; r++) Remote.Access(r).SetFrame(remoteHeld[r]);
            EngineHost.Frame(step);
        }
    }

    static readonly Dictionary<string, GamePadButton> buttons = new Dictionary<string, GamePadButton>
    {
        { "a", GamePadButton.A }, { "b", GamePadButton.B }, { "x", GamePadButton.X }, { "y", GamePadButton.Y },
        { "plus", GamePadButton.Plus }, { "minus", GamePadButton.Minus }, { "up", GamePadButton.Up }, { "down", GamePadButton.Down },
        { "left", GamePadButton.Left }, { "right", GamePadButton.Right }, { "l", GamePadButton.L }, { "r", GamePadButton.R },
        { "zl", GamePadButton.ZL }, { "zr", GamePadButton.ZR }
    };

    static readonly Dictionary<string, RemoteButton> remoteButtons = new Dictionary<string, RemoteButton>
    {
        { "a", RemoteButton.A }, { "b", RemoteButton.B }, { "1", RemoteButton.One }, { "2", RemoteButton.Two },
        { "plus", RemoteButton.Plus }, { "minus", RemoteButton.Minus }, { "up", RemoteButton.Up }, { "down", RemoteButton.Down },
        { "left", RemoteButton.Left }, { "right", RemoteButton.Right }
    };

    // One typed line; false when it means nothing.
    public static bool Command(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        GamePadButton button;
        RemoteButton remoteButton;
        int n;
        if (buttons.TryGetValue(w[0], out button))
        {
            held = button;
            Frames(1);
            held = 0;
            Frames(1);
        }
        else if (w[0] == "wait" && w.Length == 2 && int.TryParse(w[1], out n)) Frames(n);
        else if ((w[0] == "lstick" || w[0] == "rstick") && w.Length == 3)
        {
            var v = new Vector2(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture));
            if (w[0] == "lstick") lStick = v; else rStick = v;
        }
        else if (w[0] == "remote" && w.Length == 3 && int.TryParse(w[1], out n) && n >= 1 && n <= 4)
        {
            if (w[2] == "on") Remote.Access(n - 1).Connect(RemoteDevType.BASIC);
            else Remote.Access(n - 1).Disconnect();
        }
        else if (w[0].Length == 2 && w[0][0] == 'r' && int.TryParse(w[0].Substring(1), out n) && n >= 1 && n <= 4 && w.Length == 2 && remoteButtons.TryGetValue(w[1], out remoteButton))
        {
            remoteHeld[n - 1] = remoteButton;
            Frames(1);
            remoteHeld[n - 1] = 0;
            Frames(1);
        }
        else if (w[0] == "show") Console.WriteLine(Show());
        else if (w[0] == "quit") Application.Quit();
        else return false;
        return true;
    }

    // What the player would see: the scene, the prompt shown, the pictures and the texts on screen.
    public static string Show()
    {
        var images = new List<string>();
        foreach (var t in EngineHost.All<GUITexture>()) if (t.enabled && t.color.a > 0) images.Add(t.name);
        var texts = new List<string>();
        foreach (var t in EngineHost.All<GUIText>()) if (t.enabled && t.color.a > 0) texts.Add(t.text);
        foreach (var t in EngineHost.All<TextMesh>()) texts.Add(t.text);
        foreach (var t in EngineHost.All<UnityEngine.UI.Text>()) texts.Add(t.text);
        texts.AddRange(GUI.drawn);
        texts.RemoveAll(string.IsNullOrWhiteSpace);
        var music = GameManagerScript.gameMusic.GetComponent<AudioSource>();
        return "scene: " + Application.loadedLevelName + "\nprompt: " + GameManagerScript.GetMessagePromptType()
            + "\ntime: " + (Time.timeScale == 0 ? "paused" : "running") + "\nmusic: " + (music.clip == null ? "none" : music.clip.name) + " at " + music.volume.ToString("0.00")
            + "\nimages: " + string.Join(" | ", images) + "\ntexts: " + string.Join(" | ", texts.ConvertAll(t => t.Replace("\n", " ")));
    }
}
