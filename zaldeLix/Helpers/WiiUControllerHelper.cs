/*
 * Maps the engine-neutral Controller buttons, d-pad directions and axes onto Wii U input.
 * Controller numbers 1 to 4 address Wii Remotes through Remote.Access(number - 1), and any other
 * number addresses the single GamePad. Each public Get* call passes a poll type (held, pressed
 * this frame, or released this frame) to a private dispatcher. The dispatcher ORs the Remote's own
 * buttons with Classic or Nunchuk buttons, depending on the attachment recorded for that slot.
 * Only GetConnectStatus writes that attachment type, so extension buttons and axes depend on it
 * having been polled first. Initialize must run on a Wii U host before any query, because it
 * allocates the per-slot arrays.
 */
namespace zaldeLix.Helpers
{
	using System;

	using static zaldeLix.Controllers;

	using UnityEngine;
	using UnityEngine.WiiU;

	public class WiiUControllerHelper : ControllerHelper
	{
		#region Private Helper Enumerations

		/// <summary>
		/// Selects which state query the shared dispatchers make: Button reads IsPressed (held),
		/// ButtonDown reads IsTriggered and ButtonUp reads IsReleased.
		/// </summary>
		private enum ButtonPollType
		{
			Button,
			ButtonDown,
			ButtonUp,
		}

		#endregion

		#region Private Member Fields

		/// <summary>
		/// Attachment type per slot, indexed by controllerNumber - 1. GetConnectStatus fills it in,
		/// and the button, d-pad, axis and type queries read it. Until a slot is probed it holds
		/// the enum's default value.
		/// </summary>
		private ControllerType[] _controllerTypes;

		/// <summary>
		/// Counts consecutive failed connection probes per slot. Any successful probe resets it to
		/// 0, and GetConnectStatus uses it to ride out brief dropouts.
		/// </summary>
		private int[] _disconnectedTime;

		#endregion

		#region Public Constructors

