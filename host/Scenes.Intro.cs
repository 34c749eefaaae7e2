/*
 * Builds the objects of the intro scene and the ones meant to outlast it: a GameManager tree
 * holding the music player, the message prompts and the options menu, plus an EventSystem with its
 * input module. Scenes.Register runs Persistent and then Intro for "introscene", so the persistent
 * objects are created before the title objects. Every object comes from Obj or Obj<T>, which place
 * a new object at a local position under a parent, or at the root when the parent is null.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Each name becomes an inactive MessagePrompt child of GameManager, created in this order.
    /// </summary>
    static readonly string[] prompts =
    {
        "ControllerRecoveryMessage", "UserRecoveryMessage", "ProgressNotSavedMessage", "SignInMessage", "LoadingMessage",
        "DataInitFailedMessage", "DataLoadFailedMessage", "DataSaveFailedMessage", "GameInterruptedMessage", "ControllerNotSupportedMessage"
    };

    // The objects that stay from the first scene on (SCENES.md §1): the GameManager tree and the EventSystem.
    static void Persistent()
    {
        var manager = Obj<GameManagerScript>("GameManager");
        var music = Obj<GameMusicScript>("GameMusic", manager.transform);
        music.gameObject.AddComponent<AudioSource>();
        // Clip indices follow this list, so index 0 is "menu" and index 5 is "mountains". A name
        // that Resources cannot find leaves null at its index.
        music.musicFiles = Array.ConvertAll(new[] { "menu", "city", "village", "forest", "swamp", "mountains" }, n => (AudioClip)Resources.Load("music/" + n, typeof(AudioClip)));
        foreach (var name in prompts)
        {
            var prompt = Obj<MessagePrompt>(name, manager.transform);
            // Only this prompt gets a GUIText.
            if (name == "GameInterruptedMessage") prompt.gameObject.AddComponent<GUIText>();
            // The prompt is deactivated only after its components are added, so it starts hidden.
            prompt.gameObject.SetActive(false);
        }
        // The Canvas sits under GameManager, so the options menu belongs to the same tree as the
        // manager.
        manager.OptionsMenuGO = OptionsMenu(Obj("Canvas", manager.transform).transform);

        var events = Obj<EventSystem>("EventSystem");
        // The input module goes on the EventSystem's own object.
        events.gameObject.AddComponent<MyStandaloneInputModule>();
    }

    // The options menu: a panel of buttons for each sub-menu, wired as the scene would wire them.
    static OptionsUIScript OptionsMenu(Transform canvas)
    {
        var o = Obj<OptionsUIScript>("OptionsMenu", canvas);
        o.bgimage = Obj<Image>("Background", o.transform);
        Transform panel = null;
        float y = 0;
        // menu resets the row cursor y to 0 and makes the new panel current, so each later button
        // or slider lands in that panel. Because panel starts null, a button made before the first
        // menu call would go to the root.
        Func<string, Transform> menu = name => { y = 0; return panel = Obj(name, o.transform).transform; };
        Func<string, Action, Text> button = (label, click) =>
        {
            // y-- is a post-decrement, so the first item of a panel sits at y 0, the next at -1,
            // and so on.
            var b = Obj<Button>(label, panel, 0, y--);
            // The label's Text is returned so the caller can keep it and change the label later.
            b.onClick.AddListener(() => click());
            var text = b.gameObject.AddComponent<Text>();
            text.text = label;
            return text;
        };
        Func<string, float, Action, Slider> slider = (label, max, change) =>
        {
            var s = Obj<Slider>(label, panel, 0, y--);
            s.maxValue = max;
            // The slider's new value is dropped, and the handler is called with no argument.
            s.onValueChanged.AddListener(v => change());
            s.gameObject.AddComponent<Text>().text = label;
            return s;
        };

        o.optionsMenu = menu("Options").gameObject;
        button("game", () => o.switchToMenu("game"));
        button("video", () => o.switchToMenu("video"));
        button("controls", () => o.switchToMenu("controls"));
        button("credits", () => o.switchToMenu("credits"));
        // Some options keep the whole button object rather than its Text.
        o.helpOption = button("help", o.showHelp).gameObject;
        o.changeUserOption = button("change user", o.changeUser).gameObject;
        o.quitToMenuOption = button("quit to menu", o.quitToMenu).gameObject;
        o.exitText = button("exit", o.attemptExit);
        button("close", o.CloseMenu);

        o.gameMenu = menu("Game").gameObject;
        o.invertText = button("look normal", o.toggleYLook);
        // The sensitivity slider runs to 100, while the music and resolution sliders run to 1.
        o.senseiSlider = slider("sensitivity", 100, o.changeSensitivity);
        o.senseiText = o.senseiSlider.GetComponent<Text>();
        o.musicSlider = slider("music", 1, o.changeMusicSlider);
        o.musicText = o.musicSlider.GetComponent<Text>();
        o.sfxText = button("sfx on", o.toggleSFX);
        o.timerDisplayText = button("timer off", o.toggleTimerDisplay);
        o.readyPauseText = button("ready pause YES", o.toggleReadyPause);
        button("back", () => o.switchToMenu("options"));

        o.videoMenu = menu("Video").gameObject;
        o.windowedText = button("windowed", o.toggleWindowedMode);
        o.resolutionSlider = slider("resolution", 1, o.changeResolution);
        button("back", () => o.switchToMenu("options"));

        o.controlsMenu = menu("Controls").gameObject;
        button("back", () => o.switchToMenu("options"));
        o.creditsMenu = menu("Credits").gameObject;
        button("back", () => o.switchToMenu("options"));
        o.rebindMenu = menu("Rebind").gameObject;
        // The message is made with Obj and does not move y, so it shares y 0 with the back button
        // that follows.
        o.rebindMessageText = Obj<Text>("message", panel);
        button("back", () => o.switchToMenu("controls"));

        // The menu starts hidden, with every panel built.
        o.gameObject.SetActive(false);
        return o;
    }

    // introscene (SCENES.md §2.1): the title texts, the two logos, the Loading sign and the two fade planes.
    static void Intro()
    {
        // The prompt, "Press A", and its AButton texture are nested under BigText.
        var intro = Obj<IntroTitleScript>("Intro");
        var big = Obj<GUIText>("BigText", intro.transform);
        big.text = "Title";
        Obj<GUIText>("SmallText", big.transform).text = "a first-person shooting puzzle game";
        var prompt = Obj<GUIText>("PromptText", big.transform);
        prompt.text = "Press A";
        Obj<GUITexture>("AButton", prompt.transform);
        Obj<GUITexture>("CompanyNameImage").pixelInset = new Rect(0, 0, 512, 256);
        Obj<GUITexture>("PublisherNameImage").pixelInset = new Rect(0, 0, 512, 256);
        // An empty object with no components.
        Obj("Loading");
        Obj<Renderer>("blackness");
        Obj<Renderer>("purpleness");
    }

    // loadUserData (SCENES.md §2.2): its script initializes the player and loads the progress.
    static void LoadUserData()
    {
        Obj<LoadUserDataScript>("LoadUserData");
    }
}
