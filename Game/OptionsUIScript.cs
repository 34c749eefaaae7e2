/*
 * Drives the options screens: it shows one sub-menu at a time, fills labels from the current
 * settings, and writes changes back through GameManagerScript, UserProgressData and Screen.
 * switchToMenu hides every panel, enables the requested one and selects its first Button child so
 * gamepad navigation has a focus. activate loads slider positions and the resolution index, then
 * calls refresh, which rebuilds the labels. Setters call refresh afterwards so the labels follow
 * each change. Update pulses the selected control, opens or closes on the back key, and closes on
 * a queued CloseMenu or while a prompt is shown.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

using zaldeLix;


[System.Serializable]
public class OptionsUIScript : MonoBehaviour
{
    public Text windowedText;
    public Text resolutionText;
    public Text vsyncText;
    public Text aaText;
    public Text cuntconfigText;
    public Text framelimitText;
    public Text senseiText;
    public Text invertText;
    public Text musicText;
    public Text sfxText;
    public Text exitText;
    public Text timerDisplayText;
    public Text readyPauseText;
    public Slider senseiSlider;
    public Slider musicSlider;
    public Slider resolutionSlider;
    public Button rebindKeysButton;
    public Button resetKeysButton;
    /// <summary>
    /// Index into Screen.resolutions of the entry equal to the current resolution, or 0 when none
    /// matches.
    /// </summary>
    int selectedRes;

    public Image bgimage;



    public GameObject optionsMenu, gameMenu, controlsMenu, videoMenu, creditsMenu, rebindMenu;
    public GameObject helpOption;
    public GameObject changeUserOption;
    public GameObject quitToMenuOption;

    bool wantsToClose;
    public Text rebindMessageText;
    public Dictionary<string, UnityEngine.UI.Text> rebindKeysText;

    public virtual void switchToMenu(string name)
    {
        // Help shows only for a non-guest player on Xbox One; change user shows only on platforms
        // with multi-user support other than PS4; quit-to-menu shows only outside the "mainmenu"
        // scene.
        helpOption.SetActive(GameManagerScript.player != null && !GameManagerScript.player.isGuest && Platforms.target == Platforms.XboxOne);
        changeUserOption.SetActive(Platforms.target.features.userSupport == Platforms.PlatformFeatures.UserSupport.MULTI && Platforms.target != Platforms.PS4);
        quitToMenuOption.SetActive(Application.loadedLevelName != "mainmenu");
        // Clearing the selection first keeps a control in a soon-hidden panel from staying
        // selected.
        EventSystem.current.SetSelectedGameObject(null);
        optionsMenu.SetActive(false);
		gameMenu.SetActive (false);
        controlsMenu.SetActive(false);
        videoMenu.SetActive(false);
        creditsMenu.SetActive(false);
        rebindMenu.SetActive(false);

        // Unknown names, including the empty string passed by activate, fall back to the options
        // panel.
        GameObject toEnable = optionsMenu;
        switch (name)
        {
            case "main":
                // "main" deactivates this object itself, but toEnable keeps its options default,
                // so that panel is still set active below.
                this.gameObject.SetActive(false);
                break;
            case "video":
                toEnable = videoMenu;
                break;
            case "controls":
                toEnable = controlsMenu;
                break;
            case "credits":
                toEnable = creditsMenu;
                break;
            case "game":
                toEnable = gameMenu;
                break;
            case "options":
                toEnable = optionsMenu;
                break;
            case "rebind":
                toEnable = rebindMenu;
                this.rebindMessageText.text = "select key\nto rebind";
                break;
			
                    
        }
        // Only direct children are searched for a Button; a button nested deeper is never
        // selected.
        toEnable.SetActive(true);

        //find first button in hierarchy of menu to select
        //very important for gamepad control support for menus!
        foreach (Transform t in toEnable.transform)
        {
            if (t.GetComponent("Button") != null)
            {
                EventSystem.current.SetSelectedGameObject(t.gameObject);
                break;
            }
        }
    }
    
    public virtual void attemptExit()
    {
        // The first call puts up the confirmation text; a call while that text is showing quits.
        if (exitText.text == "really exit?") 
        {
            Debug.Log("LP Exit 0");
            Application.Quit();
        }
        else
        {
            refresh();
            exitText.text = "really exit?";
        }
    }

    public virtual void activate()
    {
        switchToMenu(string.Empty);

        // Picks one of three background tints from whole seconds of Time.time modulo 3; for
        // example 7.4 seconds gives floor 7, remainder 1, and the first tint.
        float a = (Mathf.Floor(Time.time) % 3);
        if (a == 1)
            bgimage.color = new Color(254.0f / 255.0f, 131.0f / 255.0f, 147.0f / 255.0f, 245.0f / 255.0f);
        else if (a == 2)
            bgimage.color = new Color(52.0f / 255.0f, 156.0f / 255.0f, 192.0f / 255.0f, 245.0f / 255.0f);
        else
            bgimage.color = new Color(194.0f / 255.0f, 77.0f / 255.0f, 88.0f / 255.0f, 245.0f / 255.0f);

        // The slider stores sensitivity divided by 5, and changeSensitivity multiplies by 5 again,
        // so a sensitivity of 10 shows as 2.
        this.senseiSlider.value = GameManagerScript.getMouseSensitivity() / 5;
        this.musicSlider.value = GameManagerScript.gameMusic.getSlider();

        // The label names the mode the button switches to, not the current mode.
        if (!Screen.fullScreen)
            this.windowedText.text = "fullscreen";
        else
            this.windowedText.text = "windowed";

        this.selectedRes = 0;
        this.resolutionSlider.minValue = 0;
        this.resolutionSlider.maxValue = Screen.resolutions.Length - 1;
        for (int i = 0; i < Screen.resolutions.Length; i++)
            if (Screen.resolutions[i].Equals(Screen.currentResolution))
            {
                this.resolutionSlider.value = i;
                this.selectedRes = i;
                break;
            }
    


        this.refresh();


    }

    public virtual void resetKeysToDefault()
    {
        this.refresh();
    }
    public virtual void refresh()
    {
		if (!UserProgressData.GetTimerDisplay())
			timerDisplayText.text = "timer off";
		else
			timerDisplayText.text = "timer on";
        
		
        
		
				
		// F0 rounds to a whole number, so 7.6 displays as "sensitivity 8".
		senseiText.text = "sensitivity " + GameManagerScript.getMouseSensitivity().ToString("F0");
		
		senseiSlider.value = GameManagerScript.getMouseSensitivity() / 5.0f;
		
		// A negative mouse potential means inverted look.
		if (GameManagerScript.getMousePotential() < 0)
			invertText.text = "look inverted";
		else
			invertText.text = "look normal";
		
		if (PlayerPrefs.GetInt("music", 1) > 0)
			musicText.text = "music on";
		else
			musicText.text = "music off";
		
		// Replaces the on/off label set just above with the music slider shown as a percentage, so
		// 0.5 becomes "music 50".
		musicText.text = "music " + (GameManagerScript.gameMusic.getSlider() * 100).ToString("F0");
		
		
		
		if (!GameManagerScript.classAudio.mute)
			sfxText.text = "sfx on";
		else
			sfxText.text = "sfx off";


        if (UserProgressData.GetReadyPause())
            readyPauseText.text = "ready pause YES";
        else
            readyPauseText.text = "ready pause NO";
    }

    // Use this for initialization
    public virtual void Start () {

    }

    public virtual void beginRebind(string key)
    {
        
    }

    public virtual void Open()
    {
        MyStandaloneInputModule.optionsMenuEnabled = true;
        this.gameObject.SetActive(true);
        switchToMenu("options");

    }


    public virtual void Close()
    {
        MyStandaloneInputModule.optionsMenuEnabled = false;
        this.gameObject.SetActive(false);
    }
    public virtual void CloseMenu()
    {
        this.wantsToClose = true;
    }
    // Update is called once per frame
    public virtual void Update () {
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // Pulses the selected control's scale between 0.9 and 1.1, one cycle about every 1.26
            // seconds.
            EventSystem.current.currentSelectedGameObject.transform.localScale = Vector3.one * (1 + Mathf.Sin(Time.time * 5) / 10);
            EventSystem.current.SetSelectedGameObject(EventSystem.current.currentSelectedGameObject);//addressing a unity bug causing selected items to reset
        }

        if (MyStandaloneInputModule.GetMenuBackKeyDown())
        {
            // When the options panel is not showing, including while another sub-panel is open,
            // the back key opens onto the options panel; otherwise it closes the menu.
            if (!this.optionsMenu.activeSelf)
                this.Open();
            else
                this.Close();
        }

        // CloseMenu only raises this flag, so the close happens here in Update; the flag is
        // cleared at the end of every frame.
        if (this.wantsToClose)
            this.Close();

        if (GameManagerScript.GetIsPromptShown())
            this.Close();

        this.wantsToClose = false;
    }




    public virtual void toggleReadyPause()
    {
        UserProgressData.SetReadyPause(!UserProgressData.GetReadyPause());
        UserProgressData.SaveProgress();
        this.refresh();
    }
    public virtual void toggleMute()
    {
        // Above 0.1 the music is muted by moving the slider to 0; at or below 0.1 it is restored
        // to 0.5.
        if (GameManagerScript.gameMusic.getSlider() > 0.1f)
            this.musicSlider.value = 0;
        else
        {

            this.musicSlider.value = 0.5f;
        }
        this.refresh();
    }

    public virtual void toggleWindowedMode()
    {

        // Sets the label to the mode the next toggle would select, matching the convention used in
        // activate.
        if (Screen.fullScreen == true)
            this.windowedText.text = "fullscreen"; 
        else
            this.windowedText.text = "windowed";
        Screen.fullScreen = !Screen.fullScreen;
        this.refresh();
    }

    public virtual void toggleX360Controller()
    {
        return;
    }

    public virtual void toggleVSYNC()
    {
        return;
    }

    public virtual void toggleTimerDisplay()
    {
		
		UserProgressData.SetTimerDisplay(!UserProgressData.GetTimerDisplay());
        UserProgressData.SaveProgress();
        refresh();
		return;
    }
    public virtual void toggleFrameLimiter(int dir)
    {
        return;
    }
    
    public virtual void toggleYLook()
    {
        GameManagerScript.invertMousePotential();
        this.refresh();
    }
	
	/// <summary>
	/// The slider value goes straight to the music volume, and refresh then shows it as a
	/// percentage.
	/// </summary>
	public virtual void changeMusicSlider()
	{
		GameManagerScript.gameMusic.setSlider(this.musicSlider.value);		
		this.refresh();
	}


	public virtual void toggleSFX()
	{
		GameManagerScript.toggleSFX();
		this.refresh();
	}

	public virtual void changeSensitivity()
	{
        GameManagerScript.setMouseSensitivity(this.senseiSlider.value * 5);
		this.refresh();
	}
    public virtual void changeResolution()
    {
        return;
    }
    public virtual void toggleAA()
    {
        return;
    }
    public virtual void showHelp()
    {
    }
    
    /// <summary>
    /// Always plays the back sound. It returns true only when the options panel itself is showing;
    /// otherwise it steps back from rebind to controls, or from any other panel to options, and
    /// returns false.
    /// </summary>
    public virtual bool backButtonPressed()
    {
        GameManagerScript.playMenuItemBackSound();
        if (this.optionsMenu.activeSelf)
        {
            return true;
        }
        else
        {
            if (this.rebindMenu.activeSelf)
                switchToMenu("controls");
            else
                switchToMenu("options");

            return false;
        }
    }
    public virtual void setRes()
    {
    }
    public virtual void changeUser()
    {
        GameManagerScript.changeUser();
    }
    public virtual void quitToMenu()
    {
        // The close is queued for the next Update before leaving for the main menu.
        this.CloseMenu();
        LevelManagerScript.toMainMenu(false);
    }
}
