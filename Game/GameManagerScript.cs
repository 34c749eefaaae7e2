using UnityEngine;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using zaldeLix;
using static zaldeLix.Players;
using static zaldeLix.Controllers;
using UnityEngine.EventSystems;

/// <summary>
/// Awake destroys any second instance, so one object owns the prompts, music and audio source for
/// the whole session; apart from OptionsMenuGO all state is static and shared.
/// </summary>
[Serializable]
public class GameManagerScript : MonoBehaviour {

	/// <summary>
	/// Set only by loadLevel; other methods find the current level through
	/// Application.loadedLevelName.
	/// </summary>
	[NonSerialized] public static string currentLevelName;
	/// <summary>
	/// Starts true, and initialize clears it in non-debug builds; Start logs which mode it ended
	/// in.
	/// </summary>
	[NonSerialized] public static bool developermode = true;

	/// <summary>
	/// Set true by loadingFinished and gotoNextLevel just before they load mainmenu.
	/// </summary>
	[NonSerialized] public static bool toWorldMenu = true; //used in world menu - on first entry, use fade in
	/// <summary>
	/// checkWorldCompletion resets this to empty on each run and then names the world whose
	/// completion bits changed, or the next world when a world newly reaches its unlock count; a
	/// later world in the loop overwrites an earlier one.
	/// </summary>
	[NonSerialized] public static string celebrateWorld;
	/// <summary>
	/// Starts at -100 so the first call to playKilledByDropSound passes its five-second gate,
	/// because Time.time minus -100 is above 5.
	/// </summary>
	[NonSerialized] public static float lastFallTime = -100;
	/// <summary>
	/// Throttles playStoreBellsSound; the -100 start lets the first chime play at once.
	/// </summary>
	[NonSerialized] public static float lastStartTime = -100;

	[NonSerialized] public static int cityUnlocksAt = 7;
	
	/// <summary>
	/// Set at the end of Start; until then checkWorldCompletion records values without marking any
	/// world to celebrate.
	/// </summary>
	[NonSerialized] public static bool gameInitialized;

	[NonSerialized] public static string currentWorld;
	/// <summary>
	/// Maps each world name to its ordered level scene names; that order drives gotoNextLevel,
	/// gotoPrevLevel and the index lookups.
	/// </summary>
	[NonSerialized] public static Dictionary<string, string[]> worldLevelHashtable;
	/// <summary>
	/// Number of levels with any saved data a world needs to count as progressed; mountains lists
	/// 16 levels against a threshold of 100, so its count alone cannot reach it.
	/// </summary>
	[NonSerialized] public static Dictionary<string, int> worldProgressCountHashtable;
	/// <summary>
	/// Per world, the AND of every level's data bits, so 7 means every level has all three bits and
	/// 0 means at least one level lacks each bit.
	/// </summary>
	[NonSerialized] public static Dictionary<string, int> worldCompletionHashtable;
	/// <summary>
	/// Per world, how many levels have nonzero data.
	/// </summary>
	[NonSerialized] public static Dictionary<string, int> worldCompletionCountHashtable;
	/// <summary>
	/// Per world, the total of the three possible stars over all its levels.
	/// </summary>
	[NonSerialized] public static Dictionary<string, int> worldStarCountHashtable;

	/// <summary>
	/// Found under the child named GameMusic in Start; checkPause mutes and unmutes it, so it must
	/// be set before any prompt is shown.
	/// </summary>
	[NonSerialized] public static GameMusicScript gameMusic;
	/// <summary>
	/// Added to this object in Start and also handed to the input module; every play method fires
	/// one-shot clips through it.
	/// </summary>
	[NonSerialized] public static AudioSource classAudio;

	//message prompts
	[NonSerialized] private static MessagePromptType currentPromptType = MessagePromptType.None;
	/// <summary>
	/// Each prompt object is found by child name in Start; ShowPrompt shows at most one of them at
	/// a time and hides the rest.
	/// </summary>
	[NonSerialized] private static MessagePrompt controllerRecoveryMessagePrompt;
	[NonSerialized] private static MessagePrompt userRecoveryMessagePrompt;
	[NonSerialized] private static MessagePrompt progressNotSavedMessagePrompt;
	[NonSerialized] private static MessagePrompt signInMessagePrompt;
	[NonSerialized] private static MessagePrompt loadingMessagePrompt;
	[NonSerialized] private static MessagePrompt dataInitFailedMessagePrompt;
	[NonSerialized] private static MessagePrompt dataLoadFailedMessagePrompt;
	[NonSerialized] private static MessagePrompt dataSaveFailedMessagePrompt;
	[NonSerialized] private static MessagePrompt gameInterruptedMessagePrompt;
	[NonSerialized] private static MessagePrompt controllerNotSupportedMessagePrompt;
	
	/// <summary>
	/// All clips are loaded from Resources in Start; menuItemSound and menuItemBackSound load the
	/// same resource.
	/// </summary>
	[NonSerialized] public static AudioClip harpSound;
	[NonSerialized] public static AudioClip unfreezeSound;
	[NonSerialized] public static AudioClip slutchSound;
	[NonSerialized] public static AudioClip sadWhistleSound;
	[NonSerialized] public static AudioClip menuItemSound;
	[NonSerialized] public static AudioClip menuItemBackSound;
	[NonSerialized] public static AudioClip paperSound;
	[NonSerialized] public static AudioClip enterMainMenuSound;
	[NonSerialized] public static AudioClip punchSound;
	[NonSerialized] public static AudioClip yaySound;
	[NonSerialized] public static AudioClip sizzleSound;
	[NonSerialized] public static AudioClip crashSound;
	[NonSerialized] public static AudioClip gongSound;
	[NonSerialized] public static AudioClip endJingle;
	[NonSerialized] public static AudioClip resetByPlayerSound;
	[NonSerialized] public static AudioClip storeBellsSound;
	[NonSerialized] public static AudioClip magicChimeSound;
	
	/// <summary>
	/// The time scale checkPause restores when unpausing; the debug cheat key changes it.
	/// </summary>
	[NonSerialized] private static float timescale = 1; //for debug
	
	/// <summary>
	/// Filled by the connect and disconnect handlers without duplicates; Update scans it every
	/// frame to let a pressed controller take over the player.
	/// </summary>
	[NonSerialized] private static List<Controller> connectedControllers = new List<Controller>();
	
	/// <summary>
	/// Stays false until SetEnableToSignIn runs, and handleSignInRequest ignores join requests
	/// until then.
	/// </summary>
	[NonSerialized] public static bool enableToSignIn;
	
	/// <summary>
	/// The one tracked player; null until handleSignIn and cleared by handleSignOut, so most
	/// methods that touch it check for null first.
	/// </summary>
	[NonSerialized] public static Player player;
	/// <summary>
	/// The user whose data is loaded; handleUserChange compares against it to tell whether a
	/// different user took the controller.
	/// </summary>
	[NonSerialized] public static User currentUser;
	
	/// <summary>
	/// Starts at 20, read from PlayerPrefs in Start and from saved progress by getMouseSensitivity,
	/// and clamped to 1..500 by setMouseSensitivity.
	/// </summary>
	[NonSerialized] public static float sensitivity = 20;

	/// <summary>
	/// Multiplied by -1 on each invert, so from 1 it alternates between 1 and -1.
	/// </summary>
	[NonSerialized] public static int mousePotential = 1;
	[NonSerialized] public static bool autoShowMenu;

	//splash screen
	[NonSerialized] public static bool isInSplashScreen = true;
	
