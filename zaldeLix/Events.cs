/*
 * Turns named game events into player stat updates and achievement grants, using the stat, event
 * and achievement definitions held in Config. A StatRule ties a configured stat to a parameter
 * name, a default value and an operator, and an AchievementRule ties a stat to a threshold and a
 * comparator. GetEvent hands out one cached Event per name, whose rules come from the Config event
 * of that name. Callers set typed parameters with SetParam and then call Send. For each player
 * Send runs updateStats before unlockAchievements, and then it clears the parameters, so values
 * must be set again before every Send.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using zaldeLix.Helpers;
using static zaldeLix.Players;
using Debug = zaldeLix.Helpers.Debug;

namespace zaldeLix
{
	/// <summary>
	/// Events class.
	/// </summary>
	public sealed class Events
	{
		/// <summary>
		/// Event class for achievement rules.
		/// </summary>
		public sealed class AchievementRule
		{
			/// <summary>
			/// Stored per rule and exposed through comp; no code here uses it to compare a stat
			/// against the threshold.
			/// </summary>
			public enum Comparator
			{
				Min,
				Max
			}
			
			/// <summary>
			/// Holds one threshold per stat type; each constructor fills only the field matching
			/// its overload, so the others keep their defaults (0, 0f, false, null).
			/// </summary>
			public struct Thresholds
			{
				public int i;
				public float f;
				public bool b;
				public string s;
			}
			
			#region private properties
			/// <summary>
			/// Stat taken from the Config.statsConfig array of the constructor's type; it stays
			/// null when the name is not in that array, because Debug.Assert only logs and
			/// Array.Find then returns the default.
			/// </summary>
			private 	Stat 					_ruleStat;
			private 	Comparator				_ruleComparator;
			private 	Thresholds				_ruleThresholds;
			#endregion
			
			
			#region constructors
			/// <summary>
			/// Each overload searches only the config array of its own type, so an int threshold
			/// for a stat declared as float fails the check even though the name exists. For
			/// example, new AchievementRule("kills", 10, Comparator.Min) sets thresholds.i to 10
			/// and leaves the other fields at their defaults.
			/// </summary>
			public AchievementRule (string statName, int threshold, Comparator ruleComparator)
			{
				// The assert only reports the problem; construction continues either way.
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.i,
					s => s.name == statName),
					"Cannot setup achievement int rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.i,
					s => s.name == statName
				);
				_ruleThresholds = new Thresholds();
				_ruleThresholds.i = threshold;
				_ruleComparator = ruleComparator;
			}
			
			public AchievementRule (string statName, float threshold, Comparator ruleComparator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.f,
					s => s.name == statName),
					"Cannot setup achievement float rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.f,
					s => s.name == statName
				);
				_ruleThresholds = new Thresholds();
				_ruleThresholds.f = threshold;
				_ruleComparator = ruleComparator;
			}
			
			public AchievementRule (string statName, bool threshold, Comparator ruleComparator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.b,
					s => s.name == statName),
					"Cannot setup achievement bool rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.b,
					s => s.name == statName
				);
				_ruleThresholds = new Thresholds();
				_ruleThresholds.b = threshold;
				_ruleComparator = ruleComparator;
			}
			
			public AchievementRule (string statName, string threshold, Comparator ruleComparator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.s,
					s => s.name == statName),
					"Cannot setup achievement string rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.s,
					s => s.name == statName
				);
				_ruleThresholds = new Thresholds();
				_ruleThresholds.s = threshold;
				_ruleComparator = ruleComparator;
			}
			#endregion
			
			
			#region public properties
			/// <summary>
			/// thresholds returns a copy of the struct, so changing its fields through this
			/// property does not alter the rule.
			/// </summary>
			public Stat					stat							{ get { return _ruleStat; } }
			public Comparator			comp							{ get { return _ruleComparator; } }
			public Thresholds			thresholds						{ get { return _ruleThresholds; } }
			#endregion
			
			
			#region private methods
			private Stat findStat (string statName)
			{
				int index;
				
				if ((index = System.Array.FindIndex (Config.statsConfig.i,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.i[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.f,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.f[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.b,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.b[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.s,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.s[index];
				}
				
				// default value
				return null;
			}
			#endregion
		}

		
		/// <summary>
		/// Event class for stat rules.
		/// </summary>
		public sealed class StatRule
		{
			/// <summary>
			/// Holds one default per stat type; each constructor sets only the field for its
			/// overload, and updateStats passes the field matching the stat's configured type to
			/// Player.SetStat.
			/// </summary>
			public struct DefaultValues
			{
				public int i;
				public float f;
				public bool b;
				public string s;
			}
			
			#region private properties
			private 	Stat					_ruleStat;
			/// <summary>
			/// Key looked up in the Event's parameter dictionary of the stat's type when the event
			/// is sent; nothing stops several rules from sharing one name.
			/// </summary>
			private 	string					_ruleParamName;
			private 	Stat.Operator			_ruleOperator;
			private 	DefaultValues			_ruleDefaultValues;
			#endregion
			
			
			#region constructors
			/// <summary>
			/// Overloads pick the Config.statsConfig array by the C# type of defaultValue, so an
			/// int stat needs an int default. On a mismatch the assert only logs and stat stays
			/// null, and updateStats then fails when it reads rule.stat.type.
			/// </summary>
			public StatRule (string statName, int defaultValue,
				string paramName, Stat.Operator ruleOperator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.i,
					s => s.name == statName),
					"Cannot setup int rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.i,
					s => s.name == statName
				);
				_ruleDefaultValues = new DefaultValues();
				_ruleDefaultValues.i = defaultValue;
				_ruleParamName = paramName;
				_ruleOperator = ruleOperator;
			}
			
			public StatRule (string statName, float defaultValue,
				string paramName, Stat.Operator ruleOperator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.f,
					s => s.name == statName),
					"Cannot setup float rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.f,
					s => s.name == statName
				);
				_ruleDefaultValues = new DefaultValues();
				_ruleDefaultValues.f = defaultValue;
				_ruleParamName = paramName;
				_ruleOperator = ruleOperator;
			}
			
			public StatRule (string statName, bool defaultValue,
				string paramName, Stat.Operator ruleOperator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.b,
					s => s.name == statName),
					"Cannot setup bool rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.b,
					s => s.name == statName
				);
				_ruleDefaultValues = new DefaultValues();
				_ruleDefaultValues.b = defaultValue;
				_ruleParamName = paramName;
				_ruleOperator = ruleOperator;
			}
			
			public StatRule (string statName, string defaultValue,
				string paramName, Stat.Operator ruleOperator)
			{
				Debug.Assert (System.Array.Exists(
					Config.statsConfig.s,
					s => s.name == statName),
					"Cannot setup string rule for '" + statName + "'! Wrong stat name or type?"
				);
				_ruleStat = System.Array.Find(
					Config.statsConfig.s,
					s => s.name == statName
				);
				_ruleDefaultValues = new DefaultValues();
				_ruleDefaultValues.s = defaultValue;
				_ruleParamName = paramName;
				_ruleOperator = ruleOperator;
			}
			#endregion
			
			
			#region public properties
			public Stat				stat							{ get { return _ruleStat; } }
			public string 			paramName						{ get { return _ruleParamName; } }
			public Stat.Operator	op								{ get { return _ruleOperator; } }
			public DefaultValues	defaultValues					{ get { return _ruleDefaultValues; } }
			#endregion
			
			
			#region private methods
			private Stat findStat (string statName)
			{
				int index;
				
				if ((index = System.Array.FindIndex (Config.statsConfig.i,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.i[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.f,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.f[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.b,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.b[index];
				}
				
				if ((index = System.Array.FindIndex (Config.statsConfig.s,
					(s) => s.name == statName)) >= 0)
				{
					return Config.statsConfig.s[index];
				}
				
				// default value
				return null;
			}
			#endregion
		}
		
		
		/// <summary>
		/// This is the main event class. Used to create new events with multiple rules
		/// for stats and achievements.
		/// </summary>
		public sealed class Event
		{
			/// <summary>
			/// Parameter values held for the next Send, with one dictionary per type keyed by
			/// parameter name; the same name may hold separate int and float values.
			/// </summary>
			private class ParamValues
			{
				public	Dictionary<string, int>			i;
				public	Dictionary<string, float>		f;
				public	Dictionary<string, bool>		b;
				public	Dictionary<string, string>		s;
				
				
				public ParamValues ()
				{
					i = new Dictionary<string, int>();
					f = new Dictionary<string, float>();
					b = new Dictionary<string, bool>();
					s = new Dictionary<string, string>();
				}
				
				/// <summary>
				/// Called by Send only after all players have been processed.
				/// </summary>
				public void Clear ()
				{
					i.Clear ();
					f.Clear ();
					b.Clear ();
					s.Clear ();
				}
			}
			
			
			#region private properties
			private 	string				_eventName;
			/// <summary>
			/// Either passed in or taken from the Config event of the same name; in the latter case
			/// it is the same array object as the Config event's, not a copy.
			/// </summary>
			private 	StatRule[]			_eventStatRules;
			private 	ParamValues			_eventParamValues;
			#endregion
			
			
			#region constructors
			/// <summary>
			/// Keeps the given array as is, so later changes to it are seen by this event.
			/// </summary>
			public Event (string eventName, StatRule[] statRules)
			{
				_eventName = eventName;
				_eventStatRules = statRules;
				_eventParamValues = new ParamValues();
				
				assertConstructor ();
			}
			
			/// <summary>
			/// Takes rules from the Config event with this name; when no such event exists getRules
			/// returns an empty array and assertConstructor reports it.
			/// </summary>
			public Event (string eventName)
			{
				_eventName = eventName;
				_eventStatRules = getRules ();
				_eventParamValues = new ParamValues();
				
				assertConstructor ();
			}
			#endregion
			
			
			#region public methods
			/// <summary>
			/// Returns a value indicating whether this instance is equal to a specified object.
			/// </summary>
			/// <param name="obj">An object to compare to this instance.</param>
			public override bool Equals (object obj)
			{
				// Equality, the hash code and == all use only the event name, so two instances
				// with different rules or parameters but the same name count as equal.
				if (!(obj is Event))
				{
					return false;
				}
				Event objEvent = (Event) obj;
				return (_eventName == objEvent.name);
			}
			
			/// <summary>
			/// Returns the hash code for this instance.
			/// </summary>
			public override int GetHashCode ()
			{
				// Matches Equals, which compares names only, so equal events hash alike and can
				// serve as dictionary keys.
				return _eventName.GetHashCode();
			}
			
			/// <summary>
			/// Returns a System.String that represents the current Event.
			/// </summary>
			public override string ToString ()
			{
				return "(zaldeLix Event)" + _eventName;
			}
			#endregion
			
			
			#region public properties
			/// <summary>
			/// Gets the name of the event.
			/// </summary>
			/// <value>The event name.</value>
			public string name { get { return _eventName; } }
			#endregion
			
			
			#region public methods
			/// <summary>
			/// Sets an int parameter for event rules.
			/// </summary>
			/// <param name="paramName">A parameter name.</param>
			/// <param name="value">A parameter value.</param>
			public Event SetParam (string paramName, int value)
			{
				// The assert checks only that some rule uses this name, not that its stat is an
				// int; a value stored under the wrong type is not found by updateStats.
				Debug.Assert (System.Array.Exists(_eventStatRules, r => r.paramName == paramName),
					"Cannot set int parameter '" + paramName + "' for event '" + _eventName + "'! Wrong name or type?"
				);
				
				// Setting the same name twice before Send keeps the last value.
				if (_eventParamValues.i.ContainsKey (paramName))
				{
					_eventParamValues.i[paramName] = value;
				}
				else
				{
					_eventParamValues.i.Add (paramName, value);
				}
				
				// Returning this allows chaining, e.g. GetEvent("match").SetParam("kills",
				// 3).Send(player).
				return this;
			}
			
			/// <summary>
			/// Sets an float parameter for event rules.
			/// </summary>
			/// <param name="paramName">A parameter name.</param>
			/// <param name="value">A parameter value.</param>
			public Event SetParam (string paramName, float value)
			{
				Debug.Assert (System.Array.Exists(_eventStatRules, r => r.paramName == paramName),
					"Cannot set float parameter '" + paramName + "' for event '" + _eventName + "'! Wrong name or type?"
				);
				
				if (_eventParamValues.f.ContainsKey (paramName))
				{
					_eventParamValues.f[paramName] = value;
				}
				else
				{
					_eventParamValues.f.Add (paramName, value);
				}
				
				return this;
			}
			
			/// <summary>
			/// Sets an bool parameter for event rules.
			/// </summary>
			/// <param name="paramName">A parameter name.</param>
			/// <param name="value">A parameter value.</param>
			public Event SetParam (string paramName, bool value)
			{
				Debug.Assert (System.Array.Exists(_eventStatRules, r => r.paramName == paramName),
					"Cannot set bool parameter '" + paramName + "' for event '" + _eventName + "'! Wrong name or type?"
				);
				
				if (_eventParamValues.b.ContainsKey (paramName))
				{
					_eventParamValues.b[paramName] = value;
				}
				else
				{
					_eventParamValues.b.Add (paramName, value);
				}
				
				return this;
			}
			
			/// <summary>
			/// Sets an string parameter for event rules.
			/// </summary>
			/// <param name="paramName">A parameter name.</param>
			/// <param name="value">A parameter value.</param>
			public Event SetParam (string paramName, string value)
			{
				Debug.Assert (System.Array.Exists(_eventStatRules, r => r.paramName == paramName),
					"Cannot set string parameter '" + paramName + "' for event '" + _eventName + "'! Wrong name or type?"
				);
				
				if (_eventParamValues.s.ContainsKey (paramName))
				{
					_eventParamValues.s[paramName] = value;
				}
				else
				{
					_eventParamValues.s.Add (paramName, value);
				}
				
				return this;
			}
			
			/// <summary>
			/// Sends created event off with provided parameters to a group of players.
			/// </summary>
			/// <param name="players">Players to receive event.</param>
			public void Send (Player[] players)
			{
				// Every player in the array receives the same parameter values, and a player's
				// stats are updated before achievements are checked for that player.
				for (int i = 0; i < players.Length; i++)
				{
					Player player = players[i];
					
					updateStats (player);
					unlockAchievements (player);
				}
				
				// Parameters are cleared only after the loop, so they serve all players and must
				// be set again before the next Send. If SetStat or SetAchievement throws, this
				// line is skipped and the values remain for the next Send.
				_eventParamValues.Clear ();
			}
			
			/// <summary>
			/// Send created event off with provided paramters to a single player.
			/// </summary>
			/// <param name="player">A player to receive event.</param>
			public void Send (Player player)
			{
				// Wraps the player in a one-element array so both overloads share the same loop
				// and the clearing of parameters.
				Send (new Player[] { player });
			}
			#endregion
			
			
			#region static methods
			public static bool operator == (Event a, Event b)
			{
				// Also covers the case where both are null.
				if (object.ReferenceEquals(a, b))
				{
					return true;
				}
				// The casts to object make these null checks use reference comparison; without
				// them the check would call this operator again and recurse.
				if ((object)a == null || (object)b == null)
				{
					return false;
				}
				return (a.name == b.name);
			}
			
			public static bool operator != (Event a, Event b)
			{
				return !(a == b);
			}
			#endregion
			
			
			#region private methods
			private void assertConstructor ()
			{
				// Runs after the fields are set, and a failed check is only logged. An event built
				// with an empty rule array still exists, and Send then updates nothing for it.
				Debug.Assert (_eventStatRules != null && _eventStatRules.Length > 0,
					"Need at least one rule for event '" + _eventName + "'!"
				);
			}
			
			private StatRule[] getRules ()
			{
				// Config.eventsConfig.events holds Event instances, so the rules are read from the
				// private field of the matching config entry; the first entry with that name wins.
				int index = System.Array.FindIndex (Config.eventsConfig.events, (e) => e.name == _eventName);
				return index >= 0 ? Config.eventsConfig.events[index]._eventStatRules : new StatRule[0];
			}
			
			private void updateStats (Player player)
			{
				for (int i = 0; i < _eventStatRules.Length; i++)
				{
					// The stat's configured type picks the parameter dictionary and the default
					// field; e.g. an INT stat with paramName "kills" reads
					// _eventParamValues.i["kills"] and rule.defaultValues.i.
					StatRule rule = _eventStatRules[i];
					
					// update player stats
					if (rule.stat.type == Stat.Type.INT)
					{
						// Debug.Assert only logs, so a missing parameter still reaches the
						// dictionary indexer, which throws KeyNotFoundException and stops Send for
						// the remaining rules and players.
						Debug.Assert(_eventParamValues.i.ContainsKey (rule.paramName), "Missing int param '" + rule.paramName + "' for event '" + _eventName + "'!");
						// Passes the stat name, the rule's default, the parameter value and the
						// operator; how they combine is left to Player.SetStat.
						player.SetStat (rule.stat.name, rule.defaultValues.i, _eventParamValues.i[rule.paramName], rule.op);
					}
					else if (rule.stat.type == Stat.Type.FLOAT)
					{
						Debug.Assert(_eventParamValues.f.ContainsKey (rule.paramName), "Missing float param '" + rule.paramName + "' for event '" + _eventName + "'!");
						player.SetStat (rule.stat.name, rule.defaultValues.f, _eventParamValues.f[rule.paramName], rule.op);
					}
					else if (rule.stat.type == Stat.Type.BOOLEAN)
					{
						Debug.Assert(_eventParamValues.b.ContainsKey (rule.paramName), "Missing bool param '" + rule.paramName + "' for event '" + _eventName + "'!");
						player.SetStat (rule.stat.name, rule.defaultValues.b, _eventParamValues.b[rule.paramName], rule.op);
					}
					else if (rule.stat.type == Stat.Type.STRING)
					{
						Debug.Assert(_eventParamValues.s.ContainsKey (rule.paramName), "Missing string param '" + rule.paramName + "' for event '" + _eventName + "'!");
						player.SetStat (rule.stat.name, rule.defaultValues.s, _eventParamValues.s[rule.paramName], rule.op);
					}
					else
					{
						// Reached only for a type outside the four handled; the rule is skipped
						// after logging.
						Debug.Assert (false, "Unknown stat type '" + rule.stat.type + "' for event '" + _eventName + "'!");
					}
				}
			}
			
			private void unlockAchievements (Player player)
			{	
				// Checks every configured achievement against every rule of this event, so the
				// work grows with achievements times rules.
				for (int i = 0; i < Config.achievementsConfig.achievements.Length; i++)
				{
					Achievement achievement = Config.achievementsConfig.achievements[i];

					// find achievement that relates to event rule stat
					for (int j = 0; j < _eventStatRules.Length; j++)
					{
						StatRule rule = _eventStatRules[j];
						// Compares the stats with ==; an achievement is passed on as soon as one
						// of its rules names a stat that this event updates. The comparator and
						// thresholds are not consulted here.
						if (System.Array.Exists(achievement.rules, r => r.stat == rule.stat))
						{
							player.SetAchievement(achievement.name);
							// break keeps SetAchievement to one call per achievement and player,
							// even when several event rules match.
							break;
						}
					}
				}
			}
			#endregion
		}
		
		
		/// <summary>
		/// Cache of events handed out by GetEvent, keyed by name; it lives as long as the program
		/// and is shared by all callers.
		/// </summary>
		private static Dictionary<string, Event>	_events = new Dictionary<string, Event>();
		
		#region static methods
		/// <summary>
		/// Later calls with the same name return the same instance, so parameters that one caller
		/// has set but not yet sent are seen by any other caller of that event.
		/// </summary>
		public static Event GetEvent (string eventName)
		{
			// A missing name is only logged; an Event is still created and cached, with the empty
			// rule array from getRules.
			Debug.Assert (System.Array.FindIndex(Config.eventsConfig.events, (e) => e.name == eventName) >= 0,
				"Cannot get event '" + eventName + "'!"
			);
			
			if (_events.ContainsKey (eventName))
			{
				return _events[eventName];
			}
			
			Event retEvent = new Event(eventName);
			_events.Add (eventName, retEvent);
			
			return retEvent;
		}
		#endregion
		
		
		#region platform specific
		
		public struct XboxOneConfiguration
		{
			public string manifestFile;
			public string manifestText;
			public string eventNameStats;
			public string eventNameAchievements;
			public string eventNameGameProgress;
			
			/// <summary>
			/// Xbox One Configuration.
			/// </summary>
			/// <param name="manifestFile">Manifest file.</param>
			/// <param name="eventNameStats">Optional event name for stats.</param>
			/// <param name="eventNameAchievements">Optional event name for achievements.</param>
			/// <param name="eventNameGameProgress">Optional event name for user progress.</param>
			public XboxOneConfiguration (string manifestFile,
				string eventNameStats, string eventNameAchievements, string eventNameGameProgress)
			{
				this.manifestFile = manifestFile;
				// Strips a trailing .xml in any letter case because Resources.Load takes a path
				// without extension; e.g. "manifest.XML" becomes "manifest". The field set above
				// keeps the name as passed, and a name that is exactly ".xml" stays unchanged
				// because of the strict length check.
				if (manifestFile.Length > ".xml".Length
					&& manifestFile.Substring(manifestFile.Length - ".xml".Length, ".xml".Length).ToLower() == ".xml")
				{
					manifestFile = manifestFile.Substring(0, manifestFile.Length - ".xml".Length);
				}
				// Resources.Load returns null when no asset exists at that path.
				TextAsset manifestFileText = (TextAsset) Resources.Load (manifestFile);
				if (manifestFileText == null)
				{
					// Empty rather than null, and set in both branches because a struct
					// constructor must assign every field.
					manifestText = string.Empty;
					UnityEngine.Debug.LogWarning("[zaldeLix] (XboxOne) Could not open manifest file from Resources!");
				}
				else
				{
					manifestText = manifestFileText.text;
				}
				this.eventNameStats = eventNameStats;
				this.eventNameAchievements = eventNameAchievements;
				this.eventNameGameProgress = eventNameGameProgress;
			}
		}
		
		#endregion
	}
}
