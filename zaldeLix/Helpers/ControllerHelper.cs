using UnityEngine;
using static zaldeLix.Controllers;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all platform controller helpers.
	/// </summary>
	/// <remarks>Usage: zaldeLix.Helpers.Registry.Get("ControllerHelper") as zaldeLix.Helpers.ControllerHelper.</remarks>
	public abstract class ControllerHelper : Helper
	{	
		#region public controller methods
		
		/// <summary>
		/// Gets whether a controller button is currently pressed.
		/// </summary>
		/// <param name="button">A controller button.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetButton(Controller.Button button, int controllerNumber);
		
		/// <summary>
		/// Gets whether a controller button was pressed this frame.
		/// </summary>
		/// <param name="button">A controller button.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetButtonDown(Controller.Button button, int controllerNumber);
		
		/// <summary>
		/// Gets whether a controller button was released this frame.
		/// </summary>
		/// <param name="button">A controller button.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetButtonUp(Controller.Button button, int controllerNumber);
		
		/// <summary>
		/// Gets whether a given pad direction is currently being pressed.
		/// </summary>
		/// <param name="padDirection">A controller D-Pad direction.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetDPad(Controller.DPadDirection padDirection, int controllerNumber);
		
		/// <summary>
		/// Gets whether a given pad direction was pressed this frame.
		/// </summary>
		/// <param name="padDirection">A controller D-Pad direction.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetDPadDown(Controller.DPadDirection padDirection, int controllerNumber);
		
		/// <summary>
		/// Gets whether a given pad direction was released this frame.
		/// </summary>
		/// <param name="padDirection">A controller D-Pad direction.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract bool GetDPadUp(Controller.DPadDirection padDirection, int controllerNumber);
		
		/// <summary>
		/// Gets raw axis value.
		/// </summary>
		/// <param name="axis">A controller axis.</param>
		/// <param name="controllerNumber">Controller number to check.</param>
		public abstract float GetAxisRaw(Controller.Axis axis, int controllerNumber);
		
		/// <summary>
		/// Sets the display mode of a given controller.
		/// </summary>
		/// <param name="controllerNumber">Controller number to set.</param>
		/// <param name="mirrored">Whether to mirror or not.</param>
		public abstract void SetDisplayMode(bool mirrored, int controllerNumber);
		#endregion

		#region platform independent wrapper methods to easier access player controller properties
		/// <summary>
		/// These take the same controller number as the queries above; the PS4 helper subtracts one
		/// from it, so there numbering starts at 1.
		/// </summary>
		public abstract bool GetConnectStatus (int controllerNumber);
		public abstract ulong GetControllerId (int controllerNumber);
		public abstract ControllerType GetControllerType (int controllerNumber);
		public abstract ulong GetUserId (int controllerNumber);
		/// <summary>
		/// Maps a controller number to the slot index used internally; the PS4 helper starts with
		/// slot n - 1 for number n.
		/// </summary>
		public abstract int GetControllerIndex (int controllerNumber);
		#endregion
	}
}
