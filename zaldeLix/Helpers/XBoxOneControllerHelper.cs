/*
 * Controller helper for Xbox One in which every query checks for an initialized Xbox One host and
 * then returns its default value. Buttons, d-pad and connection give false; axes, controller ids
 * and user ids give 0; SetDisplayMode has no effect. GetControllerType and GetControllerIndex
 * answer without that check.
 */
namespace zaldeLix.Helpers
{
	using System;

	using static zaldeLix.Controllers;

	using UnityEngine;

	public class XboxOneControllerHelper : ControllerHelper
	{
		#region Public Constructors

		public XboxOneControllerHelper()
		{
		}

		#endregion

		#region Public Methods

		public override void Initialize()
		{
			if ((Platforms.host == Platforms.XboxOne) && (!_isInitialized))
			{
				_isInitialized = true;
			}
		}

		#endregion

		#region Public Methods

		public override bool GetButton(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		public override bool GetButtonDown(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		public override bool GetButtonUp(Controller.Button button, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		#endregion

		#region Public Methods

		public override bool GetDPad(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		public override bool GetDPadDown(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		public override bool GetDPadUp(Controller.DPadDirection padDirection, int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		/// <summary>
		/// Always 0.0, for every axis and controller.
		/// </summary>
		public override float GetAxisRaw(Controller.Axis axis, int controllerNumber)
		{
			float status = 0.0f;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);
		}

		public override void SetDisplayMode(bool mirrored, int controllerNumber)
		{
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false on every host, so no Xbox One controller is ever reported as connected.
		/// </summary>
		public override bool GetConnectStatus(int controllerNumber)
		{
			bool status = false;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (status);

		}

		public override UInt64 GetControllerId(int controllerNumber)
		{
			UInt64 id = 0;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (id);
		}

		/// <summary>
		/// Reports XboxOne for any number on any host, without checking initialization.
		/// </summary>
		public override ControllerType GetControllerType(int controllerNumber)
		{
			return (ControllerType.XboxOne);
		}

		public override UInt64 GetUserId(int controllerNumber)
		{
			UInt64 id = 0;
			if ((Platforms.host == Platforms.XboxOne) && (_isInitialized))
			{
			}
			return (id);
		}

		/// <summary>
		/// Converts the 1-based number to a 0-based index, so 1 gives 0, the same as the Wii U
		/// helper.
		/// </summary>
		public override int GetControllerIndex(int controllerNumber)
		{
			return (controllerNumber - 1);
		}

		#endregion
	}
}
