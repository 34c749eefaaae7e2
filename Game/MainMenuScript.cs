/*
 * Runs the level-select screen. Start builds a dictionary of MenuScript rows keyed by world name,
 * unlocks items from saved progress, and opens either the world row or the current world's level
 * row. Update turns keys and stick input into cursor moves, select and back actions. It loads the
 * chosen level or intro scene, and delays leaderboard requests after each move. Every move goes
 * through switchToMenu, _switchToMenu and cursorMoveBy, which keep GameManagerScript.currentWorld,
 * inWorldMenu, selectionID and cursorTarget in step. The camera and floating panels ease toward
 * cursorTarget every frame.
 */
using static zaldeLix.Players;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class MainMenuScript : MonoBehaviour
{
    /// <summary>
    /// World position of the highlighted item. cursor and modeTextCursor ease toward it in Update,
    /// and the unlock particles are placed on it.
    /// </summary>
    private Vector3 cursorTarget = new Vector3();
    private Vector3 cursor = new Vector3();
    private Vector3 modeTextCursor = new Vector3();

    /// <summary>
    /// Offset added to the camera's look point from the look axes. It is multiplied by 0.98 each
    /// frame, so it drifts back to zero when input stops.
    /// </summary>
    private Vector3 mousePush = new Vector3();

    private float cameraPull = 0f;
	public float cameraSpeed = 5;

	/// <summary>
	/// Seconds the stick has been held past 0.5. After each synthetic click it is set to -0.2, so
	/// the first click fires at once and a held stick repeats about every 0.2 seconds.
	/// </summary>
	public float joyClickTimer = 0;
	public bool  joyClickLeft = false;
	public bool  joyClickRight = false;
    public bool joyClickUp = false;
    public bool joyClickDown = false;

	// Attributes
	public Color[] menuColors;

	/// <summary>
	/// True while the world row is shown and false inside a level row; it decides what cursor
	/// moves, select, back and the floating panels do.
	/// </summary>
	private bool inWorldMenu = true;

	/// <summary>
	/// Seconds a secret key has been held. It is set to -1 after firing, so a key still held needs
	/// four more seconds to fire again, and it is reset to 0 once no such key is held.
	/// </summary>
	private float cheatCoding = 0;

    /// <summary>
    /// Name of the highlighted world in the world row, or of the highlighted level in a level row,
    /// kept current by updateSelectionID.
    /// </summary>
    private string selectionID;

    /// <summary>
    /// Leaderboard countdown. Each move in a level row sets it to 4; the request is made when it
    /// passes 2 and the result is shown when it reaches 0, so fast scrolling sends no requests.
    /// </summary>
    private float lbTimer = 5;
    /// <summary>
    /// True until the rank for the current selection has been shown. It is also passed to
    /// setMainMenuLB, and the 'c' key is honoured only once it is false.
    /// </summary>
    private bool freshLB = true;
    public Transform menuLB;
    public TextMesh leaderboardText;
    public TextMesh leaderboardData;
    public TextMesh leaderboardName;
    /// <summary>
    /// Keys are "world" for the world row plus the five world names, each mapped to that row's
    /// MenuScript.
    /// </summary>
    public Dictionary<string, MenuScript> menusHashtable;
    public ParticleEmitter unlockedParticles;

    public GameObject ModeMonitor;
    public TextMesh LevelText;

    public OptionsUIScript OptionsMenu;

    public ScorecardScript Scorecard;

	public ScorecardScript wcsScorecard;

    public ScreenUIScript ScreenUI;

    public TextMesh ProgressIndicator;

    /// <summary>
    /// Fetched in Awake so the shared options menu is set before Start activates it.
    /// </summary>
    public virtual void Awake()
    {
        OptionsMenu = GameManagerScript.OptionsMenu;
    }

	// Use this for initialization
	public virtual void Start ()
	{
        // Coming back to the menu ends any session still marked as active gameplay and sets the
        // presence to the menu.
        if (GameManagerScript.player != null)
        {
            if (GameManagerScript.player.isInActiveGameplay)
                GameManagerScript.player.EndSession();

            GameManagerScript.player.SetPresenceString("Menu");
        }

		// Camera
		Cursor.visible = false;
		// Random.Range with int bounds excludes the upper bound, so the index falls within
		// menuColors.
		this.transform.GetComponent<Camera>().backgroundColor = menuColors[(int)Mathf.Floor(Random.Range(0, menuColors.Length))];

		// Menu Hash
		menusHashtable = new Dictionary<string, MenuScript>();
        // Each key is bound to a scene object found by name (WorldMenu, World1 to World5). These
        // objects must be active when Start runs, or Find returns null.
        menusHashtable.Add("world", GameObject.Find("WorldMenu").GetComponent("MenuScript") as MenuScript); //world
		menusHashtable.Add("city", GameObject.Find("World1").GetComponent("MenuScript") as MenuScript); //world1
		menusHashtable.Add("village", GameObject.Find("World2").GetComponent("MenuScript") as MenuScript); //world2
		menusHashtable.Add("forest", GameObject.Find("World3").GetComponent("MenuScript") as MenuScript); //world3
		menusHashtable.Add("swamp", GameObject.Find("World4").GetComponent("MenuScript") as MenuScript); //world4
		menusHashtable.Add("mountains", GameObject.Find ("World5").GetComponent("MenuScript") as MenuScript); //world5

        // The world row starts with only the first world selectable; the progress checks below can
        // widen it.
        menusHashtable["world"].setActiveLength(1);

        // Completion and achievements are refreshed first so the counts read below are current.
        GameManagerScript.checkWorldCompletion();
        GameManagerScript.checkAndAwardAchievements();
        // Developer mode opens the whole world row; setActiveLength clamps 100 to the number of
        // items.
        if (GameManagerScript.developermode)
        {
            menusHashtable["world"].setActiveLength(100);
        }
        else
        {
            ProgressIndicator.text = "";
            // While the city is not complete (status 0), its row offers one level more than has
            // been completed: for example, 3 completed shows 4.
            if (GameManagerScript.getWorldCompletionStatus("city") == 0)
            {
                menusHashtable["city"].setActiveLength(GameManagerScript.getWorldCompletionCount("city") + 1);
            }
            // After more than cityUnlocksAt city completions, the whole city row opens and worlds
            // 1 to 4 are checked in order. Each world whose predecessor has progressed widens the
            // world row to i+1. At the first one that has not, ProgressIndicator is placed over
            // that item with the unlock hint, and setting i to 100 ends the loop. Example: city
            // and village progressed but forest not gives i=1 → 2 items, i=2 → 3 items, i=3 →
            // indicator on item 3.
            if (GameManagerScript.getWorldCompletionCount("city") > GameManagerScript.cityUnlocksAt)
            {
                menusHashtable["city"].setActiveLength(100);
                for (int i = 1; i < 5; i++)
                {
                    if (GameManagerScript.getWorldProgressed(GameManagerScript.getWorldFromWorldIndex(i-1)))
                        menusHashtable["world"].setActiveLength(i + 1);
                    else
                    {
                        ProgressIndicator.text = GameManagerScript.getWorldUnlockString(GameManagerScript.getWorldFromWorldIndex(i-1));
                        ProgressIndicator.transform.position = menusHashtable["world"].getItemPosition(i);
                        i = 100;
                    }
                }
            }
        }

        GameManagerScript.gameMusic.panVolume(0.9f, 1);

        // The options menu is prepared on its options page and then hidden, so the menu key can
        // show it later.
        OptionsMenu.activate();
        OptionsMenu.switchToMenu("options");
        OptionsMenu.gameObject.SetActive(false);

		// After a world is finished (celebrateWorld set) or when a return to the world row was
		// requested, the world row opens on that world. Otherwise the current world's row reopens
		// on the last level. toWorldMenu is cleared so the request applies only once.
		if (GameManagerScript.celebrateWorld != "" || GameManagerScript.toWorldMenu == true)
		{
            GameManagerScript.toWorldMenu = false;

            if (GameManagerScript.celebrateWorld != "")
                switchToMenu("world", GameManagerScript.getWorldIndexFromWorld(GameManagerScript.celebrateWorld));
            else
                switchToMenu("world", GameManagerScript.getWorldIndexFromWorld(GameManagerScript.currentWorld));
        }
		else
		{
			switchToMenu(GameManagerScript.currentWorld, GameManagerScript.currentLevelName);
		}

		// Without Steam, the leaderboard texts are hidden for the whole visit.
		if (!GameManagerScript.IsSteamEnabled())
		{
            leaderboardText.gameObject.SetActive(false);
            menuLB.gameObject.SetActive(false);
		}

        GameManagerScript.storeStats();

		// cursorTarget has already been set by the switchToMenu call above, so the particles burst
		// on the world just completed.
		if (GameManagerScript.celebrateWorld != "")
		{
			unlockedParticles.gameObject.transform.position = cursorTarget;
            unlockedParticles.Emit();

			// The music is dropped low and raised again with panVolume while the end jingle plays.
			GameManagerScript.gameMusic.setVolume(0.1f);
            GameManagerScript.gameMusic.panVolume(0.9f, 4f);

			GameManagerScript.playEndJingle();
		}
		else
		{
			GameManagerScript.playEnterMainMenuSound();
		}

        // A one-shot request to open the world row with the options menu already showing; the flag
        // is cleared so it fires once.
        if (GameManagerScript.autoShowMenu)
        {
            GameManagerScript.autoShowMenu = false;
            switchToMenu("world", GameManagerScript.getWorldIndexFromWorld(GameManagerScript.currentWorld));
            GameManagerScript.OptionsMenu.Open();
        }
	}

    /// <summary>
    /// Only records and saves the world; it changes neither the highlight nor cursorTarget.
    /// </summary>
    public virtual void loadWorld(string world)
    {
        GameManagerScript.currentWorld = world;
        PlayerPrefs.SetString("currentWorld", GameManagerScript.currentWorld);
    }

    /// <summary>
    /// In the world row, the highlight index is turned into a world name. In a level row, it is
    /// turned into the level name at that index within currentWorld.
    /// </summary>
    public virtual void updateSelectionID()
    {
        if (GameManagerScript.currentWorld == "world")
        {
            selectionID = GameManagerScript.getWorldFromWorldIndex(menusHashtable["world"].getHighlight());
        }
        else
        {
            selectionID = GameManagerScript.getLevelNameAtIndex(GameManagerScript.currentWorld, menusHashtable[GameManagerScript.currentWorld].getHighlight());
        }
    }

    /// <summary>
    /// Callers set the highlight and cursorTarget first; this saves the world, prepares the row's
    /// panels, and ends with cursorMoveBy(0). That call refreshes the selection, texts, scorecard
    /// and leaderboard countdown without moving or playing a sound.
    /// </summary>
    public virtual void _switchToMenu(string w)
    {
        GameManagerScript.currentWorld = w;
        PlayerPrefs.SetString("currentWorld", GameManagerScript.currentWorld);
        if (w != "world")
        {
            inWorldMenu = false;

            Scorecard.loadForLevel(GameManagerScript.getLevelNameAtIndex(GameManagerScript.currentWorld, menusHashtable[GameManagerScript.currentWorld].getHighlight()));

            setLevelText();
            // Six star slots. Slot i shows its dark outline when the world has at least i secrets,
            // and its lit star only if that secret is unlocked. For example, with 4 secrets, stars
            // 5 and 6 are hidden entirely.
            for (int i = 1; i <= 6; i++)
            {
                if (menusHashtable[GameManagerScript.currentWorld].secrets.Length > i - 1)
                {
                    GameObject.Find("star" + i + "Dark").transform.GetComponent<Renderer>().enabled = true;
                    if (GameManagerScript.getSecretUnlocked(menusHashtable[GameManagerScript.currentWorld].secrets[i - 1]))
                        GameObject.Find("star" + i).transform.GetComponent<Renderer>().enabled = true;
                    else
                        GameObject.Find("star" + i).transform.GetComponent<Renderer>().enabled = false;
                }
                else
                {
                    GameObject.Find("star" + i + "Dark").transform.GetComponent<Renderer>().enabled = false;
                    GameObject.Find("star" + i).transform.GetComponent<Renderer>().enabled = false;
                }
            }
        }
        else
        {
			wcsScorecard.loadForDataAndTime( GameManagerScript.getWorldCompletionStatus(GameManagerScript.getWorldFromWorldIndex(menusHashtable["world"].getHighlight())),0,0 );
            inWorldMenu = true;
        }

        updateSelectionID();

        cursorMoveBy(0);
    }

    /// <summary>
    /// Keeps whatever item the row already had highlighted.
    /// </summary>
    public virtual void switchToMenu(string w)
    {
        cursorTarget = menusHashtable[w].getSelectedItemPosition();
        _switchToMenu(w);
    }

    /// <summary>
    /// setHighlight ignores k outside the active range, so the row then keeps its earlier
    /// highlight.
    /// </summary>
    public virtual void switchToMenu(string w, int k)
    {
        menusHashtable[w].setHighlight(k);
        cursorTarget = menusHashtable[w].getSelectedItemPosition();
        _switchToMenu(w);
    }

    /// <summary>
    /// The level name is turned into its index in the world before highlighting.
    /// </summary>
    public virtual void switchToMenu(string w, string l)
    {
        menusHashtable[w].setHighlight(GameManagerScript.getLevelIndexInWorld(w, l));
        cursorTarget = menusHashtable[w].getSelectedItemPosition();
        _switchToMenu(w);
    }

    public virtual void setLevelText()
    {
		// One-based label: the second world with the third item highlighted reads "2-3".
		LevelText.text = "" + (GameManagerScript.getWorldIndexFromWorld(GameManagerScript.currentWorld)+1) + "-" + (menusHashtable[GameManagerScript.currentWorld].getHighlight() + 1);
    }

    /// <summary>
    /// MenuScript returns false when the move hit an end of the row, so the sound plays only for a
    /// real, non-zero move; everything after runs even for dx 0.
    /// </summary>
    public virtual void cursorMoveBy(int dx)
    {
        if (menusHashtable[GameManagerScript.currentWorld].cursorMoveBy(dx) == true && dx != 0)
        {
            GameManagerScript.playMenuItemSound();
        }

        cursorTarget = menusHashtable[GameManagerScript.currentWorld].getSelectedItemPosition();

        updateSelectionID();
        
        if (inWorldMenu)
        {
            // The world row's button hints are only set while the options menu is closed.
            if (!OptionsMenu.gameObject.activeSelf)
                ScreenUI.SetTexts("Options", "Move", "Goto World");

            wcsScorecard.loadForDataAndTime( GameManagerScript.getWorldCompletionStatus(selectionID) ,0,0);
        }
        else
        {
            // Restarts the leaderboard countdown and clears the old texts, so a request goes out
            // only after the cursor rests for two seconds.
            lbTimer = 4;
            freshLB = true;

            leaderboardText.text = "-";
            leaderboardData.text = "-";

            // A few levels get their own wording for the confirm action; every other level shows
            // "Play".
            switch (selectionID)
            {
                case "balcony":
                    ScreenUI.SetTexts("Back", "Move", "Goto Balcony");
                    break;
                case "smallgallery":
                    ScreenUI.SetTexts("Back", "Move", "Meet Wizard");
                    break;
                case "courtyard":
                    ScreenUI.SetTexts("Back", "Move", "Rescue Pilot");
                    break;
                case "distract":
                    ScreenUI.SetTexts("Back", "Move", "Goto Party");
                    break;
                case "bringtherain":
                    ScreenUI.SetTexts("Back", "Move", "Try");
                    break;
                case "tolovelyplanet":
                    ScreenUI.SetTexts("Back", "Move", "Depart");
                    break;
                default:
                    ScreenUI.SetTexts("Back", "Move", "Play");
                    break;
            }

            setLevelText();

            Scorecard.loadForLevel(selectionID);
        }
    }

	// Update is called once per frame
	public virtual void Update ()
	{
        // While a prompt is up, the options menu is kept closed and no menu input is handled this
        // frame.
        if (GameManagerScript.GetIsPromptShown())
        {
            GameManagerScript.OptionsMenu.Close();
            return;
        }
        

        // CHEAT
        if (MyStandaloneInputModule.GetCheatKey1Down())
        {
            // Opens every row at once; setActiveLength clamps 100 to each row's size. Developer
            // mode is not set.
            menusHashtable["world"].setActiveLength(100);
            menusHashtable["city"].setActiveLength(100);
            menusHashtable["village"].setActiveLength(100);
            menusHashtable["forest"].setActiveLength(100);
            menusHashtable["swamp"].setActiveLength(100);
            menusHashtable["mountains"].setActiveLength(100);
        }

		// HACKY Ass Joystick fix
		joyClickUp = joyClickDown = joyClickLeft = joyClickRight = false;
        if (MyStandaloneInputModule.GetAxisMoveX() > 0.5f
            || MyStandaloneInputModule.GetAxisMoveX() < -0.5f
            || MyStandaloneInputModule.GetAxisMoveY() > 0.5f
            || MyStandaloneInputModule.GetAxisMoveY() < -0.5f)
            joyClickTimer += Time.deltaTime;
        else
            joyClickTimer = 0;
		if (joyClickTimer > 0)
		{
			joyClickTimer = -.2f;
            if (MyStandaloneInputModule.GetAxisMoveX() > 0.5f) joyClickRight = true;
            else if (MyStandaloneInputModule.GetAxisMoveX() < -0.5f) joyClickLeft = true;
            else if (MyStandaloneInputModule.GetAxisMoveY() > 0.5f) joyClickUp = true;
            else if (MyStandaloneInputModule.GetAxisMoveY() < -0.5f) joyClickDown = true;
		}

		// Hold ';' for three seconds to unlock every world
        if (!GameManagerScript.developermode && Input.GetKey(";"))
        {
            cheatCoding += Time.deltaTime;
            if (cheatCoding > 3)
            {
                GameManagerScript.developermode = true;
                menusHashtable["world"].setActiveLength(100);
                menusHashtable["city"].setActiveLength(999);

                switchToMenu("world");

                ProgressIndicator.text = "";

                unlockedParticles.gameObject.transform.position = cursorTarget;
                unlockedParticles.Emit();
                GameManagerScript.playGongSound();
                cheatCoding = -1;
            }
        }
        else if(Input.GetKey("'"))
        {
			cheatCoding += Time.deltaTime;
			if(cheatCoding > 3)
			{
                GameManagerScript.playMenuItemSound();
                cheatCoding = -1;
			}
		}
        else
            cheatCoding = 0;

		// Navigation, the leaderboard and select/back only run while the options menu is closed.
		if (!OptionsMenu.gameObject.activeSelf)
		{
		
	        if (MyStandaloneInputModule.GetMenuLeftKeyDown() || joyClickLeft)
	            cursorMoveBy(-1);

	        if (MyStandaloneInputModule.GetMenuRightKeyDown() || joyClickRight)
	            cursorMoveBy(1);

	        if (!inWorldMenu)
	        {
	            // Three phases: above 2 it counts toward the request, between 0 and 2 it waits for
	            // results, and at or below 0 it is idle. Example: a move sets 4, the request goes
	            // out 2 s later, and the rank and data appear 2 s after that. Only a fresh load
	            // shows the rank, and a negative rank shows "-".
	            if (lbTimer > 2)
	            {
	                lbTimer -= Time.deltaTime;
	                if (lbTimer <= 2)
	                {
	                    leaderboardText.text = "Loading Rank...";
	                    leaderboardData.text = "Loading Leaderboard...";
	                    GameManagerScript.setMainMenuLB(selectionID, freshLB);
	                    leaderboardName.text = GameManagerScript.getLBName();
	                }
	            }
	            else if (lbTimer > 0)
	            {
	                lbTimer -= Time.deltaTime;
	                if (lbTimer <= 0)
	                {
	                    if (freshLB)
	                    {
	                        if (GameManagerScript.getLBRank() >= 0)
	                            leaderboardText.text = "Rank\n" + GameManagerScript.getLBRank();
	                        else
	                            leaderboardText.text = "-";

	                        freshLB = false;
	                    }
	                    leaderboardData.text = GameManagerScript.getLBText();
	                }
	            }
	        }

	        // Releasing 'c' after the rank is shown asks again for the same level with freshLB
	        // false. lbTimer 1.9 skips straight to the waiting phase, so new data appears in 1.9 s
	        // and the rank text is left as it was.
	        if (Input.GetKeyUp("c") && !freshLB)
	        {
	            lbTimer = 1.9f;
	            GameManagerScript.setMainMenuLB(selectionID, false);
	            leaderboardName.text = GameManagerScript.getLBName();
	            leaderboardData.text = "-";
	        }

	        if (MyStandaloneInputModule.GetMenuSelectKeyDown())
	        {
                Screen.lockCursor = true;
	            if (inWorldMenu)
	            {
                    // A world opens if it is the first, in developer mode, or when the world
                    // before it has progressed; otherwise select does nothing. selectionID is then
                    // a world name, which is also a key of menusHashtable.
                    if (menusHashtable["world"].getHighlight() == 0 || GameManagerScript.developermode)
                        switchToMenu(selectionID);
	                else if( GameManagerScript.getWorldProgressed(GameManagerScript.getWorldFromWorldIndex(menusHashtable["world"].getHighlight()-1)) )
						switchToMenu(selectionID); 
	            }
	            else
	            {
                    Debug.Log("Current world = " + GameManagerScript.currentWorld);

                    // Update presence
                    string w = "";
                    // Only the five world names map to a presence string; for anything else w
                    // stays empty and the presence is left unchanged.
                    switch (GameManagerScript.currentWorld)
                    {
                        case "city":
                            w = "World1";
                            break;
                        case "village":
                            w = "World2";
                            break;
                        case "forest":
                            w = "World3";
                            break;
                        case "swamp":
                            w = "World4";
                            break;
                        case "mountains":
                            w = "World5";
                            break;
                    }

                    if (w != "" && GameManagerScript.player != null)
                        GameManagerScript.player.SetPresenceString(w);

					// These five level IDs load an intro scene after zaldeLix.Title.AllowFlush();
					// every other ID is loaded through GameManagerScript.loadLevel.
					switch (selectionID)
					{
					case "jumping":
						zaldeLix.Title.AllowFlush();
						Application.LoadLevel("world1Intro");
						break;
					case "jumpad":
						zaldeLix.Title.AllowFlush();
                        Application.LoadLevel("world2Intro");
						break;
					case "torpedointro":
						zaldeLix.Title.AllowFlush();
                        Application.LoadLevel("world3Intro");
						break;
					case "portals":
						zaldeLix.Title.AllowFlush();
                        Application.LoadLevel("world4Intro");
						break;
					case "hetro":
						zaldeLix.Title.AllowFlush();
                        Application.LoadLevel("world5Intro");
						break;
					default:
                        GameManagerScript.loadLevel(selectionID);
						break;
					}



					GameManagerScript.playMenuItemSound();
				}
            }

            // Back leaves a level row for the world row, highlighting the world just left.
            if (!inWorldMenu)
            {
				if (MyStandaloneInputModule.GetMenuBackKeyDown())
                {
                    GameManagerScript.playMenuItemBackSound();
                    switchToMenu("world", GameManagerScript.getWorldIndexFromWorld(GameManagerScript.currentWorld));
                }
			}

		}

        // Options menu!
        if (MyStandaloneInputModule.GetMenuKeyDown())
        {
            Debug.Log("GET MENU KEY DOWN!");

            if (GameManagerScript.OptionsMenu.gameObject.activeSelf)
                GameManagerScript.OptionsMenu.Close();
            else
                GameManagerScript.OptionsMenu.Open();
        }

        // Look input nudges the camera's aim. Y is scaled by the same getMousePotential value that
        // MouseLook uses as invert, and the 0.98 factor pulls the push back toward zero every
        // frame.
        mousePush.x += 50 * Time.deltaTime * MyStandaloneInputModule.GetAxisLookX() / 4;
        mousePush.y += GameManagerScript.getMousePotential() * (50 * Time.deltaTime * MyStandaloneInputModule.GetAxisLookY()) / 4;
        mousePush *= 0.98f;

        // Move focus
		cursor += (Time.deltaTime * cameraSpeed * (cursorTarget - cursor));
        modeTextCursor += (Time.deltaTime * 0.7f * cameraSpeed * (cursorTarget - modeTextCursor));

        // Only the panel that belongs to the current row is moved along with the cursor.
        if (inWorldMenu)
        {
            wcsScorecard.transform.position = cursorTarget + new Vector3(0, -1, -1);
        }
        else
        {
            ModeMonitor.transform.position = modeTextCursor + new Vector3(7, 8, 30);
        }

        // Reposition camera
		transform.position = cursor + new Vector3(-5, 3, -10 - cameraPull*5);
		transform.LookAt(cursor + mousePush);
	}
}
