/*
 * Runs one level scene: Awake finds the scene's key objects and stores them in static fields,
 * builds pools of bullets and pop-up texts, and sets up sky, weather and camera per world. Static
 * methods then serve the rest of the game during play: spawning pooled bullets, counting shots and
 * defeats, and judging the result when the exit is reached. Play moves through gsReady, gsPlaying
 * and gsFinished; resetLevel returns to gsReady and startPlaying enters gsPlaying. A spy-camera
 * tour swaps the main camera for a fly camera, and Update moves that camera between stored
 * viewpoints.
 */
using System;
using System.Collections.Generic;
using zaldeLix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// All state is static and is overwritten by each Awake, so it assumes only one instance is live,
/// in the loaded scene.
/// </summary>
[Serializable]
public class LevelManagerScript : MonoBehaviour
{
	[NonSerialized]
	public static GameObject player;

	[NonSerialized]
	public static Gun gun;

	[NonSerialized]
	public static GameObject end;

	/// <summary>
	/// Index of the pool slot used by the most recent spawnBullet; each spawn advances it before
	/// using it.
	/// </summary>
	[NonSerialized]
	private static int onBullet;

	[NonSerialized]
	public static Bullet[] bullets;

	/// <summary>
	/// Seconds since the fly camera began moving to the current spy camera; Update divides it by
	/// ctTimerLimit to get the blend factor.
	/// </summary>
	[NonSerialized]
	private static float ctTimer;

	[NonSerialized]
	private static float ctTimerLimit;

	/// <summary>
	/// Pose the fly camera starts from on its current move: the previous spy camera, or the main
	/// camera on the first step.
	/// </summary>
	[NonSerialized]
	private static Transform ctLastTransform;

	/// <summary>
	/// Next slot in the defeated-text ring; parry texts use onParryText the same way.
	/// </summary>
	[NonSerialized]
	private static int onDefeatedText;

	[NonSerialized]
	private static int onParryText;

	[NonSerialized]
	public static BouncingTextScript[] defeatedTexts;

	[NonSerialized]
	public static BouncingTextScript[] parryTexts;

	[NonSerialized]
	public static ParticleEmitter bulletDebrisEmmiter;

	[NonSerialized]
	public static ParticleEmitter bombExplosionEmmiter;

	/// <summary>
	/// Inspector list of objects switched off in Awake when the build targets Steam.
	/// </summary>
	public GameObject[] notOnConsoleObjects;

	/// <summary>
	/// Target time for the qualification bit in exitReached, copied to qualificationTimeStatic in
	/// Awake so the static methods can read it.
	/// </summary>
	public float qualificationTime;

	[NonSerialized]
	private static Camera maincamera;

	[NonSerialized]
	private static Camera flycamera;

	/// <summary>
	/// Cleared at the start of each Update and set by restartAfterFailure, so other scripts can
	/// tell a death happened this frame.
	/// </summary>
	[NonSerialized]
	public static bool killedThisFrame;

	/// <summary>
	/// Targets for autoAimSnap: tagged aimables found in Awake, plus every pooled bullet.
	/// </summary>
	[NonSerialized]
	private static List<AimableScript> autoAimables;

	[NonSerialized]
	private static GameObject[] enemies;

	[NonSerialized]
	private static GameObject[] resettables;

	[NonSerialized]
	private static GameObject[] bluefloors;

	[NonSerialized]
	private static GameObject[] acids;

	[NonSerialized]
	public static AcidationIndicatorScript AcidationIndicator;

	[NonSerialized]
	public static AcidationIndicatorScript TransAcidationIndicator;

	[NonSerialized]
	public static SpikiesScript SpikiesIndicator;

	[NonSerialized]
	public static GameObject parrySoundObject;

	[NonSerialized]
	public static GameObject bulletHitObject;

	[NonSerialized]
	public static GameObject hitMarker;

	[NonSerialized]
	public static WhitenessScript whiteness;

	[NonSerialized]
	public static FFScript ffIndicator;

	[NonSerialized]
	public static FFScript secretStar;

	[NonSerialized]
	public static float currentTime;

	[NonSerialized]
	public static int bulletsWasted;

	[NonSerialized]
	public static int bulletsPurchased;

	/// <summary>
	/// Number of objects tagged "enemy" when Awake ran; exitReached counts the level as won only
	/// when enemiesDefeated equals it.
	/// </summary>
	[NonSerialized]
	public static int numEnemies;

	[NonSerialized]
	public static int enemiesDefeated;

	[NonSerialized]
	public static bool didCompleteNormal;

	[NonSerialized]
	public static bool didCompleteHard;

	[NonSerialized]
	public static bool didCompleteSpecial;

	[NonSerialized]
	private static GameObject spyCameraManager;

	[NonSerialized]
	private static Transform[] spyCameras;

	[NonSerialized]
	private static FrontendScript frontend;

	/// <summary>
	/// Pillar colour as loaded, kept so the pulse in Update always blends from the original colour
	/// rather than from the last frame's.
	/// </summary>
	[NonSerialized]
	private static Color endcolor;

	[NonSerialized]
	public static bool success;

	[NonSerialized]
	private static GameObject planet;

	[NonSerialized]
	private static GameObject solarSystem;

	/// <summary>
	/// Offsets from the camera that Update applies each frame, so planet and solar system keep the
	/// same place in view however the player moves.
	/// </summary>
	[NonSerialized]
	private static Vector3 solarSystemDisplacement;

	[NonSerialized]
	private static Vector3 planetDisplacement;

	private GameObject SnowParticleSystem;