		public WiiUControllerHelper()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Allocates both per-slot arrays once, and only on a Wii U host; repeat calls leave
		/// existing state alone. MAX_CONTROLLERS_WIIU must cover every index controllerNumber - 1
		/// that the queries use, including the GamePad's.
		/// </summary>
		public override void Initialize()
		{
			if ((Platforms.host == Platforms.WiiU) && (!_isInitialized))
			{
				_isInitialized = true;
				_controllerTypes = new ControllerType[MAX_CONTROLLERS_WIIU];
				_disconnectedTime = new int[MAX_CONTROLLERS_WIIU];
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Reads one Wii Remote core button for remotes 1 to 4, using remote index controllerNumber
		/// - 1. Any other number yields false, so GamePad numbers never reach the Remote API.
		/// </summary>
		private bool GetButton(RemoteButton button, ButtonPollType pollType, int controllerNumber)
		{
			if ((controllerNumber >= 1) && (controllerNumber <= 4))
			{
				RemoteState state = Remote.Access(controllerNumber - 1).state;
				if (pollType == ButtonPollType.ButtonDown)
				{
					return (state.IsTriggered(button));
				}
				if (pollType == ButtonPollType.ButtonUp)
				{
					return (state.IsReleased(button));
				}
				return (state.IsPressed(button));
			}

			return (false);
		}

		/// <summary>
		/// Works like the Remote overload but reads the Classic-style extension state attached to
		/// the remote. The dispatcher uses it for Classic and Pro controllers alike.
		/// </summary>
		private bool GetButton(ClassicButton button, ButtonPollType pollType, int controllerNumber)
		{
			if ((controllerNumber >= 1) && (controllerNumber <= 4))
			{
				ClassicState state = Remote.Access(controllerNumber - 1).state.classic;
				if (pollType == ButtonPollType.ButtonDown)
				{
					return (state.IsTriggered(button));
				}
				if (pollType == ButtonPollType.ButtonUp)
				{
					return (state.IsReleased(button));
				}
				return (state.IsPressed(button));
			}

			return (false);
		}

		/// <summary>
		/// The range check is inverted: numbers 1 to 4 belong to remotes and return false. Every
		/// other number reads the one GamePad, so the number is not used beyond this test.
		/// </summary>
		private bool GetButton(GamePadButton button, ButtonPollType pollType, int controllerNumber)
		{
			if ((controllerNumber >= 1) && (controllerNumber <= 4))
			{
				return (false);
			}

			GamePadState state = GamePad.access.state;
			if (pollType == ButtonPollType.ButtonDown)
			{
				return (state.IsTriggered(button));
			}
			if (pollType == ButtonPollType.ButtonUp)
			{
				return (state.IsReleased(button));
			}
			return (state.IsPressed(button));
		}

		/// <summary>
		/// Core button dispatcher. For remotes, the Remote's own buttons are always checked, and
		/// extension buttons are ORed on top. With a Classic attached, Controller A is true if
		/// either the Remote's A or the Classic's A matches. On a bare Remote, X and Y come from
		/// the 1 and 2 buttons, and Start and Back from Plus and Minus. Buttons with no mapping for
		/// the device return false.
		/// </summary>
		private bool GetButton(Controller.Button button, ButtonPollType pollType, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				if ((controllerNumber >= 1) && (controllerNumber <= 4))
				{
					switch (button)
					{
						case Controller.Button.A: status |= GetButton(RemoteButton.A, pollType, controllerNumber); break;
						case Controller.Button.B: status |= GetButton(RemoteButton.B, pollType, controllerNumber); break;
						case Controller.Button.X: status |= GetButton(RemoteButton.One, pollType, controllerNumber); break;
						case Controller.Button.Y: status |= GetButton(RemoteButton.Two, pollType, controllerNumber); break;
						case Controller.Button.Start: status |= GetButton(RemoteButton.Plus, pollType, controllerNumber); break;
						case Controller.Button.Back: status |= GetButton(RemoteButton.Minus, pollType, controllerNumber); break;
					}
					// The slot type comes from the last GetConnectStatus. For WiiRemote,
					// WiiBalanceBoard or Unknown neither branch runs, so only the core buttons
					// above count. A Nunchuk adds only LeftBumper, through C.
					if (_controllerTypes[controllerNumber - 1] == ControllerType.WiiNunchuk)
					{
						switch (button)
						{
							case Controller.Button.LeftBumper: status |= GetButton(RemoteButton.C, pollType, controllerNumber); break;
						}
					}
					else if ((_controllerTypes[controllerNumber - 1] == ControllerType.WiiClassic) ||
							 (_controllerTypes[controllerNumber - 1] == ControllerType.WiiUPro))
					{
						switch (button)
						{
							case Controller.Button.A: status |= GetButton(ClassicButton.A, pollType, controllerNumber); break;
							case Controller.Button.B: status |= GetButton(ClassicButton.B, pollType, controllerNumber); break;
							case Controller.Button.X: status |= GetButton(ClassicButton.X, pollType, controllerNumber); break;
							case Controller.Button.Y: status |= GetButton(ClassicButton.Y, pollType, controllerNumber); break;
							case Controller.Button.Start: status |= GetButton(ClassicButton.Plus, pollType, controllerNumber); break;
							case Controller.Button.Back: status |= GetButton(ClassicButton.Minus, pollType, controllerNumber); break;
							case Controller.Button.LeftStick: status |= GetButton(ClassicButton.LStick, pollType, controllerNumber); break;
							case Controller.Button.RightStick: status |= GetButton(ClassicButton.RStick, pollType, controllerNumber); break;
							case Controller.Button.LeftBumper: status |= GetButton(ClassicButton.L, pollType, controllerNumber); break;
							case Controller.Button.RightBumper: status |= GetButton(ClassicButton.R, pollType, controllerNumber); break;
						}
					}
				}
				else
				{
					// Numbers outside 1 to 4 are the GamePad, which maps the full set including
					// stick clicks and bumpers.
					switch (button)
					{
						case Controller.Button.A: status |= GetButton(GamePadButton.A, pollType, controllerNumber); break;
						case Controller.Button.B: status |= GetButton(GamePadButton.B, pollType, controllerNumber); break;
						case Controller.Button.X: status |= GetButton(GamePadButton.X, pollType, controllerNumber); break;
						case Controller.Button.Y: status |= GetButton(GamePadButton.Y, pollType, controllerNumber); break;
						case Controller.Button.Start: status |= GetButton(GamePadButton.Plus, pollType, controllerNumber); break;
						case Controller.Button.Back: status |= GetButton(GamePadButton.Minus, pollType, controllerNumber); break;
						case Controller.Button.LeftStick: status |= GetButton(GamePadButton.LStick, pollType, controllerNumber); break;
						case Controller.Button.RightStick: status |= GetButton(GamePadButton.RStick, pollType, controllerNumber); break;
						case Controller.Button.LeftBumper: status |= GetButton(GamePadButton.L, pollType, controllerNumber); break;
						case Controller.Button.RightBumper: status |= GetButton(GamePadButton.R, pollType, controllerNumber); break;
					}
				}
			}

			return (status);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Held state for the current frame. Returns false on any non-Wii U host without touching
		/// the arrays.
		/// </summary>
		public override bool GetButton(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetButton(button, ButtonPollType.Button, controllerNumber);
			}
			return(status);
		}

		/// <summary>
		/// True only on the frame the button went down, through IsTriggered.
		/// </summary>
		public override bool GetButtonDown(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetButton(button, ButtonPollType.ButtonDown, controllerNumber);
			}
			return(status);
		}

