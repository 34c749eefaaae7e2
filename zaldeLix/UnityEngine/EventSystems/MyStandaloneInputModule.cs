/*
 * Turns one player's gamepad into Unity UI navigation and a set of static, per-button queries that
 * gameplay and menu code call directly. Every query resolves the controller through the player set
 * by SetPlayer and returns false or zero when there is none. Many queries also return false or
 * zero while the options-menu flag is set. The EventSystem drives the instance side: UpdateModule
 * records trigger edges and cheat-combo timers each frame, and Process sends update, move and
 * submit events to the selected object. All state is static and shared, and only the first
 * instance survives scene loads.
 */
using UnityEngine;
using static zaldeLix.Players;
using static zaldeLix.Controllers;

namespace UnityEngine.EventSystems
{
    [AddComponentMenu("Event/My Standalone Input Module")]
    public class MyStandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Source of every controller query; stays null until SetPlayer is called, and while null
        /// every getter returns false or 0.
        /// </summary>
        private static Player _player;                  // the player that accesses that class

        // cheat mode variables
        private static bool _inCheatMode;               // are cheats activated?
        /// <summary>
        /// Accumulates scaled Time.deltaTime while the full toggle combo is held and resets to zero
        /// as soon as any part of it is released.
        /// </summary>
        private static float _cheatToggleDownTime;      // time that the key combination to toggle cheats was pressed down
        /// <summary>
        /// These three timers add Time.unscaledDeltaTime, so unlike the toggle timer they keep
        /// growing while Time.timeScale is zero.
        /// </summary>
        private static float cheatKey1DownTime;         // time that the key combo for cheat key 1 has been held down
        private static float cheatKey2DownTime;         // time that the key combo for cheat key 2 has been held down
        private static float cheatKey3DownTime;         // time that the key combo for cheat key 3 has been held down

        // L/R trigger down tracker (for the menu system)
        private static bool _isLeftTriggerDown;
        /// <summary>
        /// The "was" flags hold the previous frame's trigger state; UpdateModule copies the "is"
        /// flags into them before sampling again, which gives one-frame press edges.
        /// </summary>
        private static bool _wasLeftTriggerDown;
        private static bool _isRightTriggerDown;
        private static bool _wasRightTriggerDown;

        // audio clips

        private static AudioClip _cheatToggleAudioClip;
        
        /// <summary>
        /// Static, so it outlives the first instance and marks that a surviving module already
        /// exists across scene loads.
        /// </summary>
        private static bool created = false;
        
		/// <summary>
		/// While true, the gameplay-style queries (back, ok, cancel, trigger, jump, snap, gun
		/// colour, quick, restart, look and move axes) report nothing; submit, start, menu
		/// navigation and look axes still pass through.
		/// </summary>
		private static bool _optionsMenuMenuEnabled = false;

        /// <summary>
        /// Unscaled time after which a held stick may send the next move event; only the instance
        /// runs Process, so this stays per instance.
        /// </summary>
        private float m_NextAction;

        protected MyStandaloneInputModule()
        {
        }
		
		/// <summary>
		/// Write-only; external code sets it when the options menu opens or closes, and only the
		/// query methods in this class read the backing field.
		/// </summary>
		static public bool optionsMenuEnabled
		{
			set { _optionsMenuMenuEnabled = value; }
		}
        // executes when object is added to a scene. sets values
        protected override void Awake()
        {
            _cheatToggleAudioClip = (AudioClip)Resources.Load("horse", typeof(AudioClip));
            
            // The first module to wake resets all static input state and keeps itself alive; any
            // later copy, for example from reloading a scene that contains one, destroys its own
            // GameObject.
            if (!created)
            {
                _isLeftTriggerDown = _wasLeftTriggerDown = false;
                _isRightTriggerDown = _wasRightTriggerDown = false;
                // Cheat mode starts on in the editor and in development builds and off in release
                // builds.
                _inCheatMode = Debug.isDebugBuild;
                _cheatToggleDownTime = 0.0f;
                cheatKey1DownTime = cheatKey2DownTime = cheatKey3DownTime = 0.0f;

                // Keeps the module across scene loads so the static state and the selected-object
                // handling continue without a new instance.
                DontDestroyOnLoad(gameObject);
                created = true;
            }
            else
            {
                Destroy(gameObject);
            }

        }
        
        public static AudioClip menuItemSound;
		public static AudioSource classAudio;