	/// <summary>
	/// Static copy of the inspector field below, assigned in Awake by the instance that survives.
	/// </summary>
	[NonSerialized] public static OptionsUIScript OptionsMenu;
	public OptionsUIScript OptionsMenuGO;
	
	/// <summary>
	/// Flipped by the first Awake; every later instance sees it set and destroys itself.
	/// </summary>
	[NonSerialized] private static bool created = false;
	
	/// <summary>
	/// True for any prompt, Loading included, even though checkPause does not pause for Loading.
	/// </summary>
	public static bool GetIsPromptShown(){
		return !(currentPromptType == MessagePromptType.None);
	}
	
	// Initializes generic API hooks
	public static void initialize()
	{
		// Set debug status 
		if(Debug.isDebugBuild == false)
			developermode = false;
			
		// Set join buttons
		Players.SetJoinButton(Controller.Button.A);
		
		// Subscribe to player events
		Players.onPlayerJoinRequest 															+= handleSignInRequest;
		// Each += adds another handler, so calling initialize a second time would deliver every
		// event twice.
		Players.onPlayerJoin 																	+= handleSignIn;
		Players.onPlayerLeave 																	+= handleSignOut;
		
		Players.onUserChange 																	+= handleUserChange;
		Players.onInfoChange 																	+= handleInfoChange;
		Players.onUserLoss 																		+= handleUserLoss;
		
		Players.onControllerChange																+= handleControllerChange;
		Players.onControllerLoss														 		+= handleControllerLoss;		
		Players.onControllerTypeChange													 		+= handleControllerTypeChange;
		
		Controllers.onConnect 																	+= handleControllerConnect;
		Controllers.onDisconnect 																+= handleControllerDisconnect;
		
		// Constrain, release and resume only re-run checkPause; suspend also reports readiness
		// back to Process.
		Process.onConstrain 																	+= handleConstrain;
		Process.onRelease 																		+= handleRelease;
		Process.onSuspend 																		+= handleSuspend;
		Process.onResume 																		+= handleResume;
		
		// Initialize world lists/hashtables
		worldLevelHashtable = new Dictionary<string, string[]>();

		// The tallies are seeded with 0 for all five worlds so checkWorldCompletion can read and
		// compare them by key without a missing-key check.
		worldCompletionHashtable = new Dictionary<string, int>();
		worldCompletionHashtable.Add("city", 0);
		worldCompletionHashtable.Add("village", 0);
		worldCompletionHashtable.Add("forest", 0);
		worldCompletionHashtable.Add("swamp", 0);
		worldCompletionHashtable.Add("mountains", 0);

		worldProgressCountHashtable = new Dictionary<string, int>();
		// For example, city needs 11 of its 20 levels to have data before getWorldProgressed
		// reports it.
		worldProgressCountHashtable.Add("city", 11);
		worldProgressCountHashtable.Add("village", 11);
		worldProgressCountHashtable.Add("forest", 16);
		worldProgressCountHashtable.Add("swamp", 17);
		worldProgressCountHashtable.Add("mountains", 100);
		
		worldCompletionCountHashtable = new Dictionary<string, int>();
		worldCompletionCountHashtable.Add("city", 0);
		worldCompletionCountHashtable.Add("village", 0);
		worldCompletionCountHashtable.Add("forest", 0);
		worldCompletionCountHashtable.Add("swamp", 0);
		worldCompletionCountHashtable.Add("mountains", 0);
		
		worldStarCountHashtable = new Dictionary<string, int>();
		worldStarCountHashtable.Add("city", 0);
		worldStarCountHashtable.Add("village", 0);
		worldStarCountHashtable.Add("forest", 0);
		worldStarCountHashtable.Add("swamp", 0);
		worldStarCountHashtable.Add("mountains", 0);

		// World Arrays
		string[] levelList = new string[]
		{"jumping", "shooting", "straightshooting", "twotier", "corridors", "strafeshooting", "roomclear", "twovertical", "balcony", "newgarden", "tight", "newfishmarket", "restaurant", "crawlyway", "tootight", "citysteps", "newcatwalk", "spiraldrop1", "hotel", "thewaydown"};
		// Order matters: gotoNextLevel loads the entry after the current scene, so reordering an
		// array changes the play sequence.
		worldLevelHashtable.Add("city", levelList);
		
		levelList = new string[]
		{"jumpad", "choice", "elevation", "fork1", "jumptest", "bombsquad", "fork2", "trip1", "eitherside", "platformer1", "vantagepoint", "fork3", "oneeighty", "bounce", "pingpong", "smallgallery", "straighthop", "plato", "reversi1", "verticalchase"};
		worldLevelHashtable.Add("village", levelList);
		
		levelList = new string[]
		{"torpedointro", "forestintro", "mountain", "uturn", "deepdrop", "thepass", "passage", "reversi", "gallery2", "dirty", "forestjump", "forestdrop", "bungee", "homingfield", "courtyard", "ninefire", "hominggame", "hominggallery", "mustparryhard", "tightrun", "heliintro", "juggling"};
		worldLevelHashtable.Add("forest", levelList);
		
		levelList = new string[]
		{"portals", "stareintro", "sidedrop", "darktight", "spiraldrop2", "catwalk2", "darkbalcony", "darkpassage", "darkhotel", "eighttier", "darkmountain", "dribble", "cliffhanger", "cliffhanger2", "distract", "darkfishmarket", "straightfire", "graph", "bridged2", "bringtherain", "darkreversi", "bridged"};
		worldLevelHashtable.Add("swamp", levelList);
		
		levelList = new string[]
		{"hetro", "hirdles", "nofloortele", "hetro3", "newbcrossfire", "iceman", "platformsjumper2", "hetro4", "jpclimb2", "iciclehop", "darkcqc", "stepping", "tiptoeing", "jpclimb", "platformer", "tolovelyplanet"};
		worldLevelHashtable.Add("mountains", levelList);
	}
	
	// Initializes player instance
	public static void initializePlayer()
	{
		// Needs player to be set; Loading stays visible until onPlayerInitialized or a later step
		// changes the prompt.
		Debug.Log("init player..."+player);
		ShowPrompt(MessagePromptType.Loading);
		player.Initialize(onPlayerInitialized);
	}

	// Handles player initialization events
	public static void onPlayerInitialized(User.USERINIT_RESULT_CODE resultCode)
	{
		Debug.Log("on player initialized!");
		// SUCCESS goes on to load data, NOT_SIGNED_IN and DATA_INIT_FAILED raise prompts that
		// Update answers, and any other code leaves the Loading prompt in place.
		if (resultCode == User.USERINIT_RESULT_CODE.SUCCESS)
		{
			loadData();
		}else if (resultCode == User.USERINIT_RESULT_CODE.NOT_SIGNED_IN)
		{
			ShowPrompt(MessagePromptType.ProgressNotSaved);
		}
		else if (resultCode == User.USERINIT_RESULT_CODE.DATA_INIT_FAILED)
		{
			ShowPrompt(MessagePromptType.DataInitFailed);
		}
	}
	
	// Initializes player as guest
	public static void initializeAsGuest(Player player)
	{
		// Guest play skips loading saved data and goes straight to loadingFinished.
		player.InitializeAsGuest();
		loadingFinished();
	}
	
	// Attempts to load player data
	public static void loadData()
	{
		// Shows Loading again, since this is also the retry path from the DataLoadFailed prompt.
		ShowPrompt(MessagePromptType.Loading);
		UserProgressData.LoadProgress(player, onUserProgressLoaded);
	}

