/*
 * Serves as the base for platform process helpers: a subclass calls OnConstrain, OnRelease,
 * OnSuspend or OnResume to raise the matching public event for its subscribers, and overrides may
 * add work around that call.
 */
using System;
using UnityEngine;


namespace zaldeLix.Helpers
{
	/// <summary>
	/// This class is used as an abstract base class for process helpers.
	/// </summary>
	public abstract class ProcessHelper : Helper
	{
		#region constructors
		protected ProcessHelper ()
		{
		}
		#endregion
		
		#region public event delegates
		public event Action onConstrain;
		public event Action onRelease;
		public event Action onSuspend;
		public event Action onResume;
		#endregion
		
		#region protected virtual methods
		protected virtual void OnConstrain () {
			// The null check is needed because an event with no subscribers is null, and invoking
			// it would throw.
			if (onConstrain != null) onConstrain();
		}
		
		protected virtual void OnRelease () {
			if (onRelease != null) onRelease();
		}
		
		protected virtual void OnSuspend () {
			if (onSuspend != null) onSuspend();
		}
		
		protected virtual void OnResume () {
			if (onResume != null) onResume();
		}
		#endregion
		
		#region public properties
		public abstract bool isConstrained { get; }
		#endregion
		
		
		#region platform specific

		#region WiiU
		public abstract void ReadyToSuspend ();
		#endregion
		
		#endregion
	}
}
