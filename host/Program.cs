/*
 * Runs the game without a screen, driven from standard input. Main reads the command-line options,
 * Boot loads the first scene, and each typed line goes to Command until the input ends or a quit
 * is requested. Button and stick values live in static fields, and Frames copies them into the
 * GamePad and all four Remote channels before each fixed 1/60 s engine step. Button words press
 * and release within two frames, while stick and pointer values persist until the next stick
 * command. Show prints a text summary of what is on screen.
 */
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
    static readonly ClassicButton[] classicHeld = new ClassicButton[4];
    static readonly Vector2[] remoteStick = new Vector2[4], remoteRStick = new Vector2[4], remotePoint = new Vector2[4];

    // game [save folder] [--debug] [--account N] [--quiet]
    public static int Main(string[] args)
    {
        var rest = new List<string>(args);
        // List.Remove takes out only the first occurrence and returns whether it found one, so
        // each flag is read and removed from the arguments in one call.
        Debug.isDebugBuild = rest.Remove("--debug");
        EngineHost.echoLog = !rest.Remove("--quiet");
        // For "saves --account 3" rest is [saves, --account, 3], so i is 1 and account is 3, and
        // RemoveRange(1, 2) leaves [saves] as the save folder.
        int i = rest.IndexOf("--account"), account = 0;
        if (i >= 0)
        {
            // A missing or non-integer value after --account ends the program with exit code 2
            // before anything boots.
            if (i + 1 >= rest.Count || !int.TryParse(rest[i + 1], out account))
            {
                Console.Error.WriteLine("usage: game [save folder] [--debug] [--account N] [--quiet]");
                return 2;
            }
            Save.accountNo = account;
            rest.RemoveRange(i, 2);
        }
        // With no folder argument left, saves go to a "save" folder beside the executable; a
        // relative folder is resolved against the current directory.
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
        // This one frame must come before RegisterLevels, because the level names come from
        // GameManagerScript.worldLevelHashtable, which the Scenes comment says
        // GameManagerScript.Start fills.
        Frames(1);
        Scenes.RegisterLevels();
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n && !EngineHost.quitRequested; i++)
        {
            // The held buttons are sent again on every frame, so a button stays down for as long
            // as the field holds it. SetFrame moves the last value into "previous", so a press
            // counts as triggered on its first frame only.
            GamePad.access.SetFrame(held, lStick, rStick);
            for (int r = 0; r < 4; r++) Remote.Access(r).SetFrame(remoteHeld[r], classicHeld[r], remoteStick[r], remoteRStick[r], remotePoint[r]);
            EngineHost.Frame(step);
        }
    }

    /// <summary>
    /// The keys are lowercase because Command lowercases each line before it looks words up.
    /// </summary>
    static readonly Dictionary<string, GamePadButton> buttons = new Dictionary<string, GamePadButton>
    {
        { "a", GamePadButton.A }, { "b", GamePadButton.B }, { "x", GamePadButton.X }, { "y", GamePadButton.Y },
        { "plus", GamePadButton.Plus }, { "minus", GamePadButton.Minus }, { "up", GamePadButton.Up }, { "down", GamePadButton.Down },
        { "left", GamePadButton.Left }, { "right", GamePadButton.Right }, { "l", GamePadButton.L }, { "r", GamePadButton.R },
        { "zl", GamePadButton.ZL }, { "zr", GamePadButton.ZR }
    };

    // A Wii Remote's buttons and the Classic or Pro Controller's ones of the same name.
    static readonly Dictionary<string, (RemoteButton, ClassicButton)> remoteButtons = new Dictionary<string, (RemoteButton, ClassicButton)>
    {
        { "a", (RemoteButton.A, ClassicButton.A) }, { "b", (RemoteButton.B, ClassicButton.B) }, { "1", (RemoteButton.One, 0) }, { "2", (RemoteButton.Two, 0) },
        { "plus", (RemoteButton.Plus, ClassicButton.Plus) }, { "minus", (RemoteButton.Minus, ClassicButton.Minus) }, { "up", (RemoteButton.Up, ClassicButton.Up) },
        { "down", (RemoteButton.Down, ClassicButton.Down) }, { "left", (RemoteButton.Left, ClassicButton.Left) }, { "right", (RemoteButton.Right, ClassicButton.Right) },
        { "x", (0, ClassicButton.X) }, { "y", (0, ClassicButton.Y) }, { "l", (0, ClassicButton.L) }, { "r", (0, ClassicButton.R) },
        { "zl", (0, ClassicButton.ZL) }, { "zr", (0, ClassicButton.ZR) }
    };

    static readonly Dictionary<string, RemoteDevType> devices = new Dictionary<string, RemoteDevType>
    {
        { "nunchuk", RemoteDevType.NUNCHUK }, { "classic", RemoteDevType.CLASSIC }, { "pro", RemoteDevType.WIIU_PRO }
    };

    // One typed line; false when it means nothing.
    public static bool Command(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // A blank line counts as understood and runs no frame.
        if (w.Length == 0) return true;
        int n;
        Vector2 v;
        // rN: Wii Remote N's channel.
        int r = w[0].Length == 2 && w[0][0] == 'r' && int.TryParse(w[0].Substring(1), out n) && n >= 1 && n <= 4 ? n - 1 : -1;
        // The branches are tried in order. "r1 a" fails this one because "r1" is not a GamePad
        // word, so it falls through to the remote branches; a lone "r" is the GamePad's R button.
        if (Array.TrueForAll(w, buttons.ContainsKey))
        {
            // All the named buttons are held together for one frame and released on the next, so
            // "a b" presses A and B at once and takes two frames.
            foreach (var word in w) held |= buttons[word];
            Frames(1);
            held = 0;
            Frames(1);
        }
        else if (w[0] == "wait" && w.Length == 2 && int.TryParse(w[1], out n)) Frames(n);
        else if ((w[0] == "lstick" || w[0] == "rstick") && w.Length == 3 && Stick(w[1], w[2], out v))
        {
            // The stick keeps this value on every later frame until another stick command changes
            // it.
            if (w[0] == "lstick") lStick = v; else rStick = v;
        }
        else if (w[0] == "remote" && (w.Length == 3 || w.Length == 4 && devices.ContainsKey(w[3])) && int.TryParse(w[1], out n) && n >= 1 && n <= 4)
        {
            // Any third word other than "on" disconnects. "on" with no device name connects a
            // basic Remote, and an unknown device name fails the length test above.
            if (w[2] == "on") Remote.Access(n - 1).Connect(w.Length == 4 ? devices[w[3]] : RemoteDevType.BASIC);
            else Remote.Access(n - 1).Disconnect();
        }
        else if (r >= 0 && w.Length == 4 && (w[1] == "stick" || w[1] == "rstick" || w[1] == "point") && Stick(w[2], w[3], out v))
        {
            // These values persist like the GamePad sticks, and "stick" feeds both the Nunchuk
            // stick and the Classic left stick.
            if (w[1] == "stick") remoteStick[r] = v; else if (w[1] == "rstick") remoteRStick[r] = v; else remotePoint[r] = v;
        }
        else if (r >= 0 && w.Length >= 2 && Array.TrueForAll(w[1..], remoteButtons.ContainsKey))
        {
            foreach (var word in w[1..])
            {
                remoteHeld[r] |= remoteButtons[word].Item1;
                classicHeld[r] |= remoteButtons[word].Item2;
            }
            // This is the same press-then-release pair on this channel only. A word that maps to 0
            // for a device sets nothing there, so "r1 x" presses only the Classic X.
            Frames(1);
            remoteHeld[r] = 0;
            classicHeld[r] = 0;
            Frames(1);
        }
        else if (w[0] == "show") Console.WriteLine(Show());
        else if (w[0] == "quit") Application.Quit();
        else return false;
        return true;
    }

    // A stick's X and Y; false when either is no number.
    static bool Stick(string x, string y, out Vector2 v)
    {
        // Both parts start at 0, so v is always assigned. If x parses and y does not, v keeps x,
        // but the false result tells the caller to ignore it.
        float vx = 0, vy = 0;
        // With the invariant culture, "0.5" means one half under any locale, and AllowThousands
        // reads "1,000" as 1000.
        var number = System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands;
        bool numbers = float.TryParse(x, number, System.Globalization.CultureInfo.InvariantCulture, out vx)
            && float.TryParse(y, number, System.Globalization.CultureInfo.InvariantCulture, out vy);
        v = new Vector2(vx, vy);
        return numbers;
    }

    // What the player would see: the scene, the prompt shown, the pictures and the texts on screen.
    public static string Show()
    {
        var images = new List<string>();
        // GUITextures and GUITexts count only when they are enabled and not fully transparent.
        // TextMesh and UI Text are listed in any state, and blank strings are dropped afterwards.
        foreach (var t in EngineHost.All<GUITexture>()) if (t.enabled && t.color.a > 0) images.Add(t.name);
        var texts = new List<string>();
        foreach (var t in EngineHost.All<GUIText>()) if (t.enabled && t.color.a > 0) texts.Add(t.text);
        foreach (var t in EngineHost.All<TextMesh>()) texts.Add(t.text);
        foreach (var t in EngineHost.All<UnityEngine.UI.Text>()) texts.Add(t.text);
        texts.AddRange(GUI.drawn);
        texts.RemoveAll(string.IsNullOrWhiteSpace);
        var music = GameManagerScript.gameMusic.GetComponent<AudioSource>();
        // Newlines inside texts become spaces, so each field stays on its own output line.
        return "scene: " + Application.loadedLevelName + "\nprompt: " + GameManagerScript.GetMessagePromptType()
            + "\ntime: " + (Time.timeScale == 0 ? "paused" : "running") + "\nmusic: " + (music.clip == null ? "none" : music.clip.name) + " at " + music.volume.ToString("0.00")
            + "\nimages: " + string.Join(" | ", images) + "\ntexts: " + string.Join(" | ", texts.ConvertAll(t => t.Replace("\n", " ")));
    }
}