	// Handles progress loaded events
	public static void onUserProgressLoaded(User.USERDATA_RESULT_CODE resultCode)
	{
		// Data exists; was loaded succesfully
		if (resultCode == User.USERDATA_RESULT_CODE.SUCCESS)
		{
			// Success and BLOB_NOT_FOUND both continue; in the second case the default data loaded
			// by UserProgressData is what loadingFinished saves.
			loadingFinished();
		}			
		// No data was found; loaded default data
		else if (resultCode == User.USERDATA_RESULT_CODE.BLOB_NOT_FOUND)
		{
			loadingFinished();
		}
		// Cache miss; failed to load data/retry loading data
		else if (resultCode == User.USERDATA_RESULT_CODE.LOAD_ERROR)
		{
			// Update then waits for OK to retry the load or Cancel to continue with what is in
			// memory.
			ShowPrompt(MessagePromptType.DataLoadFailed);
		}
		// Corruption detected; abort data load, create new data/retry initializing
		else if (resultCode == User.USERDATA_RESULT_CODE.PARSE_ERROR)
		{
			// Parse errors and a lost user both restart the whole player initialization, which
			// shows Loading and calls back into onPlayerInitialized.
			initializePlayer();
		}else if (resultCode ==User.USERDATA_RESULT_CODE.USER_LOST)
		{
		   initializePlayer();
		       
		}
	}

	/// <summary>
	/// Inside the loadUserData scene it saves the loaded or default progress, sets toWorldMenu and
	/// loads mainmenu; in any other scene it only clears the prompt, which also lifts any pause set
	/// by checkPause.
	/// </summary>
	public static void loadingFinished(){
		// Proceed to game
		if (Application.loadedLevelName == "loadUserData") {
			//save loaded userdata
			Debug.Log("save progress..");
			UserProgressData.SaveProgress();
			Debug.Log("saving done!");

			toWorldMenu = true;
			Application.LoadLevel("mainmenu");

			ShowPrompt(MessagePromptType.None);
				
		} else {
			ShowPrompt(MessagePromptType.None);
		}	
		
		// Guarded because the guest and cancel paths can reach here, and player may already be
		// null after a sign-out.
		if(player != null)
			player.CheckControllerType(); //immediately check controller
	}
	
	// Sets the initial ability to sign in
	public static void SetEnableToSignIn()
	{
		enableToSignIn = true;
	}

	// Handles sign in request events
	public static void handleSignInRequest(Player p, Controller c)
	{
		Debug.Log ("handle sign in request");
		// Only the first join is accepted, so another controller pressing A while a player exists
		// is ignored.
		if(enableToSignIn && player == null)
		{
			Debug.Log ("sign in!");
			p.Join(c);
		}
	}

	// Handles sign in events
	public static void handleSignIn(Player p)
	{
		Debug.Log("!Handle sign in"+p);
		// Clearing the prompt first means a sign-in always dismisses whatever prompt was showing,
		// even when the same player signs in again.
		ShowPrompt(MessagePromptType.None);
		
		if(player == p)
			return;
			
		player = p;
		currentUser = player.GetUser();
		
		// Routes UI input to the new player before any loading starts.
		MyStandaloneInputModule.SetPlayer(p);

		// During the splash screen the player is only recorded, and loading of user data is left
		// to a later step.
		if(isInSplashScreen == false){
			Application.LoadLevel("loadUserData");
			initializePlayer();
		}else{
			Debug.Log("in splash screen...");
		}
	}
		
	// Handles sign out events
	public static void handleSignOut(Player p)
	{
		// A sign-out from any other player leaves the tracked player untouched.
		if(p == player)
		{
			MyStandaloneInputModule.SetPlayer(null);
			player = null;
			currentUser = null;
		}
	}
	
	// Initiates change user process
	public static void changeUser()
	{
		if(player != null)
			player.ChangeUser();
	}
	
	// Handles user change events
	public static void handleUserChange(Player p)
	{
		Debug.Log ("handle user change...");
		// In introscene, loadUserData and mainmenu nothing is in progress, so the new user's data
		// is loaded straight away; inside a level a different user triggers the GameInterrupted
		// prompt, while the same user only re-runs initialization.
		if (Application.loadedLevelName != "introscene" && Application.loadedLevelName != "loadUserData" && Application.loadedLevelName != "mainmenu") {
			if(currentUser != p.GetUser())
			{
				Debug.Log ("set player.............");
				player = p;
				
				MyStandaloneInputModule.SetPlayer(p);
				
				if(p.GetUser().isSignedIn == false)
					gameInterruptedMessagePrompt.SetText("No one is logged in on this controller.\nReturn to the menu and play as guest?");
				else
					gameInterruptedMessagePrompt.SetText(p.GetUser().name + " is logged in on this controller.\nReturn to the menu and play as this user?");

				ShowPrompt(MessagePromptType.GameInterrupted);
			}else
			{
				ShowPrompt(MessagePromptType.None);
				initializePlayer();
			}
		} else {
			ShowPrompt(MessagePromptType.None);
			// Here currentUser is updated at once, whereas inside a level it waits until the
			// GameInterrupted prompt is confirmed in Update.
			currentUser = p.GetUser();
			MyStandaloneInputModule.SetPlayer(p);
			Application.LoadLevel("loadUserData");
			initializePlayer();
		}
	}
	
	// Handles info change events
	public static void handleInfoChange(Player player)
	{
		
	}
	
	// Handles user loss events
	public static void handleUserLoss(Player player)
	{
		// The UserRecovery prompt stays up until a later handler, such as handleUserChange or
		// handleSignIn, replaces or clears it.
		Debug.Log ("handling user loss...");
		// Output a warning message
		ShowPrompt(MessagePromptType.UserRecovery);
		
		// Start user change process
		player.ChangeUser();
	}
	
	// Handles controller change events
	public static void handleControllerChange(Player player)
	{		
		// Any controller change clears whichever prompt is up, including the controller recovery
		// prompt.
		ShowPrompt(MessagePromptType.None);
	}	
	
	// Handles controller type change events
	public static void handleControllerTypeChange(Player player)
	{	
		// A player without a controller is left alone; an Unknown type shows the
		// ControllerTypeRecovery prompt, which ShowPrompt maps to the controller-not-supported
		// object.
		if(player.controller != null)
		{
			if(player.controller.controllerType == ControllerType.Unknown)
			{
				ShowPrompt(MessagePromptType.ControllerTypeRecovery);
				
				player.ChangeControllerType();
			}else
			{
				ShowPrompt(MessagePromptType.None);
			}
		}
	}
	
	// Handles controller loss events
	public static void handleControllerLoss(Player player)
	{
		// The recovery prompt pauses the game through ShowPrompt while the player picks a
		// controller.
		ShowPrompt(MessagePromptType.ControllerRecovery);
		player.ChangeController();
	}
	
	// Handles constraint events
	public static void handleConstrain()
	{
		checkPause();
	}
	
	// Handle release events
	public static void handleRelease()
	{
		checkPause();
	}
	
	// Handles suspend events
	public static void handleSuspend()
	{
		// The pause is applied before ReadyToSuspend so the game is already frozen and muted when
		// Process is told it may suspend.
		checkPause();
		Process.ReadyToSuspend();
	}
	// Handles resume events
	public static void handleResume()
	{
		checkPause();
	}
	
