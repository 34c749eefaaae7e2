/*
 * Keeps a process-wide execution state and a constrained flag, and rebroadcasts changes to them as
 * static events. The flag and state come from a platform helper, or from the Steam overlay
 * callback. A MonoBehaviour must first be passed to RegisterManager and must then call
 * TriggerUpdate once per frame. Each such call measures real elapsed time and raises either
 * onUpdate or OnUpdateInBackground, depending on isRunning. DelayCall runs actions through
 * coroutines on that manager, and their waits only count time while isRunning is true.
 */
using UnityEngine;
using System.Collections;
using zaldeLix.Helpers;

using Debug = zaldeLix.Helpers.Debug;

namespace zaldeLix {
	public sealed class Process
	{
		///
		/// static
		///	
		#region Public enums
		public enum ExecutionState
		{
			Running 	= 0,
			Suspending 	= 1,
			Suspended 	= 2,
			Resuming 	= 3
		}
		#endregion

		#region Public events
		public static event System.Action onApplicationQuit;
		public static event System.Action onUpdate;
		public static event System.Action OnUpdateInBackground;
		public static event System.Action onConstrain;
		public static event System.Action onRelease;
		public static event System.Action onSuspend;
		public static event System.Action onResume;
		#endregion

		#region Public properties
		public static bool isConstrained {
			get {
				return _isConstrained; 
			}
		}
		public static bool isRunning {
			get {
				// Suspending and Suspended count as not running, as does any constrained state, so
				// per-frame work goes to OnUpdateInBackground and delay timers stop advancing.
				return (!_isConstrained && ((_executionState == ExecutionState.Running) || (_executionState == ExecutionState.Resuming))); 
			}
		}
		public static ExecutionState executionState {
			get {
				return _executionState; 
			}
		}
		public static float unscaledDeltaTime {
			get {
				return _deltaTime;
			}
		}
		public static float unscaledTime {
			get {
				// This is the real time read at the last TriggerUpdate, not the current time, and
				// it stays 0 until the first call.
				return _lastTime;
			}
		}
		public static MonoBehaviour manager {
			get {
				return _manager;
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// If no manager has been registered, the call is dropped with a warning and the action
		/// never runs.
		/// </summary>
		public static void DelayCall(System.Action action, float delay, bool timeScaleIndependent, bool repeat)
		{
			if(manager != null)
			{
				UnityEngine.Debug.Log("start coroutine...");
				manager.StartCoroutine(_delayCall(action, delay, timeScaleIndependent, repeat));
			}
			else
			{
				UnityEngine.Debug.LogWarning ("[zaldeLix] Manager not ready. Ignoring DelayCall...");
			}
		}
		public static void DelayCall(System.Action action, float delay, bool timeScaleIndependent)
		{
			DelayCall(action, delay, timeScaleIndependent, false);
		}
		public static void DelayCall(System.Action action, float delay)
		{
			DelayCall(action, delay, false);
		}
		public static void DelayCall(System.Action action)
		{
			// Even with zero delay, _delayCall yields one frame, so the action never runs inside
			// this call.
			DelayCall(action, 0);
		}	
		#endregion

		/// <summary>
		/// Only advances Suspending to Suspended; in any other state, including a second call, it
		/// does nothing and the helper is not told.
		/// </summary>
		public static void ReadyToSuspend()
		{
			if(_executionState == ExecutionState.Suspending)
			{
				_executionState = ExecutionState.Suspended;

				if(_processHelper != null) _processHelper.ReadyToSuspend();
			}
		}

		#region RegisterManager
		public static void RegisterManager(MonoBehaviour manager)
		{
			_manager = manager;
		}
		#endregion

		#region TriggerUpdate
		public static void TriggerUpdate()
		{
			// While _lastTime is still 0 the delta is 0; after that, for example, a last time of
			// 10.000 and a current time of 10.016 give 0.016. The timing is updated before the
			// running check, so background frames are measured too.
			_deltaTime = (_lastTime <= 0) ? 0 : UnityEngine.Time.realtimeSinceStartup - _lastTime;
			_lastTime = UnityEngine.Time.realtimeSinceStartup;

			if(isRunning)
			{
				if (onUpdate != null) onUpdate();
			}
			else
			{
				if (OnUpdateInBackground != null) OnUpdateInBackground();	
			}
		}
		#endregion

		#region TriggerQuit
		public static void TriggerQuit()
		{
			// The Steam overlay callback is released before quit listeners run, so overlay changes
			// can no longer alter the constrained flag during shutdown.
			if(Platforms.target == Platforms.Steam && steamGameOverlayActivated != null)
			{
				steamGameOverlayActivated.Unregister();
				steamGameOverlayActivated = null;
			}

			if(onApplicationQuit != null) onApplicationQuit();
		}
		#endregion
		
		///
		/// private
		///	
		#region Private variables
		static MonoBehaviour	_manager;

		static float			_deltaTime;
		static float 			_lastTime;

		static bool 			_isConstrained 		= false;
		/// <summary>
		/// Holds the last constrained value that events were raised for, so setConstrained only
		/// notifies listeners on a real change.
		/// </summary>
		static bool 			_wasConstrained		= false;

		static ExecutionState 	_executionState 	= ExecutionState.Running;		

		static Steamworks.Callback<Steamworks.GameOverlayActivated_t> steamGameOverlayActivated;

		static ProcessHelper _processHelper;
		#endregion

		#region Constructors
		// Description: A static constructor is used to initialize any static data, 
		// or to perform a particular action that needs to be performed once only. 
		// It is called automatically before the first instance is created or any static members are referenced.
		static Process()
		{
			_isConstrained = _wasConstrained = false;

			// The Steam target is checked before any host, so a Steam build never looks up a
			// console helper. Because this constructor runs only once, if Steam is not yet
			// initialized here, no overlay callback is ever created.
			if(Platforms.target == Platforms.Steam)
			{
				if(SteamManager.Initialized)
				{
					steamGameOverlayActivated = Steamworks.Callback<Steamworks.GameOverlayActivated_t>.Create(handleSteamGameOverlayActivated);
				}
			}
			else if(Platforms.host == Platforms.XboxOne)
			{
				_processHelper = (ProcessHelper)Registry.Get("XboxOneProcessHelper");
			}
			else if(Platforms.host == Platforms.PS4)
			{
				_processHelper = (ProcessHelper)Registry.Get("PS4ProcessHelper");
			}
			else if(Platforms.host == Platforms.WiiU)
			{
				_processHelper = (ProcessHelper)Registry.Get("WiiUProcessHelper");
			}

			if(_processHelper != null)
			{
				// The startup value is copied directly rather than through setConstrained, so no
				// onConstrain is raised at startup.
				_isConstrained = _processHelper.isConstrained;
				_processHelper.onConstrain += handleConstrain;
				_processHelper.onRelease += handleRelease;
				_processHelper.onSuspend += handleSuspend;
				_processHelper.onResume += handleResume;
			}
		}
		#endregion

		#region helpers
		static void setConstrained(bool amConstrained)
		{
			_isConstrained = amConstrained;

			// Repeating the same value does nothing, and each event raised is bracketed by
			// Debug.ModuleEvents Start and Stop calls tagged with that event.
			if(_isConstrained != _wasConstrained)
			{
				_wasConstrained = _isConstrained;					

				if(_isConstrained)
				{
					if(onConstrain != null) 
					{
						Debug.ModuleEvents.Start(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Constrain);

						onConstrain();

						Debug.ModuleEvents.Stop(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Constrain);		
					}
				}
				else
				{
					if(onRelease != null) 
					{
						Debug.ModuleEvents.Start(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Release);

						onRelease();
						
						Debug.ModuleEvents.Stop(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Release);		
					}
				}
			}
		}
		#endregion

		#region Handlers for Process Helper calls

		static void handleConstrain()
		{
			UnityEngine.Debug.Log("[zaldeLix] handleConstrain: " + _executionState + ", " + _processHelper.isConstrained);
			setConstrained(_processHelper.isConstrained);
		}

		static void handleRelease()
		{
			UnityEngine.Debug.Log("[zaldeLix] handleRelease: " + _executionState + ", " + _processHelper.isConstrained);
			setConstrained(_processHelper.isConstrained);
		}

		static void handleSuspend()
		{
			UnityEngine.Debug.Log("[zaldeLix] handleSuspend: " + _executionState + ", " + _processHelper.isConstrained);

			// The state is set before listeners run, so they see isRunning as false; a listener is
			// expected to call ReadyToSuspend to reach Suspended.
			_executionState = ExecutionState.Suspending;

			setConstrained(_processHelper.isConstrained); // set constrained status from platform helper

			if(onSuspend != null) 
			{
				Debug.ModuleEvents.Start(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Suspend);

				onSuspend();
				
				Debug.ModuleEvents.Stop(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Suspend);		
			}
		}
		
		static void handleResume()
		{
			UnityEngine.Debug.Log("[zaldeLix] handleResume: " + _executionState + ", " + _processHelper.isConstrained);

			// During onResume the state reads Resuming, which isRunning already treats as running;
			// it becomes Running only after all listeners return.
			_executionState = ExecutionState.Resuming;

			setConstrained(_processHelper.isConstrained); // set constrained status from platform helper

			if(onResume != null) 
			{
				Debug.ModuleEvents.Start(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Resume);

				onResume();

				Debug.ModuleEvents.Stop(Debug.ModuleEvents.Module.Process, Debug.ModuleEvents.ModuleEvent.Process_Resume);
			}

			_executionState = ExecutionState.Running;
		}

		static void handleSteamGameOverlayActivated(Steamworks.GameOverlayActivated_t pCallback) 
		{
			// Any nonzero m_bActive, meaning the overlay is shown, counts as constrained.
			setConstrained((pCallback.m_bActive > 0));
		}
		#endregion

		#region Coroutines
		static IEnumerator WaitForSeconds(float delay, bool timeScaleIndependent)
	   	{
			UnityEngine.Debug.Log("start wait for seconds..." + delay);
			float prev  = timeScaleIndependent ? UnityEngine.Time.realtimeSinceStartup : UnityEngine.Time.time;
			float total = 0;

			// Only frame gaps taken while running are added. For example, with a delay of 2 and
			// one second suspended in between, the wait lasts about 3 seconds, because prev still
			// advances each frame and so the suspended gap is never added later.
			while(total < delay)
			{
				float curr  = timeScaleIndependent ? UnityEngine.Time.realtimeSinceStartup : UnityEngine.Time.time;

				if(isRunning)
				{
					total += curr - prev;
				}

				prev = curr;
				
		       	yield return null;
			}
		}

		static IEnumerator _delayCall(System.Action action, float delay, bool timeScaleIndependent, bool repeat)
		{
			UnityEngine.Debug.Log("_delayCall!");

			if(delay > 0)
			{
				UnityEngine.Debug.Log("delay = " + delay);

				// Yielding the nested coroutine makes this one resume only after the wait has
				// finished.
				yield return manager.StartCoroutine(WaitForSeconds(delay, timeScaleIndependent));
			}
			else
			{
				yield return null;
			}

			UnityEngine.Debug.Log("continue.........");

			// A delegate with a null Target that is not static is skipped without error.
			if(action.Target != null || action.Method.IsStatic)
			{
				UnityEngine.Debug.Log("execute action!");
				action();
			}

			// Each repeat schedules a fresh coroutine through DelayCall with the same delay, so
			// repeats continue until the manager is gone.
			if(repeat) DelayCall(action, delay, timeScaleIndependent, repeat);		
		}
		#endregion
	}
}