        /// <summary>
        /// Loads the clip that SendSubmitEventToSelectedObject plays on submit; call it before the
        /// first submit, since Awake does not load this clip.
        /// </summary>
        public static void Initialize()
        {
            menuItemSound = Resources.Load("menuButton", typeof(AudioClip))as AudioClip;
        }

        // Sets the player so it'll take input from that controller
        public static void SetPlayer(Player player)
        {
            _player = player;
        }

        /// <summary>
        /// Single lookup point for the active controller; each query calls it afresh, so a
        /// SetPlayer call takes effect on the next query.
        /// </summary>
        static zaldeLix.Controllers.Controller getController()
        {
            if (_player == null)
            {
                return null;
            }

            return _player.controller;
        }

        // Returns "true" the first time when you press the submit (A) Button down.
        public static bool GetSubmitKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.A);
        }

        // Returns "true" the first time when you press the back (Back) Button down.
        public static bool GetBackKeyDown()
        {
        	// Back is suppressed while the options menu is enabled, which also keeps back presses
        	// from activating the module or sending cancel events.
        	if(_optionsMenuMenuEnabled)
        	{
        		return false;
        	}
        	
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.Back);
        }

        // Returns "true" the first time when you press the menu key (Start) down.
        public static bool GetMenuKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.Start);
        }
        

        /// <summary>
        /// Reads the same A button as GetSubmitKeyDown but is gated by the options-menu flag, so
        /// the two differ only while that menu is open.
        /// </summary>
        public static bool GetOkKeyDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.A);
            
        }
        
        public static bool GetCancelKeyDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.B);
            
        }

        /// <summary>
        /// Ungated A-button query for menus, returning the same value as GetSubmitKeyDown.
        /// </summary>
        public static bool GetMenuSelectKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.A);
        }

        /// <summary>
        /// Unlike GetBackKeyDown, this accepts either Back or B and is not gated, so it still fires
        /// while the options menu is enabled.
        /// </summary>
        public static bool GetMenuBackKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.Back) ||
                controller.GetButtonDown(Controller.Button.B);
        }

        /// <summary>
        /// These D-pad edges also feed AllowMoveEventProcessing and GetRawMoveVector, so a D-pad
        /// press both bypasses the move rate limit and overrides the stick direction.
        /// </summary>
        public static bool GetMenuUpKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Up);
        }
        
        public static bool GetMenuDownKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Down);
        }
        
        
        public static bool GetMenuLeftKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Left);
        }
        
        
        public static bool GetMenuRightKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Right);
        }
        
        /// <summary>
        /// Fires on a fresh right-trigger press or on an A, B or right-bumper press; the trigger
        /// part depends on UpdateModule having run this frame.
        /// </summary>
        public static bool GetTriggerKeyDown()
        {
        	if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            // Example: the right trigger reads 0.3 on frame 1, giving is true and was false, so
            // this returns true; on frame 2 it still reads 0.3, was is now true, and only the
            // buttons can make it true.
            return (_isRightTriggerDown && !_wasRightTriggerDown) ||
                   controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.A) ||
                   controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.B) ||
                    controller.GetButtonDown(Controller.Button.RightBumper);
        }
        
        /// <summary>
        /// Reads the same left-stick axis as GetAxisMoveX, but with no options-menu gate, so menus
        /// can still be navigated by stick while gameplay movement reads zero.
        /// </summary>
        public static float GetMenuMoveX()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }

            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftStickX);
        }
        
        public static float GetMenuMoveY()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }

            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftStickY);
        }
        
        // Jump Key Query Functions (returns whether Jump Key has been triggered)
        public static bool GetJumpKey()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            // Level test, not an edge: this returns true on every frame the left trigger stays
            // above 0.25, using the same threshold as the trigger tracking in UpdateModule.
            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftTrigger) > 0.25f;
        }
        
        public static bool GetSnapKeyDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            // Press edge of the left bumper; GetSnapKey below reports the held state of the same
            // button.
            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.LeftBumper);
        }

        public static bool GetSnapKey()
        {
        	if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButton(zaldeLix.Controllers.Controller.Button.LeftBumper);     
        }

        /// <summary>
        /// Ten actions per second gives a 0.1 second gap between repeated stick-driven move events
        /// in SendMoveEventToSelectedObject.
        /// </summary>
        private const float m_InputActionsPerSecond = 10f;

        public static bool GetNextGunColorDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            // The D-pad is shared with menu navigation: with the options menu closed, one Down
            // press reports true here and in GetMenuDownKeyDown, and Up likewise for the previous
            // colour.
            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Down);
        }

        public static bool GetPrevGunColorDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Up);
        }

        public static bool GetQuickXLeftDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            // Left and right D-pad edges, shared with GetMenuLeftKeyDown and GetMenuRightKeyDown
            // in the same way.
            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Left);
        }

        public static bool GetQuickXRightDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetDPadDown(zaldeLix.Controllers.Controller.DPadDirection.Right);
        }

        public static bool GetRestartKeyDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.X);
        }

        public static bool GetLookKeyDown()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return false;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }

            return controller.GetButtonDown(zaldeLix.Controllers.Controller.Button.Y);
        }
		
        // Axis Move Control Functions (return values between -1 and 1) 
        public static float GetAxisMoveX()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	// Returns exactly 0 while the options menu is enabled, which also stops stick
		    	// motion from counting in ShouldActivateModule.
		    	return 0;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }

            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftStickX);
        }

        public static float GetAxisMoveY()
        {
		    if(_optionsMenuMenuEnabled)
		    {
		    	return 0;
		    }
		    
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }

            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftStickY);
        }
		
		// Axis Look Control Functions (return values between -1 and 1) 
        public static float GetAxisLookX()
        {
            // Look axes have no options-menu gate and read the right stick directly.
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }


            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.RightStickX);
        }

        public static float GetAxisLookY()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return 0.0f;
            }

            return controller.GetAxis(zaldeLix.Controllers.Controller.Axis.RightStickY);
        }

        // Cheat Mode Key Query Functions
        static bool getCheatToggleKeyDown()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }


            // The combo needs A, B, X and Y all held and both triggers past 0.5 on the raw axis;
            // releasing any one resets the timer to zero.
            if (controller.GetButton(zaldeLix.Controllers.Controller.Button.A) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.B) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.X) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.Y) &&
                controller.GetAxisRaw(zaldeLix.Controllers.Controller.Axis.LeftTrigger) > 0.5f &&
                controller.GetAxisRaw(zaldeLix.Controllers.Controller.Axis.RightTrigger) > 0.5f)
            {
                // Accumulates once per call, so the count reaches real seconds only if this runs
                // once per frame, as it does from UpdateModule; since it uses scaled time, it does
                // not advance while Time.timeScale is zero.
                _cheatToggleDownTime += Time.deltaTime;
            }
            else
            {
                _cheatToggleDownTime = 0.0f;
            }

            // Example: at 60 frames per second with timeScale 1, the combo must stay held for just
            // over 1800 frames; the timer then restarts, so holding another 30 seconds toggles
            // again.
            if (_cheatToggleDownTime > 30.0f)
            {
            	// Plays through classAudio, which must be assigned before the combo completes.
            	classAudio.PlayOneShot(_cheatToggleAudioClip);

                _cheatToggleDownTime = 0.0f;
                return true;
            }

            return false;
        }

        public static bool GetCheatKey1Down()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }


            // Hold timing only runs in cheat mode; outside it the timer keeps its last value until
            // the next reset.
            if (!_inCheatMode)
            {
                return false;
            }

            if (controller.GetButton(zaldeLix.Controllers.Controller.Button.LeftBumper) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.RightBumper))
            {
                // Like the other cheat keys, this adds time on every call, so calling it more than
                // once per frame shortens the hold needed.
                cheatKey1DownTime += Time.unscaledDeltaTime;
            }
            else
            {
                cheatKey1DownTime = 0.0f;
            }

            // Needs more than 5 unscaled seconds of both bumpers held; it reports true once, then
            // the timer restarts, so a continued hold fires again after another 5 seconds.
            if (cheatKey1DownTime > 5.0f)
            {
                cheatKey1DownTime = 0.0f;
                return true;
            }

            return false;
        }
        
        public static bool GetCheatKey2Down()
        {
            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }


            if (!_inCheatMode)
            {
                return false;
            }

            if (controller.GetButton(zaldeLix.Controllers.Controller.Button.Y) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.RightBumper))
            {
                cheatKey2DownTime += Time.unscaledDeltaTime;
            }
            else
            {
                cheatKey2DownTime = 0.0f;
            }

            if (cheatKey2DownTime > 5.0f)
            {
                cheatKey2DownTime = 0.0f;
                return true;
            }

            return false;
        }
        
        public static bool GetCheatKey3Down()
        {
            // Checks cheat mode before the controller, the reverse of keys 1 and 2; both checks
            // must pass either way, so the result is the same.
            if (!_inCheatMode)
            {
                return false;
            }

            zaldeLix.Controllers.Controller controller = getController();

            if (controller == null)
            {
                return false;
            }


            if (controller.GetButton(zaldeLix.Controllers.Controller.Button.RightBumper) &&
                controller.GetButton(zaldeLix.Controllers.Controller.Button.Start))
            {
                cheatKey3DownTime += Time.unscaledDeltaTime;
            }
            else
            {
                cheatKey3DownTime = 0.0f;
            }

            if (cheatKey3DownTime > 5.0f)
            {
                cheatKey3DownTime = 0.0f;
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Seconds during which Process swallows all UI input; it starts negative so OpenToRebind
        /// depends only on rebinding until a rebind mode change sets it.
        /// </summary>
        private static float cooldown = -1.0f;
        /// <summary>
        /// Name of the binding being rebound, or empty when no rebind is in progress.
        /// </summary>
        private static string rebinding = string.Empty;

        public static bool OpenToRebind()
        {
            // True only once a rebind key is set and the 0.4 second cooldown has counted past
            // zero, so the press that opened rebind mode is not taken as the new binding.
            return rebinding != string.Empty && cooldown < 0.0f;
        }

        public static bool GameInputActive()
        {

            return true;
        }

        public static string Rebinding()
        {
            return rebinding;
        }

        public static void EnterRebindMode(string key)
        {
            // Entering and leaving rebind mode both start a 0.4 second cooldown; for example, at
            // 60 frames per second Process skips about 24 frames before UI events resume.
            cooldown = 0.4f;
            rebinding = key;
        }

        public static void ExitRebindMode()
        {
            cooldown = 0.4f;
            rebinding = string.Empty;
        }


        // checks for special input and takes apropriate actions
        public override void UpdateModule()
        {
            // Called by the EventSystem every frame; it toggles cheat mode when the long combo
            // completes and then refreshes the trigger edge state used by GetTriggerKeyDown.
            if (getCheatToggleKeyDown())
            {
                _inCheatMode = !_inCheatMode;
            }

            // Calling GetCheatKey3Down here advances its hold timer every frame while cheat mode
            // is on, so any other caller in the same frame adds a second delta.
            if (_inCheatMode && GetCheatKey3Down())
            {
            }

            // Shifting current into previous before sampling is what makes "is and not was" true
            // for exactly one frame per press.
            _wasLeftTriggerDown = _isLeftTriggerDown;
            _wasRightTriggerDown = _isRightTriggerDown;

            Controller controller = getController();

            // Uses the smoothed axis with a 0.25 threshold; with no controller, both flags read
            // false, so a later reconnect starts with no pending press.
            _isLeftTriggerDown = controller != null && controller.GetAxis(zaldeLix.Controllers.Controller.Axis.LeftTrigger) > 0.25f;
            _isRightTriggerDown = controller != null && controller.GetAxis(zaldeLix.Controllers.Controller.Axis.RightTrigger) > 0.25f;

        }

        public override bool IsModuleSupported()
        {
            return true;
        }

        public override bool ShouldActivateModule()
        {
            // The base check runs first; a false result there ends the check before any controller
            // input is read.
            if (!base.ShouldActivateModule())
            {
                return false;
            }

            // The module takes over on a submit or back press or on any non-zero left-stick
            // movement; because of the options-menu gate, only submit can activate it while that
            // menu is open.
            var shouldActivate = GetSubmitKeyDown();

            shouldActivate |= GetBackKeyDown();

            shouldActivate |= !Mathf.Approximately(GetAxisMoveX(), 0.0f);
            shouldActivate |= !Mathf.Approximately(GetAxisMoveY(), 0.0f);

            return shouldActivate;
        }

        public override void ActivateModule()
        {
            base.ActivateModule();

            // Restores the current selection, falling back to the last and then to the first
            // selected object, so a gamepad user always starts on some control when one is set.
            var toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null)
                toSelect = eventSystem.lastSelectedGameObject;
            if (toSelect == null)
                toSelect = eventSystem.firstSelectedGameObject;

            // Clearing to null first makes the EventSystem send deselect and then select again
            // even when toSelect was already current, so its select handlers run anew.
            eventSystem.SetSelectedGameObject(null, GetBaseEventData());
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            ClearSelection();
        }

        /// <summary>
        /// Process update, move and submit events.
        /// </summary>
        public override void Process()
        {
            // During a rebind cooldown the whole frame is skipped, including the update event, and
            // the timer counts down in scaled time.
            if (cooldown > 0.0f)
            {
                cooldown = cooldown - Time.deltaTime;
                return;
            }

            if (!GameInputActive())
                return;

            bool usedEvent = SendUpdateEventToSelectedObject();
            // check for move after sending the update event; this forwards the update event first
            // ISelectHandlers or IMoveHandlers on objects will trigger actions / selection state
            // on the update phase before the move phase.
            if (eventSystem.sendNavigationEvents)
            {
                // Move is tried only if the update event was not used, and submit only if neither
                // update nor move was used, so one frame sends at most one of move or submit once
                // an earlier event is used.
                if (!usedEvent)
                    usedEvent |= SendMoveEventToSelectedObject();

                if (!usedEvent)
                    SendSubmitEventToSelectedObject();
            }

            ProcessMouseEvent();
        }

        /// <summary>
        /// Process submit keys.
        /// </summary>
        private bool SendSubmitEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
            // Submit also plays menuItemSound through classAudio, so both must be set up before
            // the first submit.
            if (GetSubmitKeyDown())
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
                classAudio.PlayOneShot(menuItemSound);
            }

            // Submit and back are tested separately, so both events can reach the object in the
            // same frame.
            if (GetBackKeyDown())
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);

            // Both events share one event data object, so this reports true if either handler
            // marked it used.
            return data.used;
        }

        private bool AllowMoveEventProcessing(float time)
        {
            bool allow = false;

            // Any D-pad press bypasses the repeat timer, so tapping navigates immediately;
            // otherwise movement waits until the unscaled time passes m_NextAction.
            allow = GetMenuUpKeyDown() || GetMenuDownKeyDown();
            allow |= GetMenuRightKeyDown() || GetMenuLeftKeyDown();
            allow |= (time > m_NextAction);

            return allow;
        }

        private Vector2 GetRawMoveVector()
        {
            // Starts from the stick, then lets D-pad presses replace it in the order up, down,
            // right, left; a later match wins, so up and left pressed together give (-1, 0).
            Vector2 move = Vector2.zero;
            move.x = GetMenuMoveX();
            move.y = GetMenuMoveY();

            if (GetMenuUpKeyDown())
            {
                move.x = 0f;
                move.y = 1f;
            }
            if (GetMenuDownKeyDown())
            {
                move.x = 0f;
                move.y = -1f;
            }
            if (GetMenuRightKeyDown())
            {
                move.x = 1f;
                move.y = 0f;
            }
            if (GetMenuLeftKeyDown())
            {
                move.x = -1f;
                move.y = 0f;
            }

            return move;
        }

        /// <summary>
        /// Process move input from the controller.
        /// </summary>
        private bool SendMoveEventToSelectedObject()
        {
            float time = Time.unscaledTime;

            if (!AllowMoveEventProcessing(time))
                return false;

            Vector2 movement = GetRawMoveVector();
            // 0.6 is the dead zone the base class uses to turn the vector into a move direction;
            // the event is sent only when the vector is non-zero.
            var axisEventData = GetAxisEventData(movement.x, movement.y, 0.6f);
            if (!Mathf.Approximately(axisEventData.moveVector.x, 0f)
                || !Mathf.Approximately(axisEventData.moveVector.y, 0f))
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, axisEventData, ExecuteEvents.moveHandler);
            }
            // The next allowed time is pushed 0.1 seconds ahead even when no event was sent,
            // because the time gate passed this frame.
            m_NextAction = time + 1f / m_InputActionsPerSecond;
            return axisEventData.used;
        }

        // mouse input is not used
        void ProcessMouseEvent()
        {

        }

        static bool UseMouse(bool pressed, bool released, PointerEventData pointerData)
        {
            return false;
        }

        /// <summary>
        /// Send the update event to the selected object.
        /// </summary>
        private bool SendUpdateEventToSelectedObject()
        {
            // Sends the per-frame update to the selected object first, letting it handle input
            // before move or submit; with nothing selected, no event is sent and false is
            // returned.
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            var data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        private void ProcessMousePress(MouseButtonEventData data)
        {

        }
    }
}