	// Checks if game should be paused / not
	private static void checkPause()
	{
		// Not running means always paused; when running, only None and Loading let play continue,
		// at the debug timescale, which is 1 unless the cheat key changed it.
		if(Process.isRunning)
		{
			if(currentPromptType == MessagePromptType.None || currentPromptType == MessagePromptType.Loading)
			{
				Time.timeScale = timescale;
				gameMusic.setPauseMute(false);
			}else
			{
				Time.timeScale = 0;
				gameMusic.setPauseMute(true);
			}
		}
		else
		{
			Time.timeScale = 0;
			gameMusic.setPauseMute(true);
		}
	}
	
	// Handles controller connect events
	private static void handleControllerConnect(Controller controller)
	{
		// The membership check keeps duplicates out when the same controller connects twice.
		if(connectedControllers.Contains(controller) == false)
			connectedControllers.Add(controller);
	}
	
	// Handles controller disconnect events
	private static void handleControllerDisconnect(Controller controller)
	{
		// Removing a controller that is not in the list is a no-op.
		if(connectedControllers.Contains(controller))
			connectedControllers.Remove(controller);
	}

	// Update function
	public virtual void Update() {
		
		// Handles messages left by controller/game
		if(player != null)
		{
			// Control save data error prompt
			if(GetMessagePromptType() == MessagePromptType.ProgressNotSaved)
			{
				// On ProgressNotSaved, OK asks the player to pick a user who can save, while
				// Cancel carries on as guest.
				if(MyStandaloneInputModule.GetOkKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					player.ChangeUser();
				}else if(MyStandaloneInputModule.GetCancelKeyDown()){
					Debug.Log ("Get cancel key!");
					ShowPrompt(MessagePromptType.None);
					initializeAsGuest(player);
				}
			}else if(GetMessagePromptType() == MessagePromptType.DataInitFailed)
			{
				// On DataInitFailed, OK retries the whole initialization and Cancel falls back to
				// guest play.
				if(MyStandaloneInputModule.GetOkKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					initializePlayer();
				}else if(MyStandaloneInputModule.GetCancelKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					initializeAsGuest(player);
				}
			}else if(GetMessagePromptType() == MessagePromptType.DataLoadFailed)
			{
				// On DataLoadFailed, OK retries only the data load, while Cancel goes on through
				// loadingFinished with whatever data is in memory.
				if(MyStandaloneInputModule.GetOkKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					loadData();
				}else if(MyStandaloneInputModule.GetCancelKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					loadingFinished();
				}
			}
			
			// Control game interrupt prompt
			if(currentPromptType == MessagePromptType.GameInterrupted && player != null && player.controller != null)
			{
				// Confirming adopts the user now on the controller and reloads their data through
				// the loadUserData scene, and Cancel asks for a different user instead.
				if(MyStandaloneInputModule.GetOkKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
									
					currentUser = player.GetUser();
					MyStandaloneInputModule.SetPlayer(player);
					Application.LoadLevel("loadUserData");
					initializePlayer();
				}else if(MyStandaloneInputModule.GetCancelKeyDown())
				{
					ShowPrompt(MessagePromptType.None);
					player.ChangeUser();
				}
			}
		}
		
		// While any prompt is up, the debug keys and controller switching below are skipped.
		if(currentPromptType != MessagePromptType.None)
		{
			return;
		}
		
		// Handles debug commands
		if(MyStandaloneInputModule.GetCheatKey2Down())
		{	
			// Steps 1, 0.75, 0.5, 0.25, 0, and the next press gives -0.25, which wraps back to 1.
			timescale = timescale - 0.25f;
			
			if(timescale < 0)
				timescale = 1;
				
			Debug.Log ("Timescale = " +  timescale);
			Time.timeScale = timescale;
		}

		//Handle controller input
        for(int i = 0; i < connectedControllers.Count; i++)
        {
            // Any connected controller with input becomes the player's controller, provided the
            // player already has one; if several are pressed in the same frame, the last in the
            // list wins.
            Controller c = connectedControllers[i];
	
            if(controllerIsPressed(c) && player != null && player.controller != null)
            {
				player.SetController(c);
            }
        }
	}
	
