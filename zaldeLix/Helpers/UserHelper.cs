using static zaldeLix.Controllers;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for all platform specific user helpers.
	/// </summary>
	/// <remarks>Usage: zaldeLix.Helpers.Registry.Get("UserHelper") as zaldeLix.Helpers.UserHelper.</remarks>
	public abstract class UserHelper : Helper
	{
		public enum RequestedSignInResult
		{
			Complete,
			Cancelled,
			Error
		};
		
		#region constructors
		/// <summary>
		/// Protected, so instances come only from platform subclasses.
		/// </summary>
		protected UserHelper ()
		{
		}
		#endregion
		
		#region public event delegates
		public event UserEventDelegate onSignIn;
		public event UserEventDelegate onSignOut;
		public event UserEventDelegate onSignOutStarted;
		public event RequestedSignInEventDelegate onRequestedSignIn;
		public event UserEventDelegate onDisplayInfoChange;
		public event ControllerPairingChangeEventDelegate onControllerPairingChange;
		/// <summary>
		/// Receives a controller UID, not a user id.
		/// </summary>
		public delegate void ControllerPairingChangeEventDelegate(ulong controllerUID);
		public delegate void RequestedSignInEventDelegate(ulong userId, RequestedSignInResult result);
		public delegate void UserEventDelegate(ulong userId);
		#endregion
		
		#region public virtual methods
		/// <summary>
		/// Gets information for a given user.
		/// </summary>
		/// <param name="userId">Desired user Id.</param>
		/// <param name="isSignedIn">Whether given user is signed in.</param>
		public virtual void GetProperties (ulong userId, out bool isSignedIn)
		{
			// These outputs are discarded, and only isSignedIn is returned to the caller.
			bool isPrimary;
			string userUID, userName;
			GetProperties(userId, out isSignedIn, out isPrimary, out userUID, out userName);
		}
		
		/// <summary>
		/// Completes a pending (asynchronous) sign-out.
		/// </summary>
		/// <param name="userId">A valid user Id.</param>
		public virtual void CompleteSignOut(ulong userId) {}
		
		/// <summary>
		/// Requests a sign-in by bringing up the sign-in UI.
		/// </summary>
		public virtual void RequestSignIn(Controller controller) {}
		#endregion
		
		#region public abstract methods
		/// <summary>
		/// Gets the primary user.
		/// </summary>
		/// <param name="userId">Primary user Id.</param>
		public abstract bool GetPrimaryUserId(out ulong userId);
		/// <summary>
		/// Gets information for a given user.
		/// </summary>
		/// <param name="userId">Desired user Id.</param>
		/// <param name="isSignedIn">Whether given user is signed in.</param>
		/// <param name="isPrimary">Whether given user is primary.</param>
		/// <param name="userUID">Given user's unique Id.</param>
		/// <param name="userName">Given user's user name.</param>
		public abstract void GetProperties(ulong userId, out bool isSignedIn, out bool isPrimary, out string userUID, out string userName);
		#endregion
		
		#region protected virtual methods
		/// <summary>
		/// Each raise method checks for null because invoking an event with no subscribers would
		/// throw NullReferenceException.
		/// </summary>
		protected virtual void OnSignIn (ulong userId)
		{
			if (onSignIn != null)
			{
				onSignIn(userId);
			}
		}
		
		protected virtual void OnSignOut (ulong userId)
		{
			if (onSignOut != null)
			{
				onSignOut(userId);
			}
		}
		
		protected virtual void OnSignOutStarted (ulong userId)
		{
			if (onSignOutStarted != null)
			{
				onSignOutStarted (userId);
			}
		}
		
		/// <summary>
		/// Passes on both the user and the outcome of a sign-in started by RequestSignIn.
		/// </summary>
		protected virtual void OnRequestedSignIn (ulong userId, RequestedSignInResult result)
		{
			if (onRequestedSignIn != null)
			{
				onRequestedSignIn (userId, result);
			}
		}
		
		protected virtual void OnDisplayInfoChange (ulong userId)
		{
			if (onDisplayInfoChange != null)
			{
				onDisplayInfoChange (userId);
			}
		}
		
		/// <summary>
		/// The argument is a controller UID and is forwarded unchanged.
		/// </summary>
		protected virtual void OnControllerPairingChange (ulong controllerUID)
		{
			if (onControllerPairingChange != null)
			{
				onControllerPairingChange (controllerUID);
			}
		}
		#endregion
	}
}
