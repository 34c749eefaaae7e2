/*
 * Enumerates failure causes; TripWireThing passes codTransAcid when restarting a failed level.
 */
using System;


[Serializable]
public enum CauseOfDeath
{
	codKey,
	codFall,
	codBullet,
	codFF,
	codAcid,
	codTransAcid,
	codTimeout,
	codBomb,
	codSpikes
}