		/// <summary>
		/// True only on the frame the button was let go, through IsReleased.
		/// </summary>
		public override bool GetButtonUp(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetButton(button, ButtonPollType.ButtonUp, controllerNumber);
			}
			return (status);
		}


		#endregion

		#region Private Methods

		/// <summary>
		/// D-pad dispatcher with the same layout as the button one. The Remote's own cross is
		/// always read, and for Classic or Pro slots the extension's d-pad is ORed in, so either
		/// pad can drive a direction. Nunchuk slots use only the Remote's cross.
		/// </summary>
		private bool GetDPad(Controller.DPadDirection padDirection, ButtonPollType pollType, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				if ((controllerNumber >= 1) && (controllerNumber <= 4))
				{
					switch (padDirection)
					{
						case Controller.DPadDirection.Up: status |= GetButton(RemoteButton.Up, pollType, controllerNumber); break;
						case Controller.DPadDirection.Down: status |= GetButton(RemoteButton.Down, pollType, controllerNumber); break;
						case Controller.DPadDirection.Left: status |= GetButton(RemoteButton.Left, pollType, controllerNumber); break;
						case Controller.DPadDirection.Right: status |= GetButton(RemoteButton.Right, pollType, controllerNumber); break;
					}
					if ((_controllerTypes[controllerNumber - 1] == ControllerType.WiiClassic) ||
						(_controllerTypes[controllerNumber - 1] ==  ControllerType.WiiUPro))
					{
						switch (padDirection)
						{
							case Controller.DPadDirection.Up: status |= GetButton(ClassicButton.Up, pollType, controllerNumber); break;
							case Controller.DPadDirection.Down: status |= GetButton(ClassicButton.Down, pollType, controllerNumber); break;
							case Controller.DPadDirection.Left: status |= GetButton(ClassicButton.Left, pollType, controllerNumber); break;
							case Controller.DPadDirection.Right: status |= GetButton(ClassicButton.Right, pollType, controllerNumber); break;
						}
					}
				}
				else
				{
					switch (padDirection)
					{
						case Controller.DPadDirection.Up: status |= GetButton(GamePadButton.Up, pollType, controllerNumber); break;
						case Controller.DPadDirection.Down: status |= GetButton(GamePadButton.Down, pollType, controllerNumber); break;
						case Controller.DPadDirection.Left: status |= GetButton(GamePadButton.Left, pollType, controllerNumber); break;
						case Controller.DPadDirection.Right: status |= GetButton(GamePadButton.Right, pollType, controllerNumber); break;
					}
				}
			}

