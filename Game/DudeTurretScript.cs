/*
 * An enemy turret that, while alive and the game is playing, casts a ray at the player's head and
 * ignores layers 8, 9, 10 and 15. When the first thing hit belongs to the player, it aims at the
 * head and fires bullets spawned by LevelManagerScript at a limited rate. kill marks the turret
 * dead, brings down a parent drone, plays a random hurt sound, and shrinks the turret while
 * turning it toward swallowDir. A friendly turret that finishes shrinking restarts the level with
 * codFF.
 */
using UnityEngine;

public class DudeTurretScript : MonoBehaviour {
	public float intervalMultiplier=1,speedMultiplier=1,bulletScale=1;
	public bool homing;

	public float proximityDistance;
	public bool friendly;
	DudeTurretScript self;
	int state=1;
	/// <summary>
	/// Starting lastShot at -999 lets the first shot fire as soon as the player is seen.
	/// </summary>
	float interval=0.4f,lastShot=-999;
	public static Transform playerHead;
	public static CharacterMotor playerMotor;
	Vector3 swallowDir,deathForward;
	Vector3 eulers;
	DroneScript attachedDrone;
	public float randomDeviation;

	public AimableScript aimable;
	
	// Use this for initialization
	public void reset(){
		if(aimable!=null)aimable.reset();
		
		lastShot=-999;
		if(transform.GetComponent<Light>()) transform.GetComponent<Light>().range=10;
		state=1;transform.localScale=new Vector3(1,1,1);
		transform.localEulerAngles=eulers;transform.GetComponent<Collider>().enabled=true;
		// A turret mounted on a drone keeps a reference to it, so its death also brings the drone
		// down.
		if(transform.parent!=null) attachedDrone=transform.parent.GetComponent("DroneScript") as DroneScript;
	}
	public AudioClip[] hurtSounds;

	void Start () {if(playerHead==null) {playerHead=GameObject.Find("Head").transform; playerMotor=GameObject.Find("Player").GetComponent("CharacterMotor") as CharacterMotor;}
		// Used as the owner of the bullets this turret fires.
		self=transform.gameObject.GetComponent("DudeTurretScript") as DudeTurretScript;
		eulers=transform.localEulerAngles;
		reset();
	}
	
	// Update is called once per frame
	void Update () {
		if(state==0) if(transform.localScale.x>0){
		// Shrinks at 3 per second, about a third of a second in all, and dims the light with the
		// scale.
		transform.localScale-=new Vector3(1,1,1)*Time.deltaTime*3;
		transform.LookAt(transform.position+Vector3.Lerp(deathForward,swallowDir,1-transform.localScale.x));
		
	if(transform.GetComponent<Light>()) transform.GetComponent<Light>().range=10*transform.localScale.x;

		}
		
		
	else transform.localScale=new Vector3(0,0,0);

		if(LevelManagerScript.gameState!=GameState.gsPlaying) return;
		// Once a friendly turret has fully shrunk, this restarts the level on every frame in which
		// the game is still playing.
		if(state==0) {if(friendly) if(!(transform.localScale.x>0)) LevelManagerScript.restartAfterFailure(CauseOfDeath.codFF);}
		else{
			RaycastHit hit = new RaycastHit();
			Vector3 dir = playerHead.position-transform.position;
			// The mask is inverted in the Raycast call, so these four layers are skipped rather
			// than tested.
			int layerMask = ((1<<8) | (1<<9) | (1<<10) | (1<<15));
			if(Physics.Raycast(transform.position,dir,out hit,Mathf.Infinity,~layerMask)){
				bool hitPlayer=hit.collider.transform.root.tag=="Player"?true:false;

				if(hitPlayer){
					transform.LookAt(playerHead.position);
					// The default interval is 0.4 s. An intervalMultiplier of 2 gives one shot
					// every 0.8 s.
					if(Time.time-lastShot>interval*intervalMultiplier)
					{
						// Holds fire while the player is within proximityDistance. The default of
						// 0 allows shots at any range.
						if(proximityDistance<hit.distance){
						lastShot=Time.time;
				
						Bullet bullet=null;
				
						// Adds a random world x/y offset of up to randomDeviation to the forward
						// direction before normalising.
						Vector3 deviation = Random.insideUnitCircle*randomDeviation;
						Vector3 dirb = transform.forward+new Vector3(deviation.x,deviation.y,0);
						dirb=dirb.normalized*30f*speedMultiplier;

				// The spawn point moves further ahead of the turret for larger bullets: 1.1 +
				// 0.282 * bulletScale units.
				bullet = LevelManagerScript.spawnBullet(transform.position+transform.forward*(1.1f+bulletScale*0.282f),transform.rotation);
				bullet.GetComponent<Renderer>().material.color = new Color(0.53f,0,0.54f,1);
				bullet.homing=homing;
				if(homing) bullet.aimable.reset();
						bullet.transform.localScale=bullet.transform.localScale*bulletScale;
						bullet.speed=30*speedMultiplier;
						
						bullet.GetComponent<Rigidbody>().velocity = dirb;
						bullet.transform.LookAt(bullet.transform.position+dirb);
						
						// Only hostile, non-homing bullets are given this turret as their owner.
						if(!friendly) if(!homing) bullet.owner=self;
						}
					}
			}
		}
	}
	}

	public int state_;
	public void kill(Vector3 pos){if(state==1){
			if(aimable!=null)aimable.kill();
		state=0;transform.GetComponent<Collider>().enabled=false;if(attachedDrone!=null) attachedDrone.destroy();

		deathForward=transform.forward;
		// Crossing twice keeps the part of the hit offset that is perpendicular to forward.
		// swallowDir is that part scaled to length 5, so the turret turns toward the side it was
		// hit from.
		Vector3 displacement = pos-transform.position;
		displacement = Vector3.Cross(deathForward,displacement);
		swallowDir = Vector3.Normalize(Vector3.Cross(displacement,deathForward))*5;
		GetComponent<AudioSource>().clip = hurtSounds[(int)Mathf.Floor(Random.Range(0,hurtSounds.Length))];
		GetComponent<AudioSource>().pitch = 1.2f;
		if(!GameManagerScript.classAudio.mute)GetComponent<AudioSource>().Play();

		LevelManagerScript.defeatAt(transform.position+Vector3.up);}}



	public void OnCollisionEnter(Collision collision) {
		if(collision.collider.tag=="bullet" && state==1) {
			
			// The refund is attempted before kill runs, and only when the turret is still alive.
			LevelManagerScript.attemptRefund(collision.collider.gameObject);
		kill(collision.collider.transform.position);
	}}
}
