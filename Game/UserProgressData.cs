/*
 * Holds the player's progress and settings in static fields and stores them as a single
 * BinaryFormatter Hashtable blob named "progress". LoadProgress resets every field to its default,
 * then, for a non-guest player, asks for the blob; onProgressLoaded restores each value under its
 * own try/catch, falling back to the default, and then invokes the stored callback. SaveProgress
 * builds the same Hashtable shape and passes it to SaveData on a non-null, non-guest player. The
 * getters and setters only touch the static fields, so changes persist only once SaveProgress
 * runs.
 */
using System;
using zaldeLix;
using static zaldeLix.Players;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[System.Serializable]
public class UserProgressData : MonoBehaviour
{
	/// <summary>
	/// Maps a level name to its value; LoadProgress and onProgressLoaded replace the whole table
	/// rather than merging.
	/// </summary>
	static Hashtable _levelData = new Hashtable();
	static Hashtable _levelTimes = new Hashtable();
	static List<string> _secretsUnlocked = new List<string>();
	/// <summary>
	/// These starting values match what LoadProgress resets to and what the load fallbacks use, so
	/// all three places must change together.
	/// </summary>
	static int _gunColor;
	static int _mousePotential = 1;
	static float _mouseSensitivity = 40;
	static bool _timerDisplay;
	static bool _readyPause = true;
	
	bool _isLoading;
	bool _isSaving;
	/// <summary>
	/// Set by LoadProgress and called from onProgressLoaded; a second LoadProgress before the first
	/// finishes replaces it.
	/// </summary>
	static Action<User.USERDATA_RESULT_CODE> _onProgressLoaded;
	
	/// <summary>
	/// Limits deserialization to mscorlib types in the list, which covers what SaveProgress writes:
	/// Hashtable, string arrays, int, uint, float and bool. Any other type throws
	/// SerializationException out of Deserialize.
	/// </summary>
	sealed class ProgressDataBinder : SerializationBinder
	{
		static readonly string[] allowedTypes = new string[]
		{
			"System.Collections.Hashtable",
			"System.String[]",
			"System.Object[]",
			"System.String",
			"System.Int32",
			"System.UInt32",
			"System.Single",
			"System.Boolean"
		};
		
		public override Type BindToType(string assemblyName, string typeName)
		{
			if (assemblyName != null && assemblyName.StartsWith("mscorlib") && Array.IndexOf(allowedTypes, typeName) >= 0)
			{
				return Type.GetType(typeName);
			}
			throw new SerializationException("Unexpected type in progress data: " + typeName);
		}
	}
	
	public static void SetLevelDataForLevel(string levelName, int data)
	{
		if (UserProgressData._levelData == null)
		{
			UserProgressData._levelData = new Hashtable();
		}
		if (UserProgressData._levelData.ContainsKey(levelName))
		{
			UserProgressData._levelData[levelName] = data;
		}
		else
		{
			UserProgressData._levelData.Add(levelName, data);
		}
	}
	
	/// <summary>
	/// Returns the stored boxed value, or a boxed int 0 when the table or level is missing, so
	/// callers have to convert the result.
	/// </summary>
	public static object GetLevelDataForLevel(string levelName)
	{
		if (UserProgressData._levelData != null && UserProgressData._levelData.ContainsKey(levelName))
		{
			return UserProgressData._levelData[levelName];
		}
		return 0;
	}
	
	public static void SetLevelTimeForLevel(string levelName, uint data)
	{
		if (UserProgressData._levelTimes == null)
		{
			UserProgressData._levelTimes = new Hashtable();
		}
		if (UserProgressData._levelTimes.ContainsKey(levelName))
		{
			UserProgressData._levelTimes[levelName] = data;
		}
		else
		{
			UserProgressData._levelTimes.Add(levelName, data);
		}
	}
	
	/// <summary>
	/// Returns 999999 for a level with no recorded time.
	/// </summary>
	public static uint GetLevelTimeForLevel(string levelName)
	{
		if (UserProgressData._levelTimes != null && UserProgressData._levelTimes.ContainsKey(levelName))
		{
			return System.Convert.ToUInt32(UserProgressData._levelTimes[levelName]);
		}
		return 999999;
	}
	
	/// <summary>
	/// Returns true only the first time a secret is added; a duplicate leaves the list unchanged
	/// and returns false.
	/// </summary>
	public static bool SetSecretUnlocked(string s)
	{
		if (UserProgressData._secretsUnlocked == null)
		{
			UserProgressData._secretsUnlocked = new List<string>();
		}
		if (!UserProgressData._secretsUnlocked.Contains(s))
		{
			UserProgressData._secretsUnlocked.Add(s);
			return true;
		}
		return false;
	}
	
	public static bool GetSecretUnlocked(string s)
	{
		return UserProgressData._secretsUnlocked != null && UserProgressData._secretsUnlocked.Contains(s);
	}
	
	public static void SetGunColor(int gunColor)
	{
		UserProgressData._gunColor = gunColor;
	}
	
	public static int GetGunColor()
	{
		return UserProgressData._gunColor;
	}
	
	public static void SetMousePotential(int mousePotential)
	{
		UserProgressData._mousePotential = mousePotential;
	}
	
	public static int GetMousePotential()
	{
		return UserProgressData._mousePotential;
	}
	
	public static void SetMouseSensitivity(float sensitivity)
	{
		UserProgressData._mouseSensitivity = sensitivity;
	}
	
	public static float GetMouseSensitivity()
	{
		return UserProgressData._mouseSensitivity;
	}
	
	public static void SetTimerDisplay(bool display)
	{
		UserProgressData._timerDisplay = display;
	}
	
	public static bool GetTimerDisplay()
	{
		return UserProgressData._timerDisplay;
	}
	
