/*
 * Tracks game controllers across several platforms and keeps the pairing between players and
 * controllers consistent. A static Controllers class builds one Controller handle per slot: slot 0
 * is the keyboard, and slots 1 up to the worker's maxControllers are pads. For every read, a
 * private ControllerWorker chooses by host between XInput, a console helper fetched from the
 * registry by name, and Unity's input manager. Every half second of unscaled time, the Process
 * update hook polls connection and type and raises static events, and each Controller updates its
 * cached flags only from those events. Lifecycle hooks from Process rerun pairing recovery,
 * storage checks and pending saves for the users of players tracked through the Players join and
 * leave events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using zaldeLix.Helpers;

using Debug = UnityEngine.Debug;


namespace zaldeLix
{
	/// <summary>
	/// All state lives in static fields set up by the static constructor, so the first use of any
	/// member builds the worker and the controller table and hooks the Players and Process events.
	/// </summary>
	public sealed class Controllers
	{
		/// <summary>
		/// Unknown also means "no information": the worker returns it for disconnected or invalid
		/// slots, and both type checks ignore it, so a controller keeps its last known type.
		/// </summary>
		public enum ControllerType
		{
			Unknown,
			Keyboard,
			Xbox360,
			XboxOne,
			DualShock4,
			WiiRemote,
			WiiNunchuk,
			WiiClassic,
			WiiBalanceBoard,
			WiiUGamePad,
			WiiUPro
		}


		/// <summary>
		/// Each event passes the Controller whose state differs. Every Controller instance
		/// subscribes to all three in its constructor and reacts only when the passed id equals its
		/// own.
		/// </summary>
		public delegate void ControllersEventDelegate(Controller controller);
		public static event ControllersEventDelegate onConnect;
		public static event ControllersEventDelegate onDisconnect;
		public static event ControllersEventDelegate onControllerTypeChange;


		/// <summary>
		/// A thin handle for one slot number. Input queries go to the shared worker with that
		/// number, while connection and type are cached fields that change only through the static
		/// events.
		/// </summary>
		public sealed class Controller
		{
			/// <summary>
			/// The numeric order is the column index into the worker's axis-name and dead-zone
			/// tables, and the dead-zone defaults are filled by raw indices 0 to 5, so reordering
			/// or inserting members changes which setting each axis gets.
			/// </summary>
			public enum Axis
			{
				LeftStickX = 0,
				LeftStickY,
				RightStickX,
				RightStickY,
				LeftTrigger,
				RightTrigger
			}
			/// <summary>
			/// Values are column indices into the button-name table, which is filled by position 0
			/// to 9, and into the keyboard key table, so the order must stay in step with those
			/// setups.
			/// </summary>
			public enum Button
			{
				A = 0,
				B,
				X,
				Y,
				Start,
				Back,
				LeftStick,
				RightStick,
				LeftBumper,
				RightBumper
			}
			public enum DPadDirection
			{
				Up = 0,
				Down,
				Left,
				Right
			}
			/// <summary>
			/// None returns the raw axis value, IndependentAxes zeroes a single axis below the
			/// threshold, and Circular judges the whole stick vector.
			/// </summary>
			public enum DeadZoneType
			{
				None = 0,
				IndependentAxes,
				Circular
			}


			/// <summary>
			/// Slot number: 0 is the keyboard and 1 up to the worker's maxControllers are pads. It
			/// is also the identity used by equality, hashing and the event filters.
			/// </summary>
			private int _controllerNumber;
			/// <summary>
			/// Changed only by handleConnect and handleDisconnect, so it lags the hardware until a
			/// polling pass raises the matching event.
			/// </summary>
			private bool _isConnected;
			/// <summary>
			/// Starts as Unknown, the enum's first member, and is only ever overwritten with a
			/// known type.
			/// </summary>
			private ControllerType _controllerType;


			/// <summary>
			/// The static constructor creates one instance per slot, so every event raised reaches
			/// the handlers of every slot.
			/// </summary>
			public Controller(int controllerNumber)
			{
				_controllerNumber = controllerNumber;

				Controllers.onConnect += handleConnect;
				Controllers.onDisconnect += handleDisconnect;
				Controllers.onControllerTypeChange += handleControllerTypeChange;
			}


			// EQUALITY CHECK
			public override bool Equals(object obj)
			{
				// Equality is by slot number only, which matches GetHashCode and the == operator,
				// so two handles for the same slot compare equal.
				if (!(obj is Controller)) { return false; }
				Controller controller = (Controller)obj;
				return _controllerNumber == controller.id;
			}
			public override int GetHashCode()
			{
				return _controllerNumber.GetHashCode();
			}
			public override string ToString()
			{
				return "(zaldeLix Controller)" + _controllerNumber;
			}


			// EVENT HANDLERS
			private void handleConnect(Controller controller)
			{
				// Every instance receives every event, so this filter keeps other slots from
				// changing their flags.
				if (controller.id == id)
				{
					Debug.Log("[zaldeLix] Controller " + id + " connected!");
					_isConnected = true;
				}
			}
			private void handleDisconnect(Controller controller)
			{
				if (controller.id == id)
				{
					Debug.Log("[zaldeLix] Controller " + id + " disconnected!");
					_isConnected = false;
				}
			}

			private void handleControllerTypeChange(Controller controller)
			{
				if (controller.id == id)
				{
					// The type is read again from the worker rather than taken from the event. An
					// Unknown read leaves the previous type in place.
					ControllerType type = _controllerWorker.GetControllerType(controller.id);
					if (type != ControllerType.Unknown)
					{
						_controllerType = type;
						Debug.Log("[zaldeLix] Controller " + id + " changed type to " + controller.controllerType + "!");
					}
				}
			}


			// PUBLIC CONTROLLER
			public int id
			{
				get { return _controllerNumber; }
			}
			public ulong uid
			{
				// Only the Xbox One path returns a non-zero value; every other host gets 0.
				get { return _controllerWorker.GetControllerId(_controllerNumber); }
			}
			public ControllerType virtualizedType
			{
				// Always reports Xbox360, whatever the actual hardware type is.
				get { return ControllerType.Xbox360; }
			}
			public bool isConnected
			{
				get { return _isConnected; }
			}
			public ControllerType controllerType
			{
				get { return _controllerType; }
			}
			public ulong userId
			{
				// Returns 0 when the platform has no user support, when a single-user platform
				// already has another non-guest player on a different controller, or when no
				// platform path applies.
				get { return _controllerWorker.GetUserId(_controllerNumber); }
			}


			// INPUT METHODS
			public bool GetButton(Button button)
			{
				// Each input method passes the slot number through. The worker checks the range
				// and returns false or 0 for numbers outside 0 to maxControllers.
				return _controllerWorker.GetButton(button, _controllerNumber);
			}
			public bool GetButtonDown(Button button)
			{
				return _controllerWorker.GetButtonDown(button, _controllerNumber);
			}
			public bool GetButtonUp(Button button)
			{
				return _controllerWorker.GetButtonUp(button, _controllerNumber);
			}

			public bool GetDPad(DPadDirection padDirection)
			{
				return _controllerWorker.GetDPad(padDirection, _controllerNumber);
			}
			public bool GetDPadDown(DPadDirection padDirection)
			{
				return _controllerWorker.GetDPadDown(padDirection, _controllerNumber);
			}
			public bool GetDPadUp(DPadDirection padDirection)
			{
				return _controllerWorker.GetDPadUp(padDirection, _controllerNumber);
			}

			public float GetAxisRaw(Axis axis)
			{
				return _controllerWorker.GetAxisRaw(axis, _controllerNumber);
			}
			public float GetAxis(Axis axis)
			{
				// Applies this slot's dead zone to the value GetAxisRaw returns. Keyboard slot 0
				// yields 0 from both methods.
				return _controllerWorker.GetAxis(axis, _controllerNumber);
			}
			public float GetDeadZone(Axis axis)
			{
				return _controllerWorker.GetDeadZone(axis, _controllerNumber);
			}
			/// <summary>
			/// The worker clamps the threshold to 0..1 and ignores calls for slot 0.
			/// </summary>
			public void SetDeadZone(Axis axis, DeadZoneType type, float threshold)
			{
				_controllerWorker.SetDeadZone(axis, _controllerNumber, type, threshold);
			}


			// OUTPUT METHODS
			public void SetDisplayMode(bool mirrored)
			{
				// Takes effect only on Wii U, where the call is forwarded to the platform helper.
				_controllerWorker.SetDisplayMode(mirrored, _controllerNumber);
			}


			// INTERNAL OPERATIONS
			internal void __SetFakeUserId(ulong userId)
			{
				// Overwrites the simulated user id that GetUserId returns for this slot when
				// running in the editor.
				_controllerWorker.SetFakeUserId(_controllerNumber, userId);
			}


			// STATIC
			public static bool operator ==(Controller a, Controller b)
			{
				// Checks if they are the same object or if both are null.
				if (System.Object.ReferenceEquals(a, b)) { return true; }

				// Checks if either one is null (but not both).
				if ((object)a == null || (object)b == null) { return false; }

				// Checks for equality.
				return a.id == b.id;
			}
			public static bool operator !=(Controller a, Controller b)
			{
				return !(a == b);
			}
		}


		/// <summary>
		/// SetupCtrlrs picks one of these limits as maxControllers. XInput comes first, then Xbox
		/// One, PS4 and Wii U, and otherwise the input-manager count.
		/// </summary>
		public const int MAX_CONTROLLERS_INPUTMANAGER = 11;
		public const int MAX_CONTROLLERS_XBOXONE = 8;
		public const int MAX_CONTROLLERS_PS4 = 4;
		public const int MAX_CONTROLLERS_WIIU = 5;
		public const int MAX_CONTROLLERS_XINPUT = 4;

		internal const int AUTO_CONTROLLER_ID = -1;

		/// <summary>
		/// Seconds of unscaled time between connection and type polls.
		/// </summary>
		private const float CHECK_CONNECTSTATUS_TIME = 0.5f;


		/// <summary>
		/// Shared by every Controller instance and created once in the static constructor.
		/// </summary>
		private static ControllerWorker _controllerWorker;
		/// <summary>
		/// Indexed by slot number. The length is maxControllers + 1, so keyboard slot 0 and pad
		/// slots 1..max all fit; for example, 4 XInput pads give 5 entries.
		/// </summary>
		private static Controller[] _controllers;
		/// <summary>
		/// Players currently joined, in join order and without duplicates. Pairing checks and user
		/// lookups walk this list.
		/// </summary>
		private static List<Players.Player> _players;

		private static float _timeSinceLastConnectStatusCheck;


		// INITIALIZATION
		static Controllers()
		{
			// Starting at the full interval makes the first handleUpdate poll at once instead of
			// waiting half a second.
			_timeSinceLastConnectStatusCheck = CHECK_CONNECTSTATUS_TIME;

			// Initializing the local controllers
			_controllerWorker = new ControllerWorker();
			// The worker has to exist first because its maxControllers decides the table size and
			// the slot numbers handed to each Controller.
			_controllers = new Controller[_controllerWorker.maxControllers + 1];
			for (int i = 0; i <= _controllerWorker.maxControllers; i++)
			{
				_controllers[i] = new Controller(i);
			}

			// Setup Players list;
			_players = new List<Players.Player>();

			// Assign events
			Players.onPlayerJoin += handlePlayerJoin;
			Players.onPlayerLeave += handlePlayerLeave;

			// The update hook drives polling, and the other lifecycle hooks run save, pairing and
			// storage checks.
			Process.onUpdate += handleUpdate;
			Process.onConstrain += handleConstrain;
			Process.onRelease += handleRelease;
			Process.onSuspend += handleSuspend;
			Process.onResume += handleResume;
		}


		// EVENT HANDLERS
		private static void handlePlayerJoin(Players.Player player)
		{
			// The Contains check keeps a repeated join from adding the same player twice.
			if (!_players.Contains(player))
			{
				_players.Add(player);
			}
		}

		private static void handlePlayerLeave(Players.Player player)
		{
			if (_players.Contains(player))
			{
				_players.Remove(player);
			}
		}

		/// <summary>
		/// With frames of 0.016 s, 32 calls add up to 0.512; the next call resets the timer to 0
		/// and polls, so checks run about every 33 frames, and any time past 0.5 is dropped.
		/// Connect and disconnect events fire before type events within one pass.
		/// </summary>
		private static void handleUpdate()
		{
			// Checking connect status and controller type in intervals of roughly half a second.
			if (_timeSinceLastConnectStatusCheck < CHECK_CONNECTSTATUS_TIME)
			{
				_timeSinceLastConnectStatusCheck += Process.unscaledDeltaTime;
			}
			else
			{
				_timeSinceLastConnectStatusCheck = 0;

				checkConnectStatusAll();
				checkControllerTypeAll();
			}
		}

		private static void handleConstrain()
		{
			checkUserPendingSaves();
		}

		/// <summary>
		/// Pairing is rechecked only while the process is running; a release in any other execution
		/// state does nothing here.
		/// </summary>
		private static void handleRelease()
		{
			if (Process.executionState == Process.ExecutionState.Running)
			{
				checkUserControllerPairing();
			}
		}

		private static void handleSuspend()
		{
			checkUserPendingSaves();
		}

		/// <summary>
		/// Pairing is rechecked before storage, so storage checks run against the updated pairings.
		/// </summary>
		private static void handleResume()
		{
			checkUserControllerPairing();
			checkUserStorage();
		}


		/// <summary>
		/// Collects the distinct, non-null users behind the joined players, so two players sharing
		/// one user are checked only once.
		/// </summary>
		private static List<Players.User> getPlayerUsers()
		{
			List<Players.User> users = new List<Players.User>();
			for (int i = 0; i < _players.Count; i++)
			{
				Players.User user = _players[i].GetUser();
				if (user != null && !users.Contains(user))
				{
					users.Add(user);
				}
			}
			return users;
		}


		// CONNECTION STUFF
		private static bool checkConnectStatus(Controller controller, bool handleEvents)
		{
			// Compares the worker's live status with the controller's cached flag and returns true
			// on a mismatch. With handleEvents false no event fires, so the flag stays stale and a
			// later call reports the same change again. With true the connect or disconnect event
			// fires, the Controller's handler updates the flag, and the ModuleEvents start and
			// stop calls bracket the invocation.
			bool connectStatus = _controllerWorker.GetConnectStatus(controller.id);
			if (controller.isConnected != connectStatus)
			{
				if (handleEvents)
				{
					if (connectStatus)
					{
						if (onConnect != null)
						{
							zaldeLix.Helpers.Debug.ModuleEvents.Start(zaldeLix.Helpers.Debug.ModuleEvents.Module.Controllers, zaldeLix.Helpers.Debug.ModuleEvents.ModuleEvent.Controllers_Connect);
							onConnect(controller);
							zaldeLix.Helpers.Debug.ModuleEvents.Stop(zaldeLix.Helpers.Debug.ModuleEvents.Module.Controllers, zaldeLix.Helpers.Debug.ModuleEvents.ModuleEvent.Controllers_Connect);
						}
					}
					else
					{
						if (onDisconnect != null)
						{
							zaldeLix.Helpers.Debug.ModuleEvents.Start(zaldeLix.Helpers.Debug.ModuleEvents.Module.Controllers, zaldeLix.Helpers.Debug.ModuleEvents.ModuleEvent.Controllers_Disconnect);
							onDisconnect(controller);
							zaldeLix.Helpers.Debug.ModuleEvents.Stop(zaldeLix.Helpers.Debug.ModuleEvents.Module.Controllers, zaldeLix.Helpers.Debug.ModuleEvents.ModuleEvent.Controllers_Disconnect);
						}
					}
				}
				return true;
			}
			return false;
		}

		private static bool checkControllerType(Controller controller, bool handleEvents)
		{
			// A change counts only when the worker reports a known type that differs from the
			// cached one. The cached type itself changes in the Controller's handler, which
			// queries the worker again.
			ControllerType type = _controllerWorker.GetControllerType(controller.id);
			if (controller.controllerType != type && type != ControllerType.Unknown)
			{
				if (handleEvents)
				{
					if (onControllerTypeChange != null)
					{
						onControllerTypeChange(controller);
					}
				}
				return true;
			}
			return false;
		}

		private static void checkConnectStatusAll()
		{
			// Walks every slot, including keyboard slot 0, and raises an event for each change it
			// finds.
			for (int i = 0; i < _controllers.Length; i++)
			{
				checkConnectStatus(_controllers[i], true);
			}
		}

		private static void checkControllerTypeAll()
		{
			for (int i = 0; i < _controllers.Length; i++)
			{
				checkControllerType(_controllers[i], true);
			}
		}


		// PAIRING STUFF
		private static bool inUseByPlayer(Controller controller, Players.Player player)
		{
			// Uses the Controller == operator, so this compares slot numbers; a player without a
			// controller never matches a non-null controller.
			return player.controller == controller;
		}
		private static bool inUseByOtherPlayer(Controller controller, Players.Player player)
		{
			// Check if controller is in use by another player
			for (int i = 0; i < _players.Count; i++)
			{
				Players.Player player2 = _players[i];
				if (player2 != player && inUseByPlayer(controller, player2))
				{
					return true;
				}
			}
			return false;
		}

		private static List<Controller> findAltControllers(Players.Player player, Players.User user)
		{
			// Returns every connected slot that no other player holds and whose worker-reported
			// user id equals the given user's id. Guests and players already in user loss get an
			// empty list, and the caller accepts the result only when exactly one slot matches.
			List<Controller> altContollers = new List<Controller>();
			if (!player.isGuest && !player.__CheckUserLoss())
			{
				for (int i = 0; i < _controllers.Length; i++)
				{
					Controller controller = _controllers[i];
					if (controller.isConnected)
					{
						if (!inUseByOtherPlayer(controller, player))
						{
							if (controller.userId == user.id)
							{
								altContollers.Add(controller);
							}
						}
					}
				}
			}
			return altContollers;
		}


		// MAIN PAIRING CHECK
		private static void checkUserControllerPairing()
		{
			// Runs in three phases. The acquire pass detaches the controller from each player
			// whose controller changed connection, changed its paired user, or whose user signed
			// out, and saves those players on a stack. A full connect-status pass then updates
			// every cached flag. The act pass gives each saved player exactly one alternative
			// controller or marks user loss. Nothing happens while the process is constrained.
			Debug.Log("[zaldeLix] checkUserControllerPairing: " + Process.isConstrained + ", " + Process.executionState);

			if (!Process.isConstrained)
			{
				// If we don't cancel the pending user change, the logic will get messed up into thinking
				// that we have just signed out, instead of just changing users as expected.
				if (Process.executionState == Process.ExecutionState.Resuming)
				{
					Players.__CancelPendingUserChange();
				}

				// This method prevents one of the Windows Store bugs that makes user stuff be behind by a frame,
				// thus causing all kinds of things to not work as expected, such as setting default pairings and
				// receiving storage device selection results.
				Players.__CheckUsers();


				// ACQUIRE
				Stack<PlayerToRecover> playersToRecover = new Stack<PlayerToRecover>();

				// If there's a pending user change, only the player involved with the user change
				// should have his controller changed (none should lose controllers).
				Players.Player playerChangingUsers = Players.__CheckPendingUserChange();

				// For each player the three conditions are computed first, then tested in order: a
				// player already in user loss is skipped, then a player with a pending user
				// change, then a guest; only the remaining cases are detached.
				for (int i = 0; i < _players.Count; i++)
				{
					Players.Player player = _players[i];

					// If the player has no controller, it's fine. It assumes all the controllers are connected.
					// Using the passive check so we don't use the controller events flow, and we check all at the end. 
					bool connectStatusChanged = player.controller != null && checkConnectStatus(player.controller, false);

					// If the player has no controller, Sony's default pairings ensure pairing with the signed in user. (PS4)
					bool controllerChanged = player.controller != null && player.controller.userId != player.GetUser().id;

					// Guest players have no users, so they lose their controllers when they sign out.
					// Non-guest global players can only lose their controllers when their user signs out too.
					bool userSignedOut = player.GetUser().__CheckSignedOut();

					// Check if the player is already in user loss (maybe holding out for a user change)
					bool userLoss = player.__CheckUserLoss();


					// THINK
					if (connectStatusChanged || controllerChanged || userSignedOut)
					{
						if (userLoss)
						{
							Debug.Log("[zaldeLix] Player " + player.id + " already in user loss. Ignoring.");
						}
						else if (controllerChanged && playerChangingUsers == player)
						{
							// If we're expecting a user loss for this player due to a pending change, ignore.
							Debug.Log("[zaldeLix] Player " + player.id + " is expecting a user change. Ignoring.");
						}
						else if (controllerChanged && player.isGuest)
						{
							// Only double-checks for pairing change.
							Debug.Log("[zaldeLix] Player " + player.id + " is a guest player. Changing users right now.");
							player.__CheckControllerPairingChange();
						}
						else
						{
							if (userSignedOut)
							{
								Debug.Log("[zaldeLix] Player " + player.id + " user signed out. Trying to recover.");
							}
							else
							{
								Debug.Log("[zaldeLix] Player " + player.id + " controller " + (connectStatusChanged ? "connection status" : "pairing") + " changed. Trying to recover.");
							}
							// The snapshot records the player's controller and user before
							// SetController(null) clears the controller, so the act phase still
							// knows which user to match.
							playersToRecover.Push(new PlayerToRecover(player));
							player.SetController(null);
						}
					}
				}
				// Must run before the act phase. findAltControllers filters on isConnected, and
				// only this event-raising pass brings those flags up to date after the passive
				// checks above.
				checkConnectStatusAll();


				// ACT
				while (playersToRecover.Count > 0)
				{
					// The stack pops in reverse push order, so a later player in the list is
					// offered a controller first, and a slot given to that player counts as in use
					// for those handled after it. For example, if players 0 and 2 both lost
					// controllers, player 2 is handled before player 0.
					PlayerToRecover playerToRecover = playersToRecover.Pop();

					List<Controller> altContollers = findAltControllers(playerToRecover.player, playerToRecover.user);
					// Zero matches and two or more matches both lead to user loss; a user paired
					// with two free pads gets neither.
					if (altContollers.Count == 1)
					{
						Debug.Log("[zaldeLix] Found alternative controller " + altContollers[0].id + " for player " + playerToRecover.player.id + ".");
						playerToRecover.player.SetController(altContollers[0]);
					}
					else
					{
						Debug.Log("[zaldeLix] Found no alternative controllers for player " + playerToRecover.player.id + ". User lost!");
						playerToRecover.player.__CheckUserLoss(playerToRecover.user);
					}
				}


				// Manually check users in case controllers are not connected anymore.
				List<Players.User> users = getPlayerUsers();
				// Runs for every distinct user, even when no player needed recovery.
				for (int i = 0; i < users.Count; i++)
				{
					users[i].__CheckInfoChange();
				}
			}
		}


		// STORAGE STUFF
		private static void checkUserStorage()
		{
			// Called on resume, after pairing, so each distinct user of a joined player checks its
			// storage connection.
			List<Players.User> users = getPlayerUsers();
			for (int i = 0; i < users.Count; i++)
			{
				users[i].__CheckStorageConnection();
			}
		}

		private static void checkUserPendingSaves()
		{
			// Called on both constrain and suspend, passing null to each distinct user's
			// pending-save check.
			List<Players.User> users = getPlayerUsers();
			for (int i = 0; i < users.Count; i++)
			{
				users[i].__CheckPendingSaves(null);
			}
		}


		// PRIVATE CLASSES
		private class ControllerWorker
		{
			/// <summary>
			/// Defaults that SetupAxes gives every axis of every pad slot: circular with threshold
			/// 0.2.
			/// </summary>
			private const Controller.DeadZoneType DEFAULT_DEADZONE_TYPE = Controller.DeadZoneType.Circular;
			private const float DEFAULT_DEADZONE_THRESHOLD = 0.2f;


			/// <summary>
			/// One dead-zone setting per slot and axis, stored by value in _axisDeadZones.
			/// </summary>
			private struct AxisDeadZone
			{
				public Controller.DeadZoneType type;
				public float threshold;

				public AxisDeadZone(Controller.DeadZoneType type, float threshold)
				{
					this.type = type;
					this.threshold = threshold;
				}
			}


			/// <summary>
			/// SetupCtrlrs overwrites this in the constructor before any table is sized.
			/// </summary>
			private int _maxControllers = MAX_CONTROLLERS_INPUTMANAGER;

			/// <summary>
			/// True only after a successful probe on Steam under Windows. When true, the XInput
			/// branch comes ahead of the host checks in every input method.
			/// </summary>
			private bool _xInputAvailable;

			/// <summary>
			/// Unity input-manager names indexed [slot - 1, enum value], used by the desktop path
			/// without XInput.
			/// </summary>
			private string[,] _buttonCodes;
			private string[,] _axisCodes;
			private string[,] _dpadCodes;

			/// <summary>
			/// Keyboard keys for slot 0, indexed by Button or DPadDirection value.
			/// </summary>
			private KeyCode[] _buttonCodesKeyb;
			private KeyCode[] _dpadCodesKeyb;

			private ControllerHelper _controllerHelper;
			/// <summary>
			/// Indexed [slot - 1, axis] on most hosts, and by the platform helper's controller
			/// index on PS4.
			/// </summary>
			private AxisDeadZone[,] _axisDeadZones;


			/// <summary>
			/// Current and previous d-pad states for the input-manager path. DPadUpdateAllStates
			/// rotates them at most once per frame, recording the frame in _dpadUpdateFrame.
			/// </summary>
			private bool[,] _dpadStates;
			private bool[,] _dpadStatesPrev;
			private int _dpadUpdateFrame;


			/// <summary>
			/// Current and previous XInput snapshots indexed slot - 1. They are refreshed together
			/// at most once per frame through _xiUpdateFrame, and edge queries compare the two.
			/// </summary>
			private XInputDotNetPure.GamePadState[] _xInputCtrlrs;
			private XInputDotNetPure.GamePadState[] _xInputCtrlrsPrev;
			private int _xiUpdateFrame;


			/// <summary>
			/// Simulated user ids indexed by slot number, allocated only when the host is the
			/// editor.
			/// </summary>
			private ulong[] _fakeUserIds;


			public ControllerWorker()
			{
				// Probes XInput with one GetState call; any exception leaves XInput off, and input
				// then goes through Unity's input manager. SetupCtrlrs must run before the other
				// setups because they size their arrays by _maxControllers. On consoles the helper
				// comes from the registry by name, and Wii U sets a mirrored display on slot 0
				// once its helper exists.
				_xInputAvailable = false;
				if (Platforms.target == Platforms.Steam && Platforms.host.os == Platforms.OperatingSystem.WINDOWS)
				{
					try
					{
						XInputDotNetPure.GamePad.GetState(XInputDotNetPure.PlayerIndex.One);
						_xInputAvailable = true;
					}
					catch
					{
						Debug.LogError("[zaldeLix] XInputDotNet failure! Missing DLL? Using input manager instead.");
					}
				}

				// Setup
				SetupCtrlrs();
				if (Platforms.host == Platforms.Editor) { SetupFakeUserIds(); }
				SetupButtons();
				SetupButtonsKeyb();
				SetupAxes();
				SetupDPad();
				SetupDPadKeyb();


				if (Platforms.host == Platforms.XboxOne)
				{
					_controllerHelper = (ControllerHelper)Registry.Get("XboxOneControllerHelper");
				}
				else if (Platforms.host == Platforms.PS4)
				{
					_controllerHelper = (ControllerHelper)Registry.Get("PS4ControllerHelper");
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					_controllerHelper = (ControllerHelper)Registry.Get("WiiUControllerHelper");
					SetDisplayMode(true, 0);
				}
			}


			public int maxControllers
			{
				get { return _maxControllers; }
			}

			public bool xInputAvailable
			{
				get { return _xInputAvailable; }
			}


			public bool GetButton(Controller.Button button, int controllerNumber)
			{
				// Branches in a fixed order: slot 0 reads the keyboard table, then XInput if
				// available, then the console helper, and otherwise an input-manager button name
				// at row slot - 1. For example, on Linux without XInput, GetButton(Start, 2) reads
				// _buttonCodes[1, 4].
				bool isPressed = false;
				if (!IsControllerNumberValid(controllerNumber)) return isPressed;
				
				if (controllerNumber == 0)
				{
					isPressed = Input.GetKey(_buttonCodesKeyb[(int)button]);
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					isPressed = XInputGetButtonState(state.Buttons, button) == XInputDotNetPure.ButtonState.Pressed;
				}
				else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
				{
					isPressed = _controllerHelper.GetButton(button, controllerNumber);
				}
				else
				{
					isPressed = Input.GetKey(_buttonCodes[controllerNumber - 1, (int)button]);
				}

				return isPressed;
			}

			public bool GetButtonDown(Controller.Button button, int controllerNumber)
			{
				bool wasDown = false;
				if (!IsControllerNumberValid(controllerNumber)) return wasDown;
				
				if (controllerNumber == 0)
				{
					wasDown = Input.GetKeyDown(_buttonCodesKeyb[(int)button]);
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					XInputDotNetPure.GamePadState statePrevious = XInputGetParticularStatePrev(controllerNumber);
					// A press edge means Pressed now and Released in the previous snapshot. The
					// refresh is skipped once it has run this frame, so several queries in one
					// frame see the same pair.
					wasDown = XInputGetButtonState(state.Buttons, button) == XInputDotNetPure.ButtonState.Pressed && XInputGetButtonState(statePrevious.Buttons, button) == XInputDotNetPure.ButtonState.Released;
				}
				else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
				{
					wasDown = _controllerHelper.GetButtonDown(button, controllerNumber);
				}
				else
				{
					wasDown = Input.GetKeyDown(_buttonCodes[controllerNumber - 1, (int)button]);
				}

				return wasDown;
			}

			public bool GetButtonUp(Controller.Button button, int controllerNumber)
			{
				bool wasUp = false;
				if (!IsControllerNumberValid(controllerNumber)) return wasUp;
				
				if (controllerNumber == 0)
				{
					wasUp = Input.GetKeyUp(_buttonCodesKeyb[(int)button]);
				}
				else if (_xInputAvailable)
				{
					// NOTE:
					// We have to skip the first frame, because the input from the frame before started
					// will also be captured as "up" by the engine, return false.
					if (Time.frameCount < 2) { return wasUp; }

					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					XInputDotNetPure.GamePadState statePrevious = XInputGetParticularStatePrev(controllerNumber);
					// The mirror of the press edge: Released now and Pressed in the previous
					// snapshot.
					wasUp = XInputGetButtonState(state.Buttons, button) == XInputDotNetPure.ButtonState.Released && XInputGetButtonState(statePrevious.Buttons, button) == XInputDotNetPure.ButtonState.Pressed;
				}
				else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
				{
					wasUp = _controllerHelper.GetButtonUp(button, controllerNumber);
				}
				else
				{
					wasUp = Input.GetKeyUp(_buttonCodes[controllerNumber - 1, (int)button]);
				}

				return wasUp;
			}

			public bool GetDPad(Controller.DPadDirection padDirection, int controllerNumber)
			{
				// Unlike buttons, only Wii U uses the helper for the d-pad. PS4, Xbox One and
				// desktop without XInput read the cached states, with PS4 translating the slot
				// through the helper's controller index instead of using slot - 1.
				bool isPressed = false;
				if (!IsControllerNumberValid(controllerNumber)) return isPressed;
				
				if (controllerNumber == 0)
				{
					isPressed = Input.GetKey(_dpadCodesKeyb[(int)padDirection]);
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					isPressed = XInputGetDPadState(state.DPad, padDirection) == XInputDotNetPure.ButtonState.Pressed;
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					isPressed = _controllerHelper.GetDPad(padDirection, controllerNumber);
				}
				else
				{
					DPadUpdateAllStates();
					if (Platforms.host == Platforms.PS4) { isPressed = _dpadStates[_controllerHelper.GetControllerIndex(controllerNumber), (int)padDirection]; }
					else { isPressed = _dpadStates[controllerNumber - 1, (int)padDirection]; }
				}

				return isPressed;
			}

			public bool GetDPadDown(Controller.DPadDirection padDirection, int controllerNumber)
			{
				bool wasDown = false;
				if (!IsControllerNumberValid(controllerNumber)) return wasDown;
				
				if (controllerNumber == 0)
				{
					wasDown = Input.GetKeyDown(_dpadCodesKeyb[(int)padDirection]);
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					XInputDotNetPure.GamePadState statePrevious = XInputGetParticularStatePrev(controllerNumber);
					wasDown = XInputGetDPadState(state.DPad, padDirection) == XInputDotNetPure.ButtonState.Pressed && XInputGetDPadState(statePrevious.DPad, padDirection) == XInputDotNetPure.ButtonState.Released;
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					wasDown = _controllerHelper.GetDPadDown(padDirection, controllerNumber);
				}
				else
				{
					DPadUpdateAllStates();
					bool current, before;
					if (Platforms.host == Platforms.PS4)
					{
						current = _dpadStates[_controllerHelper.GetControllerIndex(controllerNumber), (int)padDirection];
						before = _dpadStatesPrev[_controllerHelper.GetControllerIndex(controllerNumber), (int)padDirection];
					}
					else
					{
						current = _dpadStates[controllerNumber - 1, (int)padDirection];
						before = _dpadStatesPrev[controllerNumber - 1, (int)padDirection];
					}
					// Edges come from the cached states that DPadUpdateAllStates rotates, so they
					// are relative to the last frame on which any d-pad query ran.
					wasDown = current == true && before == false;
				}

				return wasDown;
			}

			public bool GetDPadUp(Controller.DPadDirection padDirection, int controllerNumber)
			{
				bool wasUp = false;
				if (!IsControllerNumberValid(controllerNumber)) return wasUp;
				
				if (controllerNumber == 0)
				{
					wasUp = Input.GetKeyUp(_dpadCodesKeyb[(int)padDirection]);
				}
				else if (_xInputAvailable)
				{
					// NOTE:
					// We have to skip the first frame, because the input from the frame before started
					// will also be captured as "up" by the engine, return false.
					if (Time.frameCount < 2) { return wasUp; }

					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					XInputDotNetPure.GamePadState statePrevious = XInputGetParticularStatePrev(controllerNumber);
					wasUp = XInputGetDPadState(state.DPad, padDirection) == XInputDotNetPure.ButtonState.Released && XInputGetDPadState(statePrevious.DPad, padDirection) == XInputDotNetPure.ButtonState.Pressed;
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					wasUp = _controllerHelper.GetDPadUp(padDirection, controllerNumber);
				}
				else
				{
					DPadUpdateAllStates();
					bool current, before;
					if (Platforms.host == Platforms.PS4)
					{
						current = _dpadStates[_controllerHelper.GetControllerIndex(controllerNumber), (int)padDirection];
						before = _dpadStatesPrev[_controllerHelper.GetControllerIndex(controllerNumber), (int)padDirection];
					}
					else
					{
						current = _dpadStates[controllerNumber - 1, (int)padDirection];
						before = _dpadStatesPrev[controllerNumber - 1, (int)padDirection];
					}
					wasUp = current == false && before == true;
				}

				return wasUp;
			}

			public float GetAxisRaw(Controller.Axis axis, int controllerNumber)
			{
				// Slot 0 falls through with 0, so the keyboard has no analog axes. Only the
				// input-manager path goes through AdjustAxisValues; XInput and Wii U values are
				// returned as read.
				float axisValue = 0;
				if (!IsControllerNumberValid(controllerNumber)) return axisValue;
				
				if (controllerNumber == 0)
				{
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);

					if (axis == Controller.Axis.LeftTrigger || axis == Controller.Axis.RightTrigger)
					{
						// Triggers and sticks live in different XInput structures, and the
						// argument type picks the overload with the matching mapping.
						axisValue = XInputGetAxisState(state.Triggers, axis);
					}
					else
					{
						axisValue = XInputGetAxisState(state.ThumbSticks, axis);
					}
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					axisValue = _controllerHelper.GetAxisRaw(axis, controllerNumber);
				}
				else
				{
					if (Platforms.host == Platforms.PS4) { axisValue = Input.GetAxisRaw(_axisCodes[_controllerHelper.GetControllerIndex(controllerNumber), (int)axis]); }
					else { axisValue = Input.GetAxisRaw(_axisCodes[controllerNumber - 1, (int)axis]); }
					axisValue = AdjustAxisValues(axisValue, axis);
				}

				return axisValue;
			}

			public float GetAxis(Controller.Axis axis, int controllerNumber)
			{
				float axisValue = 0;
				if (!IsControllerNumberValid(controllerNumber)) return axisValue;

				// The dead zone is looked up after the raw read. A None type leaves the raw value
				// unchanged, and slot 0 skips the lookup.
				axisValue = GetAxisRaw(axis, controllerNumber);

				if (controllerNumber != 0)
				{
					AxisDeadZone deadZone;
					if (Platforms.host == Platforms.PS4) { deadZone = _axisDeadZones[_controllerHelper.GetControllerIndex(controllerNumber), (int)axis]; }
					else { deadZone = _axisDeadZones[controllerNumber - 1, (int)axis]; }

					if (deadZone.type == Controller.DeadZoneType.IndependentAxes)
					{
						axisValue = ApplyIndependentAxesDeadZone(axis, controllerNumber, axisValue, deadZone.threshold);
					}
					else if (deadZone.type == Controller.DeadZoneType.Circular)
					{
						axisValue = ApplyCircularDeadZone(axis, controllerNumber, axisValue, deadZone.threshold);
					}
				}

				return axisValue;
			}

			public float GetDeadZone(Controller.Axis axis, int controllerNumber)
			{
				float axisValue = 0;
				if (!IsControllerNumberValid(controllerNumber)) return axisValue;

				if (controllerNumber != 0)
				{
					// Returns the threshold only, not the type; slot 0 and invalid slots give 0.
					if (Platforms.host == Platforms.PS4) { axisValue = _axisDeadZones[_controllerHelper.GetControllerIndex(controllerNumber), (int)axis].threshold; }
					else { axisValue = _axisDeadZones[controllerNumber - 1, (int)axis].threshold; }
				}

				return axisValue;
			}

			public void SetDeadZone(Controller.Axis axis, int controllerNumber, Controller.DeadZoneType type, float threshold)
			{
				if (!IsControllerNumberValid(controllerNumber)) return;

				if (controllerNumber != 0)
				{
					// Clamping keeps the threshold in 0..1: 1.5 is stored as 1 and -0.1 as 0.
					if (Platforms.host == Platforms.PS4) { _axisDeadZones[_controllerHelper.GetControllerIndex(controllerNumber), (int)axis] = new AxisDeadZone(type, Mathf.Clamp(threshold, 0f, 1f)); }
					else { _axisDeadZones[controllerNumber - 1, (int)axis] = new AxisDeadZone(type, Mathf.Clamp(threshold, 0f, 1f)); }
				}
			}



			public bool SetVibration(int controllerNumber, float leftMotor, float rightMotor)
			{
				// Acts only with XInput, casting slot - 1 to the XInput player index, and reports
				// whether it sent the request.
				bool success = false;
				if (!IsControllerNumberValid(controllerNumber)) return success;

				if (_xInputAvailable)
				{
					XInputDotNetPure.GamePad.SetVibration((XInputDotNetPure.PlayerIndex)(controllerNumber - 1), leftMotor, rightMotor);
					success = true;
				}

				return success;
			}



			public void SetDisplayMode(bool mirrored, int controllerNumber)
			{
				if (!IsControllerNumberValid(controllerNumber)) return;

				if (Platforms.host == Platforms.WiiU)
				{
					_controllerHelper.SetDisplayMode(mirrored, controllerNumber);
				}
			}



			public bool GetConnectStatus(int controllerNumber)
			{
				bool isConnected = false;
				if (!IsControllerNumberValid(controllerNumber)) return isConnected;
				
				// NOTE: We have to check the connection status of the keyboard too, on console.
				// This allows us to ignore the keyboard, in case a real controller is connected.
				if (controllerNumber == 0)
				{
					return !Platforms.host.isConsole;
				}
				else if (_xInputAvailable)
				{
					XInputUpdateAllStates();
					XInputDotNetPure.GamePadState state = XInputGetParticularState(controllerNumber);
					isConnected = state.IsConnected;
				}
				else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
				{
					isConnected = _controllerHelper.GetConnectStatus(controllerNumber);
				}
				else
				{
					// For OS X & Linux, we must check for support.
					// Remember: Unity crashes the game when using GetJoystickNames in 4.6.2 and lower.
					if (Version.unityVersion < new Version.VersionInfo(4, 6, 3))
					{
						isConnected = true;
					}
					else
					{
						string[] names = Input.GetJoystickNames();
						// A slot counts as connected when Unity lists a joystick at position slot
						// - 1 with a non-empty name. With names {"pad", ""}, slot 1 is connected,
						// slot 2 is not, and slot 3 fails the length check.
						isConnected = (controllerNumber <= names.Length && names[controllerNumber - 1].Length > 0);
					}
				}

				return isConnected;
			}

			public ulong GetControllerId(int controllerNumber)
			{
				ulong controllerId = 0;
				// Every host except Xbox One yields 0.
				if (Platforms.host == Platforms.XboxOne)
				{
					controllerId = _controllerHelper.GetControllerId(controllerNumber);
				}
				return controllerId;
			}

			public ControllerType GetControllerType(int controllerNumber)
			{
				ControllerType controllerType = ControllerType.Unknown;
				if (!IsControllerNumberValid(controllerNumber)) return controllerType;

				// A type is reported only for a connected slot; otherwise the result is Unknown.
				// Any Steam pad reports Xbox360, and desktop hosts outside Steam and the consoles
				// stay Unknown.
				if (GetConnectStatus(controllerNumber))
				{
					if (controllerNumber == 0)
					{
						controllerType = ControllerType.Keyboard;
					}
					else if (Platforms.host == Platforms.Steam)
					{
						controllerType = ControllerType.Xbox360;
					}
					else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
					{
						controllerType = _controllerHelper.GetControllerType(controllerNumber);
					}
				}

				return controllerType;
			}

			public ulong GetUserId(int controllerNumber)
			{
				ulong userId = 0;
				// On single-user platforms, a true result from SingleUserAlreadyInUse makes this
				// slot report 0. On the Steam target every slot yields the same Steam id, and only
				// once SteamManager is initialized.
				if (Platforms.host.features.userSupport != Platforms.PlatformFeatures.UserSupport.NONE)
				{
					if (Platforms.host.features.userSupport == Platforms.PlatformFeatures.UserSupport.MULTI || !SingleUserAlreadyInUse(controllerNumber))
					{
						if (Platforms.target == Platforms.Steam)
						{
							// Steam workshop requires the SteamManager to be initialized.
							// Otherwise, game crashed when not initialized.
							if (SteamManager.Initialized) { userId = Steamworks.SteamUser.GetSteamID().m_SteamID; }
						}
						else if (Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU)
						{
							userId = _controllerHelper.GetUserId(controllerNumber);
						}
						else if (Platforms.host == Platforms.Editor)
						{
							// Editor ids come from the table built by SetupFakeUserIds and
							// possibly changed by SetFakeUserId.
							userId = _fakeUserIds[controllerNumber];
						}
					}
				}

				return userId;
			}

			public void SetFakeUserId(int controllerNumber, ulong userId)
			{
				_fakeUserIds[controllerNumber] = userId;
			}


			private void SetupCtrlrs()
			{
				if (_xInputAvailable)
				{
					_maxControllers = MAX_CONTROLLERS_XINPUT;
				}
				else if (Platforms.host == Platforms.XboxOne)
				{
					_maxControllers = MAX_CONTROLLERS_XBOXONE;
				}
				else if (Platforms.host == Platforms.PS4)
				{
					_maxControllers = MAX_CONTROLLERS_PS4;
				}
				else if (Platforms.host == Platforms.WiiU)
				{
					_maxControllers = MAX_CONTROLLERS_WIIU;
				}
				else
				{
					_maxControllers = MAX_CONTROLLERS_INPUTMANAGER;
				}

				// The snapshot arrays are allocated on every host, though only the XInput path
				// fills them.
				_xInputCtrlrsPrev = new XInputDotNetPure.GamePadState[_maxControllers];
				_xInputCtrlrs = new XInputDotNetPure.GamePadState[_maxControllers];
			}

			private void SetupFakeUserIds()
			{
				_fakeUserIds = new ulong[_maxControllers + 1];
				for (int i = 0; i <= _maxControllers; i++)
				{
					// 00000000 <- keyboard
					// 1111ul <- controller 1 simulated user id
					// 2222ul <- controller 2 simulated user id
					// etcUL <- controller x simulated user id
					_fakeUserIds[i] = (ulong)i * Players.User.FAKE_USER_ID;
				}
			}

			private void SetupButtons()
			{
				// Rows are zero-based slot indices, while the joystick number inside each name is
				// i + 1. Columns follow Button order, each operating system has its own button
				// numbers, and the last branch covers every other OS.
				int buttonsCount = Enum.GetValues(typeof(Controller.Button)).Length;
				// Identifies the joystick, doesn't matter which on OS X
				string joystickKeyId = "joystick {0} button {1}";

				_buttonCodes = new string[_maxControllers, buttonsCount];
				for (int i = 0; i < _maxControllers; i++)
				{
					if (Platforms.host.os == Platforms.OperatingSystem.OSX)
					{
						_buttonCodes[i, 0] = string.Format(joystickKeyId, i + 1, "16");
						_buttonCodes[i, 1] = string.Format(joystickKeyId, i + 1, "17");
						_buttonCodes[i, 2] = string.Format(joystickKeyId, i + 1, "18");
						_buttonCodes[i, 3] = string.Format(joystickKeyId, i + 1, "19");
						_buttonCodes[i, 4] = string.Format(joystickKeyId, i + 1, "9");
						_buttonCodes[i, 5] = string.Format(joystickKeyId, i + 1, "10");
						_buttonCodes[i, 6] = string.Format(joystickKeyId, i + 1, "11");
						_buttonCodes[i, 7] = string.Format(joystickKeyId, i + 1, "12");
						_buttonCodes[i, 8] = string.Format(joystickKeyId, i + 1, "13");
						_buttonCodes[i, 9] = string.Format(joystickKeyId, i + 1, "14");
					}
					else if (Platforms.host.os == Platforms.OperatingSystem.LINUX)
					{
						_buttonCodes[i, 0] = string.Format(joystickKeyId, i + 1, "0");
						_buttonCodes[i, 1] = string.Format(joystickKeyId, i + 1, "1");
						_buttonCodes[i, 2] = string.Format(joystickKeyId, i + 1, "2");
						_buttonCodes[i, 3] = string.Format(joystickKeyId, i + 1, "3");
						_buttonCodes[i, 4] = string.Format(joystickKeyId, i + 1, "7");
						_buttonCodes[i, 5] = string.Format(joystickKeyId, i + 1, "6");
						_buttonCodes[i, 6] = string.Format(joystickKeyId, i + 1, "9");
						_buttonCodes[i, 7] = string.Format(joystickKeyId, i + 1, "10");
						_buttonCodes[i, 8] = string.Format(joystickKeyId, i + 1, "4");
						_buttonCodes[i, 9] = string.Format(joystickKeyId, i + 1, "5");
					}
					else
					{
						_buttonCodes[i, 0] = string.Format(joystickKeyId, i + 1, "0");
						_buttonCodes[i, 1] = string.Format(joystickKeyId, i + 1, "1");
						_buttonCodes[i, 2] = string.Format(joystickKeyId, i + 1, "2");
						_buttonCodes[i, 3] = string.Format(joystickKeyId, i + 1, "3");
						_buttonCodes[i, 4] = string.Format(joystickKeyId, i + 1, "7");
						_buttonCodes[i, 5] = string.Format(joystickKeyId, i + 1, "6");
						_buttonCodes[i, 6] = string.Format(joystickKeyId, i + 1, "8");
						_buttonCodes[i, 7] = string.Format(joystickKeyId, i + 1, "9");
						_buttonCodes[i, 8] = string.Format(joystickKeyId, i + 1, "4");
						_buttonCodes[i, 9] = string.Format(joystickKeyId, i + 1, "5");
					}
				}
			}

			private void SetupButtonsKeyb()
			{
				// Entries are assigned by enum value rather than by position, so this table
				// follows any reordering of Button.
				int buttonsKeybCount = Enum.GetValues(typeof(Controller.Button)).Length;

				_buttonCodesKeyb = new KeyCode[buttonsKeybCount];
				_buttonCodesKeyb[(int)Controller.Button.A] = KeyCode.Space;
				_buttonCodesKeyb[(int)Controller.Button.B] = (Platforms.host.os == Platforms.OperatingSystem.OSX ? KeyCode.LeftCommand : KeyCode.LeftControl);
				_buttonCodesKeyb[(int)Controller.Button.X] = KeyCode.Q;
				_buttonCodesKeyb[(int)Controller.Button.Y] = KeyCode.E;
				_buttonCodesKeyb[(int)Controller.Button.Start] = KeyCode.Escape;
				_buttonCodesKeyb[(int)Controller.Button.Back] = KeyCode.Backspace;
				_buttonCodesKeyb[(int)Controller.Button.LeftStick] = KeyCode.Alpha2;
				_buttonCodesKeyb[(int)Controller.Button.RightStick] = KeyCode.Alpha3;
				_buttonCodesKeyb[(int)Controller.Button.LeftBumper] = KeyCode.Alpha1;
				_buttonCodesKeyb[(int)Controller.Button.RightBumper] = KeyCode.Alpha4;
			}

			private void SetupAxes()
			{
				int axisCount = Enum.GetValues(typeof(Controller.Axis)).Length;
				// Identifies me controller
				string zaldeLixAxisId = "zaldeLix-Controller{0}-Axis{1}";

				// Each name combines the one-based slot with a per-OS axis number. The names must
				// match axes defined in the project's input settings, because Input.GetAxisRaw is
				// called with them.
				_axisCodes = new string[_maxControllers, axisCount];
				_axisDeadZones = new AxisDeadZone[_maxControllers, axisCount];
				for (int i = 0; i < _maxControllers; i++)
				{
					if (Platforms.host.os == Platforms.OperatingSystem.OSX)
					{
						_axisCodes[i, (int)Controller.Axis.LeftStickX] = string.Format(zaldeLixAxisId, i + 1, "1");
						_axisCodes[i, (int)Controller.Axis.LeftStickY] = string.Format(zaldeLixAxisId, i + 1, "2");
						_axisCodes[i, (int)Controller.Axis.RightStickX] = string.Format(zaldeLixAxisId, i + 1, "3");
						_axisCodes[i, (int)Controller.Axis.RightStickY] = string.Format(zaldeLixAxisId, i + 1, "4");
						_axisCodes[i, (int)Controller.Axis.LeftTrigger] = string.Format(zaldeLixAxisId, i + 1, "5");
						_axisCodes[i, (int)Controller.Axis.RightTrigger] = string.Format(zaldeLixAxisId, i + 1, "6");
					}
					else if (Platforms.host.os == Platforms.OperatingSystem.LINUX)
					{
						// NOTE: Linux uses reflected triggers (over a centered 0 point)
						_axisCodes[i, (int)Controller.Axis.LeftStickX] = string.Format(zaldeLixAxisId, i + 1, "1");
						_axisCodes[i, (int)Controller.Axis.LeftStickY] = string.Format(zaldeLixAxisId, i + 1, "2");
						_axisCodes[i, (int)Controller.Axis.RightStickX] = string.Format(zaldeLixAxisId, i + 1, "4");
						_axisCodes[i, (int)Controller.Axis.RightStickY] = string.Format(zaldeLixAxisId, i + 1, "5");
						_axisCodes[i, (int)Controller.Axis.LeftTrigger] = string.Format(zaldeLixAxisId, i + 1, "3");
						_axisCodes[i, (int)Controller.Axis.RightTrigger] = string.Format(zaldeLixAxisId, i + 1, "6");
					}
					else
					{
						_axisCodes[i, (int)Controller.Axis.LeftStickX] = string.Format(zaldeLixAxisId, i + 1, "1");
						_axisCodes[i, (int)Controller.Axis.LeftStickY] = string.Format(zaldeLixAxisId, i + 1, "2");
						_axisCodes[i, (int)Controller.Axis.RightStickX] = string.Format(zaldeLixAxisId, i + 1, "4");
						_axisCodes[i, (int)Controller.Axis.RightStickY] = string.Format(zaldeLixAxisId, i + 1, "5");
						_axisCodes[i, (int)Controller.Axis.LeftTrigger] = string.Format(zaldeLixAxisId, i + 1, "9");
						_axisCodes[i, (int)Controller.Axis.RightTrigger] = string.Format(zaldeLixAxisId, i + 1, "10");
					}
					// Dead zones are filled by raw indices 0 to 5, which covers all six Axis
					// members in enum order.
					_axisDeadZones[i, 0] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
					_axisDeadZones[i, 1] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
					_axisDeadZones[i, 2] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
					_axisDeadZones[i, 3] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
					_axisDeadZones[i, 4] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
					_axisDeadZones[i, 5] = new AxisDeadZone(DEFAULT_DEADZONE_TYPE, DEFAULT_DEADZONE_THRESHOLD);
				}
			}

			private void SetupDPad()
			{
				int dpadCount = Enum.GetValues(typeof(Controller.DPadDirection)).Length;
				// Identifies the joystick, doesn't matter which on OS X
				string joystickKeyId = "joystick {0} button {1}";
				// Identifies me controller
				string zaldeLixAxisId = "zaldeLix-Controller{0}-Axis{1}";

				_dpadCodes = new string[_maxControllers, dpadCount];
				_dpadStates = new bool[_maxControllers, dpadCount];
				_dpadStatesPrev = new bool[_maxControllers, dpadCount];
				for (int i = 0; i < _maxControllers; i++)
				{
					// On OS X each direction has its own button name, read with GetKey. Elsewhere
					// Up and Down share one axis name and Left and Right another, and
					// DPadUpdateAllStates tells them apart by the sign of the axis value.
					if (Platforms.host.os == Platforms.OperatingSystem.OSX)
					{
						// NOTE: OS X uses input keys to identify the D-Pad axes.
						_dpadCodes[i, 0] = string.Format(joystickKeyId, i + 1, "5");
						_dpadCodes[i, 1] = string.Format(joystickKeyId, i + 1, "6");
						_dpadCodes[i, 2] = string.Format(joystickKeyId, i + 1, "7");
						_dpadCodes[i, 3] = string.Format(joystickKeyId, i + 1, "8");
					}
					else if (Platforms.host.os == Platforms.OperatingSystem.LINUX)
					{
						_dpadCodes[i, 0] = string.Format(zaldeLixAxisId, i + 1, "8");
						_dpadCodes[i, 1] = string.Format(zaldeLixAxisId, i + 1, "8");
						_dpadCodes[i, 2] = string.Format(zaldeLixAxisId, i + 1, "7");
						_dpadCodes[i, 3] = string.Format(zaldeLixAxisId, i + 1, "7");
					}
					else
					{
						_dpadCodes[i, 0] = string.Format(zaldeLixAxisId, i + 1, "7");
						_dpadCodes[i, 1] = string.Format(zaldeLixAxisId, i + 1, "7");
						_dpadCodes[i, 2] = string.Format(zaldeLixAxisId, i + 1, "6");
						_dpadCodes[i, 3] = string.Format(zaldeLixAxisId, i + 1, "6");
					}
				}
			}

			private void SetupDPadKeyb()
			{
				int dpadKeybCount = Enum.GetValues(typeof(Controller.DPadDirection)).Length;

				_dpadCodesKeyb = new KeyCode[dpadKeybCount];
				_dpadCodesKeyb[(int)Controller.DPadDirection.Up] = KeyCode.W;
				_dpadCodesKeyb[(int)Controller.DPadDirection.Down] = KeyCode.S;
				_dpadCodesKeyb[(int)Controller.DPadDirection.Left] = KeyCode.A;
				_dpadCodesKeyb[(int)Controller.DPadDirection.Right] = KeyCode.D;
			}


			private bool IsControllerNumberValid(int controllerNumber)
			{
				// Accepts 0 through _maxControllers inclusive; with four XInput pads, 0 to 4 pass
				// while 5 and -1 fail.
				return (controllerNumber >= 0 && controllerNumber <= _maxControllers);
			}



			private float ApplyIndependentAxesDeadZone(Controller.Axis axis, int controllerNumber, float value, float threshold)
			{
				// Values are not rescaled: with threshold 0.2, -0.15 becomes 0 and 0.25 stays
				// 0.25.
				return Mathf.Abs(value) < threshold ? 0f : value;
			}

			/// <remarks>
			/// This method uses the "scaled axial rescaling method (preserves direction)".
			/// </remarks>
			private float ApplyCircularDeadZone(Controller.Axis axis, int controllerNumber, float value, float threshold)
			{
				// Pairs the value with the raw partner axis of the same stick. If the vector is
				// shorter than the threshold it becomes zero; otherwise its length is rescaled
				// from [threshold, 1] to [0, 1] with the direction kept. With threshold 0.2, stick
				// (0.3, 0.4) has length 0.5 and is scaled by 0.3 / 0.8 to (0.225, 0.3); X axes
				// return the x part and Y axes the y part.
				Vector2 axisValues = new Vector2();
				if (axis == Controller.Axis.LeftStickX)
				{
					axisValues = new Vector2(value, GetAxisRaw(Controller.Axis.LeftStickY, controllerNumber));
				}
				else if (axis == Controller.Axis.LeftStickY)
				{
					axisValues = new Vector2(GetAxisRaw(Controller.Axis.LeftStickX, controllerNumber), value);
				}
				else if (axis == Controller.Axis.RightStickX)
				{
					axisValues = new Vector2(value, GetAxisRaw(Controller.Axis.RightStickY, controllerNumber));
				}
				else if (axis == Controller.Axis.RightStickY)
				{
					axisValues = new Vector2(GetAxisRaw(Controller.Axis.RightStickX, controllerNumber), value);
				}
				else
				{
					// For the trigger axis, it ignores the dead zone.
					axisValues = new Vector2(value, 0);
				}
				// A trigger is a one-component vector, so it gets the same cut and rescale: with
				// threshold 0.2, 0.5 becomes 0.375 and 0.1 becomes 0.
				if (axisValues.magnitude < threshold)
				{
					axisValues = Vector2.zero;
				}
				else
				{
					axisValues = axisValues.normalized * ((axisValues.magnitude - threshold) / (1 - threshold));
				}
				if (axis == Controller.Axis.LeftStickY || axis == Controller.Axis.RightStickY) { return axisValues.y; }
				else { return axisValues.x; }
			}


			private float RefactorRange(float oldRangeValue)
			{
				// Maps [-1, 1] onto [0, 1]: -1 gives 0, 0 gives 0.5 and 1 gives 1.
				return (oldRangeValue + 1.0f) / 2.0f;
			}

			private float AdjustAxisValues(float axisValue, Controller.Axis axis)
			{
				float value = axisValue;

				// On OS X the left trigger is negated before remapping, so a raw 1 ends at 0 and a
				// raw -1 at 1, while the right trigger maps directly. Linux remaps both triggers,
				// and both stick Y axes are then negated on every OS.
				if (Platforms.host.os == Platforms.OperatingSystem.OSX)
				{
					if (axis == Controller.Axis.LeftTrigger)
					{
						// Make the axis values from [-1, 1] to [0, 1]
						value = -value;
						value = RefactorRange(value);
					}
					else if (axis == Controller.Axis.RightTrigger)
					{
						// Make the axis values from [-1, 1] to [0, 1]
						value = RefactorRange(value);
					}
				}
				else if (Platforms.host.os == Platforms.OperatingSystem.LINUX)
				{
					if (axis == Controller.Axis.LeftTrigger || axis == Controller.Axis.RightTrigger)
					{
						// Make the axis values from [-1, 1] to [0, 1]
						value = RefactorRange(value);
					}
				}

				if (axis == Controller.Axis.LeftStickY)
				{
					value = -value;
				}
				else if (axis == Controller.Axis.RightStickY)
				{
					value = -value;
				}

				return value;
			}

			private bool SingleUserAlreadyInUse(int controllerNumber)
			{
				for (int i = 0; i < _players.Count; i++)
				{
					// True when some non-guest player holds a controller in a different slot.
					if (_players[i].controller != null && _players[i].controller.id != controllerNumber && !_players[i].isGuest)
					{
						return true;
					}
				}
				return false;
			}

			private void DPadUpdateAllStates()
			{
				// The frame guard stops several queries in one frame from rotating current into
				// previous more than once, which would erase every edge.
				if (_dpadUpdateFrame == Time.frameCount) { return; }
				_dpadUpdateFrame = Time.frameCount;

				for (int i = 0; i < _maxControllers; i++)
				{
					for (int j = 0; j < Enum.GetValues(typeof(Controller.DPadDirection)).Length; j++)
					{
						Controller.DPadDirection direction = (Controller.DPadDirection)j;

						bool isPressed = false;
						string dpadCode = _dpadCodes[i, j];

						if (Platforms.host.os == Platforms.OperatingSystem.OSX)
						{
							isPressed = Input.GetKey(dpadCode);
						}
						else if (Platforms.host.os == Platforms.OperatingSystem.LINUX)
						{
							switch (direction)
							{
							case Controller.DPadDirection.Up:
								// On Linux the vertical axis reads negative for Up, while the
								// other desktop branch treats a positive value as Up.
								isPressed = Input.GetAxisRaw(dpadCode) < 0;
								break;
							case Controller.DPadDirection.Down:
								isPressed = Input.GetAxisRaw(dpadCode) > 0;
								break;
							case Controller.DPadDirection.Left:
								isPressed = Input.GetAxisRaw(dpadCode) < 0;
								break;
							case Controller.DPadDirection.Right:
								isPressed = Input.GetAxisRaw(dpadCode) > 0;
								break;
							default:
								isPressed = false;
								break;
							}
						}
						else
						{
							switch (direction)
							{
							case Controller.DPadDirection.Up:
								isPressed = Input.GetAxisRaw(dpadCode) > 0;
								break;
							case Controller.DPadDirection.Down:
								isPressed = Input.GetAxisRaw(dpadCode) < 0;
								break;
							case Controller.DPadDirection.Left:
								isPressed = Input.GetAxisRaw(dpadCode) < 0;
								break;
							case Controller.DPadDirection.Right:
								isPressed = Input.GetAxisRaw(dpadCode) > 0;
								break;
							default:
								isPressed = false;
								break;
							}
						}

						// The previous state is saved before the current state is overwritten, one
						// entry at a time.
						_dpadStatesPrev[i, j] = _dpadStates[i, j];
						_dpadStates[i, j] = isPressed;
					}
				}
			}

			private void XInputUpdateAllStates()
			{
				if (_xiUpdateFrame == Time.frameCount) { return; }
				_xiUpdateFrame = Time.frameCount;

				for (int i = 0; i < _maxControllers; i++)
				{
					XInputDotNetPure.PlayerIndex playerIndex = (XInputDotNetPure.PlayerIndex)i;
					_xInputCtrlrsPrev[i] = _xInputCtrlrs[i];
					// Reads with the library's dead zone off so the values are raw, leaving
					// dead-zone handling to GetAxis. Loop index i is the XInput player index and
					// matches slot i + 1.
					_xInputCtrlrs[i] = XInputDotNetPure.GamePad.GetState(playerIndex, XInputDotNetPure.GamePadDeadZone.None);
				}
			}

			private XInputDotNetPure.GamePadState XInputGetParticularState(int controllerNumber)
			{
				// Slot n maps to array index n - 1. Every caller handles keyboard slot 0 before
				// reaching here.
				return _xInputCtrlrs[controllerNumber - 1];
			}

			private XInputDotNetPure.GamePadState XInputGetParticularStatePrev(int controllerNumber)
			{
				return _xInputCtrlrsPrev[controllerNumber - 1];
			}


			private XInputDotNetPure.ButtonState XInputGetButtonState(XInputDotNetPure.GamePadButtons xiButtons, Controller.Button xciBtn)
			{
				// Bumpers map to the XInput shoulder buttons and stick clicks to the stick
				// buttons; every Button member has a case.
				XInputDotNetPure.ButtonState buttonState = XInputDotNetPure.ButtonState.Pressed;
				switch (xciBtn)
				{
				case Controller.Button.A:
					buttonState = xiButtons.A;
					break;
				case Controller.Button.B:
					buttonState = xiButtons.B;
					break;
				case Controller.Button.X:
					buttonState = xiButtons.X;
					break;
				case Controller.Button.Y:
					buttonState = xiButtons.Y;
					break;
				case Controller.Button.Start:
					buttonState = xiButtons.Start;
					break;
				case Controller.Button.Back:
					buttonState = xiButtons.Back;
					break;
				case Controller.Button.LeftBumper:
					buttonState = xiButtons.LeftShoulder;
					break;
				case Controller.Button.RightBumper:
					buttonState = xiButtons.RightShoulder;
					break;
				case Controller.Button.LeftStick:
					buttonState = xiButtons.LeftStick;
					break;
				case Controller.Button.RightStick:
					buttonState = xiButtons.RightStick;
					break;
				}
				return buttonState;
			}

			private XInputDotNetPure.ButtonState XInputGetDPadState(XInputDotNetPure.GamePadDPad xiDPad, Controller.DPadDirection xciDPad)
			{
				// Each direction reads the matching XInput d-pad field.
				XInputDotNetPure.ButtonState buttonState = XInputDotNetPure.ButtonState.Released;
				switch (xciDPad)
				{
				case Controller.DPadDirection.Up:
					buttonState = xiDPad.Up;
					break;
				case Controller.DPadDirection.Down:
					buttonState = xiDPad.Down;
					break;
				case Controller.DPadDirection.Left:
					buttonState = xiDPad.Left;
					break;
				case Controller.DPadDirection.Right:
					buttonState = xiDPad.Right;
					break;
				}
				return buttonState;
			}

			private float XInputGetAxisState(XInputDotNetPure.GamePadTriggers xiTriggers, Controller.Axis xciAxis)
			{
				float value = 0f;
				switch (xciAxis)
				{
				case Controller.Axis.LeftTrigger:
					// Trigger values are passed through as XInput reports them.
					value = xiTriggers.Left;
					break;
				case Controller.Axis.RightTrigger:
					value = xiTriggers.Right;
					break;
				}
				return value;
			}

			private float XInputGetAxisState(XInputDotNetPure.GamePadThumbSticks xiThumbSticks, Controller.Axis xciAxis)
			{
				float value = 0f;
				switch (xciAxis)
				{
				case Controller.Axis.LeftStickX:
					value = xiThumbSticks.Left.X;
					break;
				case Controller.Axis.LeftStickY:
					value = xiThumbSticks.Left.Y;
					break;
				case Controller.Axis.RightStickX:
					value = xiThumbSticks.Right.X;
					break;
				case Controller.Axis.RightStickY:
					value = xiThumbSticks.Right.Y;
					break;
				}
				return value;
			}
		}


		/// <summary>
		/// A snapshot of a player's controller and user, taken when the player is pushed for
		/// recovery and before its controller is cleared.
		/// </summary>
		private struct PlayerToRecover
		{
			public Players.Player player;
			public Controller controller;
			public Players.User user;


			public PlayerToRecover(Players.Player player) {
				this.player = player;
				this.controller = player.controller;
				this.user = player.GetUser();
			}
		}
	}
}
