/*
 * Tracks local players, the platform accounts behind them, and each account's achievement progress
 * and typed stats. The static Players class scans connected controllers every frame. A free
 * controller that releases the join button, or that matches the auto controller id, either serves
 * a pending controller or user request or becomes a join request, and the game answers that
 * request by calling Join and then Initialize. Initialize loads the user's stats and then
 * achievements from Steam remote storage, a console storage helper or PlayerPrefs. Player methods
 * read and write values kept in the shared User, which queues changes, writes them as binary blobs
 * and then pushes them to Steam or a platform events helper; every event is raised between
 * Debug.ModuleEvents Start and Stop calls that the entry-point asserts check against currentEvent.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using UnityEngine;
using zaldeLix;
using zaldeLix.Helpers;
using Debug = zaldeLix.Helpers.Debug;

namespace zaldeLix {
    /// <summary>
    /// All registries and request slots below are static, and the public constructor creates no
    /// state, so every caller works on the same players, users and controllers no matter how many
    /// Players instances exist.
    /// </summary>
    public sealed class Players {
        #region CLASSES
        /// <summary>
        /// Describes one configured achievement: a name, the rules that derive its progress from
        /// stats, and optional per-platform identifiers. Identity is the name alone, so two
        /// instances with equal names compare equal and hash alike even if their rules differ.
        /// </summary>
        public sealed class Achievement {
            
            #region VARS
            /// <summary>
            /// Key under which progress is stored in the user's progress dictionary and the value
            /// that pending-save deduplication compares.
            /// </summary>
            private string                              _achievementName;
            /// <summary>
            /// Rules read by Player.SetAchievement(name); each rule contributes a 0 to 1 factor to
            /// the achievement's progress.
            /// </summary>
            private Events.AchievementRule[]            _achievementRules;
            /// <summary>
            /// Per-platform entries; the platform getters below append a default entry the first
            /// time a platform is queried, so this list can grow during play.
            /// </summary>
            private List<PlatformData>                  _achievementPlatformData;
            #endregion
            
            #region CONSTR.
            /// <summary>
            /// With the empty rule array, Player.SetAchievement(name) always computes progress 0
            /// for this achievement, never 100.
            /// </summary>
            public Achievement( string name ) {
                _achievementName            = name;
                _achievementRules           = new Events.AchievementRule[ 0 ];
                
                _achievementPlatformData    = new List<PlatformData>();
            }
            
            /// <summary>
            /// The rule array is stored as passed, not copied, so changes to the caller's array
            /// show up here.
            /// </summary>
            public Achievement( string name, Events.AchievementRule[] achievementRules ) {
                _achievementName            = name;
                _achievementRules           = achievementRules;
                
                _achievementPlatformData    = new List<PlatformData>();
            }
            
            public Achievement( string name, Events.AchievementRule[] achievementRules, PlatformData[] platformData ) {
                _achievementName            = name;
                _achievementRules           = achievementRules;
                
                // The list constructor copies the array's elements, so later edits to the passed
                // array do not reach this achievement.
                _achievementPlatformData    = new List<PlatformData>( platformData );
            }
            #endregion
            
            #region PROPERTIES
            /// <summary>
            /// Used as the lookup key against config and the user's progress dictionary; Equals, ==
            /// and GetHashCode all rely on it.
            /// </summary>
            public string                               name { get { return _achievementName; } }
            public Events.AchievementRule[]             rules { get { return _achievementRules; } }
            
            /// <summary>
            /// Finds the STEAM entry, or creates one that reuses the achievement name as the Steam
            /// identifier and stores it, so later reads return the same entry. PlatformData is a
            /// struct, so the caller receives a copy and changing its fields leaves the stored
            /// entry unchanged. syncAchievements passes this name to Steamworks when unlocking.
            /// </summary>
            public PlatformData                         Steam {
                get {
                    // FindIndex returns -1 when no entry matches, which selects the create branch
                    // below.
                    int idx                             = _achievementPlatformData.FindIndex( s => s.platform == Platforms.Platform.Type.STEAM );
                    
                    if( idx >= 0 ) return _achievementPlatformData[ idx ];
                    else {
                        PlatformData s                  = new PlatformData( Platforms.Platform.Type.STEAM, _achievementName );
                        
                        // Stored so repeated reads do not keep adding entries for the same
                        // platform.
                        _achievementPlatformData.Add( s );
                        return s;
                    }
                }
            }
            
            /// <summary>
            /// Same lookup-or-create as Steam, keyed on XBOXONE; a missing entry defaults to the
            /// achievement's own name.
            /// </summary>
            public PlatformData                         XboxOne {
                get {
                    int idx                             =_achievementPlatformData.FindIndex( s => s.platform == Platforms.Platform.Type.XBOXONE );
                    
                    if( idx >= 0 ) return _achievementPlatformData[ idx ];
                    else {
                        PlatformData s                  = new PlatformData( Platforms.Platform.Type.XBOXONE, _achievementName );
                        
                        _achievementPlatformData.Add( s );
                        return s;
                    }
                }
            }
            
            /// <summary>
            /// Same lookup-or-create as Steam, keyed on PS4; a missing entry defaults to the
            /// achievement's own name.
            /// </summary>
            public PlatformData                         PS4 {
                get {
                    int idx                             =_achievementPlatformData.FindIndex( s => s.platform == Platforms.Platform.Type.PS4 );
                    
                    if( idx >= 0 ) return _achievementPlatformData[ idx ];
                    else {
                        PlatformData s                  = new PlatformData( Platforms.Platform.Type.PS4, _achievementName );
                        
                        _achievementPlatformData.Add( s );
                        return s;
                    }
                }
            }
            #endregion
            #region STRUCT
            /// <summary>
            /// Pairs a platform type with the identifier that platform uses; as a value type it is
            /// copied whenever it is read from the list.
            /// </summary>
            public struct PlatformData {
                public Platforms.Platform.Type          platform;
                public string                           name;
                
                public PlatformData( Platforms.Platform.Type platform, string name ) {
                    this.platform                       = platform;
                    this.name                           = name;
                }
            }
            #endregion
            #region METHODS
            /// <summary>
            /// Equal when the other object is an Achievement with the same name; rules and platform
            /// data are ignored, matching GetHashCode and operator ==.
            /// </summary>
            public override bool Equals( object obj ) {
                if( !( obj is Achievement ) ) return false;

                Achievement a                           = (Achievement)obj;
                
                return _achievementName == a.name;
            }
            
            public override int GetHashCode() {
                // Hashes the name so equal-named achievements land in the same hash bucket, as
                // Equals requires.
                return _achievementName.GetHashCode();
            }
            
            public override string ToString() {
                return "(zaldeLix Achievement)" + _achievementName;
            }
            
            /// <summary>
            /// The reference check covers the case where both sides are null; a single null is
            /// unequal; the casts to object prevent this operator from calling itself.
            /// </summary>
            public static bool operator == ( Achievement a, Achievement b ) {
                if( ReferenceEquals( a, b ) ) return true;
                if( ( (object)a == null ) || ( (object)b == null ) ) return false;
                
                return a.name == b.name;
            }
            
            public static bool operator != ( Achievement a, Achievement b ) {
                return !( a == b );
            }
            #endregion
        }
        
        /// <summary>
        /// A local player seat identified by a small integer id. It moves None to Joined through
        /// Join, to Initialized through Initialize or InitializeAsGuest, and to Left through Leave.
        /// Stat, achievement and data calls assert Initialized and otherwise return defaults or do
        /// nothing. The values live in the paired User, so players paired with the same user read
        /// and write the same stats.
        /// </summary>
        public sealed class Player {

            #region CLASSES
            /// <summary>
            /// View for display code that reads through to the owning player on each access, so it
            /// reflects user changes without being rebuilt.
            /// </summary>
            public class Info {
                private const string                    GUEST_PLAYER_NAME   = "Guest";
                            
                /// <summary>
                /// Back-reference set once in the Player constructor.
                /// </summary>
                private Player                          _player;

                public Info( Player player ) {
                    _player                             = player;
                }
                
                /// <summary>
                /// Guests get the fixed guest label; everyone else gets the user's name, which User
                /// has already cleaned and shortened to at most twenty characters.
                /// </summary>
                public string                           displayName {
                    get {
                        if( _player.isGuest ) return GUEST_PLAYER_NAME;
                        else return _player.GetUser().name;
                    }
                }
            }
            #endregion
            #region ENUMS
            /// <summary>
            /// Initialized can drop back to Joined when the paired user changes (see
            /// __CheckUserChange); Left is final, because no method shown here sets any other state
            /// afterward.
            /// </summary>
            private enum State {
                None,
                Joined,
                Initialized,
                Left
            }
            #endregion
            #region DELEGATES
            /// <summary>
            /// Receives the User init result: SUCCESS, NOT_SIGNED_IN, or DATA_INIT_FAILED when
            /// stats or achievements could not be loaded.
            /// </summary>
            public delegate void PlayerInitializeEventDelegate( User.USERINIT_RESULT_CODE resultCode );
            #endregion
            #region VARS
            /// <summary>
            /// Key in the static _players registry and the only field used for equality.
            /// </summary>
            private int                             _playerId;
            /// <summary>
            /// Current controller; null while this player waits in a controller or controller-type
            /// change request, and after its controller is lost.
            /// </summary>
            private Controllers.Controller          _playerController;
            /// <summary>
            /// Last non-null controller assigned; kept after loss so __CheckUserLoss can tell
            /// whether the user vanished because that controller disconnected.
            /// </summary>
            private Controllers.Controller          _lastConnectedController;
            /// <summary>
            /// Controller type at the last onControllerTypeChange raised for this player; the
            /// unforced type check compares against it.
            /// </summary>
            private Controllers.ControllerType      _playerControllerType;
            private User                            _playerUser;
            /// <summary>
            /// Set by __CheckUserLoss. While set, LoadData and SaveData answer USER_LOST, and the
            /// next __CheckControllerPairingChange re-pairs the player.
            /// </summary>
            private bool                            _playerUserLost;
            /// <summary>
            /// Set when another player's pending controller change is about to take this player's
            /// controller; __CheckControllerPairingChange consumes it.
            /// </summary>
            private bool                            _playerControllerHandedoff;
            /// <summary>
            /// Guid.Empty means no session is running; isInActiveGameplay, leave and EndSession all
            /// test for that value.
            /// </summary>
            private Guid                            _playerSessionId;
            private bool                            _playerIsGuest;
            private State                           _playerState;

            /// <summary>
            /// Created once per player and never replaced.
            /// </summary>
            public Info                             info;
            #endregion
            #region CONSTR
            /// <summary>
            /// Creates an unregistered player in state None; it enters the _players registry only
            /// when Join runs.
            /// </summary>
            public Player( int playerId ) {
                _playerId                           = playerId;
                _playerController                   = null;
                _playerUser                         = null;
                _playerUserLost                     = false;
                _playerControllerHandedoff          = false;
                _playerSessionId                    = Guid.Empty;
                _playerIsGuest                      = false;
                _playerState                        = State.None;
                
                info                                = new Info( this );
            }
            #endregion
            #region METHODS PUBLIC
            /// <summary>
            /// Returns stored progress in the 0 to 100 range, or 0 when the player is not
            /// initialized, the name is not configured, or nothing was stored yet. The if below
            /// repeats the assert conditions, so an invalid call returns the default.
            /// </summary>
            public float GetAchievement( string achievementName ) {
                Debug.Assert( _playerState != State.Left, "Trying to get achievement progress for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Getting achievement progress can only be done after initializing player!" );
                    
                // Checks the name against the configured achievements; progress is only read and
                // written for configured names.
                int idx                             = Array.FindIndex<Achievement>( Config.achievementsConfig.achievements, a => a.name == achievementName );
                Debug.Assert( idx >= 0, "Cannot get achievement progress for '" + achievementName + "'! Wrong name?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    // Reads the paired user's dictionary, so every player on the same user sees
                    // the same progress.
                    if( _playerUser.__userAchievements.data.progress.ContainsKey( achievementName ) ) return _playerUser.__userAchievements.data.progress[ achievementName ];
                }
                
                return 0f;
            }
            
            /// <summary>
            /// Int lookup: the stored value, or defaultValue when the player is not initialized,
            /// the stat is missing from the int config, or nothing was stored. Each typed overload
            /// searches only its own config array, so reading a float stat through this overload
            /// fails the lookup and returns the default. Example: a configured int stat with no
            /// stored value returns defaultValue.
            /// </summary>
            public int GetStat( string statName, int defaultValue ) {
                Debug.Assert( _playerState != State.Left, "Trying to get stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Getting stats can only be done after initializing player!" );
                    
                // Only names in the int config array qualify; the same name configured under
                // another type is not found here.
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.i, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot get int value for '" + statName + "'! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    if( _playerUser.__userStats.data.i.ContainsKey( statName ) ) return _playerUser.__userStats.data.i[ statName ];
                }
                
                return defaultValue;
            }
            
            /// <summary>
            /// Float variant of the lookup; the stored float, or defaultValue when the player is
            /// not initialized, the stat is not configured as float, or nothing was stored.
            /// </summary>
            public float GetStat( string statName, float defaultValue ) {
                Debug.Assert( _playerState != State.Left, "Trying to get stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Getting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.f, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot get float value for '" + statName + "'! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    if( _playerUser.__userStats.data.f.ContainsKey( statName ) ) return _playerUser.__userStats.data.f[ statName ];
                }
                
                return defaultValue;
            }
            
            /// <summary>
            /// Bool variant of the lookup; the default is returned under the same conditions as the
            /// other overloads.
            /// </summary>
            public bool GetStat( string statName, bool defaultValue ) {
                Debug.Assert( _playerState != State.Left, "Trying to get stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Getting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.b, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot get bool value for '" + statName + "'! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    if( _playerUser.__userStats.data.b.ContainsKey( statName ) ) return _playerUser.__userStats.data.b[ statName ];
                }
                
                return defaultValue;
            }
            
            /// <summary>
            /// String variant of the lookup; the stored text, or defaultValue under the same
            /// conditions as the other overloads.
            /// </summary>
            public string GetStat( string statName, string defaultValue ) {
                Debug.Assert( _playerState != State.Left, "Trying to get stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Getting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.s, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot get string value for '" + statName + "'! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    if( _playerUser.__userStats.data.s.ContainsKey( statName ) ) return _playerUser.__userStats.data.s[ statName ];
                }
                
                return defaultValue;
            }
            
            /// <summary>
            /// Clamps progress to 0 to 100, stores it, and hands it to the user only when the
            /// stored value changed or was missing. The user then queues the achievement and saves
            /// at once. Example: stored 40 and set 150, which clamps to 100, differs from 40 and is
            /// saved; setting 100 again finds an equal value, so nothing is saved.
            /// </summary>
            public void SetAchievement( string achievementName, float achievementProgress ) {
                Debug.Assert( _playerState != State.Left, "Trying to set achievement progress for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting achievement progress can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Achievement>( Config.achievementsConfig.achievements, a => a.name == achievementName );
                Debug.Assert( idx >= 0, "Cannot set achievement progress for '" + achievementName + "'! Wrong name?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    achievementProgress             = Mathf.Clamp( achievementProgress, 0f, 100f );
                    // Assumes a change until the comparison below proves the value equal.
                    bool dirty                      = true;
                    
                    if( _playerUser.__userAchievements.data.progress.ContainsKey( achievementName ) )
                    {
                        // An exact float comparison decides whether anything changed.
                        if( _playerUser.__userAchievements.data.progress[ achievementName ] != achievementProgress ) _playerUser.__userAchievements.data.progress[ achievementName ] = achievementProgress;
                        else dirty                  = false;
                    }
                    else _playerUser.__userAchievements.data.progress.Add( achievementName, achievementProgress );
                    
                    // Passes the configured Achievement instance, so the pending queue can match
                    // it by name against entries queued earlier.
                    if( dirty ) _playerUser.__CheckAchievementSave( this, Config.achievementsConfig.achievements[ idx ] );
                }
            }
            
            /// <summary>
            /// Recomputes progress from the configured rules and the user's current stats, then
            /// stores it through the clamping overload. Each rule yields a factor from 0 to 1 and
            /// the factors are multiplied, so any unmet rule gives 0 and the result reaches 100
            /// only when every rule is fully met.
            /// </summary>
            public void SetAchievement( string achievementName ) {
                Debug.Assert( _playerState != State.Left, "Trying to update achievement progress for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Updating achievement progress can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Achievement>( Config.achievementsConfig.achievements, a => a.name == achievementName );
                Debug.Assert( idx >= 0, "Cannot update achievement progress for '" + achievementName + "'! Wrong name?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    // Rules come from the config entry, not from any Achievement the caller may
                    // hold.
                    Events.AchievementRule[] rules          = Config.achievementsConfig.achievements[ idx ].rules;
                    
                    // Starts at 1 so that multiplication works; with no rules the result is 0,
                    // never 100.
                    float achievementProgress               = rules.Length > 0 ? 1 : 0;
                    for( int i = 0; i < rules.Length; i++ ) {
                        Events.AchievementRule rule         = rules[ i ];
                        float ruleProgress                  = 0f;
                        
                        // A stat missing from the user's data counts as 0, 0f, false or null
                        // respectively.
                        if( rule.stat.type == Stat.Type.INT ) {
                            int userStat                    = _playerUser.__userStats.data.i.ContainsKey( rule.stat.name ) ? _playerUser.__userStats.data.i[ rule.stat.name ] : 0;
                            
                            if( rule.comp == Events.AchievementRule.Comparator.Min ) {
                                // Min rule: progress rises linearly toward the threshold. Example:
                                // threshold 10 gives 0.4 for a stat of 4, 1 for 12 and 0 for -3. A
                                // negative threshold mirrors this: threshold -10 gives 0.4 for -4,
                                // 1 for -12 and 0 for 2. A threshold of 0 is met by any
                                // non-negative stat, so the division never sees a zero divisor.
                                if( rule.thresholds.i >= 0 ) ruleProgress       = userStat >= rule.thresholds.i ? 1f : ( userStat <= 0 ? 0f : (float) userStat / (float) rule.thresholds.i );
                                else ruleProgress                               = userStat <= rule.thresholds.i ? 1f : ( userStat >= 0 ? 0f : (float) userStat / (float) rule.thresholds.i );
                            }
                            else if( rule.comp == Events.AchievementRule.Comparator.Max ) {
                                // Max rule is all or nothing: met while the stat stays at or below
                                // a non-negative threshold, or at or above a negative one.
                                // Example: threshold 3 gives 1 for a stat of 2 and 0 for a stat of
                                // 4.
                                if( rule.thresholds.i >= 0 ) ruleProgress       = userStat <= rule.thresholds.i ? 1 : 0;
                                else ruleProgress                               = userStat >= rule.thresholds.i ? 1 : 0;
                            }
                        }
                        else if( rule.stat.type == Stat.Type.FLOAT ) {
                            // Float stats use the same Min and Max logic as ints.
                            float userStat                  = _playerUser.__userStats.data.f.ContainsKey( rule.stat.name ) ? _playerUser.__userStats.data.f[ rule.stat.name ] : 0f;
                            
                            if( rule.comp == Events.AchievementRule.Comparator.Min ) {
                                // As with ints, a threshold of 0f is met by any non-negative
                                // value, so the division only runs with a non-zero threshold.
                                // Example: threshold 2.5 and stat 1.0 give 0.4.
                                if( rule.thresholds.f >= 0f ) ruleProgress      = userStat >= rule.thresholds.f ? 1f : ( userStat <= 0f ? 0f : userStat / rule.thresholds.f );
                                else ruleProgress                               = userStat <= rule.thresholds.f ? 1f : ( userStat >= 0f ? 0f : userStat / rule.thresholds.f );
                            }
                            else if( rule.comp == Events.AchievementRule.Comparator.Max ) {
                                if( rule.thresholds.f >= 0f ) ruleProgress      = userStat <= rule.thresholds.f ? 1 : 0;
                                else ruleProgress                               = userStat >= rule.thresholds.f ? 1 : 0;
                            }
                        }
                        else if( rule.stat.type == Stat.Type.BOOLEAN ) {
                            // Bool rules are pass or fail only.
                            bool userStat                   = _playerUser.__userStats.data.b.ContainsKey( rule.stat.name ) ? _playerUser.__userStats.data.b[ rule.stat.name ] : false;
                            
                            if( rule.comp == Events.AchievementRule.Comparator.Min ) {
                                // Met when the stat is true, or when the threshold is false, which
                                // makes the rule always pass.
                                ruleProgress                = userStat || !rule.thresholds.b ? 1 : 0;
                            }
                            else if( rule.comp == Events.AchievementRule.Comparator.Max ) {
                                // Met when the stat is false, or when the threshold is true, which
                                // makes the rule always pass.
                                ruleProgress                = ( !userStat || rule.thresholds.b ) ? 1 : 0;
                            }
                        }
                        else if( rule.stat.type == Stat.Type.STRING ) {
                            // A missing string stat is null rather than empty.
                            string userStat                 = _playerUser.__userStats.data.s.ContainsKey( rule.stat.name ) ? _playerUser.__userStats.data.s[ rule.stat.name ] : null;
                            
                            if( rule.comp == Events.AchievementRule.Comparator.Min ) {
                                // Pass or fail by string.Compare, a culture-sensitive comparison.
                                // A null stat sorts below any non-null string, so against a
                                // non-null threshold a Min rule fails and a Max rule passes.
                                ruleProgress                = string.Compare( userStat, rule.thresholds.s ) >= 0 ? 1 : 0;
                            }
                            else if( rule.comp == Events.AchievementRule.Comparator.Max ) {
                                ruleProgress                = string.Compare( userStat, rule.thresholds.s ) <= 0 ? 1 : 0;
                            }
                        }
                        
                        // One zero factor zeroes the whole achievement. Example: factors 0.5 and 1
                        // give 0.5, which is stored as 50.
                        achievementProgress             *= ruleProgress;
                    }
                    
                    // Converts the 0 to 1 product to a percentage; the overload skips saving when
                    // the value is unchanged.
                    SetAchievement( achievementName, 100f * achievementProgress );
                }
            }
            
            /// <summary>
            /// Forwards clamped progress to the platform events helper. Guests send nothing, and so
            /// does any host without an events helper; only XboxOne, PS4 and WiiU hosts look one
            /// up. Exceptions from the helper are logged and not rethrown.
            /// </summary>
            public void SetGameProgress( float gameProgress ) {
                Debug.Assert( _playerState != State.Left, "Trying to set game progress for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting game progress can only be done after initializing player!" );
                
                if( _playerState == State.Initialized && !_playerIsGuest ) {
                    // Example: 120 is sent as 100, and -5 as 0.
                    gameProgress                        = Mathf.Clamp( gameProgress, 0f, 100f );
                    
                    if( _eventsHelper != null ) {
                        try {
                            // The player is passed so the helper can address the platform user
                            // behind it.
                            _eventsHelper.SetGameProgress( this, gameProgress );
                        }
                        catch( Exception e ) {
                            Debug.LogException( e );
                        }
                    }
                }
            }
            
            /// <summary>
            /// Same gating as SetGameProgress; the presence string name is forwarded to the events
            /// helper unchanged, and exceptions are logged rather than rethrown.
            /// </summary>
            public void SetPresenceString( string stringName ) {
                Debug.Assert( _playerState != State.Left, "Trying to set presence string for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting presence string can only be done after initializing player!" );
                
                if( _playerState == State.Initialized && !_playerIsGuest ) {                    
                    if( _eventsHelper != null ) {
                        try {
                            _eventsHelper.SetPresenceString( this, stringName );
                        }
                        catch( Exception e ) {
                            Debug.LogException( e );
                        }
                    }
                }
            }
            
            /// <summary>
            /// Merges value into the stored int according to the operator. Replace takes value; the
            /// other operators start from the stored value, or defaultValue when none is stored,
            /// then Sum adds, Min keeps the smaller and Max the larger. Example: stored 7 merged
            /// with 5 by Max stays 7 and is not queued, while Sum gives 12.
            /// </summary>
            public void SetStat( string statName, int defaultValue, int value, Stat.Operator statOperator ) {
                Debug.Assert( _playerState != State.Left, "Trying to set stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.i, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot set int value for " + statName + "! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    // Always overwritten below; the initial 0 never survives.
                    int statValue                   = 0;
                    
                    // The GetStat call repeats the state and name asserts, which have already
                    // passed here.
                    if( statOperator == Stat.Operator.Replace ) statValue           = value;
                    else statValue                                                  = GetStat( statName, defaultValue );
                    
                    if( statOperator == Stat.Operator.Sum ) statValue               += value;
                    else if( statOperator == Stat.Operator.Min && value < statValue ) statValue                 = value;
                    else if( statOperator == Stat.Operator.Max && value > statValue ) statValue                 = value;
                    
                    // Only a new or changed value is queued; an equal value leaves the save queue
                    // untouched.
                    bool dirty                      = true;
                    // Writing into the user's dictionary makes the new value visible to every
                    // player on that user right away, before any save.
                    if( _playerUser.__userStats.data.i.ContainsKey( statName ) ) {
                        if( _playerUser.__userStats.data.i[ statName ] != statValue ) _playerUser.__userStats.data.i[ statName ]   = statValue;
                        else dirty                  = false;
                    }
                    else _playerUser.__userStats.data.i.Add( statName, statValue );
                    
                    // Unlike achievements this only queues the stat; the write happens on the
                    // user's periodic update, about every five seconds.
                    if( dirty ) _playerUser.__CheckStatSave( this, Config.statsConfig.i[ idx ] );
                }
            }
            
            /// <summary>
            /// Shorthand for Replace; the default of 0 is never read because Replace ignores the
            /// stored value.
            /// </summary>
            public void SetStat( string statName, int value ) {
                SetStat( statName, 0, value, Stat.Operator.Replace );
            }
            
            /// <summary>
            /// Float variant with the same operators; the change test uses exact float equality, so
            /// even a tiny difference queues a save.
            /// </summary>
            public void SetStat( string statName, float defaultValue, float value, Stat.Operator statOperator ) {
                Debug.Assert( _playerState != State.Left, "Trying to set stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.f, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot set float value for " + statName + "! Wrong stat name or type?" );
                
                if( _playerState == State.Initialized && idx >= 0 ) {
                    float statValue                 = 0.0f;
                    
                    // Replace uses value directly; the other operators start from the stored value
                    // or defaultValue.
                    if( statOperator == Stat.Operator.Replace ) statValue           = value;
                    else statValue                                                  = GetStat( statName, defaultValue );
                    
                    if( statOperator == Stat.Operator.Sum ) statValue               += value;
                    else if( statOperator == Stat.Operator.Min && value < statValue ) statValue                 = value;
                    else if( statOperator == Stat.Operator.Max && value > statValue ) statValue                 = value;

                    bool dirty                      = true;
                    if( _playerUser.__userStats.data.f.ContainsKey( statName ) ) {
                        if( _playerUser.__userStats.data.f[ statName ] != statValue ) _playerUser.__userStats.data.f[ statName ] = statValue;
                        else dirty                  = false;
                    }
                    else _playerUser.__userStats.data.f.Add( statName, statValue );
                    
                    // Queued only; written on the next periodic stats save.
                    if( dirty ) _playerUser.__CheckStatSave( this, Config.statsConfig.f[ idx ] );
                }
            }
            
            public void SetStat( string statName, float value ) {
                SetStat( statName, 0.0f, value, Stat.Operator.Replace );
            }
            
            /// <summary>
            /// Bool stats map the operators to logic: Sum toggles through XOR, Min is AND and Max
            /// is OR. Example: stored true merged with false by Min gives false; stored true merged
            /// with true by Sum gives false.
            /// </summary>
            public void SetStat( string statName, bool defaultValue, bool value, Stat.Operator statOperator ) {
                Debug.Assert( _playerState != State.Left, "Trying to set stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.b, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot set bool value for " + statName + "! Wrong stat name or type?" );
                    
                if( _playerState == State.Initialized && idx >= 0 ) {
                    // Always overwritten below.
                    bool statValue                  = false;
                    
                    if( statOperator == Stat.Operator.Replace ) statValue           = value;
                    else statValue                                                  = GetStat( statName, defaultValue );
                    
                    // Compound bool operators evaluate both operands, so the result depends only
                    // on the two values.
                    if( statOperator == Stat.Operator.Sum ) statValue               ^= value;
                    else if( statOperator == Stat.Operator.Min ) statValue          &= value;
                    else if( statOperator == Stat.Operator.Max ) statValue          |= value;
                        
                    bool dirty                      = true;
                    if( _playerUser.__userStats.data.b.ContainsKey( statName ) ) {
                        if( _playerUser.__userStats.data.b[ statName ] != statValue ) _playerUser.__userStats.data.b[ statName ]    = statValue;
                        else dirty                  = false;
                    }
                    else _playerUser.__userStats.data.b.Add( statName, statValue );
                    
                    if( dirty ) _playerUser.__CheckStatSave( this, Config.statsConfig.b[ idx ] );
                }
            }
            
            public void SetStat( string statName, bool value ) {
                SetStat( statName, false, value, Stat.Operator.Replace );
            }

            /// <summary>
            /// String stats: Sum appends value to the stored text, while Min and Max keep whichever
            /// string sorts first or last by string.Compare. Example: stored "b" merged with "a" by
            /// Min gives "a"; merged with "c" by Sum gives "bc".
            /// </summary>
            public void SetStat( string statName, string defaultValue, string value, Stat.Operator statOperator ) {
                Debug.Assert( _playerState != State.Left, "Trying to set stats for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Setting stats can only be done after initializing player!" );
                    
                int idx                             = Array.FindIndex<Stat>( Config.statsConfig.s, s => s.name == statName );
                Debug.Assert( idx >= 0, "Cannot set string value for " + statName + "! Wrong stat name or type?" );
                    
                if( _playerState == State.Initialized && idx >= 0 ) {
                    // Always overwritten below.
                    string statValue                = string.Empty;
                    
                    if( statOperator == Stat.Operator.Replace ) statValue           = value;
                    else statValue                                                  = GetStat( statName, defaultValue );
                    
                    // String concatenation treats a null operand as empty, so Sum on a missing
                    // stat with a null default returns just value.
                    if( statOperator == Stat.Operator.Sum ) statValue               += value;
                    else if( statOperator == Stat.Operator.Min && string.Compare( value, statValue ) < 0 ) statValue    = value;
                    else if( statOperator == Stat.Operator.Max && string.Compare( value, statValue ) > 0 ) statValue    = value;
                        
                    bool dirty                      = true;
                    if( _playerUser.__userStats.data.s.ContainsKey( statName ) ) {
                        // != on strings compares contents, so equal text counts as unchanged and
                        // is not queued.
                        if( _playerUser.__userStats.data.s[ statName ] != statValue ) _playerUser.__userStats.data.s[ statName ]   = statValue;
                        else dirty                  = false;
                    }
                    else _playerUser.__userStats.data.s.Add( statName, statValue );
                    
                    if( dirty ) _playerUser.__CheckStatSave( this, Config.statsConfig.s[ idx ] );
                }
            }
            
            /// <summary>
            /// Shorthand for Replace with an empty default that is never read.
            /// </summary>
            public void SetStat( string statName, string value ) {
                SetStat( statName, string.Empty, value, Stat.Operator.Replace );
            }
            #endregion
            #region METHODS OVERRIDE
            /// <summary>
            /// Players are equal when their ids match, regardless of controller, user or state.
            /// </summary>
            public override bool Equals( object obj ) {
                if( !( obj is Player ) ) return false;

                Player a                            = (Player)obj;
                
                return _playerId == a.id;
            }
            
            /// <summary>
            /// Hashes the id so equal players hash alike, as Equals requires.
            /// </summary>
            public override int GetHashCode() {
                return _playerId.GetHashCode();
            }
            
            public override string ToString() {
                return "(zaldeLix Player)" + _playerId;
            }
            #endregion
            #region GETTERS/SETTERS
            public int                              id { get { return _playerId; } }
            public Controllers.Controller           controller { get { return _playerController; } }
            public Guid                             sessionId { get { return _playerSessionId; } }
            public bool                             isGuest { get { return _playerIsGuest; } }
            /// <summary>
            /// False when no user is paired; otherwise the user's platform-reported primary flag.
            /// </summary>
            public bool                             isPrimary { get { return ( _playerUser == null ) ? false : _playerUser.isPrimary; } }
            
            /// <summary>
            /// False for Joined and Left, and again after a user change drops the player back to
            /// Joined.
            /// </summary>
            public bool                             isInitialized { get { return _playerState == State.Initialized; } }
            /// <summary>
            /// True from StartSession until EndSession clears the session id.
            /// </summary>
            public bool                             isInActiveGameplay { get { return ( _playerSessionId != Guid.Empty ); } }
            #endregion
            #region METHODS CORE
            /// <summary>
            /// Registers the player, claims the controller, binds the controller's current user and
            /// raises onPlayerJoin. It must run inside an onPlayerJoinRequest handler, and only
            /// once; a second call finds the state no longer None and does nothing.
            /// </summary>
            public void Join( Controllers.Controller controller ) {
                // Can't join from within onPlayerJoin!
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_PlayerJoin, "Joining a player from within onPlayerJoin would create a loop!" );
                // Join is only valid while an onPlayerJoinRequest handler is running, since
                // checkPlayerJoin hands out the fresh Player there.
                Debug.Assert( Debug.ModuleEvents.currentEvent == Debug.ModuleEvents.ModuleEvent.Players_PlayerJoinRequest, "Joining a player is only possible from within onPlayerJoinRequest!" );
                Debug.Assert( _playerState != State.Left, "Trying to join a player who already left!" );
                Debug.Assert( _playerState == State.None, "Joining can only be done once!" );
                    
                if( _playerState == State.None ) {
                    _playerState                    = State.Joined;
                    // Registered before handlers run, so onPlayerJoin already finds this player
                    // among the active players.
                    _players.Add( _playerId, this );
                    
                    // Claims the controller id so checkPlayerJoin stops offering this controller.
                    // The type check inside does nothing yet because the player is only Joined.
                    setController( controller, true );
                    // getUser creates and registers a User the first time an id is seen; id 0
                    // yields a user that is not signed in.
                    _playerUser                     = Players.getUser( controller.userId );
                    _playerUserLost                 = false;
                    
                    // Raised after the user is bound, so handlers can call Initialize straight
                    // away.
                    if( onPlayerJoin != null ) {
                        Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerJoin );
                        onPlayerJoin( this );
                        Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerJoin );
                    }
                }
            }
            
            /// <summary>
            /// Public entry point that checks the assertions; the work is done in leave.
            /// </summary>
            public void Leave() {
                // Can't leave from within onPlayerLeave!
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_PlayerLeave, "Leaving a player from within onPlayerLeave would create a loop!" );
                Debug.Assert( _playerState != State.Left, "Trying to leave a player who already left!" );
                Debug.Assert( _playerState == State.Joined || _playerState == State.Initialized, "Leaving can only be done after joining!" );
                
                // Calls from None or Left do nothing.
                if( _playerState == State.Joined || _playerState == State.Initialized ) {
                    leave();
                }
            }
            
            /// <summary>
            /// Tears down in a fixed order: ends an active session (which flushes saves), drops any
            /// controller or user request this player holds, raises onPlayerLeave while the player
            /// is still registered and not yet Left, flushes pending saves again, then marks it
            /// Left, unregisters it and frees its controller id.
            /// </summary>
            private void leave() {
                // EndSession only acts when Initialized, so a Joined player with a session keeps
                // its id value but is still removed below.
                if( _playerSessionId != Guid.Empty ) EndSession();
                // Clearing the static slots keeps checkPlayerJoin from handing a controller to a
                // player that has left.
                if( _controllerChangeRequestPlayer == this ) stopControllerChangeRequest();
                if( _userChangeRequestPlayer == this ) stopUserChangeRequest();
                if( _userChangePlayer == this ) stopUserChange();

                // State is still Joined or Initialized here, so handlers can still read stats and
                // achievements of the leaving player.
                if( onPlayerLeave != null ) {
                    Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerLeave );
                    onPlayerLeave( this );
                    Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerLeave );
                }
                
                // Starts a stats save and then an achievements save; both may finish after the
                // player is gone.
                if( _playerUser != null ) _playerUser.__CheckPendingSaves( null );
                _playerState                        = State.Left;
                _players.Remove( _playerId );
                // Frees the controller for checkPlayerJoin; _playerController itself keeps the
                // reference.
                if( _playerController != null ) _controllerIdsInUse.Remove( _playerController.id );
            }
            
            /// <summary>
            /// Asynchronous: the callback receives the user's init result, possibly during this
            /// call when the user is already loaded or while another player's load for the same
            /// user is still pending.
            /// </summary>
            public void Initialize( PlayerInitializeEventDelegate callback ) {
                Debug.Assert( _playerState != State.Left, "Trying to initialize a player who already left!" );
                Debug.Assert( _playerState == State.Joined || _playerState == State.Initialized, "Initializing player can only be done after joining!" );
                    
                initialize( callback );
            }
            
            /// <summary>
            /// Becomes Initialized without loading any user data. Setters still write into the
            /// paired user's in-memory values, but User queues nothing for guests, so those values
            /// are never saved or synced. LoadData and SaveData answer guests with fixed result
            /// codes.
            /// </summary>
            public void InitializeAsGuest() {
                Debug.Assert( _playerState != State.Left, "Trying to guest initialize a player who already left!" );
                Debug.Assert( _playerState == State.Joined || _playerState == State.Initialized, "Initializing player can only be done after joining!" );
                
                if( _playerState == State.Joined || _playerState == State.Initialized ) {
                    _playerIsGuest              = true;
                    _playerState                = State.Initialized;
                }
            }
            
            /// <summary>
            /// A user that is not signed in fails at once with NOT_SIGNED_IN. Otherwise the user's
            /// shared init runs; only SUCCESS moves this player to Initialized, and every result
            /// reaches the callback.
            /// </summary>
            private void initialize( PlayerInitializeEventDelegate callback ) {
                if( _playerState == State.Joined || _playerState == State.Initialized ) {
                    // Cleared before the load, so a failed load leaves a non-guest player still in
                    // Joined.
                    _playerIsGuest              = false;
                    
                    if( _playerUser.isSignedIn )
                    {
                        // The lambda captures this player, so every player waiting on the same
                        // user gets its own state update when the user flushes its queued
                        // callbacks.
                        _playerUser.__CheckInit( ( User.USERINIT_RESULT_CODE resultCode ) => {
                            if( resultCode == User.USERINIT_RESULT_CODE.SUCCESS ) _playerState      = State.Initialized;
                            callback( resultCode );
                        } );
                    }
                    else callback( User.USERINIT_RESULT_CODE.NOT_SIGNED_IN );
                }
            }
            
            /// <summary>
            /// Each call issues a fresh Guid, even while a session is already running.
            /// </summary>
            public void StartSession() {
                Debug.Assert( _playerState != State.Left, "Trying to start a session for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Starting a session can only be done after initializing player!" );
                
                if( _playerState == State.Initialized ) {
                    _playerSessionId                = Guid.NewGuid();
                }
            }
            
            /// <summary>
            /// Flushes pending saves, clears the session and then applies any controller handoff or
            /// re-pairing that __CheckControllerHandoff postponed while the session was running.
            /// </summary>
            public void EndSession() {
                // Can't end from within onControllerLoss!
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_ControllerLoss, "Ending a session from within onControllerLoss is not allowed!" );
                // Can't end from within onUserLoss!
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_UserLoss, "Ending a session from within onUserLoss is not allowed!" );
                Debug.Assert( _playerState != State.Left, "Trying to end a session for a player who already left!" );
                Debug.Assert( _playerSessionId != Guid.Empty, "Ending a session can only be done after starting one!" );
                
                // A Joined player keeps its session id, because nothing inside this block runs for
                // it.
                if( _playerState == State.Initialized ) {
                    if( _playerUser != null ) _playerUser.__CheckPendingSaves( null );
                    
                    _playerSessionId                = Guid.Empty;
                    
                    // Handoffs are deferred while a session runs, so this is where they finally
                    // apply.
                    __CheckControllerPairingChange();
                }
            }
            
            /// <summary>
            /// Drops the current controller and makes this player the single controller-change
            /// requester; checkPlayerJoin assigns it the next free controller that releases the
            /// join button. The request is ignored when another player is already waiting.
            /// </summary>
            public void ChangeController() {
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_ControllerChange, "Changing controllers from within onControllerChange would create a loop!" );
                Debug.Assert( _playerState != State.Left, "Trying to change controller for a player who already left!" );
                Debug.Assert( _controllerChangeRequestPlayer != this, "Trying to change controller for a player which is already waiting for a controller change!" );
                Debug.Assert( _userChangeRequestPlayer != this, "Trying to change controller for a player which is waiting for a user change!" );

                changeController();
            }

            private void changeController() {
                startControllerChangeRequest( this );
            }
            
            /// <summary>
            /// Same as ChangeController but through the separate type-change slot; when a
            /// controller is picked, onControllerTypeChange fires instead of onControllerChange. It
            /// asserts nothing about state.
            /// </summary>
            public void ChangeControllerType() {
                changeControllerType();
            }
            
            private void changeControllerType() {
                startControllerTypeChangeRequest( this ); 
            }
            
            /// <summary>
            /// Inside an onUserLoss handler the player has just lost its controller, so the change
            /// waits for a controller press in checkPlayerJoin. Anywhere else it starts at once on
            /// the current controller.
            /// </summary>
            public void ChangeUser() {
                Debug.Assert( Debug.ModuleEvents.currentEvent != Debug.ModuleEvents.ModuleEvent.Players_UserChange, "Changing users from within onUserChange would create a loop!" );
                Debug.Assert( _playerState != State.Left, "Trying to change user for a player who already left!" );
                Debug.Assert( _controllerChangeRequestPlayer != this, "Trying to change user for a player which is waiting for a controller change!" );
                Debug.Assert( _userChangeRequestPlayer != this, "Trying to change user for a player which is already waiting for a user change!" );
                
                if( Debug.ModuleEvents.currentEvent == Debug.ModuleEvents.ModuleEvent.Players_UserLoss ) {
                    startUserChangeRequest( this );
                }
                else {
                    startUserChange( this );
                }
            }
            
            public void LoadData( string blobName, User.UserLoadDataEventDelegate callback ) {
                Debug.Assert( _playerState != State.Left, "Trying to load user data for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Loading user data can only be done after initializing player!" );
                
                // Guests get BLOB_NOT_FOUND and a lost user gets USER_LOST, both with an empty
                // array and synchronously. Otherwise the user loads the named blob from its
                // platform storage, possibly asynchronously.
                if( _playerIsGuest ) callback( new byte[0], User.USERDATA_RESULT_CODE.BLOB_NOT_FOUND );
                else if( _playerUserLost ) callback( new byte[0], User.USERDATA_RESULT_CODE.USER_LOST );
                else _playerUser.__LoadData( blobName, callback );
            }
            
            /// <summary>
            /// Guests get SAVE_ERROR and a lost user gets USER_LOST. Otherwise the blob goes
            /// through the same User.__SaveData path used for stats and achievements, so a blob
            /// named like either reserved key replaces that data.
            /// </summary>
            public void SaveData( string blobName, byte[] data, User.UserSaveDataEventDelegate callback ) {
                Debug.Assert( _playerState != State.Left, "Trying to save user data for a player who already left!" );
                Debug.Assert( _playerState == State.Initialized, "Saving user data can only be done after initializing player!" );
                
                if( _playerIsGuest ) callback( User.USERDATA_RESULT_CODE.SAVE_ERROR );
                else if( _playerUserLost ) callback( User.USERDATA_RESULT_CODE.USER_LOST );
                else _playerUser.__SaveData( blobName, data, callback );
            }
            
            /// <summary>
            /// Defaults to raising a forced controller type event after the assignment.
            /// </summary>
            public void SetController( Controllers.Controller controller ) {
                SetController( controller, true );
            }
            
            /// <summary>
            /// Does nothing when the controller is unchanged, so reassigning the same controller
            /// raises no event.
            /// </summary>
            public void SetController( Controllers.Controller controller, bool checkForControllerType ) {
                Debug.Assert( _playerState != State.Left, "Trying to set controller for a player who already left!" );
                if( controller != _playerController ) setController( controller, checkForControllerType );
            }
            
            /// <summary>
            /// Keeps _controllerIdsInUse in step: the old id is released before the new one is
            /// claimed, so one player never blocks two controllers. Passing null releases without
            /// claiming and leaves _lastConnectedController as it was.
            /// </summary>
            private void setController( Controllers.Controller controller, bool checkForControllerType ) {
                if( _playerController != null ) _controllerIdsInUse.Remove( _playerController.id );
                if( controller != null ) {
                    _controllerIdsInUse.Add( controller.id );
                    _lastConnectedController = controller;
                }
                
                _playerController               = controller;
                // A forced check raises onControllerTypeChange for an initialized player even when
                // the type did not change.
                if( checkForControllerType && _playerController != null ) __CheckControllerType( true );
            }
            #endregion
            #region METHODS RETURN
            public User GetUser() {
                return _playerUser;
            }
            #endregion
            #region METHODS INTERNAL
            /// <summary>
            /// Lets the static handlers skip players that have left but are still being iterated or
            /// referenced.
            /// </summary>
            internal bool __CheckLeft() {
                return _playerState == State.Left;
            }
            
            /// <summary>
            /// Re-pairs the player with whatever user its controller now belongs to. Reason 1 means
            /// a lost user, 2 a handed-off controller and 0 a controller whose user id no longer
            /// matches; -1 means nothing to do and returns false. Handoffs raise
            /// onControllerHandoff; the other reasons go through __CheckUserChange, which drops the
            /// player back to Joined and raises onInfoChange and onUserChange.
            /// </summary>
            internal bool __CheckControllerPairingChange() {
                if( _playerController != null ) {
                    // Checked in priority order, so a lost user wins over a handoff and a handoff
                    // over a plain id mismatch.
                    int reason                              = -1;
                    if( _playerUserLost ) reason            = 1;
                    else if( _playerControllerHandedoff ) reason             = 2;
                    else if( _playerController.userId != _playerUser.id ) reason            = 0;

                    if( reason >= 0 ) {
                        // Both flags are cleared whatever the reason, so one call settles a loss
                        // and a handoff together.
                        _playerUserLost                     = _playerControllerHandedoff = false;
                        // Example: the controller now reports user 1112 while the player held
                        // 1111, giving reason 0; user 1112 is fetched, or created on first sight.
                        _playerUser                         = Players.getUser( _playerController.userId );
                        
                        // A handoff keeps the player's state and guest flag; only the user
                        // reference is replaced.
                        if( reason == 2 ) {
                            if( onControllerHandoff != null ) {
                                Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerHandoff );
                                onControllerHandoff( this );
                                Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerHandoff );
                            }
                        }
                        else __CheckUserChange( _playerUser );
                        
                        return true;
                    }
                }
                
                return false;
            }
            
            /// <summary>
            /// Ignores any user other than the player's current one. Otherwise the player must run
            /// Initialize again: Initialized drops back to Joined and guest mode is cleared.
            /// </summary>
            internal void __CheckUserChange( User user ) {
                if( user == _playerUser ) {
                    if( _playerState == State.Initialized ) _playerState        = State.Joined;
                    _playerIsGuest                                              = false;
                    // onInfoChange is raised before onUserChange, so info handlers already see the
                    // new user.
                    __CheckInfoChange( user );
                
                    if( onUserChange != null ) {
                        Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_UserChange );
                        onUserChange( this );
                        Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_UserChange );
                    }
                }
            }
            
            /// <summary>
            /// Raises onInfoChange only when the given user is this player's current user.
            /// </summary>
            internal void __CheckInfoChange( User user ) {
                if( user == _playerUser ) {
                    if( onInfoChange != null ) {
                        Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_InfoChange );
                        onInfoChange( this );
                        Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_InfoChange );
                    }
                }
            }
            
            /// <summary>
            /// Applies only when this player's controller has the given uid and a different player
            /// is waiting for a controller change. Without a session the re-pairing happens at
            /// once; during a session the flag waits for EndSession.
            /// </summary>
            internal void __CheckControllerHandoff( ulong controllerUID ) {
                if( _playerController != null && _playerController.uid == controllerUID ) {
                    if( _controllerChangeRequestPlayer != null && _controllerChangeRequestPlayer != this ) {
                        _playerControllerHandedoff  = true;
                        if( _playerSessionId == Guid.Empty ) __CheckControllerPairingChange();
                    }
                }
            }
            
            /// <summary>
            /// Also fires when the player already has no controller. Clears the controller, then
            /// raises onControllerLoss unless this player is the one waiting to pick a controller
            /// for a user change.
            /// </summary>
            internal void __CheckControllerLoss() {
                if( _playerController == null || !_playerController.isConnected ) {
                    // A null controller skips the type check, so no type event is raised here.
                    setController( null, true );
                    
                    if( onControllerLoss != null && _userChangeRequestPlayer != this )
                    {
                        Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerLoss );
                        onControllerLoss( this );
                        Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerLoss );
                    }
                }
            }
            
            /// <summary>
            /// Public entry that always raises the type event for an initialized player that has a
            /// controller.
            /// </summary>
            public void CheckControllerType() {
                __CheckControllerType( true );
            }
            
            /// <summary>
            /// Unforced variant used by the controller type-change handler and after a controller
            /// change request completes; it only fires when the type differs.
            /// </summary>
            internal void __CheckControllerType() {
                __CheckControllerType( false );
            }
            
            /// <summary>
            /// Nothing happens unless the player is Initialized and has a controller. Unforced, the
            /// check stays quiet while any player waits for a controller change. The stored type is
            /// updated before the event, so a nested check does not fire again for the same type.
            /// </summary>
            internal void __CheckControllerType(bool forceResponce ) {
                if( isInitialized && controller != null) {
                    if ((_controllerChangeRequestPlayer == null && controller.controllerType != _playerControllerType) || forceResponce) {
                        _playerControllerType = controller.controllerType;
                        if( onControllerTypeChange != null ) {
                            Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerTypeChange );
                                onControllerTypeChange( this );
                            Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerTypeChange );
                        }
                    }
                }
            }
            
            /// <summary>
            /// Marks the player lost when its user is the one going away, or when it has none.
            /// Further calls while already lost do nothing.
            /// </summary>
            internal void __CheckUserLoss( User user ) {
                if( !_playerUserLost ) {
                    // The lost flag alone changes nothing else here; the branches below choose
                    // between a controller-loss path and a user-loss path.
                    _playerUserLost                     = _playerUser == null || _playerUser == user;
                    if( _playerUserLost ) {
                        // If user was lost because controller disconnected, handle like a controller loss rather then user loss.  
                        if( _lastConnectedController != null && !_lastConnectedController.isConnected ) {
                            // This will make sure user comes back to this controller once connected
                            __CheckControllerLoss();
                        }
                        else {
                            // This will make sure user does not come back until controller is connected
                            setController( null, true );

                            // A pending controller change for this player is closed by reporting
                            // onControllerChange with no controller, then cleared.
                            if( _controllerChangeRequestPlayer == this ) {
                                if( onControllerChange != null ) {
                                    Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerChange );
                                    onControllerChange( _controllerChangeRequestPlayer );
                                    Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerChange );
                                }
                                stopControllerChangeRequest();
                            }

                            // onInfoChange is raised before onUserLoss, so handlers of the loss
                            // see current display info.
                            __CheckInfoChange( user );
                            if( onUserLoss != null ) {
                                Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_UserLoss );
                                onUserLoss( this );
                                Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_UserLoss );
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Lets other code read the lost flag without changing it.
            /// </summary>
            internal bool __CheckUserLoss() {
                return _playerUserLost;
            }
            #endregion
            #region OPERATORS
            /// <summary>
            /// Same null handling as the other operators in this file; non-null players compare by
            /// id.
            /// </summary>
            public static bool operator == ( Player a, Player b ) {
                if( ReferenceEquals( a, b ) ) return true;
                if( ( (object)a == null ) || ( (object)b == null ) ) return false;
                
                return a.id == b.id;
            }
            
            public static bool operator != ( Player a, Player b ) {
                return !( a == b );
            }
            #endregion
        }
        
        /// <summary>
        /// Describes one configured stat: name, value type and optional platform identifiers.
        /// Equality and hashing use the name alone; the type only decides which config array and
        /// which user dictionary hold the value.
        /// </summary>
        public sealed class Stat {
            #region ENUMS
            /// <summary>
            /// How SetStat merges a new value with the stored one; the bool and string overloads
            /// give Sum, Min and Max their own meaning.
            /// </summary>
            public enum Operator {
                Replace,
                Sum,
                Min,
                Max
            }
            
            /// <summary>
            /// Chooses the user dictionary a value lives in and the comparison used by achievement
            /// rules.
            /// </summary>
            public enum Type {
                INT,
                FLOAT,
                BOOLEAN,
                STRING
            }
            #endregion
            #region VARS
            private string                          _statName;
            private Type                            _statType;
            /// <summary>
            /// Per-platform entries; the getters append a default entry on first access.
            /// </summary>
            private List<PlatformData>              _statPlatformData;
            #endregion
            #region CONSTR.
            public Stat( string name, Type type ) {
                _statName                           = name;
                _statType                           = type;
                
                _statPlatformData                   = new List<PlatformData>();
            }
            
            /// <summary>
            /// The list constructor copies the passed array.
            /// </summary>
            public Stat( string name, Type type, PlatformData[] platformData ) {
                _statName                           = name;
                _statType                           = type;
                
                _statPlatformData                   = new List<PlatformData>( platformData );
            }
            #endregion
            #region PROPERTIES
            public string                           name { get { return _statName; } }
            public Type                             type { get { return _statType; } }
            
            /// <summary>
            /// Finds the STEAM entry, or creates and stores one that reuses the stat name. The
            /// struct is returned as a copy, so editing it leaves the stored entry unchanged.
            /// syncStats passes this name to Steamworks.
            /// </summary>
            public PlatformData                     Steam {
                get {
                    int idx                             = _statPlatformData.FindIndex( s => s.platform == Platforms.Platform.Type.STEAM );
                    
                    if( idx >= 0 ) return _statPlatformData[ idx ];
                    else {
                        PlatformData s                  = new PlatformData( Platforms.Platform.Type.STEAM, _statName );
                        
                        _statPlatformData.Add( s );
                        return s;
                    }
                }
            }
            
            /// <summary>
            /// Same lookup-or-create as Steam, keyed on XBOXONE; getXboxOneStatNames reads it for
            /// every configured stat.
            /// </summary>
            public PlatformData                     XboxOne {
                get {
                    int idx                             =_statPlatformData.FindIndex( s => s.platform == Platforms.Platform.Type.XBOXONE );
                    
                    if( idx >= 0 ) return _statPlatformData[ idx ];
                    else {
                        PlatformData s                  = new PlatformData( Platforms.Platform.Type.XBOXONE, _statName );
                        
                        _statPlatformData.Add( s );
                        return s;
                    }
                }
            }
            #endregion
            #region STRUCT
            /// <summary>
            /// Pairs a platform type with the identifier that platform uses for this stat.
            /// </summary>
            public struct PlatformData {
                public Platforms.Platform.Type          platform;
                public string                           name;
                
                public PlatformData( Platforms.Platform.Type platform, string name ) {
                    this.platform                       = platform;
                    this.name                           = name;
                }
            }
            #endregion
            #region METHODS
            /// <summary>
            /// Equal when the other object is a Stat with the same name; the type is not compared.
            /// </summary>
            public override bool Equals( object obj ) {
                if( !( obj is Stat ) ) return false;

                Stat a                                  = (Stat)obj;
                
                return _statName == a.name;
            }
            
            public override int GetHashCode() {
                return _statName.GetHashCode();
            }
            
            public override string ToString() {
                return "(zaldeLix Stat)" + _statName;
            }
            
            /// <summary>
            /// Same null handling as Achievement's operator, comparing non-null stats by name.
            /// </summary>
            public static bool operator == ( Stat a, Stat b ) {
                if( ReferenceEquals( a, b ) ) return true;
                if( ( (object)a == null ) || ( (object)b == null ) ) return false;
                
                return a.name == b.name;
            }
            
            public static bool operator != ( Stat a, Stat b ) {
                return !( a == b );
            }
            #endregion
        }
        
        /// <summary>
        /// One platform account, keyed by its ulong id and shared by every player paired with it.
        /// It loads, keeps and saves the account's stats and achievement progress and registers
        /// itself in the static _users registry when constructed. Id 0 stands for no account: such
        /// a user is not signed in, initializes at once with empty data and does not save.
        /// </summary>
        public sealed class User {
            #region CLASSES
            /// <summary>
            /// Limits BinaryFormatter to the one expected type: any other type name in the stream
            /// raises SerializationException, which the loaders turn into a parse error. Only the
            /// full type name is compared; the assembly name is ignored.
            /// </summary>
            private sealed class UserDataBinder: SerializationBinder {
                private readonly System.Type            _allowedType;
                
                public UserDataBinder( System.Type allowedType ) {
                    _allowedType                        = allowedType;
                }
                
                public override System.Type BindToType( string assemblyName, string typeName ) {
                    // The allowed type is returned regardless of which assembly name the stream
                    // records.
                    if( typeName == _allowedType.FullName ) return _allowedType;
                    throw new SerializationException( "Unexpected type in user data: " + typeName );
                }
            }
            
            /// <summary>
            /// Holds achievement progress in a serializable container and converts it to and from a
            /// byte blob.
            /// </summary>
            internal class Achievements {
                #region CLASSES
                /// <summary>
                /// Custom ISerializable layout: a count followed by numbered key and value pairs,
                /// so the blob holds only strings and floats. Example: {"A": 50} is written as
                /// progress.Count = 1, progress.Key0 = "A", progress.Val0 = 50. Renaming these keys
                /// makes blobs saved earlier unreadable.
                /// </summary>
                [Serializable]
                public class AchievementsData: ISerializable {
                    /// <summary>
                    /// Achievement name to progress in percent; Player.SetAchievement keeps values
                    /// within 0 to 100.
                    /// </summary>
                    public Dictionary<string, float>    progress;
                    
                    public AchievementsData() {
                        initData();
                    }

                    /// <summary>
                    /// Deserialization constructor called by BinaryFormatter; it rebuilds the
                    /// dictionary from the numbered pairs. A blob containing the same key twice
                    /// makes Add throw.
                    /// </summary>
                    public AchievementsData( SerializationInfo info, StreamingContext context ) {
                        initData();
                        
                        // Achievements
                        for( int i = 0; i < info.GetInt32( "progress.Count" ); i++ ) {
                            // Missing numbered entries make the SerializationInfo getters throw,
                            // which the loader reports as a parse error.
                            progress.Add( info.GetString( "progress.Key" + i ), info.GetSingle( "progress.Val" + i ) );
                        }
                    }
                    
                    private void initData() {
                        progress                        = new Dictionary<string, float>();
                    }
                    
                    private void clearData() {
                        progress.Clear();
                    }
                    
                    /// <summary>
                    /// Numbering follows the dictionary's enumeration order; on reload only the
                    /// pairing of Key n with Val n matters.
                    /// </summary>
                    public void GetObjectData( SerializationInfo info, StreamingContext context ) {
                        int i                           = 0;
                        
                        // Achievements
                        info.AddValue( "progress.Count", progress.Count );
                        foreach( string key in progress.Keys ) {
                            info.AddValue( "progress.Key" + i, key );
                            info.AddValue( "progress.Val" + i, progress[ key ] );
                            i++;
                        }
                    }
                    
                    /// <summary>
                    /// Empties the dictionary in place, keeping the same instance.
                    /// </summary>
                    public void Clear() {
                        clearData();
                    }
                }
                #endregion
                #region VARS
                /// <summary>
                /// Replaced as a whole when a blob is parsed, rather than filled entry by entry.
                /// </summary>
                private AchievementsData                _data;
                #endregion
                #region CONSTR.
                public Achievements() {
                    _data                               = new AchievementsData();
                }
                
                /// <summary>
                /// Throws on unreadable data or on any type other than AchievementsData;
                /// loadAchievements catches this.
                /// </summary>
                public Achievements( byte[] data ) {
                    BinaryFormatter binaryFormatter         = new BinaryFormatter();
                    // The binder accepts AchievementsData only.
                    binaryFormatter.Binder                  = new UserDataBinder( typeof( AchievementsData ) );
                    using( MemoryStream memory              = new MemoryStream() ) {
                        // Copies the blob into a new stream and rewinds it, because writing leaves
                        // the position at the end.
                        memory.Write( data, 0, data.Length );
                        memory.Seek( 0, SeekOrigin.Begin );
                        
                        _data                               = (AchievementsData) binaryFormatter.Deserialize( memory );
                    }
                }
                #endregion
                #region METHODS
                /// <summary>
                /// Produces the blob stored under the achievements key; the formatter records the
                /// type name, which the binder checks on reload.
                /// </summary>
                public byte[] Serialize() {
                    BinaryFormatter binaryFormatter     = new BinaryFormatter();
                    using( MemoryStream memory          = new MemoryStream() ) {
                        binaryFormatter.Serialize( memory, _data );
                        return memory.ToArray();
                    }
                }
                #endregion
                #region PROPERTIES
                /// <summary>
                /// Player reads and writes progress through this; the instance changes whenever a
                /// blob is parsed.
                /// </summary>
                public AchievementsData data { get { return _data; } }
                #endregion
            }
            
            /// <summary>
            /// Holds typed stat values in a serializable container and converts them to and from a
            /// byte blob.
            /// </summary>
            internal class Stats {
                #region CLASSES
                /// <summary>
                /// Four dictionaries, one per Stat.Type, each serialized with its own prefix (i, f,
                /// b, s) and count. Example: i = {"kills": 3} writes i.Count = 1, i.Key0 = "kills",
                /// i.Val0 = 3.
                /// </summary>
                [Serializable]
                public class StatsData: ISerializable {
                    public Dictionary<string, int>      i;
                    public Dictionary<string, float>    f;
                    public Dictionary<string, bool>     b;
                    public Dictionary<string, string>   s;
                    
                    public StatsData() {
                        initData();
                    }

                    /// <summary>
                    /// Deserialization constructor; each section reads its own count, so sections
                    /// of different sizes load independently.
                    /// </summary>
                    public StatsData( SerializationInfo info, StreamingContext context ) {
                        initData();
                        
                        // Int
                        for( int i = 0; i < info.GetInt32( "i.Count" ); i++ ) {
                            this.i.Add( info.GetString( "i.Key" + i ), info.GetInt32( "i.Val" + i ) );
                        }
                        
                        // Float
                        for( int i = 0; i < info.GetInt32( "f.Count" ); i++ ) {
                            this.f.Add( info.GetString( "f.Key" + i ), info.GetSingle( "f.Val" + i ) );
                        }
                        
                        // Bool
                        for( int i = 0; i < info.GetInt32( "b.Count" ); i++ ) {
                            this.b.Add( info.GetString( "b.Key" + i ), info.GetBoolean( "b.Val" + i ) );
                        }
                        
                        // String
                        for( int i = 0; i < info.GetInt32( "s.Count" ); i++ ) {
                            this.s.Add( info.GetString( "s.Key" + i ), info.GetString( "s.Val" + i ) );
                        }
                    }
                    
                    /// <summary>
                    /// Used by both constructors, so the dictionaries are never null.
                    /// </summary>
                    private void initData() {
                        i                               = new Dictionary<string, int>();
                        f                               = new Dictionary<string, float>();
                        b                               = new Dictionary<string, bool>();
                        s                               = new Dictionary<string, string>();
                    }
                    
                    private void clearData() {
                        i.Clear();
                        f.Clear();
                        b.Clear();
                        s.Clear();
                    }
                    
                    /// <summary>
                    /// The index restarts at 0 for each dictionary because the prefixes keep the
                    /// names apart.
                    /// </summary>
                    public void GetObjectData( SerializationInfo info, StreamingContext context ) {
                        int idx                         = 0;
                        
                        // Int
                        info.AddValue( "i.Count", this.i.Count );
                        foreach( string key in i.Keys ) {
                            info.AddValue( "i.Key" + idx, key );
                            info.AddValue( "i.Val" + idx, i[ key ] );
                            idx++;
                        }
                        
                        // Float
                        idx                             = 0;
                        info.AddValue( "f.Count", this.f.Count );
                        foreach( string key in f.Keys ) {
                            info.AddValue( "f.Key" + idx, key );
                            info.AddValue( "f.Val" + idx, f[ key ] );
                            idx++;
                        }
                        
                        // Bool
                        idx                             = 0;
                        info.AddValue( "b.Count", this.b.Count );
                        foreach( string key in b.Keys ) {
                            info.AddValue( "b.Key" + idx, key );
                            info.AddValue( "b.Val" + idx, b[ key ] );
                            idx++;
                        }
                        
                        // String
                        idx                             = 0;
                        info.AddValue( "s.Count", this.s.Count );
                        foreach( string key in s.Keys ) {
                            info.AddValue( "s.Key" + idx, key );
                            info.AddValue( "s.Val" + idx, s[ key ] );
                            idx++;
                        }
                    }
                    
                    public void Clear() {
                        clearData();
                    }
                }
                #endregion
                #region VARS
                /// <summary>
                /// Replaced as a whole when a blob is parsed.
                /// </summary>
                private StatsData                       _data;
                #endregion
                #region CONSTR.
                public Stats() {
                    _data                               = new StatsData();
                }
                
                /// <summary>
                /// Any deserialization failure is rethrown as a plain Exception that does not carry
                /// the original; loadStats reports it as a parse error.
                /// </summary>
                public Stats( byte[] data ) {
                    BinaryFormatter binaryFormatter     = new BinaryFormatter();
                    // The binder accepts StatsData only.
                    binaryFormatter.Binder              = new UserDataBinder( typeof( StatsData ) );
                    using( MemoryStream memory          = new MemoryStream() ) {
                        memory.Write( data, 0, data.Length );
                        memory.Seek( 0, SeekOrigin.Begin );
                        
                        try {
                            _data                       = (StatsData) binaryFormatter.Deserialize( memory );
                        }
                        catch {
                            throw new Exception( "Data could not be deserialized" );
                        }
                    }
                }
                #endregion
                #region METHODS
                public byte[] Serialize() {
                    BinaryFormatter binaryFormatter     = new BinaryFormatter();
                    using( MemoryStream memory          = new MemoryStream() ) {
                        binaryFormatter.Serialize( memory, _data );
                        return memory.ToArray();
                    }
                }
                #endregion
                #region PROPERTIES
                public StatsData                        data { get { return _data; } }
                #endregion
            }
            #endregion
            #region STRUCTS
            /// <summary>
            /// A queued achievement together with the player whose change queued it; the player is
            /// handed to the events helper when syncing.
            /// </summary>
            private struct PendingPlayerAchievement {
                public Player                           player;
                public Achievement                      achievement;
                
                public PendingPlayerAchievement( Player player, Achievement achievement ) {
                    this.player                         = player;
                    this.achievement                    = achievement;
                }
            }
            
            public struct SaveDataConfig {
                public string                           container;
                public long                             preAllocSpace;
                public string                           title;
                public string                           summary;
                public string                           details;
                public string                           iconPath;
                
                public SaveDataConfig( string container, long preAllocSpace, string title, string summary, string details, string iconPath ) {
                    this.container                      = container;
                    this.preAllocSpace                  = preAllocSpace;
                    this.title                          = title;
                    this.summary                        = summary;
                    this.details                        = details;
                    this.iconPath                       = iconPath;
                }
            }
            
            /// <summary>
            /// A queued stat together with the player whose change queued it.
            /// </summary>
            private struct PendingPlayerStat {
                public Player                           player;
                public Stat                             stat;
                
                public PendingPlayerStat( Player player, Stat stat ) {
                    this.player                         = player;
                    this.stat                           = stat;
                }
            }
            #endregion
            #region ENUMS
            /// <summary>
            /// BLOB_NOT_FOUND counts as success for the stats and achievements loaders, so a new
            /// account starts empty. USER_LOST is reported when the user signed out or was lost
            /// while work was pending.
            /// </summary>
            public enum USERDATA_RESULT_CODE {
                SUCCESS,
                UNINITIALIZED,
                BLOB_NOT_FOUND,
                LOAD_ERROR,
                SAVE_ERROR,
                PARSE_ERROR,
                USER_LOST
            }
            
            /// <summary>
            /// DATA_INIT_FAILED covers both a stats and an achievements load failure.
            /// </summary>
            public enum USERINIT_RESULT_CODE {
                SUCCESS,
                NOT_SIGNED_IN,
                DATA_INIT_FAILED
            }
            
            /// <summary>
            /// Initializing keeps extra Initialize calls waiting in the queue instead of starting a
            /// second load.
            /// </summary>
            private enum State {
                None,
                Initializing,
                Initialized
            }
            #endregion
            #region CONST.
            private const string                        FAKE_USER_NAME                      = "Fake-Test-User";
            /// <summary>
            /// Longer names are cut to one character less and get the ellipsis, so a shortened name
            /// is exactly this many characters long.
            /// </summary>
            private const int                           USER_NAME_MAX_LENGHTH               = 20;
            private const string                        USER_NAME_CLEAN_REGEX               = @"[^a-zA-Z0-9 !#$%&()*+,\-./:;=?@\[\\\]^_`""']"; // '...' (" = &quot;, ' = &apos;)
            /// <summary>
            /// Replaces each character outside the regex's allowed set, one for one.
            /// </summary>
            private const string                        USER_NAME_CLEAN_NOT_SUPPORTED_CHAR  = "□";
            private const string                        USER_NAME_ELLIPSIS                  = "…";
            /// <summary>
            /// Blob name for achievement progress in every storage backend.
            /// </summary>
            private const string                        ACHIEVEMENTS_USERDATA_KEY           = "zaldeLix-AchievementsData";
            /// <summary>
            /// Blob name for stats in every storage backend.
            /// </summary>
            private const string                        STATS_USERDATA_KEY                  = "zaldeLix-StatsData";
            /// <summary>
            /// Seconds of unscaled time between the periodic stat save or sync checks in
            /// updateStats.
            /// </summary>
            private const float                         STATS_SAVE_TIME                     = 5.0f;
            internal const ulong                        FAKE_USER_ID                        = 1111;
            #endregion
            #region DELEGATES
            public delegate void UserInitializeEventDelegate( USERINIT_RESULT_CODE resultCode );
            public delegate void UserLoadDataEventDelegate( byte[] data, USERDATA_RESULT_CODE resultCode );
            public delegate void UserSaveDataEventDelegate( USERDATA_RESULT_CODE resultCode );
            private delegate void UserLoadAchievementsEventDelegate( USERDATA_RESULT_CODE resultCode );
            private delegate void UserLoadStatsEventDelegate( USERDATA_RESULT_CODE resultCode );
            #endregion
            #region VARS
            /// <summary>
            /// Id 0 marks a user that is never treated as signed in.
            /// </summary>
            public const ulong                          UNKNOWN_USER_ID                     = 0;
            /// <summary>
            /// PlayerPrefs key for the fallback storage: container, user id in decimal, blob name.
            /// Example: container "Save", user 1111 and the stats blob give
            /// "Save-1111-zaldeLix-StatsData".
            /// </summary>
            public const string                         USERDATA_PLAYERPREFS_KEY            = "{0}-{1:d}-{2}";
            
            /// <summary>
            /// Result of the last achievements load; anything but SUCCESS blocks saving and syncing
            /// achievements, so the cleared in-memory set cannot replace a stored blob that failed
            /// to load.
            /// </summary>
            private USERDATA_RESULT_CODE                _loadAchievementsResultCode;
            internal Achievements                       __userAchievements;
            /// <summary>
            /// Achievements changed but not yet written.
            /// </summary>
            private List<PendingPlayerAchievement>      _userPendingSaveAchievements;
            /// <summary>
            /// Achievements written but not yet pushed to the platform.
            /// </summary>
            private List<PendingPlayerAchievement>      _userPendingSyncAchievements;
            
            /// <summary>
            /// Result of the last stats load; it gates stat saves and syncs the same way.
            /// </summary>
            private USERDATA_RESULT_CODE                _loadStatsResultCode;
            internal Stats                              __userStats;
            /// <summary>
            /// Stats changed but not yet written; the periodic update writes them.
            /// </summary>
            private List<PendingPlayerStat>             _userPendingSaveStats;
            /// <summary>
            /// Stats written but not yet pushed to the platform.
            /// </summary>
            private List<PendingPlayerStat>             _userPendingSyncStats;
            /// <summary>
            /// Accumulates unscaled time and is reset after each periodic check.
            /// </summary>
            private float                               _timeSincePendingStatsSave;
            
            private ulong                               _userId;
            private bool                                _userSignedIn;
            /// <summary>
            /// Set from Steam or the console user helper; the editor path leaves it false.
            /// </summary>
            private bool                                _userPrimary;
            private string                              _userUID;
            private string                              _userName;
            /// <summary>
            /// Shared by all users, but rebuilt by every User constructor.
            /// </summary>
            private static Regex                        _cleanUserNameRegex;

            private State                               _userState;
            /// <summary>
            /// Callbacks waiting for the current load; a flush answers all of them with the same
            /// result.
            /// </summary>
            private Queue<UserInitializeEventDelegate>  _userInitCallbacks;

            /// <summary>
            /// Per-user clone of the registered console storage helper; null on other hosts.
            /// </summary>
            internal StorageHelper                      __storageHelper;
            #endregion

            #region CONSTR
            /// <summary>
            /// A non-zero id counts as signed in until the platform says otherwise. The constructor
            /// reads identity, creates empty stats and achievements, registers the user in _users
            /// (Add throws if the id is already present), prepares a storage helper on console
            /// hosts and subscribes to the per-frame update used for periodic stat saves.
            /// </summary>
            public User( ulong userId ) {
                _userId                             = userId;
                // Example: id 0 gives a user that is not signed in, so every load answers at once
                // with empty data.
                _userSignedIn                       = ( userId != UNKNOWN_USER_ID ) ? true : false;
                _userPrimary                        = false;
                _cleanUserNameRegex                 = new Regex( USER_NAME_CLEAN_REGEX );

                _userState                          = State.None;
                _userInitCallbacks                  = new Queue<UserInitializeEventDelegate>();
                
                // get properties
                getProperties();
                
                // init achievements and stats
                initStats();
                initAchievements();
                
                // Registered here so getUser returns this same instance on later lookups.
                _users.Add( _userId, this );
                
                // init storage helper
                if( Platforms.host == Platforms.XboxOne )   __storageHelper = (StorageHelper) Registry.Get( "XboxOneStorageHelper" );
                else if( Platforms.host == Platforms.PS4 )  __storageHelper = (StorageHelper) Registry.Get( "PS4StorageHelper" );
                else if( Platforms.host == Platforms.WiiU ) __storageHelper = (StorageHelper) Registry.Get( "WiiUStorageHelper" );
                
                // Hosts without a storage helper keep null and use the Steam or PlayerPrefs
                // branches of loadData and saveData.
                if( __storageHelper != null ) {
                    // Cloned so each user gets its own helper bound to it by SetUser, rather than
                    // sharing the registry instance.
                    __storageHelper     = (StorageHelper) __storageHelper.Clone();
                    __storageHelper.SetUser( this );
                }
                
                Process.onUpdate                   += handleUpdate;
            }
            
            ~User() {
                if( Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.WiiU ) {
                    __storageHelper.Destroy();
                    __storageHelper                 = null;
                }
            }
            #endregion
            #region METHODS OVERRIDE
            /// <summary>
            /// Users are equal when their ids match, whatever their state or name.
            /// </summary>
            public override bool Equals( object obj ) {
                if( !( obj is User ) ) return false;

                User a                              = (User)obj;
                
                return _userId == a.id;
            }
            
            public override int GetHashCode() {
                return _userId.GetHashCode();
            }
            
            public override string ToString() {
                return "(zaldeLix User)" + _userId;
            }
            #endregion
            #region EVENT HANDLERS
            /// <summary>
            /// Called every frame through Process.onUpdate for the user's whole lifetime.
            /// </summary>
            private void handleUpdate() {
                updateStats();
            }
            #endregion
            #region METHODS PRIVATE
            /// <summary>
            /// Clears uid and name, so a user that is not signed in ends with empty values; the
            /// signed-in and primary flags are left as they are.
            /// </summary>
            private void resetProperties() {
                _userUID                            = string.Empty;
                _userName                           = string.Empty;
            }
            
            /// <summary>
            /// Refreshes identity from the platform. With Steam as target the persona name is read
            /// and the user marked primary once Steamworks is initialized; console hosts let the
            /// user helper fill signed-in, primary, uid and name; the editor builds a fake name
            /// from the id. The name is then cleaned and shortened.
            /// </summary>
            private void getProperties() {
                resetProperties();
                
                if( _userSignedIn ) {
                    if( Platforms.target == Platforms.Steam ) {
                        if( SteamManager.Initialized ) {
                            _userName               = Steamworks.SteamFriends.GetPersonaName();
                            _userPrimary            = true;
                        }
                    }
                    else if( Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU ) {
                        // The helper can also switch _userSignedIn off here.
                        _userHelper.GetProperties( _userId, out _userSignedIn, out _userPrimary, out _userUID, out _userName );
                    }
                    else if( Platforms.host == Platforms.Editor ) {
                        // Example: id 1111 gives Fake-Test-User-1111.
                        _userName               = FAKE_USER_NAME + "-" + _userId;
                    }
                }
                
                // Runs for every branch, including the empty name of a user that is not signed in.
                cleanName();
            }
            
            /// <summary>
            /// Queues the callback first so that one flush answers every waiting caller. Already
            /// loaded or not signed in: answer SUCCESS now. Idle: start loading. Already loading:
            /// the callback just waits in the queue.
            /// </summary>
            private void initialize( UserInitializeEventDelegate callback ) {
                _userInitCallbacks.Enqueue( callback );

                if( _userState == State.Initialized || !_userSignedIn ) callInitializeCallbacks( USERINIT_RESULT_CODE.SUCCESS );
                else if( _userState == State.None ) {
                    _userState                   = State.Initializing;
                    loadInitializeStatsAndAchievements();
                }
            }
            
            /// <summary>
            /// Sets the state before calling back, so a callback that calls Initialize again sees
            /// the final state. A failure returns to None, so the next Initialize loads again.
            /// </summary>
            private void callInitializeCallbacks( USERINIT_RESULT_CODE resultCode ) {
                if( resultCode == USERINIT_RESULT_CODE.SUCCESS ) _userState             = State.Initialized;
                else _userState                                                         = State.None;
                
                // Dequeues one at a time, so callbacks queued during the flush are answered in the
                // same loop.
                while( _userInitCallbacks.Count > 0 ) {
                    UserInitializeEventDelegate callback                                = _userInitCallbacks.Dequeue();
                    callback( resultCode );
                }
            }
            
            /// <summary>
            /// Loads stats first and achievements only after stats succeed. A stats failure resets
            /// stats and fails without touching achievements; an achievements failure resets
            /// achievements and reports DATA_INIT_FAILED, leaving the user in None so a later
            /// Initialize reloads both.
            /// </summary>
            private void loadInitializeStatsAndAchievements() {
                this.loadStats( ( USERDATA_RESULT_CODE statsResultCode ) => {
                    USERINIT_RESULT_CODE resultCode                                     = USERINIT_RESULT_CODE.SUCCESS;
                    if( statsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                        Debug.Log( "[zaldeLix] Failed to initialize stats! Result: " + statsResultCode );
                        resultCode                                                      = USERINIT_RESULT_CODE.DATA_INIT_FAILED;
                        resetStats();
                        _userState                                                      = State.None;
                        callInitializeCallbacks( resultCode );
                    }
                    else {
                        this.loadAchievements( ( USERDATA_RESULT_CODE achievementsResultCode ) => {
                            if( achievementsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                                Debug.Log( "[zaldeLix] Failed to initialize achievements! Result: " + achievementsResultCode );
                                resultCode                                              = USERINIT_RESULT_CODE.DATA_INIT_FAILED;
                                resetAchievements();
                            }
                            Debug.Log("ach also loaded...");
                            // Overwritten by callInitializeCallbacks, which derives the same state
                            // from the result code.
                            _userState                                                  = ( achievementsResultCode != USERDATA_RESULT_CODE.SUCCESS ) ? State.None : State.Initialized;
                            callInitializeCallbacks( resultCode );
                        } );
                    }
                } );
            }
            
            /// <summary>
            /// Example: a 25-character name becomes its first 19 characters plus the ellipsis, 20
            /// in all; any character outside the allowed set has already become the substitute
            /// character.
            /// </summary>
            private void cleanName() {
                _userName                           = _cleanUserNameRegex.Replace( _userName, USER_NAME_CLEAN_NOT_SUPPORTED_CHAR );
                
                if( _userName.Length > USER_NAME_MAX_LENGHTH ) _userName                    = _userName.Substring( 0, USER_NAME_MAX_LENGHTH - 1 ) + USER_NAME_ELLIPSIS;
            }
            #endregion
            #region METHODS ACHIEVEMENTS
            /// <summary>
            /// Starts with empty progress and empty queues; loadAchievements fills the data later.
            /// </summary>
            private void initAchievements() {
                __userAchievements                  = new Achievements();
                _userPendingSaveAchievements        = new List<PendingPlayerAchievement>();
                _userPendingSyncAchievements        = new List<PendingPlayerAchievement>();
            }
            
            /// <summary>
            /// Sets the result code to UNINITIALIZED, which blocks saves until a load sets it
            /// again.
            /// </summary>
            private void resetAchievements() {
                _loadAchievementsResultCode         = USERDATA_RESULT_CODE.UNINITIALIZED;
                __userAchievements.data.Clear();
            }
            
            /// <summary>
            /// Queues one entry per player and achievement pair; guests never queue, so their
            /// progress stays in memory only.
            /// </summary>
            private void checkAchievementSave( Player player, Achievement achievement ) {
                if( !player.isGuest ) {
                    if( _userPendingSaveAchievements.FindIndex( p => p.player == player && p.achievement == achievement ) < 0 ) _userPendingSaveAchievements.Add( new PendingPlayerAchievement( player, achievement ) );
                }
            }
            
            /// <summary>
            /// Same per-pair deduplication for the sync queue; guests are skipped here too.
            /// </summary>
            private void checkAchievementSync( Player player, Achievement achievement ) {
                if( !player.isGuest ) {
                    if( _userPendingSyncAchievements.FindIndex( p => p.player == player && p.achievement == achievement ) < 0 ) _userPendingSyncAchievements.Add( new PendingPlayerAchievement( player, achievement ) );
                }
            }
            
            /// <summary>
            /// Not signed in: empty data and SUCCESS at once. Otherwise reads the achievements
            /// blob; a missing blob counts as success with empty data, and unreadable data is a
            /// PARSE_ERROR except in debug builds, where it is logged and replaced by empty data.
            /// </summary>
            private void loadAchievements( UserLoadAchievementsEventDelegate callback ) {
                Debug.Log("load achievements...");
                if( !_userSignedIn ) {
                    
                    Debug.Log("user not signed in!");
                    resetAchievements();
                    _loadAchievementsResultCode      = USERDATA_RESULT_CODE.SUCCESS;
                    callback( _loadAchievementsResultCode );
                }
                else {
                    Debug.Log( string.Format( "[zaldeLix] Loading achievements for {0}.", _userName ) );
                    loadData( ACHIEVEMENTS_USERDATA_KEY, ( byte[] data, USERDATA_RESULT_CODE resultCode ) => {
                        // Clears before parsing, so a failed parse leaves empty progress rather
                        // than stale values.
                        resetAchievements();
                        if( resultCode == USERDATA_RESULT_CODE.SUCCESS ) {
                            try {
                                __userAchievements          = new Achievements( data );
                            }
                            catch( Exception e ) {
                                if( Config.isDebugBuild ) {
                                    Debug.LogException( e );
                                    Debug.LogWarning( string.Format( "[zaldeLix] Failed to parse achievements data for {0}! Ignoring in debug.", _userName ) );
                                    // Debug builds continue with empty progress, which a later
                                    // save then writes over the unreadable blob.
                                    resultCode      = USERDATA_RESULT_CODE.SUCCESS;
                                }
                                else {
                                    resultCode      = USERDATA_RESULT_CODE.PARSE_ERROR;
                                }
                            }
                        }
                        else if( resultCode == USERDATA_RESULT_CODE.BLOB_NOT_FOUND ) resultCode      = USERDATA_RESULT_CODE.SUCCESS;
                        
                        if( resultCode != USERDATA_RESULT_CODE.SUCCESS ) Debug.LogError( string.Format( "[zaldeLix] Failed to load achievements for {0}! Result: {1}", _userName, resultCode ) );
                        
                        // Stored before the callback so the save and sync gates already see it.
                        _loadAchievementsResultCode      = resultCode;
                        callback( _loadAchievementsResultCode );
                    } );
                }
            }
            
            /// <summary>
            /// Builds one log line listing the queued achievement names separated by commas.
            /// </summary>
            private void debugPendingAchievements( string header, List<PendingPlayerAchievement> pendingAchievements ) {
                string pa                           = "[zaldeLix] " + header + ": ";
                for( int i = 0; i < pendingAchievements.Count; i++ ) {
                    pa                              += pendingAchievements[ i ].achievement.name;
                    if( i < pendingAchievements.Count - 1 ) pa                      += ", ";
                }
                Debug.Log( pa );
            }
            
            /// <summary>
            /// Writes the whole progress dictionary as one blob whenever anything is queued. The
            /// queue is copied and cleared before the asynchronous write; on success each copied
            /// entry moves to the sync queue and syncing starts, on failure they are queued for
            /// saving again. A serialization failure returns early, leaving the queue as it was and
            /// not calling callback.
            /// </summary>
            private void saveAchievements( System.Action callback ) {
                if( _userSignedIn && _userPendingSaveAchievements.Count > 0 ) {
                    Debug.Assert( _userState != State.None, "Cannot save achievements because user is not initialized!" );
                
                    if( _userState != State.None ) {
                        if( _loadAchievementsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                            Debug.LogError( "[zaldeLix] Refusing to save achievements because they were not loaded succesfully! Result: " + _loadAchievementsResultCode );
                            if( callback != null ) callback();
                        }
                        else {
                            debugPendingAchievements( "[zaldeLix] Saving achievements", _userPendingSaveAchievements );
                            // The copy lets the write callback know which entries this write
                            // covered, even if new ones are queued meanwhile.
                            PendingPlayerAchievement[] pendingAchievements  = _userPendingSaveAchievements.ToArray();
                            byte[] data                                     = null;
                            try {
                                data                                        = __userAchievements.Serialize();
                            }
                            catch {
                                Debug.LogError( "[zaldeLix] Failed to serialize achievements!" );
                                return;
                            }
                            // Cleared before the write, so changes made while it is in flight
                            // queue fresh entries instead of vanishing with this batch.
                            _userPendingSaveAchievements.Clear();
                            __SaveData( ACHIEVEMENTS_USERDATA_KEY, data, ( USERDATA_RESULT_CODE resultCode ) => {
                                if( resultCode == USERDATA_RESULT_CODE.SUCCESS ) {
                                    for( int i = 0; i < pendingAchievements.Length; i++ ) {
                                        checkAchievementSync( pendingAchievements[ i ].player, pendingAchievements[ i ].achievement );
                                    }
                                    syncAchievements();
                                }
                                else {
                                    Debug.LogError( "[zaldeLix] Failed to save achievements! Result: " + resultCode );
                                    // checkAchievementSave deduplicates, so re-queuing an entry
                                    // that was queued again meanwhile adds nothing.
                                    for( int i = 0; i < pendingAchievements.Length; i++ ) checkAchievementSave( pendingAchievements[ i ].player, pendingAchievements[ i ].achievement );
                                }
                                
                                if( callback != null ) callback();
                            } );
                        }
                    }
                }
                else if( callback != null ) callback();
            }
            
            /// <summary>
            /// With Steam as target, only achievements at 100 or more are unlocked and leave the
            /// queue; lower progress and failed unlocks stay queued for a later sync, then
            /// StoreStats pushes the batch. On other platforms the current progress of every entry
            /// goes to the events helper, and entries leave the queue whether or not a helper
            /// exists or the call throws.
            /// </summary>
            private void syncAchievements() {
                if( _userSignedIn && _userPendingSyncAchievements.Count > 0 ) {
                    if( _loadAchievementsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                        Debug.LogError( "[zaldeLix] Cannot sync achievements because they were not loaded succesfully! Result: " + _loadAchievementsResultCode );
                    }
                    else if( Platforms.target == Platforms.Steam ) {
                        if( SteamManager.Initialized ) {
                            // Walks backwards so RemoveAt does not shift entries not yet visited.
                            for( int i = _userPendingSyncAchievements.Count - 1; i >= 0; i-- ) {
                                Achievement a                               = _userPendingSyncAchievements[ i ].achievement;
                                if( __userAchievements.data.progress[ a.name ] >= 100f ) {
                                    // Uses the Steam identifier from the achievement's platform
                                    // data, which defaults to the achievement name.
                                    if( Steamworks.SteamUserStats.SetAchievement( a.Steam.name ) ) {
                                        _userPendingSyncAchievements.RemoveAt( i );
                                    }
                                    else {
                                        Debug.LogError( "[zaldeLix] (Steam) Failed to unlock achievement '" + a.Steam.name + "'!" );
                                    }
                                }
                            }
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                    else {
                        for( int i = _userPendingSyncAchievements.Count - 1; i >= 0; i-- ) {
                            if( _eventsHelper != null ) {
                                Player player                               = _userPendingSyncAchievements[ i ].player;
                                Achievement a                               = _userPendingSyncAchievements[ i ].achievement;

                                Debug.Log( "[zaldeLix] Setting achievement '" + a.name + "': " + __userAchievements.data.progress[ a.name ] );
                                try {
                                    _eventsHelper.SetAchievement( player, a, __userAchievements.data.progress[ a.name ] );
                                }
                                catch( Exception e ) {
                                    Debug.LogException( e );
                                }
                            }
                            // Removed even when the events helper call threw.
                            _userPendingSyncAchievements.RemoveAt( i );
                        }
                    }
                }
            }
            
            /// <summary>
            /// Queues and immediately starts a save, so every achievement change writes the full
            /// blob at once, unlike stats.
            /// </summary>
            internal void __CheckAchievementSave( Player player, Achievement achievement ) {
                checkAchievementSave( player, achievement );
                saveAchievements( null );
            }
            #endregion
            #region METHODS DATA
            /// <summary>
            /// Refuses while the user is in None, that is before init or after a failed one;
            /// Initializing is allowed, which the loaders need during init.
            /// </summary>
            internal void __LoadData( string blobName, UserLoadDataEventDelegate callback ) {
                Debug.Assert( _userState != State.None, "Loading user data can only be done after initializing user!" );
                if( _userState != State.None ) loadData( blobName, callback );
            }
            
            /// <summary>
            /// Picks storage by platform: a user that is not signed in gets BLOB_NOT_FOUND; a Steam
            /// target reads remote storage synchronously; XboxOne, PS4 and WiiU hosts use the
            /// storage helper asynchronously; anything else reads Base64 text from PlayerPrefs.
            /// Each path maps its result to USERDATA_RESULT_CODE and passes an empty array on
            /// failure.
            /// </summary>
            private void loadData( string blobName, UserLoadDataEventDelegate callback ) {
                if( !_userSignedIn ) callback( new byte[0], USERDATA_RESULT_CODE.BLOB_NOT_FOUND );
                else if( Platforms.target == Platforms.Steam ) {
                    if( SteamManager.Initialized ) {
                        if( Steamworks.SteamRemoteStorage.FileExists( blobName ) ) {
                            int fileSize                    = Steamworks.SteamRemoteStorage.GetFileSize( blobName );
                            byte[] data                     = new byte[ 0 ];
                            // Starts equal to fileSize, so an empty file skips the read and still
                            // counts as complete.
                            int bytesRead                   = fileSize;
                            if( fileSize > 0 ) {
                                data                        = new byte[ fileSize ];
                                bytesRead                   = Steamworks.SteamRemoteStorage.FileRead( blobName, data, fileSize );
                            }
                            // Example: size 120 with 80 bytes read gives LOAD_ERROR; size 0 gives
                            // SUCCESS with an empty array.
                            if( fileSize < 0 || bytesRead != fileSize ) {
                                Debug.LogError( string.Format( "[zaldeLix] (Steam) Failed to load '{0}'! {1} bytes read, while size is {2} bytes.", blobName, bytesRead, fileSize ) );
                                callback( new byte[ 0 ], USERDATA_RESULT_CODE.LOAD_ERROR );
                            }
                            else callback( data, USERDATA_RESULT_CODE.SUCCESS );
                        }
                        else callback( new byte[ 0 ], USERDATA_RESULT_CODE.BLOB_NOT_FOUND );
                    }
                }
                else if( Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU) {
                    // Result codes other than Success and NotFound all become LOAD_ERROR.
                    __storageHelper.LoadData( blobName, ( byte[] data, StorageHelper.StorageResult resultCode ) => {
                        if( resultCode == StorageHelper.StorageResult.Success ) {
                            callback( data, USERDATA_RESULT_CODE.SUCCESS );
                        }
                        else if( resultCode == StorageHelper.StorageResult.NotFound ) {
                            callback( new byte[ 0 ], USERDATA_RESULT_CODE.BLOB_NOT_FOUND );
                        }
                        else {
                            callback( new byte[ 0 ], USERDATA_RESULT_CODE.LOAD_ERROR );
                        }
                    } );
                }
                else {
                    // Keyed per container, user and blob, so users on one machine do not share
                    // data.
                    string userKey                  = string.Format( USERDATA_PLAYERPREFS_KEY, Config.systemConfig.saveData.container, _userId, blobName );
                    if( PlayerPrefs.HasKey( userKey ) ) {
                        byte[] data                 = new byte[ 0 ];
                        try {
                            // Text that is not valid Base64 throws here and is reported as
                            // LOAD_ERROR.
                            data                    = Convert.FromBase64String( PlayerPrefs.GetString( userKey ) );
                        }
                        catch {
                            callback( data, USERDATA_RESULT_CODE.LOAD_ERROR );
                            return;
                        }
                        callback( data, USERDATA_RESULT_CODE.SUCCESS );
                    }
                    else callback( new byte[ 0 ], USERDATA_RESULT_CODE.BLOB_NOT_FOUND );
                }
            }
            
            /// <summary>
            /// Same state gate as __LoadData.
            /// </summary>
            internal void __SaveData( string blobName, byte[] data, UserSaveDataEventDelegate callback ) {
                Debug.Assert( _userState != State.None, "Saving user data can only be done after initializing user!" );
                if( _userState != State.None ) saveData( blobName, data, callback );
            }
            
            /// <summary>
            /// Mirrors loadData's platform choice; a user that is not signed in always gets
            /// SAVE_ERROR.
            /// </summary>
            private void saveData( string blobName, byte[] data, UserSaveDataEventDelegate callback ) {
                if( !_userSignedIn ) callback( USERDATA_RESULT_CODE.SAVE_ERROR );
                else if( Platforms.target == Platforms.Steam ) {
                    if( SteamManager.Initialized ) {
                        bool result                 = Steamworks.SteamRemoteStorage.FileWrite( blobName, data, data.Length );
                        if( result ) callback( USERDATA_RESULT_CODE.SUCCESS );
                        else {
                            int availableBytes, totalQuota;
                            // The quota is read only after a failure, to tell a full quota apart
                            // from other write errors in the log.
                            Steamworks.SteamRemoteStorage.GetQuota( out totalQuota, out availableBytes );
                            if( data.Length > availableBytes ) Debug.LogError( string.Format( "[zaldeLix] (Steam) Failed to save {0} bytes to '{1}' because of quota of {2} bytes! Available: {3} bytes", data.Length, blobName, totalQuota, availableBytes ) );
                            else Debug.LogError( string.Format( "[zaldeLix] (Steam) Failed to save {0} bytes to '{1}'!", data.Length, blobName ) );
                            callback( USERDATA_RESULT_CODE.SAVE_ERROR );
                        }
                    }
                }
                else if( Platforms.host == Platforms.XboxOne || Platforms.host == Platforms.PS4 || Platforms.host == Platforms.WiiU ) {
                    // Any result other than Success is reported as SAVE_ERROR.
                    __storageHelper.SaveData( blobName, data, ( StorageHelper.StorageResult resultCode ) => {
                        if( resultCode == StorageHelper.StorageResult.Success ) {
                            callback( USERDATA_RESULT_CODE.SUCCESS );
                        }
                        else {
                            callback( USERDATA_RESULT_CODE.SAVE_ERROR );
                        }
                    } );
                }
                else {
                    string userKey                  = string.Format( USERDATA_PLAYERPREFS_KEY, Config.systemConfig.saveData.container, _userId, blobName );
                    try {
                        // Base64 turns the binary blob into text that PlayerPrefs can store.
                        PlayerPrefs.SetString( userKey, Convert.ToBase64String( data ) );
                    }
                    catch {
                        callback( USERDATA_RESULT_CODE.SAVE_ERROR );
                        return;
                    }
                    callback( USERDATA_RESULT_CODE.SUCCESS );
                }
            }
            #endregion
           #region METHODS STATS
            /// <summary>
            /// Starts with empty values and empty queues; loadStats fills the data later.
            /// </summary>
            private void initStats() {
                __userStats                         = new Stats();
                _userPendingSaveStats               = new List<PendingPlayerStat>();
                _userPendingSyncStats               = new List<PendingPlayerStat>();
            }
            
            /// <summary>
            /// Runs every frame from Process.onUpdate once the user is initialized. After more than
            /// five seconds it saves queued stats, or syncs queued ones if nothing awaits saving;
            /// the timer resets either way, so at most one of the two runs per interval. At 60
            /// frames per second the check runs about every 300 frames.
            /// </summary>
            private void updateStats() {
                if( _userState == State.Initialized ) {
                    _timeSincePendingStatsSave      += Process.unscaledDeltaTime;
                    if( _timeSincePendingStatsSave > STATS_SAVE_TIME ) {
                        if( _userPendingSaveStats.Count > 0 ) saveStats( null );
                        else if( _userPendingSyncStats.Count > 0 ) syncStats();
                        
                        _timeSincePendingStatsSave  = 0f;
                    }
                }
            }
            
            /// <summary>
            /// Sets the result code to UNINITIALIZED, blocking stat saves until a load sets it
            /// again.
            /// </summary>
            private void resetStats() {
                _loadStatsResultCode                = USERDATA_RESULT_CODE.UNINITIALIZED;
                __userStats.data.Clear();
            }
            
            /// <summary>
            /// Deduplicates by stat only: if any player already queued the same stat, this player's
            /// entry is not added, and the first player is the one carried into syncing.
            /// </summary>
            private void checkStatSave( Player player, Stat stat ) {
                if( !player.isGuest ) {
                    if( _userPendingSaveStats.FindIndex( p => p.stat == stat ) < 0 ) _userPendingSaveStats.Add( new PendingPlayerStat( player, stat ) );
                }
            }
            
            /// <summary>
            /// The sync queue, by contrast, keeps one entry per player and stat pair.
            /// </summary>
            private void checkStatSync( Player player, Stat stat ) {
                if( !player.isGuest ) {
                    if( _userPendingSyncStats.FindIndex( p => p.player == player && p.stat == stat ) < 0 ) _userPendingSyncStats.Add( new PendingPlayerStat( player, stat ) );
                }
            }
            
            /// <summary>
            /// Same rules as loadAchievements: not signed in gives empty data at once; a missing
            /// blob is success; unreadable data is PARSE_ERROR, except in debug builds.
            /// </summary>
            private void loadStats( UserLoadStatsEventDelegate callback ) {
                if( !_userSignedIn ) {
                    resetStats();
                    _loadStatsResultCode                = USERDATA_RESULT_CODE.SUCCESS;
                    callback( _loadStatsResultCode );
                }
                else {
                    Debug.Log( string.Format( "[zaldeLix] Loading stats for {0}.", _userName ) );
                    loadData( STATS_USERDATA_KEY, ( byte[] data, USERDATA_RESULT_CODE resultCode ) => {
                        // A sign-out during the asynchronous read leaves stats and the load result
                        // untouched and reports USER_LOST.
                        if( _userSignedIn ) // Check if user is still signed in!
                        {
                            resetStats();
                            if( resultCode == USERDATA_RESULT_CODE.SUCCESS ) {
                                try {
                                    __userStats             = new Stats( data );
                                }
                                catch( Exception e ) 
                                {
                                    if( Config.isDebugBuild ) {
                                        Debug.LogException( e );
                                        Debug.LogWarning( string.Format( "[zaldeLix] Failed to parse stats data for {0}! Ignoring in debug.", _userName ) );
                                        resultCode      = USERDATA_RESULT_CODE.SUCCESS;
                                    }
                                    else {
                                        resultCode      = USERDATA_RESULT_CODE.PARSE_ERROR;
                                    }
                                }
                            }
                            else if( resultCode == USERDATA_RESULT_CODE.BLOB_NOT_FOUND ) resultCode      = USERDATA_RESULT_CODE.SUCCESS;
                            
                            if( resultCode != USERDATA_RESULT_CODE.SUCCESS ) Debug.LogError( string.Format( "[zaldeLix] Failed to load stats for {0}! Result: {1}", _userName, resultCode ) );
                            
                            _loadStatsResultCode                = resultCode;
                            callback( _loadStatsResultCode );
                        }
                        else callback( USERDATA_RESULT_CODE.USER_LOST );
                    } );
                }
            }
            
            /// <summary>
            /// Flattens every configured stat's XboxOne identifier in int, float, bool, string
            /// order. Example: two int stats and one float stat give a three-element array. Reading
            /// XboxOne adds a default entry named after the stat when none was configured.
            /// </summary>
            private static string[] getXboxOneStatNames() {
                int len                             = Config.statsConfig.i.Length + Config.statsConfig.f.Length + Config.statsConfig.b.Length + Config.statsConfig.s.Length;
                if( len > 0 ) {
                    string[] s                      = new string[ len ];
                    int index                       = 0;
                    
                    for( int i = 0; i < Config.statsConfig.i.Length; i++ ) {
                        s[ index++ ]                = Config.statsConfig.i[ i ].XboxOne.name;
                    }
                    for( int i = 0; i < Config.statsConfig.f.Length; i++ ) {
                        s[ index++ ]                = Config.statsConfig.f[ i ].XboxOne.name;
                    }
                    for( int i = 0; i < Config.statsConfig.b.Length; i++ ) {
                        s[ index++ ]                = Config.statsConfig.b[ i ].XboxOne.name;
                    }
                    for( int i = 0; i < Config.statsConfig.s.Length; i++ ) {
                        s[ index++ ]                = Config.statsConfig.s[ i ].XboxOne.name;
                    }
                    
                    return s;
                }
                
                return new string[ 0 ];
            }
            
            /// <summary>
            /// Builds one log line listing the queued stat names separated by commas.
            /// </summary>
            private void debugPendingStats( string header, List<PendingPlayerStat> pendingStats ) {
                string pa                           = "[zaldeLix] " + header + ": ";
                for( int i = 0; i < pendingStats.Count; i++ ) {
                    pa                              += pendingStats[ i ].stat.name;
                    if( i < pendingStats.Count - 1 ) pa                      += ", ";
                }
                Debug.Log( pa );
            }
            
            /// <summary>
            /// Same copy, clear, write and requeue scheme as saveAchievements, with one addition:
            /// when the user signed out before the write finished, the entries are neither synced
            /// nor requeued.
            /// </summary>
            private void saveStats( Action callback ) {
                if( _userSignedIn && _userPendingSaveStats.Count > 0 ) {
                    Debug.Assert( _userState != State.None, "Cannot save stats because user is not initialized!" );

                    if( _userState != State.None ) {
                        if( _loadStatsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                            Debug.LogError( "[zaldeLix] Refusing to save stats because they were not loaded succesfully! Result: " + _loadStatsResultCode );
                            if( callback != null ) callback();
                        }
                        else {
                            debugPendingStats( "Saving stats", _userPendingSaveStats );
                            PendingPlayerStat[] pendingStats        = _userPendingSaveStats.ToArray();
                            byte[] data                             = null;
                            try {
                                data                                = __userStats.Serialize();
                            }
                            catch {
                                Debug.LogError( "[zaldeLix] Failed to serialize stats!" );
                                return;
                            }
                            _userPendingSaveStats.Clear();
                            __SaveData( STATS_USERDATA_KEY, data, ( USERDATA_RESULT_CODE resultCode ) => {
                                if( _userSignedIn ) // Check if user is still signed in!
                                {
                                    if( resultCode == USERDATA_RESULT_CODE.SUCCESS ) {
                                        // Each copied entry is queued for sync, and a sync attempt
                                        // follows it.
                                        for( int i = 0; i < pendingStats.Length; i++ ) {
                                            checkStatSync( pendingStats[ i ].player, pendingStats[ i ].stat );
                                            syncStats();
                                        }
                                    }
                                    else {
                                        Debug.LogError( "[zaldeLix] Failed to save stats! Result: " + resultCode );
                                        for( int i = 0; i < pendingStats.Length; i++ ) checkStatSave( pendingStats[ i ].player, pendingStats[ i ].stat );
                                    }
                                }
                                
                                if( callback != null ) callback();
                            } );
                        }
                    }
                }
                else if( callback != null ) callback();
            }
            
            /// <summary>
            /// With Steam as target, int and float values go to SetStat directly and bools as 1 or
            /// 0, and an entry leaves the queue once Steam accepts it; strings and stats without a
            /// stored value are logged with a warning. On other platforms every typed value goes to
            /// the events helper and the queue is emptied.
            /// </summary>
            private void syncStats() {
                if( _userSignedIn && _userPendingSyncStats.Count > 0 ) {
                    debugPendingStats( "Syncing stats", _userPendingSyncStats );
                    if( _loadStatsResultCode != USERDATA_RESULT_CODE.SUCCESS ) {
                        Debug.LogError( "[zaldeLix] Cannot sync stats because they were not loaded succesfully! Result: " + _loadStatsResultCode );
                    }
                    else if( Platforms.target == Platforms.Steam ) {
                        if( SteamManager.Initialized ) {
                            // Walks backwards so RemoveAt does not shift entries not yet visited.
                            for( int i = _userPendingSyncStats.Count - 1; i >= 0; i-- ) {
                                Stat stat           = _userPendingSyncStats[ i ].stat;
                                
                                if( stat.type == Stat.Type.INT && __userStats.data.i.ContainsKey( stat.name ) ) {
                                    if( Steamworks.SteamUserStats.SetStat( stat.Steam.name, __userStats.data.i[ stat.name ] ) ) {
                                        _userPendingSyncStats.RemoveAt( i );
                                    }
                                    else {
                                        Debug.LogError( "[zaldeLix] (Steam) Failed to set stat '" + stat.Steam.name + "'!" );
                                    }
                                }
                                else if( stat.type == Stat.Type.FLOAT && __userStats.data.f.ContainsKey( stat.name ) ) {
                                    if( Steamworks.SteamUserStats.SetStat( stat.Steam.name, __userStats.data.f[ stat.name ] ) ) {
                                        _userPendingSyncStats.RemoveAt( i );
                                    }
                                    else {
                                        Debug.LogError( "[zaldeLix] (Steam) Failed to set stat '" + stat.Steam.name + "'!" );
                                    }
                                }
                                else if( stat.type == Stat.Type.BOOLEAN && __userStats.data.b.ContainsKey( stat.name ) ) {
                                    // Steam has no bool stats here, so true is sent as 1 and false
                                    // as 0.
                                    if( Steamworks.SteamUserStats.SetStat( stat.Steam.name, __userStats.data.b[ stat.name ] ? 1 : 0 ) ) {
                                        _userPendingSyncStats.RemoveAt( i );
                                    }
                                    else {
                                        Debug.LogError( "[zaldeLix] (Steam) Failed to set stat '" + stat.Steam.name + "'!" );
                                    }
                                }
                                else {
                                    Debug.LogWarning( "[zaldeLix] (Steam) Discarding stat (" + stat.type + ") '" + stat.Steam.name + "'!" );
                                }
                            }
                        }
                        Steamworks.SteamUserStats.StoreStats();
                    }
                    else {
                        for( int i = _userPendingSyncStats.Count - 1; i >= 0; i-- ) {
                            if( _eventsHelper != null ) {
                                Stat stat           = _userPendingSyncStats[ i ].stat;
                                Player player       = _userPendingSyncStats[ i ].player;
                                
                                if( stat.type == Stat.Type.INT && __userStats.data.i.ContainsKey( stat.name ) ) {
                                    _eventsHelper.SetStat( player, stat, __userStats.data.i[ stat.name ] );
                                }
                                else if( stat.type == Stat.Type.FLOAT && __userStats.data.f.ContainsKey( stat.name ) ) {
                                    _eventsHelper.SetStat( player, stat, __userStats.data.f[ stat.name ] );
                                }
                                else if( stat.type == Stat.Type.BOOLEAN && __userStats.data.b.ContainsKey( stat.name ) ) {
                                    _eventsHelper.SetStat( player, stat, __userStats.data.b[ stat.name ] );
                                }
                                else if( stat.type == Stat.Type.STRING && __userStats.data.s.ContainsKey( stat.name ) ) {
                                    _eventsHelper.SetStat( player, stat, __userStats.data.s[ stat.name ] );
                                }
                            }
                            // Removed even when no events helper exists or no value is stored.
                            _userPendingSyncStats.RemoveAt( i );
                        }
                    }
                }
            }
            
            /// <summary>
            /// Only queues; the write happens on the next periodic updateStats.
            /// </summary>
            internal void __CheckStatSave( Player player, Stat stat ) {
                checkStatSave( player, stat );
            }
            #endregion
            #region PROPERTIES
            public ulong                            id { get { return _userId; } }
            public string                           uid { get { return _userUID; } }
            public string                           name { get { return _userName; } }
            
            public bool                             isSignedIn { get { return _userSignedIn; } }
            
            public bool                             isPrimary { get { return _userPrimary; } }
            #endregion
            #region METHODS INTERNAL
            /// <summary>
            /// Entry point used by Player.initialize; the queueing logic lives in initialize.
            /// </summary>
            internal void __CheckInit( UserInitializeEventDelegate callback ) {
                initialize( callback );
            }
            
            /// <summary>
            /// Re-reads identity and notifies the players using this user only when the uid or name
            /// changed.
            /// </summary>
            internal void __CheckInfoChange() {
                string userUID                      = _userUID;
                string userName                     = _userName;
                
                getProperties();
                
                if( _userUID != userUID || _userName != userName ) handleUserInfoChange( this );
            }
            
            /// <summary>
            /// Records a sign-in or sign-out reported by the user helper, then refreshes identity.
            /// </summary>
            internal void __CheckSignedIn( bool signedIn ) {
                _userSignedIn                       = signedIn;
                __CheckInfoChange();
            }
            
            /// <summary>
            /// Polls only the signed-in flag, without the name refresh or the events of
            /// __CheckInfoChange.
            /// </summary>
            internal void __CheckSignedIn() {
                if( _userHelper != null ) _userHelper.GetProperties( _userId, out _userSignedIn ); // __CheckInfoChanges might not be appropriate here, as its part of the update loop!
            }
            
            /// <summary>
            /// Id 0 never counts as signed out, because it was never signed in.
            /// </summary>
            internal bool __CheckSignedOut() {
                return ( _userId != UNKNOWN_USER_ID && !_userSignedIn );
            }

            internal void __CheckStorageConnection() {
                if( __storageHelper != null ) __storageHelper.CheckStorageConnection();
            }

            /// <summary>
            /// Chains the stats save and then the achievements save, and calls callback after both
            /// have reported back; each step calls back at once when it has nothing queued.
            /// </summary>
            internal void __CheckPendingSaves( Action callback ) {
                saveStats( () => {
                    saveAchievements( () => {
                        if( callback != null ) callback();
                    } );
                } );
            }
            #endregion
            #region OPERATORS
            /// <summary>
            /// Same null handling as the other operators in this file; non-null users compare by
            /// id.
            /// </summary>
            public static bool operator == ( User a, User b ) {
                if( ReferenceEquals( a, b ) ) return true;
                if( ( (object)a == null ) || ( (object)b == null ) ) return false;
                
                return a.id == b.id;
            }
            
            public static bool operator != ( User a, User b ) {
                return !( a == b );
            }
            #endregion
        }
        #endregion
        #region DELEGATES
        public delegate void PlayersEventDelegate( Player player );
        /// <summary>
        /// Used only for onPlayerJoinRequest, which also passes the controller that asked to join.
        /// </summary>
        public delegate void PlayersReqEventDelegate( Player player, Controllers.Controller controller );
        #endregion
        #region VARS
        /// <summary>
        /// Seconds checkUserChangeTimeout waits for the platform sign-in prompt to answer before
        /// giving up.
        /// </summary>
        private const float USER_CHANGE_TIMEOUT = 5f;
        
        /// <summary>
        /// Joined players by id; createPlayer picks the lowest id not in use here.
        /// </summary>
        private static Dictionary<int, Player>      _players;
        /// <summary>
        /// Every user looked up so far, by id; no method in this class removes entries.
        /// </summary>
        private static Dictionary<ulong, User>      _users;
        /// <summary>
        /// Connected controllers as reported by Controllers events; checkPlayerJoin scans this list
        /// every frame.
        /// </summary>
        private static List<Controllers.Controller> _controllers;
        /// <summary>
        /// Ids of controllers held by players; checkPlayerJoin skips these.
        /// </summary>
        private static List<int>                    _controllerIdsInUse;
        
        /// <summary>
        /// Button whose release on a free controller triggers a join or serves a pending request.
        /// </summary>
        private static Controllers.Controller.Button _joinButton;
        /// <summary>
        /// At most one player at a time waits in each of these request slots; the start methods
        /// ignore new requests while a slot is taken.
        /// </summary>
        private static Player                       _controllerChangeRequestPlayer;
        private static Player                       _controllerTypeChangeRequestPlayer;
        private static Player                       _userChangeRequestPlayer;
        /// <summary>
        /// Player whose Xbox sign-in prompt is open; handleUserRequestedSignIn and the timeout both
        /// clear it.
        /// </summary>
        private static Player                       _userChangePlayer;
        /// <summary>
        /// Countdown for that prompt; 0 means nothing is pending.
        /// </summary>
        private static float                        _userChangeTimer;
        
        private static PlatformHelper               _platformHelper;
        private static UserHelper                   _userHelper;
        private static EventsHelper                 _eventsHelper;
        #endregion
        #region EVENTS
        /// <summary>
        /// Handlers receive a fresh, unregistered Player and the controller; the game decides
        /// whether to call Join.
        /// </summary>
        public static event PlayersReqEventDelegate onPlayerJoinRequest;
        public static event PlayersEventDelegate    onPlayerJoin;
        public static event PlayersEventDelegate    onPlayerLeave;
        public static event PlayersEventDelegate    onControllerChange;
        
        public static event PlayersEventDelegate    onControllerTypeChange;
        /// <summary>
        /// Raised when another player's controller change takes over this player's controller.
        /// </summary>
        public static event PlayersEventDelegate    onControllerHandoff;
        public static event PlayersEventDelegate    onControllerLoss;
        public static event PlayersEventDelegate    onUserChange;
        public static event PlayersEventDelegate    onUserLoss;
        public static event PlayersEventDelegate    onInfoChange;
        #endregion
        #region CONSTR
        /// <summary>
        /// Holds no state; everything lives in static fields.
        /// </summary>
        public Players() {
            
        }
        
        /// <summary>
        /// Creates the registries, subscribes to controller and process events, and on XboxOne, PS4
        /// and WiiU hosts fetches the platform, user and events helpers from the registry. On any
        /// other host they stay null, and the Steam, editor or PlayerPrefs paths are used.
        /// </summary>
        static Players() {
            _players                                    = new Dictionary<int, Player>();
            _users                                      = new Dictionary<ulong, User>();
            _controllers                                = new List<Controllers.Controller>();
            _controllerIdsInUse                         = new List<int>();

            Controllers.onConnect                      += handleControllerConnect;
            Controllers.onDisconnect                   += handleControllerDisconnect;
            Controllers.onControllerTypeChange         += handleonControllerTypeChange;

            // The static update drives joining, the user change timeout and editor test keys.
            Process.onUpdate                           += handleUpdate;
            Process.onApplicationQuit                  += handleApplicationQuit;

            if( Platforms.host == Platforms.XboxOne ) {
                _platformHelper                         = (PlatformHelper) Registry.Get( "XboxOnePlatformHelper" );
                _userHelper                             = (UserHelper) Registry.Get( "XboxOneUserHelper" );
                _eventsHelper                           = (EventsHelper) Registry.Get( "XboxOneEventsHelper" );
            }
            else if( Platforms.host == Platforms.PS4 ) {
                _platformHelper                         = (PlatformHelper) Registry.Get( "PS4PlatformHelper" );
                _userHelper                             = (UserHelper) Registry.Get( "PS4UserHelper" );
                _eventsHelper                           = (EventsHelper) Registry.Get( "PS4EventsHelper" );
            }
            else if( Platforms.host == Platforms.WiiU ) {
                _platformHelper                         = (PlatformHelper) Registry.Get( "WiiUPlatformHelper" );
                _userHelper                             = (UserHelper) Registry.Get( "WiiUUserHelper" );
                _eventsHelper                           = (EventsHelper) Registry.Get( "WiiUEventsHelper" );
            }

            // Without a user helper no sign-in, sign-out or pairing events arrive, so users keep
            // the state read when they were created.
            if( _userHelper != null ) {
                // Add listeners to UserHelper events
                _userHelper.onSignIn                   += handleUserSignIn;
                _userHelper.onSignOut                  += handleUserSignOut;
                _userHelper.onSignOutStarted           += handleUserSignOutStarted;
                _userHelper.onRequestedSignIn          += handleUserRequestedSignIn;
                _userHelper.onDisplayInfoChange        += handleUserDisplayInfoChange;
                _userHelper.onControllerPairingChange  += handleUserControllerPairingChange;
            }
        }
        #endregion
        #region EVENT HANDLERS
        /// <summary>
        /// Contains prevents duplicates if a connect is reported twice.
        /// </summary>
        private static void handleControllerConnect( Controllers.Controller controller ) {
            if( !_controllers.Contains( controller ) ) _controllers.Add( controller );
        }
        
        /// <summary>
        /// Drops the controller from the scan list and reports the loss to every active player
        /// holding it.
        /// </summary>
        private static void handleControllerDisconnect( Controllers.Controller controller ) {
            if( _controllers.Contains( controller ) ) _controllers.Remove( controller );
            foreach( Player player in _players.Values ) {
                if( !player.__CheckLeft() && player.controller != null && player.controller == controller ) player.__CheckControllerLoss();
            }
        }
        
        /// <summary>
        /// Each active player holding the controller runs the unforced type check, which fires only
        /// on an actual type change.
        /// </summary>
        private static void handleonControllerTypeChange( Controllers.Controller controller ) {
            foreach( Player player in _players.Values ) {
                if( !player.__CheckLeft() && player.controller != null && player.controller == controller ) player.__CheckControllerType();
            }
        }
        
        /// <summary>
        /// getUser creates the user on first sight, so a sign-in for an unknown id registers it.
        /// </summary>
        private static void handleUserSignIn( ulong userId ) {
            getUser( userId ).__CheckSignedIn( true );
        }

        private static void handleUserSignOut( ulong userId ) {
            getUser( userId ).__CheckSignedIn( false );
        }
        
        /// <summary>
        /// Flushes the user's pending saves and completes the platform sign-out only when they
        /// finish. The save starts before the loop below flags the user signed out, because
        /// saveStats and saveAchievements do nothing for a signed-out user. While the process runs,
        /// each active player on that user is then marked lost.
        /// </summary>
        private static void handleUserSignOutStarted( ulong userId ) {
            User user                               = getUser( userId );
            user.__CheckPendingSaves( () => {
                if( _userHelper != null ) _userHelper.CompleteSignOut( userId );
            } );
            
            if( Process.isRunning ) {
                foreach( Player player in _players.Values ) {
                    User playerUser                 = player.GetUser();
                    // == on User compares ids, so any instance with the same id matches.
                    if( !player.__CheckLeft() && user == playerUser ) {
                        player.__CheckUserLoss( user );
                        playerUser.__CheckSignedIn( false );
                    }
                }
            }
        }
        
        /// <summary>
        /// Complete, Cancelled and every other result map to the three user change handlers.
        /// </summary>
        private static void handleUserRequestedSignIn( ulong userId, UserHelper.RequestedSignInResult result ) {
            Debug.Log( "[zaldeLix] handleUserRequestedSignIn: " + result + ", " + userId );
            if( result == UserHelper.RequestedSignInResult.Complete ) {
                    handleUserChangeComplete();
            }
            else if( result == UserHelper.RequestedSignInResult.Cancelled ) {
                handleUserChangeCancelled();
            }
            else {
                handleUserChangeError();
            }
        }
        
        private static void handleUserDisplayInfoChange( ulong userId ) {
            getUser( userId ).__CheckInfoChange();
        }
        
        /// <summary>
        /// Every player checks the uid itself; only the one holding that controller reacts.
        /// </summary>
        private static void handleUserControllerPairingChange( ulong controllerUID ) {
            if( Process.isRunning ) {
                Debug.Log( "[zaldeLix] handleUserControllerPairingChange: " + controllerUID );
                foreach( Player player in _players.Values ) {
                    player.__CheckControllerHandoff( controllerUID );
                }
            }
        }
        
        /// <summary>
        /// Forwards a user's identity change to each active player paired with it.
        /// </summary>
        private static void handleUserInfoChange( User user ) {
            foreach( Player player in _players.Values ) {
                if( !player.__CheckLeft() && user == player.GetUser() ) player.__CheckInfoChange( user );
            }
        }
        
        /// <summary>
        /// Each frame: offers free controllers to joins or pending requests, counts down the user
        /// change timeout, and polls the editor test keys.
        /// </summary>
        private static void handleUpdate() {
            checkPlayerJoin( Controllers.AUTO_CONTROLLER_ID );
            checkUserChangeTimeout();
            
            checkEditorControls();
        }
        
        /// <summary>
        /// Copies the players to an array first, because Leave removes entries from _players and
        /// changing a dictionary during foreach throws.
        /// </summary>
        private static void handleApplicationQuit() {
            Player[] ps                             = new Player[ _players.Count ];
            _players.Values.CopyTo( ps, 0 );
            for( int i = 0; i < ps.Length; i++ ) {
                Player p                            = ps[ i ];
                // After EndSession clears the session id, leave does not end it a second time.
                if( p.isInActiveGameplay ) p.EndSession();
                p.Leave();
            }
            
            // Runs after every player has left.
            if( _platformHelper != null ) _platformHelper.Destroy();
        }
        #endregion
        #region METHODS PRIVATE
        /// <summary>
        /// A controller qualifies when no player holds it and either its id equals the given id or
        /// the join button was released on it this frame. The first pending request wins: a waiting
        /// user change, then a controller change, then a controller type change; with none pending
        /// a new player is created and offered through onPlayerJoinRequest. Every qualifying
        /// controller in the list is handled in the same frame.
        /// </summary>
        private static void checkPlayerJoin( int controllerId ) {
            // Get connected controllers, which are not in use
            for( int i = 0; i < _controllers.Count; i++ ) {
                Controllers.Controller controller   = _controllers[ i ];
                if(controller == null) Debug.Log("[zaldeLix] ...controller is null!~ ");
                if( !_controllerIdsInUse.Contains( controller.id ) && ( controller.id == controllerId || controller.GetButtonUp( _joinButton ) ) ) {
                    // Set only from ChangeUser inside onUserLoss.
                    if( _userChangeRequestPlayer != null ) { // If user is trying to assign user to a controller
                        Debug.Log( "[zaldeLix] Player " + _userChangeRequestPlayer.id + " wants to change users." );
                        _userChangeRequestPlayer.SetController( controller );
                        // SetController claims the controller before startUserChange, which needs
                        // one.
                        startUserChange( _userChangeRequestPlayer );
                        stopUserChangeRequest();
                    }
                    else if( _controllerChangeRequestPlayer != null ) {
                        
                        Debug.Log( ">_controllerChangeRequestPlayer = " + _controllerChangeRequestPlayer );
                        // No type check here; it runs after the request is cleared, because an
                        // unforced check stays quiet while any controller change is pending.
                        _controllerChangeRequestPlayer.SetController( controller, false );
                        
                        // Trigger change of controller 
                        if( onControllerChange != null ) {
                            Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerChange );
                            onControllerChange( _controllerChangeRequestPlayer );
                            Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerChange );
                        }
                        // Settles a handoff or user mismatch caused by taking this controller.
                        _controllerChangeRequestPlayer.__CheckControllerPairingChange();
                        
                        // Make sure controller type is correct
                        Player p = _controllerChangeRequestPlayer;
                        Debug.Log("[zaldeLix] calling stopControllerChangeRequest from _controllerChangeRequestPlayer");
                        // The player was saved in p because this clears the field.
                        stopControllerChangeRequest();
                        p.__CheckControllerType();
                    }
                    else if( _controllerTypeChangeRequestPlayer != null ) {
                        Debug.Log( "[zaldeLix] Player " + _controllerTypeChangeRequestPlayer.id + " wants to change controllers type. Controllier id: " + controller.id + "." );
                        _controllerTypeChangeRequestPlayer.SetController( controller );
                        
                        // Make sure controller type is correct
                        Player p = _controllerTypeChangeRequestPlayer;
                        // Cleared before the event, so handlers can start another type change.
                        stopControllerTypeChangeRequest();

                        // Trigger change of controller 
                        if( onControllerTypeChange != null ) {
                            Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerTypeChange );
                            onControllerTypeChange( p );
                            Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_ControllerTypeChange );
                        }
                        p.__CheckControllerPairingChange();
                    }
                    else {
                        // The new player is not registered. Unless a handler calls Join it is
                        // dropped, and the same id is offered again; a controller matching the
                        // auto id is offered every frame until someone joins with it.
                        Player player                   = createPlayer();
                        Debug.Log( "[zaldeLix] Player " + player.id + " wants to join using controller: " + controller.id + "." );
                        
                        if( onPlayerJoinRequest != null && player != null ) {
                            Debug.ModuleEvents.Start( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerJoinRequest );
                            onPlayerJoinRequest( player, controller );
                            Debug.ModuleEvents.Stop( Debug.ModuleEvents.Module.Players, Debug.ModuleEvents.ModuleEvent.Players_PlayerJoinRequest );
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses scaled frame time, unlike the unscaled stat timer; when the countdown reaches zero
        /// the pending user change is dropped.
        /// </summary>
        private static void checkUserChangeTimeout() {
            if( _userChangeTimer > 0f ) {
                _userChangeTimer                        -= Time.deltaTime;
                if( _userChangeTimer <= 0f ) {
                    Debug.LogWarning( "[zaldeLix] User change timed out!" );
                    stopUserChange();
                }
            }
        }
        
        /// <summary>
        /// Editor-only test keys act on the first player the dictionary yields: key 0 simulates a
        /// sign-out start for its user, key 9 a handoff of its controller.
        /// </summary>
        private static void checkEditorControls() {
            if( Platforms.host == Platforms.Editor ) {
                if( Input.GetKeyDown( KeyCode.Alpha0 ) || Input.GetKeyDown( KeyCode.Alpha9 )) {
                    foreach( Player player in _players.Values ) {
                        if( Input.GetKeyDown( KeyCode.Alpha0 ) ) {
                            handleUserSignOutStarted( player.GetUser().id );
                        }
                        else if( Input.GetKeyDown( KeyCode.Alpha9 ) ) {
                            player.__CheckControllerHandoff( player.controller.uid );
                        }
                        // Stops after the first player, so only one player is affected per key
                        // press.
                        break;
                    }
                }
            }
        }
        #endregion
        #region METHODS RETURN
        private static Player createPlayer() {
            // Ids start at 1 and fill gaps. Example: with players 1 and 3 joined, the result is 2.
            int id                                      = 1;
            while( _players.ContainsKey( id ) ) id++;
            
            // Not added to _players here; Join does that.
            Player player                               = new Player( id );
            
            return player;
        }
        
        /// <summary>
        /// An existing user refreshes its identity on every lookup, which may raise onInfoChange;
        /// an unknown id constructs a user that registers itself.
        /// </summary>
        private static User getUser( ulong userId ) {
            if( _users.ContainsKey( userId ) ) {
                _users[ userId ].__CheckInfoChange();
                return _users[ userId ];
            }
            else return new User( userId );
        }
        #endregion
        #region REQUEST
        /// <summary>
        /// Starts only when no player is waiting. It frees the player's controller and cancels any
        /// pending type change, so checkPlayerJoin sees a single kind of request.
        /// </summary>
        private static void startControllerChangeRequest( Player player ) {
            if( _controllerChangeRequestPlayer == null ) {
                player.SetController( null );
                _controllerChangeRequestPlayer          = player;
                _controllerTypeChangeRequestPlayer      = null;
            }
        }
        
        private static void stopControllerChangeRequest() {
            _controllerChangeRequestPlayer              = null;
        }
        
        /// <summary>
        /// Mirror of startControllerChangeRequest for type changes: checked only against its own
        /// slot, and it cancels a pending controller change.
        /// </summary>
        private static void startControllerTypeChangeRequest( Player player ) {
            if( _controllerTypeChangeRequestPlayer == null ) {
                player.SetController( null );
                _controllerChangeRequestPlayer          = null;
                _controllerTypeChangeRequestPlayer      = player;
            }
        }
        
        private static void stopControllerTypeChangeRequest() {
            _controllerTypeChangeRequestPlayer          = null;
        }
        
        /// <summary>
        /// Served later in checkPlayerJoin when a free controller releases the join button.
        /// </summary>
        private static void startUserChangeRequest( Player player ) {
            if( _userChangeRequestPlayer == null ) {
                _userChangeRequestPlayer                = player;
            }
        }
        
        private static void stopUserChangeRequest() {
            _userChangeRequestPlayer                    = null;
        }
        
        /// <summary>
        /// Requires a controller and a platform reporting MULTI user support; any earlier pending
        /// change is dropped first. XboxOne opens the sign-in prompt and waits up to the timeout
        /// for handleUserRequestedSignIn; PS4 re-pairs with whatever user the controller now has;
        /// the editor moves the controller to the next fake user id and re-pairs. Example: an
        /// editor controller on user 1111 moves to 1112, named Fake-Test-User-1112.
        /// </summary>
        private static void startUserChange( Player player ) {
            if( player.controller != null ) {
                if( Platforms.host.features.userSupport == Platforms.PlatformFeatures.UserSupport.MULTI ) {
                    stopUserChange();
                    
                    if( Platforms.host == Platforms.XboxOne ) {
                        _userChangePlayer                   = player;
                        // Started before the prompt opens, so checkUserChangeTimeout limits how
                        // long the player waits.
                        _userChangeTimer                    = USER_CHANGE_TIMEOUT;
                        _userHelper.RequestSignIn( player.controller );
                    }
                    else if( Platforms.host == Platforms.PS4 ) {
                        player.__CheckControllerPairingChange();
                    }
                    else if( Platforms.host == Platforms.Editor ) {
                        player.controller.__SetFakeUserId( player.controller.userId + 1 );
                        player.__CheckControllerPairingChange();
                    }
                    else {
                        Debug.LogWarning( "[zaldeLix] Don't know how to change users for platform " + Platforms.host.name );
                    }
                }
                else {
                    Debug.LogWarning( "[zaldeLix] Can't change users for platform " + Platforms.host.name + " because target " + Platforms.target.name + " does not support MULTI user!" );
                }
            }
        }
        
        private static void stopUserChange() {
            _userChangePlayer                           = null;
            _userChangeTimer                            = 0f;
        }
        #endregion
        #region HANDLE USERS
        /// <summary>
        /// If the controller's user changed, re-pairing raises the user events. If not, and the
        /// player is not initialized, onUserChange is raised anyway so the game can run Initialize
        /// again. The change is finished in either case.
        /// </summary>
        private static void handleUserChangeComplete() {
            if( _userChangePlayer != null ) {
                
                if( !_userChangePlayer.__CheckControllerPairingChange() && !_userChangePlayer.isInitialized ) {
                    _userChangePlayer.__CheckUserChange( _userChangePlayer.GetUser() );
                }
                stopUserChange();
            }
            else {
                Debug.LogWarning( "[zaldeLix] Got unexpected user change!" );
            }
        }
        
        /// <summary>
        /// An uninitialized player still gets onUserChange, so the game can continue with the same
        /// user.
        /// </summary>
        private static void handleUserChangeCancelled() {
            if( _userChangePlayer != null ) {
                Debug.Log( "[zaldeLix] User change was cancelled" );
                if( !_userChangePlayer.isInitialized ) {
                    _userChangePlayer.__CheckUserChange( _userChangePlayer.GetUser() );
                }
                stopUserChange();
            }
        }
        
        /// <summary>
        /// Only clears the pending change; the player keeps its user and raises no event.
        /// </summary>
        private static void handleUserChangeError() {
            if( _userChangePlayer != null ) {
                Debug.LogWarning( "[zaldeLix] User change error" );
                stopUserChange();
            }
        }
        #endregion
        #region METHODS STATIC RETURN
        /// <summary>
        /// Null when no user helper exists, as on hosts other than XboxOne, PS4 and WiiU, or when
        /// the helper reports no primary user.
        /// </summary>
        public static User GetPrimaryUser() {
            ulong primaryUserId;
            if( _userHelper != null && _userHelper.GetPrimaryUserId( out primaryUserId ) ) return getUser( primaryUserId );
            return null;
        }
        #endregion
        #region JOIN BUTTON
        /// <summary>
        /// Takes effect from the next frame's join scan.
        /// </summary>
        public static void SetJoinButton( Controllers.Controller.Button button ) {
            _joinButton                                 = button;
        }
        #endregion
        #region METHODS INTERNAL
        /// <summary>
        /// Lets other code see which player is waiting on a sign-in prompt.
        /// </summary>
        internal static Player __CheckPendingUserChange() {
            return _userChangePlayer;
        }
        
        /// <summary>
        /// Same effect as a timeout: the prompt's later answer is then reported as unexpected.
        /// </summary>
        internal static void __CancelPendingUserChange() {
            stopUserChange();
        }
        
        /// <summary>
        /// Polls every known user's signed-in flag through the user helper, without raising events.
        /// </summary>
        internal static void __CheckUsers() {
            foreach( User user in _users.Values ) {
                user.__CheckSignedIn();
            }
        }
        #endregion
    }
}
