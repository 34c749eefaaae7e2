/*
 * Sets up one persistent manager object that detects the host platform, creates the config
 * objects, registers platform helpers in Registry and then drives per-frame processing. A nested
 * Debug class adds an on-screen overlay for debug builds. Initialize creates the GameObject, and
 * Unity runs its Awake inside AddComponent, so the screen size, overlay and platform are all set
 * before Initialize picks which helpers to register. Each frame, Update runs Process.TriggerUpdate
 * and then the static onUpdate event. Debug subscribes to that event so that held X+Y combos on
 * connected controllers can clear logs, scroll, switch tabs or wipe PlayerPrefs. Debug also
 * captures Unity log messages into two 30-entry ring buffers, which OnGUI draws through the
 * Overlay next to a checklist of sign-in and controller test steps, and SafeStringBuilder and
 * StringBuilderHelper write that text into fixed-capacity buffers with line-based scrolling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using zaldeLix.Helpers;

namespace zaldeLix
    {
    /// <summary>
    /// The static fields are shared by the single live instance and by the nested Debug classes,
    /// which reach _debugOverlay directly; Awake makes sure only the first instance sets them.
    /// </summary>
    public class tinyManager : MonoBehaviour
        {

        //----------------------------------------------------------------------
        // singleton instance + public access
        //----------------------------------------------------------------------

        private static tinyManager _instance;

        //----------------------------------------------------------------------
        // screen size caching
        //----------------------------------------------------------------------

        private static int _screenWidth;
        /// <summary>
        /// Last screen size seen. In debug builds, Update compares it every frame so the overlay
        /// textures are rebuilt only when the resolution really changes.
        /// </summary>
        private static int _screenHeight;

        //----------------------------------------------------------------------
        // dev overlay
        //----------------------------------------------------------------------

        private static Debug.Overlay _debugOverlay;

        //----------------------------------------------------------------------
        // onUpdate event
        //----------------------------------------------------------------------

        static event System.Action onUpdate;

        //----------------------------------------------------------------------
        // callbacks
        //----------------------------------------------------------------------

        void Awake ()
            {
            // Any instance created after the first destroys its own GameObject and returns early,
            // so the cached screen size, overlay and platform are set only once per run.
            if (_instance != null)
                {
                // Unity defers Destroy until the end of the frame, so the return is what stops
                // this copy from running the rest of Awake.
                Destroy (gameObject);
                return;
                }
            // When the object is created through Initialize, AddComponent runs Awake before it
            // returns, so _instance is already set here and Initialize's own assignment stores the
            // same object again.
            _instance = this;

            // cache screen size
            _screenWidth = Screen.width;
            // The size is cached before the overlay is built, so the first comparison in Update
            // sees no change and does not recreate the textures the overlay constructor just made.
            _screenHeight = Screen.height;

            // create dev overlay
            _debugOverlay = new Debug.Overlay ();

            // set platform
            setPlatform ();

            // make single persistent instance
            DontDestroyOnLoad (gameObject);
            }

        /// <summary>
        /// Only the instance held in _instance clears the singleton and forwards the quit to
        /// Process; any other instance returns without touching shared state.
        /// </summary>
        void OnApplicationQuit ()
            {
            if (_instance != this)
                {
                return;
                }
            _instance = null;

            // This runs after _instance is cleared, so anything reached from TriggerQuit that
            // calls Initialize would find no instance.
            Process.TriggerQuit ();
            }

        /// <summary>
        /// Unity can call OnGUI several times per frame, once per GUI event, and each call rebuilds
        /// the log and checklist text. In non-debug builds nothing is drawn.
        /// </summary>
        void OnGUI ()
            {
            if (Config.isDebugBuild)
                {
                _debugOverlay.Update ();
                }
            }

        /// <summary>
        /// Process updates run before the onUpdate listeners, so Debug.handleUpdate reacts to
        /// controller input after the process step of the same frame.
        /// </summary>
        void Update ()
            {
            // manage processes
            Process.TriggerUpdate ();

            // trigger onUpdate event
            if (onUpdate != null)
                {
                // Debug.handleUpdate is added to this event by the Debug static constructor, so
                // nothing fires here until that constructor has run.
                onUpdate ();
                }

            // resize dev overlay
            if (Config.isDebugBuild)
                {
                // The check runs only in debug builds, so in other builds the cached size keeps
                // its Awake values. For example, going from 1280x720 to 1920x1080 updates both
                // fields and recreates the three background textures once.
                if (_screenWidth != Screen.width || _screenHeight != Screen.height)
                    {
                    _screenWidth = Screen.width;
                    _screenHeight = Screen.height;

                    // Resize recomputes pixel positions, font size and the background textures
                    // from the new screen size.
                    _debugOverlay.Resize ();
                    }
                }
            }

        //----------------------------------------------------------------------
        // general
        //----------------------------------------------------------------------

        void setPlatform ()
            {
            // makes sure the dev platform is set correctly
            var platform = Application.platform;
            // Maps Unity's runtime platform onto the host OS field. Any platform not listed in
            // this chain leaves Platforms.host.os as it was.
            if (platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.WindowsPlayer || platform == RuntimePlatform.WindowsWebPlayer)
                {
                Platforms.host.os = Platforms.OperatingSystem.WINDOWS;
                }
            else if (platform == RuntimePlatform.OSXDashboardPlayer || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXWebPlayer)
                {
                Platforms.host.os = Platforms.OperatingSystem.OSX;
                }
            else if (platform == RuntimePlatform.LinuxPlayer)
                {
                Platforms.host.os = Platforms.OperatingSystem.LINUX;
                }
            else if (platform == RuntimePlatform.XboxOne)
                {
                Platforms.host.os = Platforms.OperatingSystem.XBOXONE;
                }
            else if (platform == RuntimePlatform.PS4)
                {
                Platforms.host.os = Platforms.OperatingSystem.PS4;
                }
            else if (platform == RuntimePlatform.WiiU)
                {
                Platforms.host.os = Platforms.OperatingSystem.WIIU;
                }

            // The current host is kept so that its detected OS survives the next lines.
            // Platforms.host is then replaced by a new Platform that takes its type, features and
            // console flag from Platforms.WiiU and only the OS from the old host.
            var oldHost = Platforms.host;

            // use WiiU as target platform
            Platforms.target = Platforms.WiiU;

            // recreate host instance
            Platforms.host = new Platforms.Platform (Platforms.WiiU.type, oldHost.os, Platforms.WiiU.features, Platforms.WiiU.isConsole);
            }

        //----------------------------------------------------------------------
        // public interfacing
        //----------------------------------------------------------------------

        public static void Initialize ()
            {
            // Only the first call does any work; later calls find _instance set and return. Inside
            // this branch AddComponent runs Awake, and so setPlatform, before the platform
            // comparisons below are made.
            if (_instance == null)
                {
                // create game object
                _instance = new GameObject ("tinyManager").AddComponent <tinyManager> ();

                // create config instances
                Config.systemConfig = new zaldeLixSystemConfig ();
                // The config objects are created only here, after the manager object exists.
                Config.statsConfig = new zaldeLixStatsConfig ();
                Config.achievementsConfig = new zaldeLixAchievementsConfig ();
                Config.eventsConfig = new zaldeLixEventsConfig ();

                // create platform helper instances
                if (Platforms.host == Platforms.XboxOne)
                    {
                    // Each helper is stored in Registry under a string key made of the platform
                    // prefix and the helper role, six per platform. A host that matches none of
                    // the three branches gets no helpers registered.
                    Registry.Register ("XboxOneProcessHelper", new XboxOneProcessHelper ());
                    Registry.Register ("XboxOnePlatformHelper", new XboxOnePlatformHelper ());
                    Registry.Register ("XboxOneControllerHelper", new XboxOneControllerHelper ());
                    Registry.Register ("XboxOneEventsHelper", new XboxOneEventsHelper ());
                    Registry.Register ("XboxOneStorageHelper", new XboxOneStorageHelper ());
                    Registry.Register ("XboxOneUserHelper", new XboxOneUserHelper ());
                    }
                else if (Platforms.host == Platforms.PS4)
                    {
                    Registry.Register ("PS4ProcessHelper", new PS4ProcessHelper ());
                    Registry.Register ("PS4PlatformHelper", new PS4PlatformHelper ());
                    Registry.Register ("PS4ControllerHelper", new PS4ControllerHelper ());
                    Registry.Register ("PS4EventsHelper", new PS4EventsHelper ());
                    Registry.Register ("PS4StorageHelper", new PS4StorageHelper ());
                    Registry.Register ("PS4UserHelper", new PS4UserHelper ());
                    }
                else if (Platforms.host == Platforms.WiiU)
                    {
                    Registry.Register ("WiiUProcessHelper", new WiiUProcessHelper ());
                    Registry.Register ("WiiUPlatformHelper", new WiiUPlatformHelper ());
                    Registry.Register ("WiiUControllerHelper", new WiiUControllerHelper ());
                    Registry.Register ("WiiUEventsHelper", new WiiUEventsHelper ());
                    Registry.Register ("WiiUStorageHelper", new WiiUStorageHelper ());
                    Registry.Register ("WiiUUserHelper", new WiiUUserHelper ());
                    }

                // register tinyManager instance
                Process.RegisterManager (_instance);

                // initialize subsystems
                Debug.Initialize ();
                }
            }

        //======================================================================
        // section for Debug functions
        //======================================================================

        public sealed class Debug
            {
            // scoll speed used for control + up / down
            const float SCROLL_SPEED = 20F;

            // connected controllers
            static List <Controllers.Controller> _controllers;

            // custom loggers
            static Logger _debugLogger;
            /// <summary>
            /// _internalLogger collects only plain Log messages that carry the library prefix,
            /// stored without it. _debugLogger takes every other message.
            /// </summary>
            static Logger _internalLogger;

            // cert check list
            static CertCheckList _certCheckList;

            // initialization state
            static bool _isInitialized;

            //------------------------------------------------------------------
            // class constructor
            //------------------------------------------------------------------

            static Debug ()
                {
                // initalize variables
                _controllers = new List <Controllers.Controller> ();

                // create custom loggers
                _debugLogger = new Logger ();
                // Both loggers exist before logMessageReceived is subscribed further down, so the
                // first callback always has a buffer to write to.
                _internalLogger = new Logger ();

                // create cert check list
                _certCheckList = new CertCheckList ();

                // make sure to catch all log messages
                Application.logMessageReceived += handleLogCallback;

                // register listeners for Controllers class
                Controllers.onConnect += handleControllerConnect;
                // The connect and disconnect handlers keep _controllers in step with the
                // Controllers events, so handleUpdate polls the controllers reported as connected.
                Controllers.onDisconnect += handleControllerDisconnect;

                // register listener for onUpdate event in tinyManager
                tinyManager.onUpdate += handleUpdate;
                }

            //------------------------------------------------------------------
            // public interfacing
            //------------------------------------------------------------------

            public static void Initialize ()
                {
                // Accessing any static member of Debug runs the static constructor first. That
                // makes this call the point where the log, controller and update handlers get
                // subscribed; log messages raised before it are not captured.
                if (!_isInitialized)
                    {
                    _isInitialized = true;
                    }
                }

            //------------------------------------------------------------------
            // callbacks
            //------------------------------------------------------------------

            static void handleLogCallback (string logString, string stackTrace, LogType logType)
                {
                // In non-debug builds every message is dropped, and neither logger grows.
                if (Config.isDebugBuild)
                    {
                    // Only LogType.Log messages with the exact prefix count as internal. A
                    // prefixed warning or error goes to the debug log with its prefix kept.
                    if (logType == LogType.Log && logString.StartsWith ("[zaldeLix] "))
                        {
                        // Substring(11) removes the prefix, which is eleven characters counting
                        // the closing bracket and trailing space. For example, "[zaldeLix] ready"
                        // is stored as "ready".
                        _internalLogger.Log (logString.Substring (11), stackTrace, logType);
                        }
                    else
                        {
                        _debugLogger.Log (logString, stackTrace, logType);
                        }
                    }
                }

            /// <summary>
            /// Repeated connect notifications for the same controller object are ignored, so each
            /// controller appears once in the polled list.
            /// </summary>
            static void handleControllerConnect (Controllers.Controller controller)
                {
                if (!_controllers.Contains (controller))
                    {
                    _controllers.Add (controller);
                    }
                }

            /// <summary>
            /// A disconnect for a controller not in the list does nothing.
            /// </summary>
            static void handleControllerDisconnect (Controllers.Controller controller)
                {
                if (_controllers.Contains (controller))
                    {
                    _controllers.Remove (controller);
                    }
                }

            /// <summary>
            /// Holding X and Y together is the modifier for every debug shortcut in handleUpdate;
            /// without both held, no shortcut fires.
            /// </summary>
            static bool debugButtonsPressed (Controllers.Controller controller)
                {
                return controller.GetButton (Controllers.Controller.Button.X) && controller.GetButton (Controllers.Controller.Button.Y);
                }

            /// <summary>
            /// Each connected controller is checked on its own. The else-if chain lets only one
            /// shortcut fire per controller per frame: Start comes first, then up, down, left and
            /// right on the D-pad, then Back.
            /// </summary>
            static void handleUpdate ()
                {
                for (int i = 0; i < _controllers.Count; i++)
                    {
                    var controller = _controllers [i];

                    // check controller input
                    if (Config.isDebugBuild && debugButtonsPressed (controller))
                        {
                        // Up and down use GetDPad and scale by unscaled frame time, so scrolling
                        // is steady while held. At SCROLL_SPEED 20, one second of holding moves 20
                        // lines whatever the frame rate or time scale. Start, left, right and Back
                        // use the Down variants.
                        if (controller.GetButtonDown (Controllers.Controller.Button.Start))
                            {
                            // clear logs
                            _debugLogger.Clear ();
                            _internalLogger.Clear ();
                            }
                        else if (controller.GetDPad (Controllers.Controller.DPadDirection.Up))
                            {
                            // scroll overlay content up
                            tinyManager._debugOverlay.Scroll (-SCROLL_SPEED * Process.unscaledDeltaTime);
                            }
                        else if (controller.GetDPad (Controllers.Controller.DPadDirection.Down))
                            {
                            // scroll overlay content down
                            tinyManager._debugOverlay.Scroll (SCROLL_SPEED * Process.unscaledDeltaTime);
                            }
                        else if (controller.GetDPadDown (Controllers.Controller.DPadDirection.Left))
                            {
                            // switch to previous overlay tab
                            tinyManager._debugOverlay.PrevTab ();
                            }
                        else if (controller.GetDPadDown (Controllers.Controller.DPadDirection.Right))
                            {
                            // switch to next overlay tab
                            tinyManager._debugOverlay.NextTab ();
                            }
                        else if (controller.GetButtonDown (Controllers.Controller.Button.Back))
                            {
                            // reset persistent data
                            PlayerPrefs.DeleteAll ();
                            // PlayerPrefs.Save writes the emptied preferences to storage right
                            // away instead of waiting for the application to quit.
                            PlayerPrefs.Save ();
                            }
                        }
                    }
                }

            //------------------------------------------------------------------
            // section for CertCheckList class
            //------------------------------------------------------------------

            class CertCheckList : CheckList
                {
                /// <summary>
                /// Sections are added in display order. CheckList.ToString numbers the top-level
                /// Test entries inside each section and letters each run of SubTest entries under
                /// the Test just before them.
                /// </summary>
                public CertCheckList ()
                    {
                    // In this section, "Press A to open Account Picker" prints as 2), the six
                    // SubTests under it print as a) to f), and numbering then resumes with 3).
                    _sections.Add (new Section ("preGameJoining", "Initial player join / pre-game joining", new Test []{
                        new Test ("Press A to start a new game on a controller with noone signed in", "Game should progress past Initial Player Join prompt and display Progress Not Saved prompt"),
                        new Test ("Press A to open Account Picker", "Game should display Account Picker", "XR-112 requires the account picker to be shown if a controller engages with noone signed in"),
                        new SubTest ("Press B to cancel Account Picker", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Select 'Close' to cancel Account Picker", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Press Home button to cancel Account Picker and return to the game", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Select an account and sign in", "Game should resume identifying the selected user as the active player"),
                        new SubTest ("Select 'Add guest'", "Game should resume identifying the selected guest user as the active player"),
                        new SubTest ("Select 'Add new'", "Game should resume identifying the newly added user as the active player"),
                        new Test ("Press B to cancel Progress Not Saved prompt", "Game should either let you play as guest player or return to Initial Player Join prompt"),
                        new Test ("Return to Initial Player Join prompt"),
                        new Test ("Press A to start a new game on a controller with a user signed in", "Game should progress past Initial Player Join prompt and offer a way to identify and change users before active gameplay starts", "XR-113 requires an entry to the account picker before the first profile-related action"),
                        }));
                    // Lettering restarts under the second group, so both groups of six SubTests
                    // print as a) to f), under 1) and 2).
                    _sections.Add (new Section ("midGameJoining", "Mid game joining (optional)", new Test []{
                        new Test ("Press A to join an existing game on a controller with noone signed in", "Game should add a new player, pause and display Account Picker", "XR-112 requires the account picker to be shown if a controller engages with noone signed in"),
                        new SubTest ("Press B to cancel Account Picker", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Select 'Close' to cancel Account Picker", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Press Home button to cancel Account Picker and return to the game", "Game should display Progress Not Saved prompt"),
                        new SubTest ("Select an account and sign in", "Game should resume identifying the selected user as the active player"),
                        new SubTest ("Select 'Add guest'", "Game should resume identifying the selected guest user as the active player"),
                        new SubTest ("Select 'Add new'", "Game should resume identifying the newly added user as the active player"),
                        new Test ("Press A to join an existing game on a controller with a user signed in", "Game should add a new player, pause and display Account Picker"),
                        new SubTest ("Press B to cancel Account Picker", "Game should resume identifying the controller user as the active player"),
                        new SubTest ("Select 'Close' to cancel Account Picker", "Game should resume identifying the controller user as the active player"),
                        new SubTest ("Press Home button to cancel Account Picker and return to the game", "Game should resume identifying the controller user as the active player"),
                        new SubTest ("Select 'Sign out' in Account Picker for a guest user", "Game should resume identifying the controller user as the active player"),
                        new SubTest ("Choose the same user as the user currently signed in on the controller", "Game should resume identifying the selected user as the active player"),
                        new SubTest ("Choose a different user as the user currently signed in on the controller", "Game should resume identifying the selected user as the active player"),
                        }));
                    // Tests built with only an action have a null result, so ToString prints no
                    // expected-result line for them.
                    _sections.Add (new Section ("guestPlayers", "Guest players (optional)", new Test []{
                        new Test ("Start a game on a controller with a user signed in and make sure to sign in as guest player"),
                        new Test ("Press the Home button, sign out through the topleft part of the dashboard and return to the game", "Game should either display Game Interrupted prompt or resume identifying a guest player"),
                        new Test ("Start a game on a controller with noone signed in and make sure to sign in as guest player"),
                        new Test ("Press the Home button, sign in through the topleft part of the dashboard and return to the game", "Game should either display Game Interrupted prompt or resume identifying the controller user as the active player"),
                        }));
                    // Prints as 1) with three lettered sub-steps a) to c), followed by 2).
                    _sections.Add (new Section ("controllerRecovery", "Controller Recovery", new Test []{
                        new Test ("Disconnect (or turn off) controller with a user signed in during a single player game", "Game should display Controller Recovery prompt"),
                        new SubTest ("Reconnect (or turn on) the same controller and press A", "Game should resume"),
                        new SubTest ("Press A on a different controller with noone signed in", "Game should either display Game Interrupted prompt or resume identifying a guest player"),
                        new SubTest ("Press A on a different controller with a different user signed in", "Game should either display Game Interrupted prompt or resume identifying the controller user as the active player"),
                        new Test ("Disconnect (or turn off) controller during a multiplayer game", "Game should display Controller Recovery prompt"),
                        }));
                    _sections.Add (new Section ("userRecovery", "User Recovery", new Test []{
                        new Test ("Start a game and make sure to sign in"),
                        new Test ("Press Home button, sign out through the topleft part of the dashboard and return to the game", "Game should display User Recovery prompt"),
                        new Test ("Return to Initial Player Join prompt"),
                        new Test ("Select 'Sign out' in the account picker for the user signed in on the controller", "Game should pause and display Progress Not Saved prompt"),
                        new Test ("Return to Initial Player Join prompt and make sure to start a multiplayer game where all players are signed in as the same user"),
                        new Test ("Press the Home button, sign out through the topleft part of the dashboard and return to the game", "Game should remove all but one player, pause and display User Recovery prompt"),
                        new Test ("Return to Initial Player Join prompt and make sure to sign in"),
                        new Test ("Sign in on a different console using the same user (forcefully signs out user on the first console)", "Game should pause and display User Recovery prompt, allowing only the already assigned controller"),
                        new Test ("Press A to open Account Picker", "Game should resume and display Account Picker"),
                        }));
                    _sections.Add (new Section ("gameInterrupted", "Game Interrupted", new Test []{
                        new Test ("Trigger by changing users during active gameplay in such a way that the new user does not have access to the current area", "Game should display Game Interrupted prompt"),
                        new Test ("Press A to open Account Picker", "Game should display Account Picker"),
                        new SubTest ("Press B to cancel Account Picker", "Game should display Game Interrupted prompt"),
                        new SubTest ("Choose a different user as the user currently signed in on the controller", "Game should display Game Interrupted prompt"),
                        new SubTest ("Choose the initial user", "Game should resume"),
                        new Test ("Press B to quit", "Game should either return to Initial Player Join prompt or send user to an area of the game he/she does have access to"),
                        }));
                    _sections.Add (new Section ("multipleEvents", "Multiple events at the same time", new Test []{
                        new Test ("Disconnect (or turn off) controller during Progress Not Saved", "Game should switch to Controller Recovery"),
                        new Test ("Disconnect (or turn off) controller during User Recovery", "Game should stay in User Recovery"),
                        new Test ("Sign in on a different console during Controller Recovery", "Game should switch to User Recovery"),
                        new Test ("Press the Home button, sign out through the topleft part of the dashboard and return to the game during Controller Recovery", "Game should switch to User Recovery"),
                        }));
                    // The longest section: steps print as 1) to 9), with the three lettered
                    // sub-steps under 4).
                    _sections.Add (new Section ("resuming", "Resuming from suspended execution state", new Test []{
                        new Test ("Make sure that the power mode is set to instant on and that instant sign in is disabled"),
                        new Test ("Start a game and make sure to sign in and disconnect (or turn off) all other controllers"),
                        new Test ("Put the console into standby", "Console and controller should power off"),
                        new Test ("Power the controller you were using for the game back on", "Console and controller should power on"),
                        new SubTest ("Do not sign in and return to the game", "Game should pause and display User Recovery prompt"),
                        new SubTest ("Sign in as a different user and return to the game", "Game should pause and display User Recovery prompt"),
                        new SubTest ("Turn on a second controller, sign it in as the initial user and return to the game", "Game should resume with the second controller paired to the player"),
                        new Test ("Start a game and make sure to sign in and disconnect (or turn off) all other controllers"),
                        new Test ("Enable instant sign in for the signed in user"),
                        new Test ("Put the console into standby", "Console and controller should power off"),
                        new Test ("Power the controller you were using for the game back on", "Console and controller should power on"),
                        new Test ("Return to the game", "Game should resume"),
                        }));
                    }
                }

            //------------------------------------------------------------------
            // section for CheckList class
            //------------------------------------------------------------------

            class CheckList
                {
                //--------------------------------------------------------------
                // section for Section class
                //--------------------------------------------------------------

                protected class Section
                    {
                    // section identifier
                    string _name;

                    // section title
                    string _title;

                    // section test cases
                    Test [] _tests;

                    //----------------------------------------------------------
                    // constructor
                    //----------------------------------------------------------

                    public Section (string name, string title, Test [] tests)
                        {
                        _name = name;
                        _title = title;
                        _tests = tests;
                        }

                    /// <summary>
                    /// This form stores an empty array rather than null, so ToString can read
                    /// tests.Length without a null check.
                    /// </summary>
                    public Section (string name, string title)
                        {
                        _name = name;
                        _title = title;
                        _tests = new Test [0];
                        }

                    //----------------------------------------------------------
                    // public members
                    //----------------------------------------------------------

                    public string name { get { return _name; } }
                    public string title { get { return _title; } }
                    /// <summary>
                    /// Returns the same array that was passed to the constructor.
                    /// </summary>
                    public Test [] tests { get { return _tests; } }
                    }

                //--------------------------------------------------------------
                // section for SubTest class
                //--------------------------------------------------------------

                protected class SubTest : Test
                    {
                    /// <summary>
                    /// The base constructor leaves _nestingLevel at 0, so every SubTest ends at
                    /// level 1, which isNested reports as true.
                    /// </summary>
                    public SubTest (string action, string result, string comment) : base (action, result, comment)
                        {
                        _nestingLevel += 1;
                        }

                    public SubTest (string action, string result) : base (action, result)
                        {
                        _nestingLevel += 1;
                        }
                    }

                //--------------------------------------------------------------
                // section for Test class
                //--------------------------------------------------------------

                protected class Test
                    {
                    string _action;
                    string _result;
                    string _comment;
                    /// <summary>
                    /// _nestingLevel is 0 for a plain Test and 1 for a SubTest.
                    /// </summary>
                    protected int _nestingLevel;

                    //----------------------------------------------------------
                    // constructor
                    //----------------------------------------------------------

                    public Test (string action, string result, string comment)
                        {
                        _action = action;
                        _result = result;
                        _comment = comment;
                        }

                    public Test (string action, string result)
                        {
                        _action = action;
                        _result = result;
                        }

                    /// <summary>
                    /// An action-only entry leaves result and comment null. ToString treats a null
                    /// result the same as an empty one.
                    /// </summary>
                    public Test (string action)
                        {
                        _action = action;
                        }

                    //----------------------------------------------------------
                    // public members
                    //----------------------------------------------------------

                    public string action { get { return _action; } }
                    public string result { get { return _result; } }
                    public string comment { get { return _comment; } }

                    /// <summary>
                    /// Any level above zero counts as nested. ToString checks only this flag and
                    /// never the depth itself.
                    /// </summary>
                    public bool isNested { get { return _nestingLevel > 0; } }
                    }

                //--------------------------------------------------------------
                // member variables
                //--------------------------------------------------------------

                const int MAX_STRING_SIZE = 32768;
                /// <summary>
                /// One builder per checklist is reused for every render and holds at most 32768
                /// characters; SafeStringBuilder.Append drops any string that would go past that.
                /// </summary>
                SafeStringBuilder _sb;

                /// <summary>
                /// Subclass constructors such as CertCheckList fill this list; the base constructor
                /// only creates it empty.
                /// </summary>
                protected List <Section> _sections;

                //--------------------------------------------------------------
                // constructor
                //--------------------------------------------------------------

                public CheckList ()
                    {
                    // initialize internal string builder
                    _sb = new SafeStringBuilder (MAX_STRING_SIZE);

                    // initialize sections list
                    _sections = new List <Section> ();
                    }

                //--------------------------------------------------------------
                // public members
                //--------------------------------------------------------------

                public string ToString (int scrollLine, bool richText)
                    {
                    _sb.Clear ();
                    // Lines before scrollLine are counted but not written. For example, scrollLine
                    // 2 skips the first section title and the blank line after it, so output
                    // starts at that section's first test.
                    _sb.ScrollTo (scrollLine);

                    for (int i = 0; i < _sections.Count; i++)
                        {
                        var section = _sections [i];

                        // Rich text wraps the section title in a yellow color tag. The Overlay
                        // styles enable rich text, so the tag is interpreted rather than shown.
                        if (richText)
                            {
                            // section color
                            _sb.Append ("<color=#ffff00>");
                            }

                        _sb.Append (section.title);

                        if (richText)
                            {
                            _sb.Append ("</color>");
                            }

                        // The two line breaks end the title line and leave one blank line before
                        // the tests.
                        _sb.AppendLine ();
                        _sb.AppendLine ();

                        // enumerate tests
                        int testCounter = 0;
                        // Both counters restart for every section, so each section's numbering
                        // begins again at 1).
                        int subTestCounter = 0;

                        for (int j = 0; j < section.tests.Length; j++)
                            {
                            var test = section.tests [j];

                            // One tab indents every test line under its section title.
                            _sb.Append ("\t");

                            if (richText)
                                {
                                _sb.Append ("<b>");
                                }

                            // A SubTest takes the next letter and then increments the counter: 0
                            // gives 'a', 1 gives 'b'.
                            if (test.isNested)
                                {
                                // subtest
                                _sb.Append (((char) ('a' + subTestCounter++)).ToString ());
                                }
                            else
                                {
                                // test
                                _sb.Append (++testCounter);
                                // A new top-level Test restarts the lettering, so a run of
                                // SubTests always starts at a) under the Test just before it.
                                subTestCounter = 0;
                                }

                            _sb.Append (") ");
                            _sb.Append (test.action);

                            if (richText)
                                {
                                _sb.Append ("</b>");
                                }

                            // Only a non-empty result adds a second line, indented by two tabs and
                            // set in italics in rich text. The AppendLine that follows then ends
                            // either this line or the action line.
                            if (!String.IsNullOrEmpty(test.result))
                                {
                                // result
                                _sb.AppendLine ();
                                _sb.Append ("\t\t");

                                if (richText)
                                    {
                                    _sb.Append ("<i>");
                                    }

                                _sb.Append (test.result);

                                if (richText)
                                    {
                                    _sb.Append ("</i>");
                                    }
                                }

                            _sb.AppendLine ();
                            }

                        // Two more breaks after the last test leave a blank line before the next
                        // section's title.
                        _sb.AppendLine ();
                        _sb.AppendLine ();
                        }

                    // Returns an empty string when the scroll line is past every line, because
                    // nothing was appended.
                    return _sb.ToString ();
                    }

                /// <summary>
                /// The plain form starts at the top and has no color, bold or italic tags.
                /// </summary>
                public override string ToString ()
                    {
                    return ToString (0, false);
                    }

                /// <summary>
                /// Produces the tagged form that Overlay.Update passes to GUI.Box.
                /// </summary>
                public string ToRichText (int scrollLine)
                    {
                    return ToString (scrollLine, true);
                    }
                }

            //------------------------------------------------------------------
            // section for Logger class
            //------------------------------------------------------------------

            class Logger
                {
                //--------------------------------------------------------------
                // section for LogEntry struct class
                //--------------------------------------------------------------

                struct LogEntry
                    {
                    //----------------------------------------------------------
                    // constructor
                    //----------------------------------------------------------

                    public LogEntry (LogType type, string logString, string stackTrace)
                        {
                        this.type = type;
                        this.logString = logString;
                        this.stackTrace = stackTrace;
                        }

                    //----------------------------------------------------------
                    // member variables
                    //----------------------------------------------------------

                    public LogType type;
                    public string logString;
                    public string stackTrace;
                    }

                //--------------------------------------------------------------
                // member variables
                //--------------------------------------------------------------

                const int MAX_STRING_SIZE = 32768;
                /// <summary>
                /// Ring buffer size: only the 30 most recent messages are kept, and each new one
                /// beyond that overwrites the oldest.
                /// </summary>
                const int MAX_LINES = 30;
                /// <summary>
                /// Shared by ToString and ToRichText, which each clear it before rebuilding, so the
                /// two outputs are never built at once.
                /// </summary>
                SafeStringBuilder _sb;

                LogEntry [] _entries;
                int _currentIndex;
                /// <summary>
                /// _currentIndex is the slot the next entry is written to, so the newest entry is
                /// always one slot before it, wrapped. _numEntries counts stored entries up to
                /// MAX_LINES.
                /// </summary>
                int _numEntries;

                //--------------------------------------------------------------
                // constructor
                //--------------------------------------------------------------

                public Logger ()
                    {
                    // initialize internal string builder
                    _sb = new SafeStringBuilder (MAX_STRING_SIZE);

                    // initialize entries array
                    _entries = new LogEntry [MAX_LINES];

                    // initialize entry vars
                    Clear ();
                    }

                //--------------------------------------------------------------
                // public members
                //--------------------------------------------------------------

                public void Clear ()
                    {
                    // clear entries array
                    for (int i = 0; i < _entries.Length; i++)
                        {
                        // Slots are reset to default entries. Because _numEntries becomes 0, none
                        // of them are read again until they are overwritten.
                        _entries [i] = new LogEntry ();
                        }

                    // reset entry vars
                    _currentIndex = 0;
                    _numEntries = 0;
                    }

                /// <summary>
                /// The defaults let a caller log a bare message as a plain Log entry with an empty
                /// stack trace.
                /// </summary>
                public void Log (string msg, string stackTrace = "", LogType type = LogType.Log)
                    {
                    // create new log entry
                    _entries [_currentIndex] = new LogEntry (type, msg, stackTrace);

                    // jump to next index
                    _currentIndex += 1;
                    // Wraps the write position. After slot 29 the index becomes 30 and wraps to 0,
                    // so the 31st message overwrites the first.
                    while (_currentIndex >= _entries.Length)
                        {
                        _currentIndex -= _entries.Length;
                        }

                    // track number of entries
                    _numEntries += 1;
                    // The count is capped at 30, so once the buffer has wrapped, the readers walk
                    // back over exactly the whole buffer.
                    if (_numEntries >= _entries.Length)
                        {
                        _numEntries = _entries.Length;
                        }
                    }

                public override string ToString ()
                    {
                    _sb.Clear ();

                    // Reading starts one slot before the write position and moves backwards,
                    // wrapping below zero, so the newest message comes first. After 32 messages
                    // _currentIndex is 2, and slots 1, 0, 29, 28 and so on down to 2 are read, 30
                    // in all.
                    int i = _currentIndex - 1;
                    for (int j = 0; j < _numEntries; j++)
                        {
                        while (i < 0)
                            {
                            i += _entries.Length;
                            }

                        _sb.Append (_entries [i].logString);
                        _sb.AppendLine ();

                        i -= 1;
                        }

                    return _sb.ToString ();
                    }

                /// <summary>
                /// Same newest-first walk as ToString, but each message gets a color from its log
                /// type.
                /// </summary>
                public string ToRichText ()
                    {
                    _sb.Clear ();

                    int index = _currentIndex - 1;
                    for (int j = 0; j < _numEntries; j++)
                        {
                        while (index < 0)
                            {
                            index += _entries.Length;
                            }

                        // Errors, exceptions and asserts are red, warnings are yellow, and every
                        // other type is green. Each message closes its own color tag so one color
                        // never runs into the next line.
                        switch (_entries [index].type)
                            {
                            case LogType.Error:
                            case LogType.Exception:
                            case LogType.Assert:
                                // red color, other colors: http://html-color-codes.info/
                                _sb.Append ("<color=#ff0000>");
                            break;

                            case LogType.Warning:
                                // yellow color
                                _sb.Append ("<color=#ffff00>");
                            break;

                            default:
                                // light green color
                                _sb.Append ("<color=#00ff00>");
                            break;
                            }

                        _sb.Append (_entries [index].logString);
                        _sb.Append ("</color>");
                        _sb.AppendLine ();

                        index -= 1;
                        }

                    return _sb.ToString ();
                    }
                }

            //------------------------------------------------------------------
            // section for Overlay class
            //------------------------------------------------------------------

            public sealed class Overlay
                {
                //--------------------------------------------------------------
                // section for OverlayArea struct class
                //--------------------------------------------------------------

                struct OverlayArea
                    {
                    //----------------------------------------------------------
                    // constructor
                    //----------------------------------------------------------

                    public OverlayArea (float posX, float posY, float sizeX, float sizeY, int fontSize, Color backgroundColor)
                        {
                        // Positions and sizes are given as fractions of the current screen and
                        // turned into pixels here. For example, posY 0.5 on a 1080-pixel screen is
                        // 540, and GUI rects count y from the top, so such an area covers the
                        // lower half.
                        position = new Vector2 (posX * Screen.width, posY * Screen.height);
                        size = new Vector2 (sizeX * Screen.width, sizeY * Screen.height);
                        rect = new Rect (position.x, position.y, size.x, size.y);

                        style = new GUIStyle ();
                        style.alignment = TextAnchor.UpperLeft;
                        style.normal.textColor = Color.white;
                        // The font scales from the 1280x720 reference by the smaller of the two
                        // ratios. Size 14 at 1920x1080 gives min(21, 21) = 21, while at 1920x720
                        // it gives min(21, 14) = 14, so text never outgrows the tighter dimension.
                        style.fontSize = (int) Mathf.Min ((float) fontSize * Screen.width / REFERENCE_WIDTH, (float) fontSize * Screen.height / REFERENCE_HEIGHT);
                        style.wordWrap = true;
                        style.richText = true;
                        // Each area gets its own solid texture the size of the area; Resize
                        // destroys these textures before building new ones.
                        style.normal.background = MakeTex ((int) size.x, (int) size.y, backgroundColor);
                        }

                    //----------------------------------------------------------
                    // private members
                    //----------------------------------------------------------

                    Texture2D MakeTex (int width, int height, Color col)
                        {
                        // One Color per pixel: the debug log area at 1920x1080 is 912x540, so
                        // 492,480 entries.
                        var pix = new Color [width * height];

                        for (int i = 0; i < pix.Length; i++)
                            {
                            pix [i] = col;
                            }

                        var result = new Texture2D (width, height);
                        result.SetPixels (pix);
                        // Apply uploads the pixels set above; until it is called, the texture does
                        // not show the fill color.
                        result.Apply ();

                        return result;
                        }

                    //----------------------------------------------------------
                    // public members
                    //----------------------------------------------------------

                    public Vector2 position;
                    public Vector2 size;
                    public Rect rect;
                    public GUIStyle style;
                    }

                //--------------------------------------------------------------
                // member variables
                //--------------------------------------------------------------

                const int REFERENCE_WIDTH = 1280;
                /// <summary>
                /// The reference resolution at which font sizes are used unscaled.
                /// </summary>
                const int REFERENCE_HEIGHT = 720;

                /// <summary>
                /// Light gray at 75% opacity, so the scene stays partly visible behind the text.
                /// </summary>
                readonly Color BACKGROUND_COLOR = new Color (0.65F, 0.65F, 0.65F, 0.75F);

                OverlayArea _debugLogArea;
                OverlayArea _internalLogArea;
                /// <summary>
                /// The two log areas sit side by side in the lower half of the screen, and the
                /// checklist area spans both. Update draws only the areas of the current tab.
                /// </summary>
                OverlayArea _checkListArea;

                /// <summary>
                /// Starts on Log. The Empty tab draws nothing, which hides the overlay.
                /// </summary>
                Tab currentTab;
                /// <summary>
                /// A float, so small per-frame scroll steps add up; it is rounded to a whole line
                /// only when the checklist is drawn.
                /// </summary>
                float scrollLine;

                /// <summary>
                /// NextTab and PrevTab cast between this enum and its index, so they rely on the
                /// values being 0, 1 and 2 with no gaps.
                /// </summary>
                enum Tab {
                    Empty,
                    Log,
                    CheckList
                    }

                //--------------------------------------------------------------
                // constructor
                //--------------------------------------------------------------

                public Overlay ()
                    {
                    // create overlay areas
                    Resize ();

                    // set initial overlay tab
                    currentTab = Tab.Log;
                    }

                //--------------------------------------------------------------
                // public members
                //--------------------------------------------------------------

                public void Update ()
                    {
                    // GUI.depth sets the draw order among OnGUI scripts, and lower values are
                    // drawn in front.
                    GUI.depth = 0;

                    // The Log tab draws both loggers, newest message first, each in its own box.
                    // The checklist tab draws from the rounded scroll line onward; scrolling has
                    // no effect on the log boxes.
                    if (currentTab == Tab.Log)
                        {
                        // render debug log area
                        GUI.Box (_debugLogArea.rect, _debugLogger.ToRichText (), _debugLogArea.style);

                        // render internal zaldeLix log area
                        GUI.Box (_internalLogArea.rect, _internalLogger.ToRichText (), _internalLogArea.style);
                        }
                    else if (currentTab == Tab.CheckList)
                        {
                        // render certification check list area
                        GUI.Box (_checkListArea.rect, _certCheckList.ToRichText (Mathf.RoundToInt (scrollLine)), _checkListArea.style);
                        }
                    }

                /// <summary>
                /// Called from the constructor and whenever a debug build sees the screen size
                /// change.
                /// </summary>
                public void Resize ()
                    {
                    // release the background textures of the previous size
                    if (_debugLogArea.style != null)
                        {
                        // The null-style check skips this on the first call from the constructor,
                        // when all three area structs still hold their defaults.
                        Destroy (_debugLogArea.style.normal.background);
                        Destroy (_internalLogArea.style.normal.background);
                        Destroy (_checkListArea.style.normal.background);
                        }

                    // The debug log box spans 2.5% to 50% of the width in the lower half. The
                    // internal log box mirrors it from 50% to 97.5%, and the checklist box runs
                    // from 2.5% to 97.5%.
                    _debugLogArea = new OverlayArea (0.025F, 0.5F, 0.475F, 0.5F, 14, BACKGROUND_COLOR);
                    _internalLogArea = new OverlayArea (0.5F, 0.5F, 0.475F, 0.5F, 14, BACKGROUND_COLOR);
                    _checkListArea = new OverlayArea (0.025F, 0.5F, 0.95F, 0.5F, 14, BACKGROUND_COLOR);
                    }

                /// <summary>
                /// Cycles Empty, Log, CheckList and back to Empty. Enum.GetValues gives a count of
                /// 3, so from CheckList (2) the index 3 wraps to 0.
                /// </summary>
                public void NextTab ()
                    {
                    int tabIndex = (int) currentTab;
                    int tabCount = Enum.GetValues (currentTab.GetType ()).Length;

                    tabIndex += 1;
                    while (tabIndex >= tabCount)
                        {
                        tabIndex -= tabCount;
                        }

                    currentTab = (Tab) tabIndex;
                    }

                /// <summary>
                /// Cycles the other way: from Empty (0) the index -1 wraps to 2, which is
                /// CheckList.
                /// </summary>
                public void PrevTab ()
                    {
                    int tabIndex = (int) currentTab;
                    int tabCount = Enum.GetValues (currentTab.GetType ()).Length;

                    tabIndex -= 1;
                    while (tabIndex < 0)
                        {
                        tabIndex += tabCount;
                        }

                    currentTab = (Tab) tabIndex;
                    }

                public void Scroll (float delta)
                    {
                    scrollLine += delta;
                    if (scrollLine < 0F)
                        {
                        scrollLine = 0F;
                        }
                    }
                }

            //======================================================================
            // section for SafeStringBuilder class
            //======================================================================

            public sealed class SafeStringBuilder
                {
                //--------------------------------------------------------------
                // member variables
                //--------------------------------------------------------------

                StringBuilder _sb;
                /// <summary>
                /// _maxLength equals the builder's fixed capacity and is the limit Append(string)
                /// checks before writing.
                /// </summary>
                int _maxLength;
                string _sbString;
                /// <summary>
                /// _sbString caches the last string built and _isChanged records whether the
                /// builder was written since then. Repeated ToString calls with no change return
                /// the same string object.
                /// </summary>
                bool _isChanged;

                int _scrollLine;
                /// <summary>
                /// _scrollLine is the first line to keep. _currentLine counts the line breaks
                /// requested since the last Clear or ScrollTo. Text is written only while
                /// _currentLine is at least _scrollLine.
                /// </summary>
                int _currentLine;

                //--------------------------------------------------------------
                // constructor for creating a new SafeStringBuilder object
                // with a given capacity
                //--------------------------------------------------------------

                public SafeStringBuilder (int capacity)
                    {
                    // fixed size StringBuilder to avoid additional memory allocations
                    _sb = new StringBuilder (capacity, capacity);
                    // A StringBuilder whose maxCapacity equals its capacity cannot grow.
                    // Append(string) checks the length first, so text that would go past the limit
                    // is dropped instead.
                    _maxLength = capacity;
                    // Starts the cache at the empty string, so ToString has a valid value before
                    // anything is appended.
                    _sbString = _sb.ToString ();
                    _isChanged = false;
                    }

                //--------------------------------------------------------------
                // ToString()
                //--------------------------------------------------------------

                public override string ToString ()
                    {
                    // An empty builder returns String.Empty without touching the cache.
                    if (_sb.Length > 0)
                        {
                        // The string is rebuilt only when the builder was appended to or cleared
                        // since the last call.
                        if (_isChanged)
                            {
                            // copy internal StringBuilder into string
                            _sbString = _sb.ToString ();
                            _isChanged = false;
                            }

                        return _sbString;
                        }

                    return String.Empty;
                    }

                //--------------------------------------------------------------
                // Clear()
                //--------------------------------------------------------------

                public void Clear ()
                    {
                    // reset internal StringBuilder
                    _sb.Length = 0;
                    _isChanged = true;

                    // Clear also drops the scroll offset, so a caller that wants an offset must
                    // call ScrollTo after Clear.
                    _scrollLine = 0;
                    _currentLine = 0;
                    }

                public void ScrollTo (int scrollLine)
                    {
                    _scrollLine = scrollLine;
                    _currentLine = 0;
                    }

                //--------------------------------------------------------------
                // Append()
                //--------------------------------------------------------------

                public void Append (string value)
                    {
                    // Null, overflowing and scrolled-off strings are dropped whole, never cut
                    // short. With 32760 characters stored, a 10-character string is skipped, while
                    // a later 8-character one still fits exactly.
                    if (value != null && _sb.Length + value.Length <= _maxLength && _currentLine >= _scrollLine)
                        {
                        _sb.Append (value);
                        _isChanged = true;
                        }
                    }

                public void Append (bool value)
                    {
                    // Uses the .NET "True" and "False" strings and goes through the string
                    // overload, so the same length and scroll checks apply.
                    Append (value ? Boolean.TrueString : Boolean.FalseString);
                    }

                /// <summary>
                /// Integers go through StringBuilderHelper, which writes digit characters straight
                /// into the builder without creating an intermediate string.
                /// </summary>
                public void Append (int value)
                    {
                    if (_currentLine >= _scrollLine)
                        {
                        StringBuilderHelper.AppendNum (_sb, value);
                        _isChanged = true;
                        }
                    }

                /// <summary>
                /// Uses StringBuilder's own ulong formatting, and only the scroll check applies.
                /// </summary>
                public void Append (ulong value)
                    {
                    if (_currentLine >= _scrollLine)
                        {
                        _sb.Append (value);
                        _isChanged = true;
                        }
                    }

                /// <summary>
                /// Floats are written with the helper's default five decimal places, so 1.5 appears
                /// as 1.50000.
                /// </summary>
                public void Append (float value)
                    {
                    if (_currentLine >= _scrollLine)
                        {
                        StringBuilderHelper.AppendNum (_sb, value);
                        _isChanged = true;
                        }
                    }

                //--------------------------------------------------------------
                // AppendLine()
                //--------------------------------------------------------------

                public void AppendLine ()
                    {
                    // Every call advances _currentLine, visible or not, and that is how text
                    // before the scroll line is skipped. The newline goes through Append(string),
                    // so it obeys the length limit too.
                    if (_currentLine >= _scrollLine)
                        {
                        this.Append ("\n");
                        }
                    _currentLine += 1;
                    }
                }

            //======================================================================
            // section for StringBuilderHelper class
            //======================================================================

            public sealed class StringBuilderHelper
                {
                /// <summary>
                /// Digit characters indexed by digit value, enough for any base up to 16.
                /// </summary>
                static readonly char [] ms_digits = {
                    '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
                };

                /// <summary>
                /// Used by the float overloads that take no decimal count, including
                /// SafeStringBuilder.Append(float).
                /// </summary>
                static readonly uint ms_default_decimal_places = 5;
                static readonly char ms_default_pad_char = '0';

                //--------------------------------------------------------------
                // AppendNum()
                //--------------------------------------------------------------

                public static void AppendNum (StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char, uint base_val)
                    {
                    // pad amount must be at least zero
                    // base must be between 0 and 16, otherwise the digits array will be read out of bounds
                    if (pad_amount >= 0 && base_val > 0 && base_val <= 16)
                        {
                        // calculate number of digits this uint contains
                        uint num_digits = 0;
                        // The do-while counts at least one digit, so zero prints as "0". For
                        // example, 255 in base 10 divides to 25, 2 and 0, which gives three
                        // digits.
                        uint decreased_val = uint_val;

                        do
                            {
                            decreased_val /= base_val;
                            num_digits++;
                            }
                        while (decreased_val > 0);

                        // pad beginning of number to reach minimum padding requirement first
                        string_builder.Append (pad_char, (int) Math.Max (pad_amount, num_digits));

                        // Digits are written right to left over the padding just appended, so the
                        // leading positions keep the pad char. 42 with pad 5 appends "00000" and
                        // then sets the last two characters, giving 00042; 255 in base 16 gives
                        // FF.
                        int string_pos = string_builder.Length;
                        while (num_digits > 0)
                            {
                            --string_pos;
                            string_builder [string_pos] = ms_digits [uint_val % base_val];
                            uint_val /= base_val;
                            --num_digits;
                            }
                        }
                    }

                /// <summary>
                /// Plain decimal form with no padding.
                /// </summary>
                public static void AppendNum (StringBuilder string_builder, uint uint_val)
                    {
                    AppendNum (string_builder, uint_val, 0, ms_default_pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, uint uint_val, uint pad_amount)
                    {
                    AppendNum (string_builder, uint_val, pad_amount, ms_default_pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, uint uint_val, uint pad_amount, char pad_char)
                    {
                    AppendNum (string_builder, uint_val, pad_amount, pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, int int_val, uint pad_amount, char pad_char, uint base_val)
                    {
                    // pad amount must be at least zero
                    // base must be between 0 and 16, otherwise the digits array will be read out of bounds
                    if (pad_amount >= 0 && base_val > 0 && base_val <= 16)
                        {
                        if (int_val < 0)
                            {
                            // The sign is written before any padding, so -5 with pad 3 prints as
                            // -005.
                            string_builder.Append ('-');
                            // For int.MinValue, -1 - int_val is 2147483647, and in an unchecked
                            // context the +1 wraps back to int.MinValue, which casts to uint
                            // 2147483648. For -5 the expression gives 5.
                            uint uint_val = (uint) (-1 - int_val + 1); // explicitly handle negation of max, negative int to ensure positive result

                            AppendNum (string_builder, uint_val, pad_amount, pad_char, base_val);
                            }
                        else
                            {
                            AppendNum (string_builder, (uint) int_val, pad_amount, pad_char, base_val);
                            }
                        }
                    }

                /// <summary>
                /// Plain decimal form used by SafeStringBuilder.Append(int), and so by the
                /// checklist numbering.
                /// </summary>
                public static void AppendNum (StringBuilder string_builder, int int_val)
                    {
                    AppendNum (string_builder, int_val, 0, ms_default_pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, int int_val, uint pad_amount)
                    {
                    AppendNum (string_builder, int_val, pad_amount, ms_default_pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, int int_val, uint pad_amount, char pad_char)
                    {
                    AppendNum (string_builder, int_val, pad_amount, pad_char, 10);
                    }

                public static void AppendNum (StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount, char pad_char)
                    {
                    // pad amount must be at least zero
                    if (pad_amount >= 0)
                        {
                        // just round nearest integer
                        if (decimal_places == 0)
                            {
                            int int_val;
                            // With no decimals the value rounds half away from zero: 2.5 gives 3
                            // and -2.5 gives -3.
                            if (float_val >= 0.0f)
                                {
                                int_val = (int) (float_val + 0.5f);
                                }
                            else
                                {
                                int_val = (int) (float_val - 0.5f);
                                }

                            AppendNum (string_builder, int_val, pad_amount, pad_char, 10);
                            }
                        else
                            {
                            // round at the last decimal place first, so that a fraction rounding up carries into the integer part
                            float_val += (float_val >= 0.0f ? 0.5f : -0.5f) / (float) Math.Pow (10, decimal_places);

                            // integer part of number
                            int integer_val = (int) float_val;

                            // an integer part of zero carries no sign
                            if (float_val < 0.0f && integer_val == 0)
                                {
                                // The int cast truncates toward zero, so values between -1 and 0
                                // lose their sign in integer_val. For example, -0.5 with one
                                // decimal becomes -0.55 after rounding, its integer part is 0, and
                                // this extra minus makes the output -0.5.
                                string_builder.Append ('-');
                                }

                            // pad_amount and pad_char apply only to the integer part. 7.5 with pad
                            // 3 and one decimal prints as 007.5.
                            AppendNum (string_builder, integer_val, pad_amount, pad_char, 10);
                            string_builder.Append ('.');

                            // fractional part of number
                            float fractional_val = Math.Abs (float_val - integer_val);
                            // The original count is kept because the loop below runs
                            // decimal_places down to zero. For example, 1.996 with two decimals
                            // rounds to 2.001, so the integer part is 2 and the fraction 0.1 casts
                            // to 0, padded to "00", which gives 2.00.
                            uint num_decimal_places = decimal_places;

                            // Shifts the wanted decimals in front of the point. 3.14159 with two
                            // decimals becomes 3.14659 after rounding; its fraction 0.14659 times
                            // 100 is 14.659, which casts to 14 and prints 3.14.
                            do
                                {
                                fractional_val *= 10;
                                decimal_places--;
                                }
                            while (decimal_places > 0);

                            // keep leading zeros of the fractional part
                            AppendNum (string_builder, (uint) fractional_val, num_decimal_places, '0', 10);
                            }
                        }
                    }

                /// <summary>
                /// Default form with five decimals and no padding; it is the overload
                /// SafeStringBuilder.Append(float) reaches.
                /// </summary>
                public static void AppendNum (StringBuilder string_builder, float float_val)
                    {
                    AppendNum (string_builder, float_val, ms_default_decimal_places, 0, ms_default_pad_char);
                    }

                public static void AppendNum (StringBuilder string_builder, float float_val, uint decimal_places)
                    {
                    AppendNum (string_builder, float_val, decimal_places, 0, ms_default_pad_char);
                    }

                public static void AppendNum (StringBuilder string_builder, float float_val, uint decimal_places, uint pad_amount)
                    {
                    AppendNum (string_builder, float_val, decimal_places, pad_amount, ms_default_pad_char);
                    }
                }  
            }
        }
    }
