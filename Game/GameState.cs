/*
 * Enumerates level phases; TripWireThing ignores triggers outside gsPlaying.
 */
using System;

[Serializable]
public enum GameState
{
	gsReady,
	gsLooking,
	gsPlaying,
	gsFinished
}
