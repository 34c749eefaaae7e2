/*
 * Wraps Unity logging for the library and tracks which module event is being handled. Assert
 * prefixes its message with "[zaldeLix]" and logs it as an error only when Platforms.host is not
 * Platforms.Editor, so a failed check never throws and reports nothing in the Editor. ModuleEvents
 * keeps a static stack: Start pushes a module and event, Stop checks the top against its arguments
 * and pops it, and currentModule and currentEvent read the top, or None when it is empty. Start
 * and Stop calls must therefore nest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace zaldeLix.Helpers
{
	/// <summary>
	/// The Debug methods are used to log failed assertions.
	/// </summary>
	internal sealed class Debug
	{
		public sealed class ModuleEvents
		{
			public enum Module
			{
				None,
				Controllers,
				Players,
				Users,
				Process
			}
			
			
			public enum ModuleEvent
			{
				None,
				
				Controllers_Connect,
				Controllers_Disconnect,
				
				Players_PlayerJoinRequest,
				Players_PlayerJoin,
				Players_PlayerLeave,
				Players_ControllerTypeChange,
				Players_UserChange,
				Players_UserLoss,
				Players_ControllerChange,
				Players_ControllerHandoff,
				Players_ControllerLoss,
				Players_InfoChange,
			
				Process_Constrain,
				Process_Release,
				Process_Suspend,
				Process_Resume
			}
			
			private struct ModuleEventPair
			{
				public Module				module;
				public ModuleEvent			moduleEvent;
				
				public ModuleEventPair(Module module, ModuleEvent moduleEvent)
				{
					this.module = module;
					this.moduleEvent = moduleEvent;
				}
			}
			
			
			/// <summary>
			/// A stack rather than a single value, so a handler can start another module event
			/// inside one already running; created once in the static constructor.
			/// </summary>
			private static Stack<ModuleEventPair>	_inEvents;

			
			#region static constructors
			static ModuleEvents ()
			{
				_inEvents = new Stack<ModuleEventPair>();
			}
			#endregion
			
			
			#region static methods
			public static void Start(Module module, ModuleEvent moduleEvent)
			{
				_inEvents.Push(new ModuleEventPair(module, moduleEvent));
			}
			
			public static void Stop(Module module, ModuleEvent moduleEvent)
			{
				// Stop with nothing started does nothing; on a mismatch the asserts only log and
				// the top entry is still popped.
				if (_inEvents.Count > 0)
				{
					ModuleEventPair item = _inEvents.Peek();
					Debug.Assert(item.module == module, "currentModule != " + module + " (" + item.module + ", " + item.moduleEvent + ")");
					Debug.Assert(item.moduleEvent == moduleEvent, "currentEvent != " + moduleEvent + " (" + item.module + ", " + item.moduleEvent + ")");
					_inEvents.Pop();
				}
			}
			#endregion
			
			
			#region getters
			public static Module currentModule
			{
				get { return (_inEvents.Count > 0) ? _inEvents.Peek().module : Module.None; }
			}
			
			public static ModuleEvent currentEvent
			{
				get { return (_inEvents.Count > 0) ? _inEvents.Peek().moduleEvent : ModuleEvent.None; }
			}
			#endregion
		}
		
		
		#region public methods
		public static void Assert (bool condition, string message)
		{
			if (!condition)
			{
				message = string.Format("[zaldeLix] {0}", message);
				if (Platforms.host != Platforms.Editor)
				{
					UnityEngine.Debug.LogError(message);
				}
			}
		}
		
		public static void Assert (bool condition)
		{
			Assert(condition, "Assertion failed!");
		}
		
		public static void Log (object message)
		{
			UnityEngine.Debug.Log(message);
		}
		
		public static void LogWarning (object message)
		{
			UnityEngine.Debug.LogWarning(message);
		}
		
		public static void LogError (object message)
		{
			UnityEngine.Debug.LogError(message);
		}
		
		public static void LogException (System.Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
		#endregion
	}
}