	public static void SetReadyPause(bool readyPause)
	{
		UserProgressData._readyPause = readyPause;
	}
	
	public static bool GetReadyPause()
	{
		return UserProgressData._readyPause;
	}
	
	public static void SaveProgress()
	{
		if (GameManagerScript.player != null && !GameManagerScript.player.isGuest)
		{
			Hashtable progressData = new Hashtable();
			// Empty level, time and secret collections are left out of the blob; scalar settings
			// are always written.
			if (UserProgressData._levelData != null && UserProgressData._levelData.Count > 0)
			{
				progressData.Add("levelData", UserProgressData._levelData);
			}
			if (UserProgressData._levelTimes != null && UserProgressData._levelTimes.Count > 0)
			{
				progressData.Add("levelTimes", UserProgressData._levelTimes);
			}
			if (UserProgressData._secretsUnlocked != null && UserProgressData._secretsUnlocked.Count > 0)
			{
				// Stored as a string array, which the binder accepts and onProgressLoaded turns
				// back into a list.
				progressData.Add("secretsUnlocked", UserProgressData._secretsUnlocked.ToArray());
			}
			progressData.Add("gunColor", UserProgressData._gunColor);
			progressData.Add("mousePotential", UserProgressData._mousePotential);
			progressData.Add("mouseSensitivity", UserProgressData._mouseSensitivity);
			progressData.Add("readyPause", UserProgressData._readyPause);
			progressData.Add("timerDisplay", UserProgressData._timerDisplay);
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, progressData);
			byte[] data = stream.ToArray();
			// The result is cast to int and passed to onProgressSaved, which does nothing with it.
			GameManagerScript.player.SaveData("progress", data, result => onProgressSaved((int)result));
		}
	}
	
	static void  onProgressSaved(int result)
	{
	}
	
	/// <summary>
	/// Defaults are applied before any load, so a guest or a failed load ends up with fresh values.
	/// Guests get BLOB_NOT_FOUND immediately, without touching storage.
	/// </summary>
	public static void  LoadProgress(Player player, Action< User.USERDATA_RESULT_CODE > onLoaded)
	{
		Debug.Log("load data...");
		UserProgressData._onProgressLoaded = onLoaded;
		UserProgressData._levelData = new Hashtable();
		UserProgressData._levelTimes = new Hashtable();
		UserProgressData._secretsUnlocked = new List<string>();
		UserProgressData._gunColor = 0;
		UserProgressData._mousePotential = 1;
		UserProgressData._mouseSensitivity = 40;
		UserProgressData._timerDisplay = false;
		UserProgressData._readyPause = true;
		if (!player.isGuest)
		{
			player.LoadData("progress", onProgressLoaded);
		}
		else
		{
			onLoaded(User.USERDATA_RESULT_CODE.BLOB_NOT_FOUND);
		}
	}
	static void  onProgressLoaded(byte[] data, User.USERDATA_RESULT_CODE resultCode)
	{
		// Only SUCCESS with a non-empty blob replaces the defaults; any other code goes straight
		// to the callback.
		if (resultCode == User.USERDATA_RESULT_CODE.SUCCESS && data != null && data.Length > 0)
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new ProgressDataBinder();
			MemoryStream stream = new MemoryStream();
			stream.Write(data, 0, data.Length);
			// Rewinds after writing so Deserialize reads from the start of the blob.
			stream.Seek(0, SeekOrigin.Begin);
			// A root that isn't a Hashtable yields null here; every lookup below then throws and
			// is caught, leaving the defaults.
			Hashtable progressData = (formatter.Deserialize(stream)) as Hashtable;
			UserProgressData._levelData = new Hashtable();
			UserProgressData._levelTimes = new Hashtable();
			UserProgressData._secretsUnlocked = new List<string>();

			try {
				// A missing key gives null, which casts without throwing, so the table stays null;
				// the setters recreate it and the getters treat null as empty.
				UserProgressData._levelData = (Hashtable)progressData["levelData"];
			} catch (System.Exception) {
				UserProgressData._levelData = new Hashtable();
			}

			try {
				UserProgressData._levelTimes = (Hashtable)progressData["levelTimes"];
			} catch (System.Exception) {
				UserProgressData._levelTimes = new Hashtable();
			}

			try {
				// A missing key gives null and the List constructor throws on null, so the catch
				// yields an empty list.
				UserProgressData._secretsUnlocked = new List<string>(progressData["secretsUnlocked"] as string[]);
			} catch (System.Exception) {
				UserProgressData._secretsUnlocked = new List<string>();
			}

			// Convert of a missing (null) value returns 0 or false without throwing, so these
			// catches only handle values that can't be converted.
			try {
				UserProgressData._gunColor = System.Convert.ToInt32((progressData["gunColor"]));
			} catch (System.Exception) {
				UserProgressData._gunColor = 0;
			}

			try {
				UserProgressData._mousePotential = System.Convert.ToInt32((progressData["mousePotential"]));
			} catch (System.Exception) {
				UserProgressData._mousePotential = 1;
			}

			try {
				UserProgressData._mouseSensitivity = System.Convert.ToSingle((progressData["mouseSensitivity"]));
			} catch (System.Exception) {
				UserProgressData._mouseSensitivity = 40;
			}

			try {
				UserProgressData._timerDisplay = System.Convert.ToBoolean((progressData["timerDisplay"]));
			} catch (System.Exception) {
				UserProgressData._timerDisplay = false;
			}

			try {
				UserProgressData._readyPause = System.Convert.ToBoolean((progressData["readyPause"]));
			} catch (System.Exception) {
				UserProgressData._readyPause = true;
			}

		}
		// Runs with the original result code whether or not data was restored.
		UserProgressData._onProgressLoaded(resultCode);
	}
	
}