	private GameObject RainParticleSystem;

	private GameObject SuspParticleSystem;

	[NonSerialized]
	private static Transform loading;

	[NonSerialized]
	public static CauseOfDeath causeOfDeath = CauseOfDeath.codKey;

	[NonSerialized]
	public static GameState gameState = GameState.gsReady;

	[NonSerialized]
	private static int MaxBullets = 50;

	[NonSerialized]
	private static int MaxTextItems = 4;

	[NonSerialized]
	public static float qualificationTimeStatic = 99f;

	/// <summary>
	/// -1 means the main camera is in use; 0 and above index spyCameras during a tour.
	/// </summary>
	[NonSerialized]
	public static int onCamera = -1;

	[NonSerialized]
	private static Vector3 planetEulers = new Vector3(1.404655f, 257.3869f, 34.4953f);

	[NonSerialized]
	private static Vector3 planetPosition = new Vector3(236.3496f, 200f, 697.687f);

	[NonSerialized]
	private static Vector3 planetScale = new Vector3(218.1548f, 218.1548f, 218.1548f);

	[NonSerialized]
	private static Vector3 sunPosition = new Vector3(886.6096f, 561.7089f, 536.1961f);

	[NonSerialized]
	private static Vector3 sunScale = new Vector3(200f, 200f, 200f);

	public LevelManagerScript()
	{
		// Default only; a value set in the Inspector replaces it when Unity deserializes the
		// component.
		qualificationTime = 99;
	}

	/// <summary>
	/// Returns the height of the ResetLimit object. If the scene has none, one is made at y = -100,
	/// so later Find calls for it, including the one in Awake, succeed.
	/// </summary>
	public static float GetFallHeight()
	{
		GameObject resetLimit = GameObject.Find("ResetLimit");
		if (resetLimit != null)
		{
			return resetLimit.transform.position.y;
		}
		GameObject newResetLimit = new GameObject("ResetLimit");
		Vector3 position = newResetLimit.transform.position;
		position.y = -100f;
		newResetLimit.transform.position = position;
		return -100f;
	}

	/// <summary>
	/// Ceiling is 30 units above the End object, e.g. End at y = 12 gives 42; without an End it is
	/// 200.
	/// </summary>
	public static float GetCeiling()
	{
		GameObject endObject = GameObject.Find("End");
		if (endObject != null)
		{
			return endObject.transform.position.y + 30f;
		}
		return 200f;
	}

	public virtual void Start()
	{
		// Starts a player session only when one exists and is not already in active play.
		if (GameManagerScript.player != null && GameManagerScript.player.isInActiveGameplay == false)
		{
			GameManagerScript.player.StartSession();
		}
	}