			return (status);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Held state of a direction. The Down and Up variants below report the press and release
		/// edges through the same dispatcher.
		/// </summary>
		public override bool GetDPad(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetDPad(padDirection, ButtonPollType.Button, controllerNumber);
			}
			return (status);
		}

		public override bool GetDPadDown(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetDPad(padDirection, ButtonPollType.ButtonDown, controllerNumber);
			}
			return (status);
		}

		public override bool GetDPadUp(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				status = GetDPad(padDirection, ButtonPollType.ButtonUp, controllerNumber);
			}
			return (status);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a raw axis value, or 0 when the device has no source for that axis. For a plain
		/// Remote or Nunchuk slot, the left stick comes from the Nunchuk stick and the right stick
		/// from the pointer position. LeftTrigger is the Z button as 0 or 1, and RightTrigger stays
		/// 0. Balance Board and Unknown slots give 0 for every axis.
		/// </summary>
		public override float GetAxisRaw(Controller.Axis axis, int controllerNumber)
		{
			float status = 0.0f;
			if (Platforms.host == Platforms.WiiU)
			{
				if ((controllerNumber >= 1) && (controllerNumber <= 4))
				{
					RemoteState state = Remote.Access(controllerNumber - 1).state;
					if ((_controllerTypes[controllerNumber-1] == ControllerType.WiiRemote) ||
						(_controllerTypes[controllerNumber - 1] == ControllerType.WiiNunchuk))
					{
						switch (axis)
						{
							case Controller.Axis.LeftStickX: status = state.nunchuk.stick.x; break;
							case Controller.Axis.LeftStickY: status = state.nunchuk.stick.y; break;
							case Controller.Axis.RightStickX: status = state.pos.x; break;
							// The pointer's Y is negated, so the reported value has the opposite
							// sign to state.pos.y.
							case Controller.Axis.RightStickY: status = -state.pos.y; break;
							case Controller.Axis.LeftTrigger: status = state.IsPressed(RemoteButton.Z) ? 1.0f : 0.0f; break;
						}
					}
					else if ((_controllerTypes[controllerNumber - 1] == ControllerType.WiiClassic) ||
							 (_controllerTypes[controllerNumber - 1] == ControllerType.WiiUPro))
					{
						switch (axis)
						{
							case Controller.Axis.LeftStickX: status = state.classic.leftStick.x; break;
							case Controller.Axis.LeftStickY: status = state.classic.leftStick.y; break;
							// A fully pressed ZL forces 1.0; otherwise the analogue leftTrigger
							// value is used. For example, ZL up with leftTrigger at 0.4 gives 0.4.
							case Controller.Axis.LeftTrigger: status = state.classic.IsPressed(ClassicButton.ZL) ? 1.0f : state.classic.leftTrigger; break;
							case Controller.Axis.RightStickX: status = state.classic.rightStick.x; break;
							case Controller.Axis.RightStickY: status = state.classic.rightStick.y; break;
							// The right side follows the same rule, using ZR and rightTrigger.
							case Controller.Axis.RightTrigger: status = state.classic.IsPressed(ClassicButton.ZR) ? 1.0f : state.classic.rightTrigger; break;
						}
					}
				}
				else
				{
					// GamePad triggers are read as buttons only, so LeftTrigger and RightTrigger
					// are exactly 0 or 1.
					switch (axis)
					{
						case Controller.Axis.LeftStickX: status = GamePad.access.state.lStick.x; break;
						case Controller.Axis.LeftStickY: status = GamePad.access.state.lStick.y; break;
						case Controller.Axis.LeftTrigger: status = GamePad.access.state.IsPressed(GamePadButton.ZL) ? 1.0f : 0.0f; break;
						case Controller.Axis.RightStickX: status = GamePad.access.state.rStick.x; break;
						case Controller.Axis.RightStickY: status = GamePad.access.state.rStick.y; break;
						case Controller.Axis.RightTrigger: status = GamePad.access.state.IsPressed(GamePadButton.ZR) ? 1.0f : 0.0f; break;
					}
				}
			}

			return (status);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Checks Platforms.target rather than host. Remote numbers 1 to 4 are ignored. For the
		/// GamePad, mirrored sets Core.gamePadSource to TVScanMode.Off, and not mirrored sets it to
		/// TVScanMode.On.
		/// </summary>
		public override void SetDisplayMode(bool mirrored, int controllerNumber)
		{
			if (Platforms.target == Platforms.WiiU)
			{
				if ((controllerNumber >= 1) && (controllerNumber <= 4))
				{
					return;
				}

				Core.gamePadSource = (mirrored) ? TVScanMode.Off : TVScanMode.On;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Probes the device in the slot, records its attachment type for the other queries, and
		/// debounces disconnects. A remote (1 to 4) counts as connected when Probe returns
		/// RemoteError.OK, and its type is mapped from the probed RemoteDevType whatever the error.
		/// Non-Wii U hosts return false without touching any state.
		/// </summary>
		public override bool GetConnectStatus(int controllerNumber)
		{
			bool status = false;
			if (Platforms.host == Platforms.WiiU)
			{
				if ((controllerNumber >= 1) && (controllerNumber <= 4))
				{
					RemoteDevType type = (RemoteDevType)255;
					RemoteError error = Remote.Access(controllerNumber - 1).Probe(out type);

					status =  (error == RemoteError.OK);
					// NUNCHUK and RAW map to WiiNunchuk, BASIC and RAW_SP map to the plain
					// WiiRemote, and any unlisted type becomes Unknown.
					if ((type == RemoteDevType.NUNCHUK) || (type == RemoteDevType.RAW))
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.WiiNunchuk;
					}
					else if ((type == RemoteDevType.CLASSIC) || (type == RemoteDevType.CLASSIC_SP))
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.WiiClassic;
					}
					else if (type == RemoteDevType.WIIU_PRO)
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.WiiUPro;
					}
					else if (type == RemoteDevType.BALANCE_BOARD)
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.WiiBalanceBoard;
					}
					else if ((type == RemoteDevType.BASIC) || (type == RemoteDevType.RAW_SP))
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.WiiRemote;
					}
					else
					{
						_controllerTypes[controllerNumber - 1] = ControllerType.Unknown;
					}
				}
				else
				{
					// Any number outside 1 to 4 is the GamePad, recorded as WiiUGamePad and
					// treated as connected. Its type and counter also live at index
					// controllerNumber - 1, so its number must fall inside the arrays sized in
					// Initialize.
					_controllerTypes[controllerNumber - 1] = ControllerType.WiiUGamePad;
					status = true;
				}
			}
			else
			{
				return (status);
			}

			// A success resets the count and a failure adds one, and the slot still reports
			// connected while the count is at most 2. For example, three failed probes in a row
			// give counts 1, 2, 3 and results true, true, false; a success in between resets the
			// count to 0.
			if (status)
			{
				_disconnectedTime[controllerNumber - 1] = 0;
			}
			else
			{
				_disconnectedTime[controllerNumber - 1] = _disconnectedTime[controllerNumber - 1] + 1;
			}

			return (_disconnectedTime[controllerNumber - 1] <= 2);
		}

		/// <summary>
		/// Always 0; Wii U controllers get no distinct id here.
		/// </summary>
		public override UInt64 GetControllerId(int controllerNumber)
		{
			return (0);
		}

		/// <summary>
		/// Returns the type cached by the last GetConnectStatus for that slot, or Unknown off Wii
		/// U. No probing happens here.
		/// </summary>
		public override ControllerType GetControllerType(int controllerNumber)
		{
			ControllerType type = ControllerType.Unknown;
			if (Platforms.host == Platforms.WiiU)
			{
				type = _controllerTypes[controllerNumber - 1];
			}
			return (type);
		}

		/// <summary>
		/// Ignores the controller number: every controller maps to the current save account number,
		/// so all players share one user id.
		/// </summary>
		public override UInt64 GetUserId(int controllerNumber)
		{
			UInt64 userId = 0;
			if (Platforms.host == Platforms.WiiU)
			{
				userId = (UInt64)Save.accountNo;
			}

			return (userId);
		}

		/// <summary>
		/// Converts the 1-based controller number to a 0-based index, so 1 gives 0. The GamePad's
		/// number converts the same way.
		/// </summary>
		public override int GetControllerIndex(int controllerNumber)
		{
			return (controllerNumber - 1);
		}

		#endregion
	}
}