	// Returns state for a controller
	private static bool controllerIsPressed(Controller controller)
	{
		// Each check runs only while nothing has been found yet; stick and trigger axes count as
		// pressed past 0.5 in either direction.
		bool isPressed = false;
		
		if(!isPressed) isPressed = controller.GetButton(Controller.Button.A);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.B);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.LeftBumper);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.LeftStick);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.RightBumper);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.RightStick);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.X);
        if(!isPressed) isPressed = controller.GetButton(Controller.Button.Y);
        if(!isPressed) isPressed = controller.GetDPad(Controller.DPadDirection.Up);
        if(!isPressed) isPressed = controller.GetDPad(Controller.DPadDirection.Right);
        if(!isPressed) isPressed = controller.GetDPad(Controller.DPadDirection.Down);
        if(!isPressed) isPressed = controller.GetDPad(Controller.DPadDirection.Left);
        if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.LeftStickX)) > 0.5f);
        if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.LeftStickY)) > 0.5f);
        if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.RightStickX)) > 0.5f);
        // Triggers are read only for a known controller type other than the balance board.
        if(!isPressed && controller.controllerType != ControllerType.Unknown 
            && controller.controllerType != ControllerType.WiiBalanceBoard)
        {
                if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.LeftTrigger)) > 0.5f);
                if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.RightTrigger)) > 0.5f);
        }
        
		// RightStickY is checked after the trigger block, whatever the controller type.
		if(!isPressed) isPressed = (Mathf.Abs(controller.GetAxisRaw(Controller.Axis.RightStickY)) > 0.5f);
		
		return isPressed;
	}

	/// <summary>
	/// Returns -1 when the tables are not built, the world is unknown or the level is not in it;
	/// for example ("city", "twotier") gives 3.
	/// </summary>
	public static int getLevelIndexInWorld(string w, string l)
	{
		if(worldLevelHashtable == null)
			return -1;
			
		if(worldLevelHashtable.ContainsKey(w))
		{
			for(int i = 0; i < worldLevelHashtable[w].Length; i++){
				if(worldLevelHashtable[w][i] == l)
					return i;
			}
		}

		return -1;
	}
	
	public static string getLevelNameAtIndex(string w, int i)
	{
		// Indices outside 0..Length-1 and unknown worlds give an empty string.
		if(worldLevelHashtable.ContainsKey(w))
		{
			if(i >= 0 && i < worldLevelHashtable[w].Length)
				return worldLevelHashtable[w][i];
		}
	
		return String.Empty;
	}
	
	/// <summary>
	/// Returns the AND-ed bits from checkWorldCompletion, 7 when every level has all three, and 0
	/// for unknown worlds.
	/// </summary>
	public static int getWorldCompletionStatus(string w)
	{
		if(worldCompletionHashtable.ContainsKey(w))
			return worldCompletionHashtable[w];
	
		return 0;
	}
	
	/// <summary>
	/// Each level can give three stars, so city's 20 levels give 60 possible, and 30 earned stars
	/// return 0.5.
	/// </summary>
	public static float getAchWorldCompletion(string world){
		
		float stars = 0;
		
		string[] s = worldLevelHashtable[world];
			
		foreach (string level in s){
	
			int levelData = getDataForLevel(level);
					
			if((levelData & 1) == 1)
				stars +=1; //completed
			if((levelData & 2) == 2)
				stars +=1; //time
			if((levelData & 4) == 4)
				stars +=1; //shot
		}
		
		float totalPossible = 3.0f * worldLevelHashtable[world].Length;
		
		return stars/totalPossible;
		
	}
	
	/// <summary>
	/// Reports the count stored by the last checkWorldCompletion run, and 0 for unknown worlds.
	/// </summary>
	public static int getWorldCompletionCount(string w)
	{
		if(worldCompletionCountHashtable.ContainsKey(w))
			return worldCompletionCountHashtable[w];

		return 0;
	}
	
	/// <summary>
	/// For example forest needs at least 16 of its 22 levels with data.
	/// </summary>
	public static bool getWorldProgressed(string w)
	{	
		// Check if: # levels completed >= # levels to progress
		if(worldCompletionCountHashtable.ContainsKey(w) && worldCompletionCountHashtable[w] >= worldProgressCountHashtable[w])
			return true;
			
		return false;
	}
	
	/// <summary>
	/// Produces text such as "5/11" from the stored count and the threshold, or an empty string for
	/// unknown worlds.
	/// </summary>
	public static string getWorldUnlockString(string w)
	{	
		if(worldCompletionCountHashtable.ContainsKey(w))
			return string.Empty + worldCompletionCountHashtable[w] + "/" + worldProgressCountHashtable[w];
			
		return string.Empty;
	}
	
	/// <summary>
	/// Unknown names map to 0, the same index as city.
	/// </summary>
	public static int getWorldIndexFromWorld(string w)
	{
		int i = 0;
		
		switch(w)
		{
			case "city": i = 0; break;
			case "village": i = 1; break;
			case "forest": i = 2; break;
			case "swamp": i = 3; break;
			case "mountains": i = 4; break;
			default: i = 0; break;
		}

		return i;
	}

	/// <summary>
	/// Accepts exactly the five world keys used in the tables.
	/// </summary>
	public static bool isValidWorldName(string w)
	{
		bool result = false;
		
		switch(w)
		{
			case "city":
			case "village":
			case "forest":
			case "swamp":
			case "mountains": 
				result = true; break;
			default: 
				result = false; break;
		}

		return result;
	}
		
	/// <summary>
	/// Out-of-range indices give "city", matching the fallback of getWorldIndexFromWorld.
	/// </summary>
	public static string getWorldFromWorldIndex(int w)
	{
		string result = string.Empty;
		
		switch(w)
		{
			case 0: result = "city"; break;
			case 1: result = "village"; break;
			case 2: result = "forest"; break;
			case 3: result = "swamp"; break;
			case 4: result = "mountains"; break;
			default: result = "city"; break;
		}

		return result;
	}
	
	/// <summary>
	/// The play methods fire their clip once on the shared classAudio, so muting through toggleSFX
	/// silences all of them.
	/// </summary>
	public static void playSlutchSound(){
		classAudio.PlayOneShot(slutchSound);
	}
	public static void playUnfreezeSound(){
		classAudio.PlayOneShot(unfreezeSound);
	}
	public static void playHarpSound(){
		classAudio.PlayOneShot(harpSound);
	}
	
	public static void playSadWhistleSound(){
		classAudio.PlayOneShot(sadWhistleSound);
	}
	public static void playMenuItemBackSound(){
		classAudio.PlayOneShot(menuItemBackSound);
	}
	public static void playMenuItemSound(){
		classAudio.PlayOneShot(menuItemSound);
	}
	

	public static void playPaperSound(){
		classAudio.PlayOneShot(paperSound);
	}
	
	public static void playEnterMainMenuSound(){
		classAudio.PlayOneShot(enterMainMenuSound);
	}
	
	public static void playMagicChimeSound(){
		classAudio.PlayOneShot(magicChimeSound);
	}
	
	public static void playCrashSound(){
		classAudio.PlayOneShot(crashSound);
	}
		
	public static void playStoreBellsSound(){
		// Plays at most once per five seconds; after a chime at 10 s a call at 12 s is skipped,
		// and one at 15.1 s plays.
		if(Time.time - lastStartTime > 5){
			lastStartTime = Time.time;
			classAudio.PlayOneShot(storeBellsSound);
		}
	}
	
	public static void playEndJingle(){
		classAudio.PlayOneShot(endJingle);
	}
	
	public static void playGongSound(){
		classAudio.PlayOneShot(gongSound);
	}
		
	public static void playSizzleSound(){
		classAudio.PlayOneShot(sizzleSound);
	}
	
	public static void playPunchSound(){
		classAudio.PlayOneShot(punchSound);
	}
	
	public static void playKilledByDropSound(){
		// The first call in a five-second window plays yay about one time in ten (Random.value
		// above 0.9) and the chime otherwise; calls inside the window go to the chime, which has
		// its own five-second gate.
		if(Time.time - lastFallTime > 5){
			lastFallTime = Time.time;
			if(UnityEngine.Random.value > 0.9f)
				classAudio.PlayOneShot(yaySound);
			else
				playStoreBellsSound();
		}else{
			playStoreBellsSound();
		}
	}
	
	/// <summary>
	/// Reads the stored value rather than the cached field, negates it, and saves at once.
	/// </summary>
	public static void invertMousePotential(){
		mousePotential = UserProgressData.GetMousePotential();
		mousePotential = mousePotential * -1;
		UserProgressData.SetMousePotential(mousePotential);
		UserProgressData.SaveProgress();
	}
	
	/// <summary>
	/// Refreshes the cached field from saved progress on each call.
	/// </summary>
	public static int getMousePotential(){
		mousePotential = UserProgressData.GetMousePotential();
		return mousePotential;
	}
	
	public static int getGunColor(){
		return UserProgressData.GetGunColor();
	}
	
	/// <summary>
	/// Stores the colour without saving; it persists at the next SaveProgress.
	/// </summary>
	public static void setGunColor(int c){
		UserProgressData.SetGunColor(c);
	}
	
	/// <summary>
	/// Overwrites the cached value that Start read from PlayerPrefs with the one in saved progress.
	/// </summary>
	public static float getMouseSensitivity(){
		sensitivity = UserProgressData.GetMouseSensitivity();

		return sensitivity;
	}
	/// <summary>
	/// Clamps before storing, so 0.5 becomes 1 and 800 becomes 500, then saves straight away.
	/// </summary>
	public static void setMouseSensitivity(float s){
		
		sensitivity = s;
	
		if (sensitivity < 1)
			sensitivity = 1;
		
		if (sensitivity > 500)
			sensitivity = 500;
	
		UserProgressData.SetMouseSensitivity(sensitivity);
		UserProgressData.SaveProgress();
	}
	
	/// <summary>
	/// Converts seconds to whole hundredths, rounding down, so 1.239 becomes 123.
	/// </summary>
	public static int convertToNativeTime(float f){
		return Mathf.FloorToInt(f*100);
	}
	
	//leaderboard functions
	
	public static void setMainMenuLB(String s, bool lb){
		nextLB();
	}
	
	public static void setLB(int i){
		refreshLeaderboard();
	}
	
	public static int getLBRank(){
		return 0;
	}

	public static int getLBWorldRecord(){
		return 1;
	}

	public static string getLBText(){
		return "lel";
	}

	public static void nextLB(){
		refreshLeaderboard();
	}

	public static string getLBName(){
		return "Error";
	}
	
	/// <summary>
	/// Uses the loaded scene name as the level key and returns that level's bit set.
	/// </summary>
	public static int getDataForCurrentLevel(){
		return Convert.ToInt32(UserProgressData.GetLevelDataForLevel(Application.loadedLevelName));
	}
	
	public static int getTimeForCurrentLevel(){
		return (int)UserProgressData.GetLevelTimeForLevel(Application.loadedLevelName);
	}
	
	/// <summary>
	/// Saves 0 when now muted and 1 otherwise as a four-byte int under "sfx", and ignores the save
	/// result; Start reads this key back and mutes on any value at or below 0.
	/// </summary>
	public static void toggleSFX(){
		classAudio.mute = !classAudio.mute;
		
		int val;
		
		if(classAudio.mute) //am I on mute now?
			val = 0;
		else
			val = 1;
		
		Title.SaveData("sfx", BitConverter.GetBytes(val), (resultCode) => { });
	}
	
	/// <summary>
	/// Returns the bit set for the named level, which the star counters test against 1, 2 and 4.
	/// </summary>
	public static int getDataForLevel(string s){

		return Convert.ToInt32(UserProgressData.GetLevelDataForLevel(s));
		
	}
		
	public static int getTimeForLevel(string s){

		return (int)UserProgressData.GetLevelTimeForLevel(s);

	}
	
	public static bool getSecretUnlocked(string s){
		
		return UserProgressData.GetSecretUnlocked(s);
		
	}
	
	/// <summary>
	/// Saving and the achievement refresh run only when SetSecretUnlocked reports that the secret's
	/// state changed.
	/// </summary>
	public static void updateSecretsUnlocked(string s){
		
		if(UserProgressData.SetSecretUnlocked(s)){//if it is different
		
		if(s == "GUNPART2" ||
			 s == "GUNPART3" ||
			 s == "GUNPART4" ||
			 s == "GUNPART5"){
			
			//update achievement
			
			float gunParts = 0;

			if(getSecretUnlocked("GUNPART2"))
				gunParts +=1;
			if(getSecretUnlocked("GUNPART3"))
				gunParts +=1;
			if(getSecretUnlocked("GUNPART4"))
				gunParts +=1;
			if(getSecretUnlocked("GUNPART5"))
				gunParts +=1;			
				
		
		}
		
		// Saves before recomputing achievements, so the refresh reads the stored secret.
		CheckAndSaveUpdates(); //save updates
	 
		
		checkAndAwardAchievements(); //check completion percentage
		
		}
		
	}
	
	/// <summary>
	/// Stores the time as unsigned under the loaded scene's name; it is kept in memory until the
	/// next save.
	/// </summary>
	public static void updateTimeForCurrentLevel(int t){
		
		UserProgressData.SetLevelTimeForLevel(Application.loadedLevelName, (uint)t);
		
	}
	
	/// <summary>
	/// Replaces the whole bit set for the loaded scene, so callers must pass the bits already
	/// earned as well as the new ones.
	/// </summary>
	public static void updateDataForCurrentLevel(int data) {

		UserProgressData.SetLevelDataForLevel(Application.loadedLevelName, data);
		
	}
	
	/// <summary>
	/// Each stat is read with a default of 0 and written back one higher; nothing happens without a
	/// player.
	/// </summary>
	public static void incrementTotalShotsFired(){
		if(player != null){
			Debug.LogWarning("saving total shots fired...");
			int tsf = player.GetStat("StatTotalShotsFired", 0);
			Debug.LogWarning("total shots fired = " + tsf);
			player.SetStat("StatTotalShotsFired", player.GetStat("StatTotalShotsFired", 0)+1);
		}
	}
	public static void incrementTotalShotsLanded(){
		if(player != null)
			player.SetStat("StatTotalShotsLanded", player.GetStat("StatTotalShotsLanded", 0)+1);
	}
	
	public static void incrementTotalAttempts(){
		if(player != null)
			player.SetStat("StatTotalAttempts", player.GetStat("StatTotalAttempts", 0)+1);
	}
	
	public static void incrementTotalWins(){
		if(player != null)
			player.SetStat("StatTotalWins", player.GetStat("StatTotalWins", 0)+1);
	}


	public static void incrementTotalHardParries(){
		if(player != null)
			player.SetStat("StatTotalHardParries", player.GetStat("StatTotalHardParries", 0)+1);
	}
	
	public static void storeStats(){

	}

	public static bool IsSteamEnabled ()
	{
		return false;
	}
	
	/// <summary>
	/// Used after secret changes to write all progress at once.
	/// </summary>
	public static void CheckAndSaveUpdates(){
		UserProgressData.SaveProgress();
	}
	
	
	/// <summary>
	/// Outside introscene it requests that scene, and the rest of Start still runs in this call.
	/// </summary>
	public virtual void Start()
	{
		// if the game scene isnt loaded, kickstart load game scene
		if (Application.loadedLevelName != "introscene"){
			Application.LoadLevel("introscene");
		}
	
		//initialize input module
		MyStandaloneInputModule.Initialize();
			
		// Defaults are "city" and 20 when PlayerPrefs has no value.
		currentWorld = PlayerPrefs.GetString("currentWorld", "city");
		sensitivity = PlayerPrefs.GetFloat("sensitivity", 20);

		slutchSound = ((AudioClip)Resources.Load("slutch", typeof(AudioClip)));
		unfreezeSound = ((AudioClip)Resources.Load("crackle", typeof(AudioClip)));
		harpSound = ((AudioClip)Resources.Load("harp", typeof(AudioClip)));
		sadWhistleSound = ((AudioClip)Resources.Load("sadWhistle", typeof(AudioClip)));
		menuItemSound = ((AudioClip)Resources.Load("menuButton", typeof(AudioClip)));
		menuItemBackSound = ((AudioClip)Resources.Load("menuButton", typeof(AudioClip)));
		paperSound = ((AudioClip)Resources.Load("paper", typeof(AudioClip)));
		punchSound = ((AudioClip)Resources.Load("punch", typeof(AudioClip)));
		sizzleSound = ((AudioClip)Resources.Load("sizzle", typeof(AudioClip)));
		crashSound = ((AudioClip)Resources.Load("fruitSplat3", typeof(AudioClip)));
		endJingle = ((AudioClip)Resources.Load("endJingle", typeof(AudioClip)));
		gongSound = ((AudioClip)Resources.Load("gong2", typeof(AudioClip)));
		storeBellsSound = ((AudioClip)Resources.Load("storeBells", typeof(AudioClip)));
		magicChimeSound = ((AudioClip)Resources.Load("magicChime1", typeof(AudioClip)));
		
		yaySound = ((AudioClip)Resources.Load("yay", typeof(AudioClip)));
		enterMainMenuSound = ((AudioClip)Resources.Load("smallBell", typeof(AudioClip)));

		// The source is created here, so the play methods need Start to have run; spatialBlend 0
		// makes every clip 2D and heard the same from anywhere.
		classAudio = (AudioSource)gameObject.AddComponent(typeof(AudioSource));
		//will be used for diegetic sounds, so only control for local sounds
		MyStandaloneInputModule.classAudio = classAudio;
		//all will be global sounds
		classAudio.spatialBlend = 0;

		gameMusic = transform.Find("GameMusic").gameObject.GetComponent("GameMusicScript") as GameMusicScript;
		
		// Each prompt must be a child with exactly this name, because ShowPrompt calls Show on all
		// ten.
		controllerRecoveryMessagePrompt = (MessagePrompt)transform.FindChild("ControllerRecoveryMessage").GetComponent(typeof(MessagePrompt));
		userRecoveryMessagePrompt = (MessagePrompt)transform.FindChild("UserRecoveryMessage").GetComponent(typeof(MessagePrompt));
		progressNotSavedMessagePrompt = (MessagePrompt)transform.FindChild("ProgressNotSavedMessage").GetComponent(typeof(MessagePrompt));
		signInMessagePrompt = (MessagePrompt)transform.FindChild("SignInMessage").GetComponent(typeof(MessagePrompt));
		loadingMessagePrompt = (MessagePrompt)transform.FindChild("LoadingMessage").GetComponent(typeof(MessagePrompt));
		dataInitFailedMessagePrompt = (MessagePrompt)transform.FindChild("DataInitFailedMessage").GetComponent(typeof(MessagePrompt));
		dataLoadFailedMessagePrompt = (MessagePrompt)transform.FindChild("DataLoadFailedMessage").GetComponent(typeof(MessagePrompt));
		dataSaveFailedMessagePrompt = (MessagePrompt)transform.FindChild("DataSaveFailedMessage").GetComponent(typeof(MessagePrompt));
		gameInterruptedMessagePrompt = (MessagePrompt)transform.FindChild("GameInterruptedMessage").GetComponent(typeof(MessagePrompt));
		controllerNotSupportedMessagePrompt = (MessagePrompt)transform.FindChild("ControllerNotSupportedMessage").GetComponent(typeof(MessagePrompt));
		
		// Bytes that cannot be read as an Int32 from offset 0, or any load result other than
		// SUCCEED, leave sound unmuted.
		Title.LoadData("sfx", (byte[] data, Title.TITLEDATA_RESULT_CODE resultCode) => 
		{	
    		// Data loaded into memory
    		if(resultCode == Title.TITLEDATA_RESULT_CODE.SUCCEED)
    		{
        		try
        		{
            		classAudio.mute = (BitConverter.ToInt32(data, 0) <= 0) ? true : false;
        		}catch(Exception)
        		{
            		classAudio.mute = false;
            	}
    		}
    		// Data is not cached/available
    		else
    		{
        			classAudio.mute = false;
    		}
		});

		// Runs after the prompts and music are found, because its handlers reach them through
		// ShowPrompt and checkPause.
		initialize();

		if (developermode)
			Debug.Log("GameManager Initialized in Developer Mode");
		else
			Debug.Log("GameManager Initialized");
		
		// Runs before gameInitialized is set, so this first pass records a baseline without
		// celebrations; both calls return early while no player exists.
		checkWorldCompletion();
		checkAndAwardAchievements();
		gameInitialized = true;
	}
		
	/// <summary>
	/// Resets the music pan, records the level name and plays the loading chime before the scene
	/// switch.
	/// </summary>
	public static void loadLevel(string levelName){
			
		Title.AllowFlush();

		gameMusic.panVolume(1,1);

		currentLevelName = levelName;
		playStoreBellsSound(); //play loading chime
		Application.LoadLevel(levelName);
	}
	
	public static void sendTimeToLB(int time, bool aced){
			}
			
	public static void refreshLeaderboard(){
						
			}
	
	/// <summary>
	/// Loads the entry after the current scene; if the scene is the last one or is not in the
	/// world, the loop ends at Length and the game returns to mainmenu with the next world
	/// selected, so false comes back only when currentWorld has no entry.
	/// </summary>
	public static bool gotoNextLevel(){
		
		// Check if worldLevels contains currentWorld
		if(worldLevelHashtable.ContainsKey(currentWorld))
		{
			// Check for the next level
			int i = 1;
			for(; i < worldLevelHashtable[currentWorld].Length; i++)
			{
				if(worldLevelHashtable[currentWorld][i-1] == Application.loadedLevelName)
				{
					loadLevel(worldLevelHashtable[currentWorld][i]);
					return true;
				}
			}
			
			// No next level found; return to the world menu with the next world
						
			if(i >= worldLevelHashtable[currentWorld].Length)
			{
				toWorldMenu = true;

				// For example, finishing city's last level "thewaydown" selects village; mountains
				// stays on mountains.
				currentWorld = getNextWorldForWorld(currentWorld);
				Title.AllowFlush();

				Application.LoadLevel("mainmenu");
				return true;
			}
		}		
		return false;
	}
	
	/// <summary>
	/// Searches from the end down to index 1, so the first level of a world, or a scene not in it,
	/// returns false without loading anything.
	/// </summary>
	public static bool gotoPrevLevel(){
		
		// Check if worldLevels contains currentWorld; Start from the end working back
		if(worldLevelHashtable.ContainsKey(currentWorld))
		{
			for(int i = worldLevelHashtable[currentWorld].Length-1; i > 0; i--)
			{
				if(worldLevelHashtable[currentWorld][i] == Application.loadedLevelName)
				{
					loadLevel(worldLevelHashtable[currentWorld][i-1]);
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Mountains and any unknown name return themselves.
	/// </summary>
	public static string getNextWorldForWorld(string w) {
		switch(w){
			case "city": return "village";
			case "village": return "forest";
			case "forest": return "swamp";
			case "swamp": return "mountains";
		}
		
		return w;
	}

	public static void awardHarakiriAchievement(){
		if(player != null){
			
			//currently no ach for this
			
		}
	}
	
	public static void awardObtuseAchievement(){
		if(player != null){
			
			// Reports the achievement at 100, meaning fully earned on the same scale the other
			// calls use.
			player.SetAchievement("AchObtuse", 100);
			
		}
	}
	
	public static void awardAchievement(string s){
	}
	
	public static void checkAndAwardAchievements(){

		// Runs only for a player in active gameplay, so calls from the menus or before sign-in
		// change nothing.
		if(player == null || !player.isInActiveGameplay) return;

		
		player.SetAchievement("AchCity", 100f*getAchWorldCompletion("city"));
		player.SetAchievement("AchVillage", 100f*getAchWorldCompletion("village"));
		player.SetAchievement("AchForest", 100f*getAchWorldCompletion("forest"));
		player.SetAchievement("AchSwamp", 100f*getAchWorldCompletion("swamp"));
		player.SetAchievement("AchMountains", 100f*getAchWorldCompletion("mountains"));
					
		
		//check progress % completion
		float stars = 0;
		float barVal = 0;
		
		// The worlds hold 20, 20, 22, 22 and 16 levels, so barVal totals 300, and 150 stars report
		// 50 percent progress.
		foreach (KeyValuePair<string, string[]> kvp in worldLevelHashtable)
        {
        	string[] s = kvp.Value;
			
			foreach (string level in s){
	
				int levelData = getDataForLevel(level);
					
				if((levelData & 1) == 1)
					stars +=1; //completed
				if((levelData & 2) == 2)
					stars +=1; //time
				if((levelData & 4) == 4)
					stars +=1; //shot
			}
			barVal += 3.0f * kvp.Value.Length;
        }
		

		player.SetStat("StatTotalStars", (int)stars);
		player.SetGameProgress(100f*stars/barVal);

		
		//check gun parts
		float gunParts = 0;
		if(getSecretUnlocked("GUNPART2"))
			gunParts +=1;
		if(getSecretUnlocked("GUNPART3"))
			gunParts +=1;
		if(getSecretUnlocked("GUNPART4"))
			gunParts +=1;
		if(getSecretUnlocked("GUNPART5"))
			gunParts +=1;
		
		// Four gun parts, so three found reports 75.
		player.SetAchievement("AchGunPart", 100f*gunParts/4f);
		
		
		//check secrets
		int secs = 0;
				
		if(getSecretUnlocked("GUNPART2"))
			secs +=1;
		if(getSecretUnlocked("GUNPART3"))
			secs +=1;
		if(getSecretUnlocked("GUNPART4"))
			secs +=1;
		if(getSecretUnlocked("GUNPART5"))
			secs +=1;
		
		if(getSecretUnlocked("GOLDENPURSE"))
			secs +=1;
		if(getSecretUnlocked("GOLDPHONE"))
			secs +=1;
		if(getSecretUnlocked("PINKCD"))
			secs +=1;
		if(getSecretUnlocked("PLANETSHRINE"))
			secs +=1;
		if(getSecretUnlocked("COLAGLASS"))
			secs +=1;
		if(getSecretUnlocked("HUNGRYSAMURAI"))
			secs +=1;
		if(getSecretUnlocked("GRAVES"))
			secs +=1;
		if(getSecretUnlocked("GOLDENBOMBER"))
			secs +=1;
		if(getSecretUnlocked("HIDDENGUN"))
			secs +=1;
		if(getSecretUnlocked("GOLDENKATANA"))
			secs +=1;
		if(getSecretUnlocked("PEARLDAGGER"))
			secs +=1;
		if(getSecretUnlocked("FORESTGUY"))
			secs +=1;
		if(getSecretUnlocked("DRINK"))
			secs +=1;
		if(getSecretUnlocked("SWAMPBUDDY"))
			secs +=1;
		if(getSecretUnlocked("HIDEOUT"))
			secs +=1;
		if(getSecretUnlocked("BIRDSNEST"))
			secs +=1;
		if(getSecretUnlocked("TICKET"))
			secs +=1;
		if(getSecretUnlocked("RITUALDETAILS"))
			secs +=1;
		if(getSecretUnlocked("RITUAL"))
			secs +=1;
		
		// 23 names are checked here, so finding all of them reports 100.
		player.SetStat("StatSecretsCount", secs);
		player.SetAchievement("AchSecrets", 100f*secs/23);//23 secrets total
		
		if(getSecretUnlocked("PEARLDAGGER"))
			player.SetAchievement("AchPearlDagger", 100);
		if(getSecretUnlocked("GRAVES"))
			player.SetAchievement("AchGraves", 100);
		if(getSecretUnlocked("DRINK"))
			player.SetAchievement("AchDrink", 100);
		if(getSecretUnlocked("HUNGRYSAMURAI"))
			player.SetAchievement("AchHungry", 100);
		if(getSecretUnlocked("PLANETSHRINE"))
			player.SetAchievement("AchVisit", 100);
		
		
	}
	
	/// <summary>
	/// For example, levels with data 7, 3 and 5 give completion 7&amp;3&amp;5 = 1, stars 3+2+2 = 7
	/// and count 3.
	/// </summary>
	public static void checkWorldCompletion() {
		
		if(player == null) return;
		
		celebrateWorld = string.Empty;

		foreach (string w in worldLevelHashtable.Keys)
		{
			// Initial values to check
			int levelData = 0;
			// Starting at 7 lets the AND keep only bits every level shares; a world with no levels
			// would keep 7.
			int completion = 7; // Starting with AND logic, start with 111
			int count = 0;
			int stars = 0;
			// Iterate through world levels
			foreach (string s in worldLevelHashtable[w])
			{
				// Grab level data, AND it with completion bit, OR it with count
				levelData = getDataForLevel(s);
				completion &= levelData;
				
				if((levelData & 1) == 1)
					stars++; //completed
				if((levelData & 2) == 2)
					stars++; //time
				if((levelData & 4) == 4)
					stars++; //shot
				
				if(levelData > 0)
					count++;
			}
			worldStarCountHashtable[w] = stars;
			
			// A world that newly reaches its threshold, such as city going from 10 to 11 counted
			// levels, sets celebrateWorld to the next world, overriding a star change found for
			// the same world.
			if(gameInitialized){
				// check if abo indicator changed, set up animation
				if(worldCompletionHashtable[w] != completion)
				{
					celebrateWorld = w;
					Debug.Log("Star Earned : "+celebrateWorld);
				}
				
				//check if newly unlocked world
				if(worldCompletionCountHashtable[w] < worldProgressCountHashtable[w] && worldProgressCountHashtable[w] <= count)
				{
					celebrateWorld = getNextWorldForWorld(w);
				}
			}
			
			
			// Save completion status and count
			worldCompletionCountHashtable[w] = count;
			worldCompletionHashtable[w] = completion;
		}	
		
		//store stats
		if(player != null && player.isInActiveGameplay){
			// Stats are pushed only in active gameplay; the tables are updated either way.
			player.SetStat("StatWorld1Stats", worldCompletionHashtable["city"]);
			player.SetStat("StatWorld2Stats", worldCompletionHashtable["village"]);
			player.SetStat("StatWorld3Stats", worldCompletionHashtable["forest"]);
			player.SetStat("StatWorld4Stats", worldCompletionHashtable["swamp"]);
			player.SetStat("StatWorld5Stats", worldCompletionHashtable["mountains"]);
		}
					
		if(player != null && player.isInActiveGameplay){
			player.SetStat("StatWorld1Stars", worldStarCountHashtable["city"]);
			player.SetStat("StatWorld2Stars", worldStarCountHashtable["village"]);
			player.SetStat("StatWorld3Stars", worldStarCountHashtable["forest"]);
			player.SetStat("StatWorld4Stars", worldStarCountHashtable["swamp"]);
			player.SetStat("StatWorld5Stars", worldStarCountHashtable["mountains"]);
		}
	
	}
	
	// Handles Awake message
	public virtual void Awake()
	{
		// Only the first instance loads the config objects and survives scene loads; the Wii U
		// branch sends the display to the first gamepad channel.
		if(!created)
		{
			// Load Config
			Config.systemConfig = new zaldeLixSystemConfig();
			Config.statsConfig = new zaldeLixStatsConfig();
			Config.achievementsConfig = new zaldeLixAchievementsConfig();
			Config.eventsConfig = new zaldeLixEventsConfig();
			
			OptionsMenu = OptionsMenuGO;
			
			DontDestroyOnLoad(this.gameObject);
			created = true;

			//show on wii u
			if(Platforms.host == Platforms.WiiU){
				
				UnityEngine.WiiU.Core.gamePadSource = UnityEngine.WiiU.Core.WPADChannel.WPAD_CHAN_0; //show gamepad display
				
			}
			
		}
		// Destroy
		else
		{
			// A duplicate that arrives with a later scene is removed, so the static fields keep
			// pointing at the first instance's objects.
			Destroy(this.gameObject);
		}
	}	
	
	// Displays prompts
	public static void ShowPrompt(MessagePromptType promptType)
	{
		// Must run after Start has looked up the prompt objects; each call hides every prompt
		// except the chosen one, and None hides them all.
		Debug.Log("[zaldeLix] > Show prompt: " + promptType);
		
		currentPromptType = promptType;
		
		controllerRecoveryMessagePrompt.Show(promptType == MessagePromptType.ControllerRecovery);
		userRecoveryMessagePrompt.Show(promptType == MessagePromptType.UserRecovery);
		progressNotSavedMessagePrompt.Show(promptType == MessagePromptType.ProgressNotSaved);
		signInMessagePrompt.Show(promptType == MessagePromptType.SignIn);
		loadingMessagePrompt.Show(promptType == MessagePromptType.Loading);
		dataInitFailedMessagePrompt.Show(promptType == MessagePromptType.DataInitFailed);
		dataLoadFailedMessagePrompt.Show(promptType == MessagePromptType.DataLoadFailed);
		dataSaveFailedMessagePrompt.Show(promptType == MessagePromptType.DataSaveFailed);
		gameInterruptedMessagePrompt.Show(promptType == MessagePromptType.GameInterrupted);
		controllerNotSupportedMessagePrompt.Show(promptType == MessagePromptType.ControllerTypeRecovery);
		
		// Re-evaluated on every change, so showing a blocking prompt pauses at once and returning
		// to None or Loading resumes play.
		checkPause();
	}
	
	// Returns current prompt
	public static MessagePromptType GetMessagePromptType()
	{
		return currentPromptType;
	}
    
}