	/// <summary>
	/// Advances the spy-camera tour one step and returns true while a spy camera is showing. Steps
	/// run -1, 0, 1 … Length-1, and the next press wraps back to -1 and the main camera. Only
	/// allowed in gsReady. With no spy cameras, one press enables the fly camera and switches it
	/// off again at once, returning false.
	/// </summary>
	public static bool lookButtonPressed()
	{
		if (LevelManagerScript.gameState != GameState.gsReady)
		{
			return false;
		}
		GameManagerScript.playMenuItemSound();
		// The start pose is taken before onCamera is advanced, so each move begins from the view
		// on screen.
		if (LevelManagerScript.onCamera > -1)
		{
			ctLastTransform = spyCameras[LevelManagerScript.onCamera];
		}
		else
		{
			ctLastTransform = maincamera.transform;
		}
		LevelManagerScript.onCamera++;
		// Leaving -1 for 0 is the moment the fly camera takes over from the main camera.
		if (LevelManagerScript.onCamera == 0)
		{
			lookEnable(true);
		}
		if (LevelManagerScript.onCamera < spyCameras.Length)
		{
			// A one-second move: Update's blend factor reaches 1 when ctTimer reaches 1.
			LevelManagerScript.ctTimerLimit = 1f;
			LevelManagerScript.ctTimer = 0f;
			// A spy camera with x scale above 1 gets a timer of 100, so the factor is clamped to 1
			// at once and the camera jumps there with no move.
			if (spyCameras[LevelManagerScript.onCamera].localScale.x > 1f)
			{
				LevelManagerScript.ctTimer = 100f;
			}
		}
		else
		{
			LevelManagerScript.onCamera = -1;
			lookEnable(false);
		}
		if (LevelManagerScript.onCamera >= 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Switches between main and fly camera; turning the fly camera off also resets onCamera to -1
	/// so isLooking reports false.
	/// </summary>
	public static void lookEnable(bool e)
	{
		if (!e)
		{
			onCamera = -1;
			maincamera.enabled = true;
			flycamera.enabled = false;
			flycamera.gameObject.SetActive(false);
		}
		else
		{
			maincamera.enabled = false;
			flycamera.enabled = true;
			flycamera.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Must run before any static method here is called, since they use the references it stores.
	/// It assumes objects named Player, Gun, End (with a pillar child), Frontend, hitmarker,
	/// whiteness, ff, SecretStar, loading, Main Camera, AcidationIndicator, TransAcidationIndicator
	/// and Spikies exist.
	/// </summary>
	public virtual void Awake()
	{
		player = GameObject.Find("Player");
		gun = GameObject.Find("Gun").GetComponent("Gun") as Gun;
		end = GameObject.Find("End");
		// end is replaced by the pillar child; the pulse, colour and visibility code all act on
		// the pillar.
		end = end.transform.Find("pillar").gameObject;
		endcolor = end.GetComponent<Renderer>().material.color;
		frontend = GameObject.Find("Frontend").GetComponent("FrontendScript") as FrontendScript;
		hitMarker = GameObject.Find("hitmarker");
		whiteness = GameObject.Find("whiteness").GetComponent("WhitenessScript") as WhitenessScript;
		ffIndicator = GameObject.Find("ff").GetComponent("FFScript") as FFScript;
		secretStar = GameObject.Find("SecretStar").GetComponent("FFScript") as FFScript;
		loading = GameObject.Find("loading").transform;
		loading.GetComponent<Renderer>().enabled = false;
		// Shows world and level as 1-based numbers, e.g. world index 0 and level index 2 give
		// "1-3".
		frontend.levelNumberText.text = (1 + GameManagerScript.getWorldIndexFromWorld(GameManagerScript.currentWorld)) + "-" + (1 + GameManagerScript.getLevelIndexInWorld(GameManagerScript.currentWorld, SceneManager.GetActiveScene().name));
		maincamera = GameObject.Find("Main Camera").GetComponent("Camera") as Camera;
		flycamera = UnityEngine.Object.Instantiate((Camera)Resources.Load("Fly Camera", typeof(Camera)));
		maincamera.backgroundColor = new Color(0.886f, 0.886f, 0.886f, 1f);
		flycamera.backgroundColor = new Color(0.886f, 0.886f, 0.886f, 1f);
		// Starts on the main camera, with the fly camera inactive.
		lookEnable(false);
		RenderSettings.fog = true;
		RenderSettings.ambientLight = new Color(0f, 0f, 0f, 1f);
		RenderSettings.fogColor = maincamera.backgroundColor;
		// Fog is on in all worlds, but with density 0 it has no effect outside the swamp.
		RenderSettings.fogDensity = GameManagerScript.currentWorld == "swamp" ? 0.08f : 0f;
		spyCameraManager = GameObject.Find("SpyCameraManager");
		// With no manager in the scene, ten inactive placeholders spycam0 to spycam9 are made for
		// fillSpyCameraManager to fill, and the tour has no cameras.
		if (spyCameraManager == null)
		{
			spyCameraManager = new GameObject("SpyCameraManager");
			for (int i = 0; i < 10; i++)
			{
				GameObject spycam = new GameObject("spycam" + i);
				spycam.transform.parent = spyCameraManager.transform;
				spycam.SetActive(false);
			}
			spyCameras = new Transform[0];
		}
		else
		{
			int length = 0;
			int j;
			// Counts consecutive spycam objects from spycam0 and stops at the first one Find
			// cannot return (GameObject.Find skips inactive objects), e.g. spycam0 to spycam2
			// found and spycam3 missing gives three cameras.
			for (j = 0; j < 10; j++)
			{
				if (GameObject.Find("spycam" + j) == null)
				{
					break;
				}
			}
			length = j;
			spyCameras = new Transform[length];
			for (int k = 0; k < length; k++)
			{
				spyCameras[k] = GameObject.Find("spycam" + k).transform;
			}
		}
		if (Platforms.target == Platforms.Steam)
		{
			foreach (GameObject consoleObject in notOnConsoleObjects)
			{
				consoleObject.SetActive(false);
			}
		}
		enemies = GameObject.FindGameObjectsWithTag("enemy");
		resettables = GameObject.FindGameObjectsWithTag("resettable");
		// Only logs a warning for resettables whose names contain "(Clone)"; they are still reset.
		foreach (GameObject resettable in resettables)
		{
			if (resettable.name.Contains("(Clone)"))
			{
				Debug.LogWarning("Unidentified object : " + resettable.name + "," + resettable.transform.position);
			}
		}
		acids = GameObject.FindGameObjectsWithTag("acid");
		bluefloors = GameObject.FindGameObjectsWithTag("bluefloor");
		autoAimables = new List<AimableScript>();
		GameObject[] aimables = GameObject.FindGameObjectsWithTag("aimable");
		// Tagged objects lacking an AimableScript are skipped.
		for (int l = 0; l < aimables.Length; l++)
		{
			if (aimables[l].GetComponent("AimableScript") != null)
			{
				autoAimables.Add(aimables[l].GetComponent("AimableScript") as AimableScript);
			}
		}
		numEnemies = enemies.Length;
		SuspParticleSystem = UnityEngine.Object.Instantiate((GameObject)Resources.Load("SuspendedParticleSystem", typeof(GameObject)));
		RainParticleSystem = UnityEngine.Object.Instantiate((GameObject)Resources.Load("RainParticleSystem", typeof(GameObject)));
		SnowParticleSystem = UnityEngine.Object.Instantiate((GameObject)Resources.Load("SnowParticleSystem", typeof(GameObject)));
		// Each weather system is active only in its own world; all three are created either way,
		// since Update moves them every frame.
		SuspParticleSystem.SetActive(GameManagerScript.currentWorld == "village");
		RainParticleSystem.SetActive(GameManagerScript.currentWorld == "forest");
		SnowParticleSystem.SetActive(GameManagerScript.currentWorld == "mountains");
		if (GameManagerScript.currentWorld == "forest")
		{
			maincamera.backgroundColor = new Color(0.83f, 0.83f, 0.86f, 1f);
			flycamera.backgroundColor = new Color(0.83f, 0.83f, 0.86f, 1f);
		}
		else if (GameManagerScript.currentWorld == "village")
		{
			maincamera.backgroundColor = new Color(0.7647059f, 0.91764706f, 0.96862745f, 1f);
			flycamera.backgroundColor = new Color(0.7647059f, 0.91764706f, 0.96862745f, 1f);
		}
		GameObject sun = UnityEngine.Object.Instantiate((GameObject)Resources.Load("sun", typeof(GameObject)));
		sun.transform.position = sunPosition;
		sun.transform.localScale = sunScale;
		planet = UnityEngine.Object.Instantiate((GameObject)Resources.Load("planet", typeof(GameObject)));
		planet.transform.localEulerAngles = planetEulers;
		// The planet looks bigger the further the world is along: 1x city, 1.5x village, 1.75x
		// forest and swamp, 2.5x mountains. Any other world keeps the prefab's scale.
		switch (GameManagerScript.currentWorld)
		{
		case "city":
			planet.transform.localScale = planetScale;
			break;
		case "village":
			planet.transform.localScale = planetScale * 1.5f;
			break;
		case "forest":
		case "swamp":
			planet.transform.localScale = planetScale * 1.75f;
			break;
		case "mountains":
			planet.transform.localScale = planetScale * 2.5f;
			break;
		}
		solarSystem = UnityEngine.Object.Instantiate((GameObject)Resources.Load("solarSystem", typeof(GameObject)));
		// Solar system is shifted against the planet's direction by 0, 75, 150 or 300 units
		// depending on world; y is then zeroed so the shift is horizontal only. For other worlds
		// the static offset keeps whatever value it last had.
		switch (GameManagerScript.currentWorld)
		{
		case "city":
			solarSystemDisplacement = -planetPosition.normalized * (0f * 75f);
			break;
		case "village":
			solarSystemDisplacement = -planetPosition.normalized * (1f * 75f);
			break;
		case "forest":
		case "swamp":
			solarSystemDisplacement = -planetPosition.normalized * (2f * 75f);
			break;
		case "mountains":
			solarSystemDisplacement = -planetPosition.normalized * (4f * 75f);
			break;
		}
		solarSystemDisplacement.y = 0f;
		planet.transform.position = planetPosition;
		planetDisplacement = planet.transform.position;
		// Must happen in Awake, since exitReached reads only the static copy.
		LevelManagerScript.qualificationTimeStatic = qualificationTime;
		AcidationIndicator = GameObject.Find("AcidationIndicator").GetComponent("AcidationIndicatorScript") as AcidationIndicatorScript;
		TransAcidationIndicator = GameObject.Find("TransAcidationIndicator").GetComponent("AcidationIndicatorScript") as AcidationIndicatorScript;
		SpikiesIndicator = GameObject.Find("Spikies").GetComponent("SpikiesScript") as SpikiesScript;
		// Reusable sound sources for parries and bullet hits; parryAt and bulletHitAt move them to
		// the event point before playing.
		parrySoundObject = new GameObject();
		parrySoundObject.AddComponent(typeof(AudioSource));
		parrySoundObject.GetComponent<AudioSource>().spatialBlend = 0.85f;
		parrySoundObject.GetComponent<AudioSource>().clip = (AudioClip)Resources.Load("parryBell", typeof(AudioClip));
		bulletHitObject = new GameObject();
		bulletHitObject.AddComponent(typeof(AudioSource));
		bulletHitObject.GetComponent<AudioSource>().spatialBlend = 0.95f;
		bulletHitObject.GetComponent<AudioSource>().clip = (AudioClip)Resources.Load("hitsound", typeof(AudioClip));
		// If the player starts below the fall height, the limit is moved 10 units under the
		// player, e.g. player at y = -120 puts it at -130, so they aren't reset on the first
		// frame.
		if (player.transform.position.y < LevelManagerScript.GetFallHeight())
		{
			Vector3 position = GameObject.Find("ResetLimit").transform.position;
			position.y = player.transform.position.y - 10f;
			GameObject.Find("ResetLimit").transform.position = position;
		}
		GameManagerScript.refreshLeaderboard();
		// Bullet pool of MaxBullets inactive instances under this object; spawnBullet reuses them
		// in a ring. Each is also added to autoAimables, and inactive ones are skipped there.
		bullets = new Bullet[MaxBullets];
		Bullet bullet = (Bullet)Resources.Load("Bullet", typeof(Bullet));
		for (int m = 0; m < MaxBullets; m++)
		{
			bullets[m] = UnityEngine.Object.Instantiate(bullet);
			bullets[m].transform.parent = gameObject.transform;
			autoAimables.Add(bullets[m].gameObject.GetComponent("AimableScript") as AimableScript);
			bullets[m].gameObject.SetActive(false);
		}
		// Two rings of MaxTextItems pop-up texts, used in turn by defeatAt and parryAt.
		BouncingTextScript defeatedPrefab = (BouncingTextScript)Resources.Load("defeatedText", typeof(BouncingTextScript));
		defeatedTexts = new BouncingTextScript[MaxTextItems];
		for (int n = 0; n < MaxTextItems; n++)
		{
			defeatedTexts[n] = UnityEngine.Object.Instantiate(defeatedPrefab);
			defeatedTexts[n].transform.parent = gameObject.transform;
			defeatedTexts[n].gameObject.SetActive(false);
		}
		BouncingTextScript parryPrefab = (BouncingTextScript)Resources.Load("parryText", typeof(BouncingTextScript));
		parryTexts = new BouncingTextScript[MaxTextItems];
		for (int p = 0; p < MaxTextItems; p++)
		{
			parryTexts[p] = UnityEngine.Object.Instantiate(parryPrefab);
			parryTexts[p].transform.parent = gameObject.transform;
			parryTexts[p].gameObject.SetActive(false);
		}
		bulletDebrisEmmiter = UnityEngine.Object.Instantiate((ParticleEmitter)Resources.Load("BulletDebris", typeof(ParticleEmitter)));
		bulletDebrisEmmiter.transform.parent = gameObject.transform;
		bombExplosionEmmiter = UnityEngine.Object.Instantiate((ParticleEmitter)Resources.Load("BombExplosionEmmiter", typeof(ParticleEmitter)));
		bombExplosionEmmiter.transform.parent = gameObject.transform;
	}

	/// <summary>
	/// Picks an aim target from autoAimables, or null if none fits. A target counts only if it is
	/// alive and active, its squared distance is under 1050 (about 32 units), and its angle from
	/// the gun's forward is under 60 / (1 + 0.002 * sqrDistance). Example: sqrDistance 500 allows
	/// up to 30 degrees.
	/// </summary>
	public static AimableScript autoAimSnap()
	{
		Vector3 forward = gun.transform.forward;
		Vector3 position = gun.transform.position;
		AimableScript result = null;
		float bestAngle = 99999f;
		float bestDistance = 99999f;
		foreach (AimableScript autoAimable in autoAimables)
		{
			if (!autoAimable.isalive || !autoAimable.gameObject.activeSelf)
			{
				continue;
			}
			float sqrMagnitude = (position - autoAimable.transform.position).sqrMagnitude;
			float angle = Vector3.Angle(forward, autoAimable.transform.position - position);
			// A target replaces the current best if it is either at a smaller angle or nearer, so
			// the result depends on the list order, not only on the best score.
			if (!(sqrMagnitude >= 1050f) && !(angle >= 60f / (1f + sqrMagnitude * 0.002f)) && (angle < bestAngle || !(sqrMagnitude >= bestDistance)))
			{
				bestAngle = angle;
				bestDistance = sqrMagnitude;
				result = autoAimable;
				// Stops searching at once on a near-straight-ahead (under 1 degree) or close
				// (under 10 units) target.
				if (bestAngle < 1f || bestDistance < 100f)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Stores the fly camera's current pose in the named spy-camera child and activates it; after
	/// the next Awake, the active child is found by the counting loop there.
	/// </summary>
	public virtual void fillSpyCameraManager(string text)
	{
		spyCameraManager.transform.Find(text).position = flycamera.transform.position;
		spyCameraManager.transform.Find(text).rotation = flycamera.transform.rotation;
		spyCameraManager.transform.Find(text).gameObject.SetActive(true);
	}

	public static bool isLooking()
	{
		return onCamera >= 0;
	}

	/// <summary>
	/// Runs each frame: toggles the options menu, clears killedThisFrame, keeps weather and sky at
	/// the camera, pulses the exit pillar and moves the fly camera.
	/// </summary>
	public virtual void Update()
	{
		if (MyStandaloneInputModule.GetMenuKeyDown())
		{
			if (GameManagerScript.OptionsMenu.gameObject.activeSelf)
			{
				MyStandaloneInputModule.optionsMenuEnabled = false;
				GameManagerScript.OptionsMenu.gameObject.SetActive(false);
			}
			else
			{
				MyStandaloneInputModule.optionsMenuEnabled = true;
				GameManagerScript.OptionsMenu.gameObject.SetActive(true);
				GameManagerScript.OptionsMenu.switchToMenu("options");
			}
		}
		LevelManagerScript.killedThisFrame = false;
		SuspParticleSystem.transform.position = Camera.main.transform.position;
		RainParticleSystem.transform.position = Camera.main.transform.position + Vector3.up * 25f;
		SnowParticleSystem.transform.position = Camera.main.transform.position + Vector3.up * 20f;
		planet.transform.position = Camera.main.transform.position + planetDisplacement;
		solarSystem.transform.position = Camera.main.transform.position + solarSystemDisplacement;
		// value runs 0..1, so the pillar scales from 1.15 to 1.35 on x and 1.15 to 1.4 on z, and
		// moves up to 35% toward white.
		float value = Mathf.Abs(Mathf.Sin(Time.time));
		end.transform.localScale = new Vector3(1.15f + 0.2f * value, 1f, 1.15f + 0.25f * value);
		end.GetComponent<Renderer>().material.color = Color.Lerp(endcolor, new Color(1f, 1f, 1f, 1f), value * 0.35f);
		// Vector3.Lerp and Quaternion.Slerp clamp the factor to 1, so once ctTimer passes
		// ctTimerLimit the fly camera stays exactly on the spy camera.
		if (LevelManagerScript.onCamera > -1)
		{
			LevelManagerScript.ctTimer += Time.deltaTime;
			flycamera.transform.position = Vector3.Lerp(ctLastTransform.position, spyCameras[LevelManagerScript.onCamera].position, LevelManagerScript.ctTimer / LevelManagerScript.ctTimerLimit);
			flycamera.transform.rotation = Quaternion.Slerp(ctLastTransform.rotation, spyCameras[LevelManagerScript.onCamera].rotation, LevelManagerScript.ctTimer / LevelManagerScript.ctTimerLimit);
		}
	}

	/// <summary>
	/// Makes the level count as fully cleared with no wasted bullets, so exitReached records a win
	/// with the no-waste bit.
	/// </summary>
	public static void exitReachedCheat()
	{
		LevelManagerScript.enemiesDefeated = LevelManagerScript.numEnemies;
		LevelManagerScript.bulletsWasted = 0;
		exitReached();
	}

	public static void exitReached()
	{
		exitReached(false);
	}

	/// <summary>
	/// Ends a level once; any state other than gsPlaying is ignored. A win needs every counted
	/// enemy defeated; silent skips the fail sound and the finish screen but still saves and checks
	/// achievements.
	/// </summary>
	public static void exitReached(bool silent)
	{
		if (LevelManagerScript.gameState == GameState.gsPlaying)
		{
			foreach (Bullet bullet in bullets)
			{
				bullet.gameObject.SetActive(false);
			}
			LevelManagerScript.gameState = GameState.gsFinished;
			end.GetComponent<Renderer>().enabled = false;
			// finishTime stays -1 and levelData 0 on a failed run; the finish screen receives
			// those values.
			int finishTime = -1;
			int timeForCurrentLevel = GameManagerScript.getTimeForCurrentLevel();
			int levelData = 0;
			int dataForCurrentLevel = GameManagerScript.getDataForCurrentLevel();
			frontend.refreshLevelScorecard(SceneManager.GetActiveScene().name);
			if (LevelManagerScript.enemiesDefeated == LevelManagerScript.numEnemies)
			{
				LevelManagerScript.success = true;
				GameManagerScript.incrementTotalWins();
				GameManagerScript.playHarpSound();
				finishTime = GameManagerScript.convertToNativeTime(Time.timeSinceLevelLoad - LevelManagerScript.currentTime);
				// The stored best time is replaced only by a strictly faster time.
				if (finishTime < timeForCurrentLevel)
				{
					GameManagerScript.updateTimeForCurrentLevel(finishTime);
				}
				// levelData bits: 1 = completed, 2 = under qualification time, 4 = no bullets
				// wasted. Time is compared against qualificationTimeStatic * 100, e.g. 99 gives
				// 9900.
				levelData |= 1;
				if (finishTime < LevelManagerScript.qualificationTimeStatic * 100f)
				{
					levelData |= 2;
				}
				if (LevelManagerScript.bulletsWasted == 0)
				{
					levelData |= 4;
				}
				GameManagerScript.sendTimeToLB(finishTime, LevelManagerScript.bulletsWasted == 0);
				GameManagerScript.refreshLeaderboard();
				// Bits only accumulate: stored 3 with new 5 saves 7, while stored 7 with new 3
				// saves nothing.
				if ((levelData | dataForCurrentLevel) != dataForCurrentLevel)
				{
					GameManagerScript.updateDataForCurrentLevel(levelData | dataForCurrentLevel);
				}
			}
			else if (!silent)
			{
				GameManagerScript.playSadWhistleSound();
			}
			if (!silent)
			{
				frontend.showFinishFrontend(SceneManager.GetActiveScene().name, levelData, finishTime);
			}
			GameManagerScript.CheckAndSaveUpdates();
			GameManagerScript.checkAndAwardAchievements();
		}
	}

	/// <summary>
	/// Points the debris emitter along the surface normal at the hit point before emitting.
	/// </summary>
	public static void emitParticle(Vector3 pos, Vector3 norm)
	{
		bulletDebrisEmmiter.transform.rotation = Quaternion.LookRotation(norm, Vector3.up);
		bulletDebrisEmmiter.transform.position = pos;
		bulletDebrisEmmiter.Emit();
	}

	public static void bombExplosionAt(Vector3 pos)
	{
		bombExplosionEmmiter.transform.position = pos;
		bombExplosionEmmiter.Emit();
	}

	/// <summary>
	/// Reads the Bullet component's refundable flag; the object is expected to have one.
	/// </summary>
	public static bool isPlayersBullet(GameObject go)
	{
		Bullet bullet = go.GetComponent("Bullet") as Bullet;
		return bullet.refundable;
	}

	/// <summary>
	/// Clears refundable before refunding, so each bullet can be refunded at most once; returns
	/// whether a refund happened.
	/// </summary>
	public static bool attemptRefund(GameObject go)
	{
		Bullet bullet = go.GetComponent("Bullet") as Bullet;
		bool refunded;
		if (bullet.refundable)
		{
			bullet.refundable = false;
			refundBullet();
			refunded = true;
		}
		else
		{
			refunded = false;
		}
		return refunded;
	}

	/// <summary>
	/// Undoes one waste counted by buyBullet; purchases stay counted, so accuracy rises.
	/// </summary>
	public static void refundBullet()
	{
		GameManagerScript.incrementTotalShotsLanded();
		LevelManagerScript.bulletsWasted -= 1;
		gun.purge();
	}

	/// <summary>
	/// Every shot counts as wasted until refundBullet takes it back.
	/// </summary>
	public static void buyBullet()
	{
		GameManagerScript.incrementTotalShotsFired();
		LevelManagerScript.bulletsPurchased += 1;
		LevelManagerScript.bulletsWasted++;
	}

	/// <summary>
	/// Uses the next parry text in the ring and wraps after MaxTextItems, e.g. slots 0,1,2,3,0. The
	/// bell plays only when game audio isn't muted.
	/// </summary>
	public static void parryAt(Vector3 pos)
	{
		parryTexts[LevelManagerScript.onParryText].gameObject.SetActive(true);
		parryTexts[LevelManagerScript.onParryText].replace(pos);
		LevelManagerScript.onParryText += 1;
		parrySoundObject.transform.position = pos;
		if (!GameManagerScript.classAudio.mute)
		{
			parrySoundObject.GetComponent<AudioSource>().Play();
		}
		if (LevelManagerScript.onParryText >= MaxTextItems)
		{
			LevelManagerScript.onParryText = 0;
		}
	}

	/// <summary>
	/// Counts the defeat that exitReached compares with numEnemies, then shows a defeated text from
	/// its own ring.
	/// </summary>
	public static void defeatAt(Vector3 pos)
	{
		gun.killIndication();
		LevelManagerScript.enemiesDefeated += 1;
		defeatedTexts[LevelManagerScript.onDefeatedText].gameObject.SetActive(true);
		defeatedTexts[LevelManagerScript.onDefeatedText].replace(pos);
		LevelManagerScript.onDefeatedText += 1;
		if (LevelManagerScript.onDefeatedText >= MaxTextItems)
		{
			LevelManagerScript.onDefeatedText = 0;
		}
	}

	/// <summary>
	/// Takes the next slot in the ring, wrapping at MaxBullets. After a reset onBullet is 0, so the
	/// first bullet spawned uses slot 1. The 51st spawn reuses a slot whether or not that bullet is
	/// still active.
	/// </summary>
	public static Bullet spawnBullet(Vector3 pos, Quaternion rot)
	{
		LevelManagerScript.onBullet += 1;
		if (LevelManagerScript.onBullet >= MaxBullets)
		{
			LevelManagerScript.onBullet = 0;
		}
		bullets[LevelManagerScript.onBullet].transform.position = pos;
		bullets[LevelManagerScript.onBullet].transform.rotation = rot;
		bullets[LevelManagerScript.onBullet].transform.localScale = new Vector3(0.08f, 0.08f, 0.1f);
		// Pooled bullets keep their old values, so per-shot fields are cleared here; callers set
		// homing, owner or refundable on the returned bullet as needed.
		bullets[LevelManagerScript.onBullet].homing = false;
		bullets[LevelManagerScript.onBullet].owner = null;
		bullets[LevelManagerScript.onBullet].refundable = false;
		bullets[LevelManagerScript.onBullet].gameObject.SetActive(true);
		return bullets[LevelManagerScript.onBullet];
	}

	public static void bulletHitAt(Vector3 pos)
	{
		// Stop first, so a new hit restarts the sound from its start at the new point.
		bulletHitObject.GetComponent<AudioSource>().Stop();
		bulletHitObject.transform.position = pos;
		if (!GameManagerScript.classAudio.mute)
		{
			bulletHitObject.GetComponent<AudioSource>().Play();
		}
	}

	/// <summary>
	/// One minus wasted over purchased: 10 bought with 2 wasted gives 0.8. Returns 0 when nothing
	/// was bought.
	/// </summary>
	public static float getAccuracy()
	{
		if (LevelManagerScript.bulletsPurchased > 0)
		{
			return 1f - (float)LevelManagerScript.bulletsWasted / LevelManagerScript.bulletsPurchased;
		}
		return 0f;
	}

	/// <summary>
	/// Puts the level back to its starting state without reloading the scene, then either starts
	/// play at once or shows the ready screen.
	/// </summary>
	public static void resetLevel()
	{
		// Set first, so the startPlaying call at the end passes its gsReady check.
		LevelManagerScript.gameState = GameState.gsReady;
		lookEnable(false);
		frontend.hideAll();
		end.GetComponent<Renderer>().enabled = true;
		LevelManagerScript.bulletsWasted = 0;
		LevelManagerScript.bulletsPurchased = 0;
		LevelManagerScript.enemiesDefeated = 0;
		LevelManagerScript.didCompleteSpecial = false;
		LevelManagerScript.didCompleteHard = false;
		LevelManagerScript.didCompleteNormal = false;
		// Ring indices go back to 0 so pools refill from the start.
		LevelManagerScript.onBullet = 0;
		LevelManagerScript.onParryText = 0;
		LevelManagerScript.onDefeatedText = 0;
		foreach (Bullet bullet in bullets)
		{
			bullet.gameObject.SetActive(false);
		}
		player.SendMessage("reset");
		maincamera.gameObject.SendMessage("reset");
		// The player stays inactive while the scene objects reset and is reactivated after them.
		player.SetActive(false);
		foreach (BouncingTextScript defeatedText in defeatedTexts)
		{
			defeatedText.gameObject.SetActive(false);
		}
		foreach (BouncingTextScript parryText in parryTexts)
		{
			parryText.gameObject.SetActive(false);
		}
		foreach (GameObject enemy in enemies)
		{
			// Only live, active objects are reset; ones destroyed or switched off since Awake are
			// skipped, and objects without a reset method are allowed.
			if (enemy != null && enemy.activeSelf)
			{
				enemy.SendMessage("reset", SendMessageOptions.DontRequireReceiver);
			}
		}
		foreach (GameObject resettable in resettables)
		{
			if (resettable != null && resettable.activeSelf)
			{
				resettable.SendMessage("reset", SendMessageOptions.DontRequireReceiver);
			}
		}
		foreach (GameObject acid in acids)
		{
			if (acid != null && acid.activeSelf)
			{
				acid.SendMessage("reset", SendMessageOptions.DontRequireReceiver);
			}
		}
		foreach (GameObject bluefloor in bluefloors)
		{
			if (bluefloor != null && bluefloor.activeSelf)
			{
				bluefloor.SendMessage("reset", SendMessageOptions.DontRequireReceiver);
			}
		}
		LevelManagerScript.success = false;
		player.SetActive(true);
		gun.purge();
		GameManagerScript.gameMusic.attemptChangeTrack(GameManagerScript.currentWorld);
		// City levels with index under 12, the tolovelyplanet scene, or a disabled ready pause
		// start play at once; otherwise the scorecard and ready screen wait for
		// playerForwardButton.
		if ((GameManagerScript.currentWorld == "city" && GameManagerScript.getLevelIndexInWorld(GameManagerScript.currentWorld, SceneManager.GetActiveScene().name) < 12) || SceneManager.GetActiveScene().name == "tolovelyplanet" || !UserProgressData.GetReadyPause())
		{
			startPlaying();
		}
		else
		{
			frontend.refreshLevelScorecard(SceneManager.GetActiveScene().name);
			frontend.showReadyFrontend();
			GameManagerScript.playPaperSound();
		}
	}

	public static void hitMarkerAt(Vector3 pos)
	{
		// Direction to the hit in the player's local space. If the hit is more forward than
		// vertical, or behind (z < 0), z is used as the vertical value, so a hit from behind puts
		// the marker low, e.g. z = -1 gives y = -0.6.
		Vector3 normalized = player.transform.InverseTransformDirection(pos - player.transform.position).normalized;
		if (Mathf.Abs(normalized.y) < Mathf.Abs(normalized.z) || normalized.z < 0f)
		{
			normalized.y = normalized.z;
		}
		Vector3 localPosition = hitMarker.transform.localPosition;
		localPosition.x = normalized.x * 0.7f;
		hitMarker.transform.localPosition = localPosition;
		localPosition = hitMarker.transform.localPosition;
		localPosition.y = normalized.y * 0.6f;
		hitMarker.transform.localPosition = localPosition;
		hitMarker.GetComponent<ParticleEmitter>().Emit();
	}

	public static void suggestRestart()
	{
		gun.suggestRestart();
	}

	/// <summary>
	/// Starts the run timer that exitReached subtracts from Time.timeSinceLevelLoad; only acts in
	/// gsReady.
	/// </summary>
	public static void startPlaying()
	{
		if (LevelManagerScript.gameState == GameState.gsReady)
		{
			GameManagerScript.playPaperSound();
			frontend.showEmptyFrontend();
			LevelManagerScript.gameState = GameState.gsPlaying;
			LevelManagerScript.currentTime = Time.timeSinceLevelLoad;
		}
		else
		{
			Debug.Log("Attempt at start playing when GameState is not == GameState.gsReady");
		}
	}

	public static void showLoadingText()
	{
		loading.GetComponent<Renderer>().enabled = true;
	}

	/// <summary>
	/// One confirm button for all screens: while a frontend animation is running it is skipped;
	/// when done, a won level goes on to the next one (showing the loading text if that call
	/// returns true), a lost one resets, and in gsReady play starts or the spy-camera tour
	/// advances.
	/// </summary>
	public static void playerForwardButton()
	{
		if (LevelManagerScript.gameState == GameState.gsFinished)
		{
			if (LevelManagerScript.success)
			{
				if (frontend.isDone())
				{
					if (GameManagerScript.gotoNextLevel())
					{
						showLoadingText();
					}
				}
				else
				{
					frontend.skip();
				}
			}
			else if (frontend.isDone())
			{
				resetLevel();
			}
			else
			{
				frontend.skip();
			}
		}
		else if (LevelManagerScript.gameState == GameState.gsReady)
		{
			if (frontend.isDone())
			{
				if (LevelManagerScript.onCamera < 0)
				{
					startPlaying();
				}
				else
				{
					lookButtonPressed();
				}
			}
			else
			{
				frontend.skip();
			}
		}
	}

	/// <summary>
	/// Sets whether the main menu should show on arrival, then loads the mainmenu scene.
	/// </summary>
	public static void toMainMenu(bool showMenu)
	{
		Title.AllowFlush();
		GameManagerScript.autoShowMenu = showMenu;
		showLoadingText();
		SceneManager.LoadScene("mainmenu");
	}

	public static void secretUnlockAnimation()
	{
		secretStar.animate();
	}

	/// <summary>
	/// Handles a death during play: counts the attempt, plays the feedback for the cause, then
	/// resets. Calls outside gsPlaying are ignored, so several deaths in one frame reset only once.
	/// </summary>
	public static void restartAfterFailure(CauseOfDeath causeofdeath)
	{
		Debug.Log("Restart!!!!");
		if (LevelManagerScript.gameState != GameState.gsPlaying)
		{
			Debug.Log("Multiple Resets Attempted");
			return;
		}
		GameManagerScript.incrementTotalAttempts();
		LevelManagerScript.killedThisFrame = true;
		LevelManagerScript.causeOfDeath = causeofdeath;
		// Each cause has its own indicator or sound; acid and trans-acid also share the sizzle
		// sound below.
		if (causeofdeath == CauseOfDeath.codAcid)
		{
			AcidationIndicator.animate();
		}
		if (causeofdeath == CauseOfDeath.codTransAcid)
		{
			TransAcidationIndicator.animate();
		}
		if (causeofdeath == CauseOfDeath.codTimeout)
		{
			GameManagerScript.playGongSound();
			whiteness.animate();
		}
		if (causeofdeath == CauseOfDeath.codFF)
		{
			ffIndicator.animate();
		}
		if (causeofdeath == CauseOfDeath.codSpikes)
		{
			GameManagerScript.playSlutchSound();
			SpikiesIndicator.animate();
		}
		if (causeofdeath == CauseOfDeath.codAcid || causeofdeath == CauseOfDeath.codTransAcid)
		{
			GameManagerScript.playSizzleSound();
		}
		if (causeofdeath == CauseOfDeath.codBullet)
		{
			GameManagerScript.playPunchSound();
		}
		// resetLevel sets gsReady, which is what blocks repeat calls until play starts again.
		resetLevel();
	}
}
