/*
 * Plays a timed series of camera shots, moving the cutscene camera between a pair of transforms
 * per shot while a full-screen blackness object fades in and out, then loads levelToLoad. Awake
 * sets up the scene for GameManagerScript.currentWorld: fog, background colour, one active weather
 * particle system, and a sun, planet and solar system whose scale and offset grow with the world.
 * Update keeps the particles, planet and solar system fixed relative to the main camera, advances
 * the shot timer, and moves to the next shot through nextCamera. The OK key skips a shot and the
 * Cancel key leaves the cutscene.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CutsceneManagerScript : MonoBehaviour
{
	public string levelToLoad="mainmenu";
	/// <summary>
	/// Shot i goes from element 2i to element 2i+1, so this array needs twice as many entries as
	/// cameraTimes.
	/// </summary>
	public Transform[] cutsceneCameras;
	/// <summary>
	/// Length of each shot in seconds. time goes back to 0 at every shot, so these are lengths per
	/// shot, not cumulative times.
	/// </summary>
	public float[] cameraTimes;
	public float[] fadein;
	public float[] fadeout;

	WhitenessScript whiteness;
	float time;
	Transform blackness;
	GameObject planet,solarSystem;
	Vector3 solarSystemDisplacement;

	Vector3 planetEulers,planetPosition,planetDisplacement,planetScale,sunPosition,sunScale;

	Camera maincamera;

	/// <summary>
	/// Index of the current shot. It equals cameraTimes.Length during the final black hold before
	/// the level loads.
	/// </summary>
	int onCamera;
	GameObject SnowParticleSystem,RainParticleSystem,SuspParticleSystem;

	// Use this for initialization
	void Start () {
	
	}
	
	void Awake () {
		planetEulers = new Vector3(1.404655f,257.3869f,34.49530f);
		planetPosition = new Vector3(236.3496f,200,697.687f);

		planetScale = new Vector3(218.1548f,218.1548f,218.1548f);
		sunPosition = new Vector3(886.6096f,561.7089f,536.1961f);
		sunScale = new Vector3(200,200,200);


		onCamera=0;
		time=0;
		maincamera=GameObject.Find("CutsceneCamera").GetComponent("Camera") as Camera;
		blackness = GameObject.Find("blackness").transform;
		// The blackness starts fully opaque, so the first shot begins from black.
		Color startColor = blackness.GetComponent<Renderer>().material.color;
		startColor.a=1;
		blackness.GetComponent<Renderer>().material.color=startColor;
		GameManagerScript.gameMusic.panVolume(0,1.5f);
	
		maincamera.backgroundColor=new Color(0.886f,0.886f,0.886f,1);

		RenderSettings.fog=true;
		RenderSettings.ambientLight=new Color(0,0,0,1);
		RenderSettings.fogColor=maincamera.backgroundColor;
		// Fog is switched on for every world, but only the swamp gets a nonzero density.
		RenderSettings.fogDensity=GameManagerScript.currentWorld == "swamp"?0.08f:0;

		// All three weather systems are instantiated, but at most one is activated below. The city
		// and the swamp get none.
		SuspParticleSystem = GameObject.Instantiate(Resources.Load("SuspendedParticleSystem",typeof(GameObject)))as GameObject;
		RainParticleSystem = GameObject.Instantiate(Resources.Load("RainParticleSystem",typeof(GameObject)))as GameObject;
		SnowParticleSystem = GameObject.Instantiate(Resources.Load("SnowParticleSystem",typeof(GameObject)))as GameObject;

		SuspParticleSystem.SetActive(GameManagerScript.currentWorld=="village");
		RainParticleSystem.SetActive(GameManagerScript.currentWorld=="forest");
		SnowParticleSystem.SetActive(GameManagerScript.currentWorld=="mountains");

		if(GameManagerScript.currentWorld=="forest") maincamera.backgroundColor=new Color(0.83f, 0.83f, 0.86f, 1.0f);

		GameObject sun = GameObject.Instantiate(Resources.Load("sun",typeof(GameObject)))as GameObject;
		sun.transform.position=sunPosition;
		sun.transform.localScale=sunScale;
		

		planet = GameObject.Instantiate(Resources.Load("planet",typeof(GameObject)))as GameObject;
		planet.transform.localEulerAngles=planetEulers;
		
		// Scale factors are 1, 1.5, 1.75 and 2.5 by world. Any other world keeps the prefab's
		// scale.
		if(GameManagerScript.currentWorld=="city") planet.transform.localScale=planetScale;
		else if(GameManagerScript.currentWorld =="village") planet.transform.localScale=planetScale*1.5f;
		else if(GameManagerScript.currentWorld =="forest" || GameManagerScript.currentWorld =="swamp") planet.transform.localScale=planetScale*1.75f;
		else if(GameManagerScript.currentWorld =="mountains") planet.transform.localScale=planetScale*2.5f;

		solarSystem = GameObject.Instantiate(Resources.Load("solarSystem",typeof(GameObject)))as GameObject;
		
		// The offset points away from the planet's direction, at 0, 75, 150 or 300 units. For
		// example, the mountains give 4*75 = 300. Unlisted worlds keep the zero default.
		if(GameManagerScript.currentWorld =="city")			solarSystemDisplacement=-planetPosition.normalized * 0 *75;
		else if(GameManagerScript.currentWorld =="village")	solarSystemDisplacement=-planetPosition.normalized * 1 *75;
		else if(GameManagerScript.currentWorld =="forest" || GameManagerScript.currentWorld =="swamp")	solarSystemDisplacement=-planetPosition.normalized * 2 *75;
		else if(GameManagerScript.currentWorld =="mountains")	solarSystemDisplacement=-planetPosition.normalized * 4 *75;

		// Flattening y keeps the solar system's offset horizontal.
		solarSystemDisplacement.y=0;
		
		planet.transform.position=planetPosition;
		// Update adds this offset to the camera position every frame, so the planet stays at the
		// same place relative to the camera however the camera moves.
		planetDisplacement = planet.transform.position;
		
		
	}
	// Update is called once per frame
	void Update () {
		SuspParticleSystem.transform.position = Camera.main.transform.position;
		RainParticleSystem.transform.position = Camera.main.transform.position+Vector3.up*25;
		SnowParticleSystem.transform.position = Camera.main.transform.position+Vector3.up*20;
		
		planet.transform.position = Camera.main.transform.position + planetDisplacement;
			
		solarSystem.transform.position = Camera.main.transform.position + solarSystemDisplacement;

		time+=Time.deltaTime;
		if(onCamera<cameraTimes.Length) {
			// nextCamera sets time back to 0 and may push onCamera past the end, which is why the
			// bound is checked again below.
			if(time>cameraTimes[onCamera]) nextCamera();
			if(onCamera<cameraTimes.Length){
				if(fadein[onCamera]>0 && time<fadein[onCamera]){
					// alpha = (fadein - time) / fadein. With fadein 2 and time 0.5 this gives
					// 0.75, and it reaches 0 at time 2.
					float alpha = Mathf.Clamp(fadein[onCamera]-time,0,fadein[onCamera])/fadein[onCamera];
					Color col = blackness.GetComponent<Renderer>().material.color;
					col.a = alpha;
					blackness.GetComponent<Renderer>().material.color=col;
				}
				if(fadeout[onCamera]>0 && cameraTimes[onCamera]-time<fadeout[onCamera]){
					// For a 5 s shot with fadeout 1, at time 4.5 the remaining 0.5 s gives alpha 1
					// - 0.5 = 0.5, which turns fully black at 5 s.
					float alpha = 1-Mathf.Clamp(cameraTimes[onCamera]-time,0,fadeout[onCamera])/fadeout[onCamera];
					Color col = blackness.GetComponent<Renderer>().material.color;
					col.a = alpha;
					blackness.GetComponent<Renderer>().material.color=col;
				}
				// The interpolation factor is the fraction of the shot elapsed. For a 4 s shot at
				// time 1, the camera is 25% of the way between the pair.
				maincamera.transform.position=Vector3.Lerp(cutsceneCameras[onCamera*2].position,cutsceneCameras[onCamera*2+1].position,time/cameraTimes[onCamera]);
				maincamera.transform.rotation=Quaternion.Slerp(cutsceneCameras[onCamera*2].rotation,cutsceneCameras[onCamera*2+1].rotation,time/cameraTimes[onCamera]);
			}
		}
		else if(onCamera==cameraTimes.Length) {
			// nextCamera set the screen to black and time to 0 when the last shot ended, so this
			// holds black for 2 seconds before loading.
			if(time>2) loadLevel();
		}
		// Skipping the last shot loads at once. During the hold, nextCamera goes past the end and
		// calls loadLevel itself.
		if(MyStandaloneInputModule.GetOkKeyDown()){ nextCamera(); if(onCamera==cameraTimes.Length) loadLevel();}
		if(MyStandaloneInputModule.GetCancelKeyDown()) loadLevel();
	}

	public void loadLevel(){
		GameManagerScript.loadLevel(this.levelToLoad);
	}
	/// <summary>
	/// Advances to the next shot, resets the shot timer and sets the blackness opacity. Past the
	/// hold phase it loads the level.
	/// </summary>
	public void nextCamera(){
		onCamera++;
		if(onCamera==cameraTimes.Length) {
			time=0;
			float alpha=1;
			Color col = blackness.GetComponent<Renderer>().material.color;
			col.a = alpha;
			blackness.GetComponent<Renderer>().material.color = col;
			
		}
		else if(onCamera<cameraTimes.Length){
			time=0;
			// A new shot starts visible. If it has a fade-in, Update sets alpha back to 1 at time
			// 0 and fades it from there.
			float alpha=0;
			Color col = blackness.GetComponent<Renderer>().material.color;
			col.a = alpha;
			blackness.GetComponent<Renderer>().material.color = col;
		}
		else loadLevel();
	}
}
