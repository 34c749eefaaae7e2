/*
 * Moves a drone by a velocity that is clamped on each axis to speed. With noTarget it flies along
 * speed itself; with runsToEnd it heads for End plus displacement on the horizontal plane;
 * otherwise it heads for the player's Head plus displacement. destroy makes it fall under gravity
 * while the rotor spins backwards. reset puts it back at its start position in the flying state.
 */
using UnityEngine;

public class DroneScript : MonoBehaviour
{
	int state=1;
	public bool runsToEnd;
	public bool noTarget;
	Vector3 startPosition;
	bool canSeePlayer;
	Vector3 vel;
	public Vector3 speed=new Vector3(1,1,1);
	public Vector3 displacement;
	/// <summary>
	/// Static, so the first drone to start looks these up and every drone shares them.
	/// </summary>
	public static Transform playerHead,ending;
	Transform helicopterRotor;

	
	// Use this for initialization
	public void reset(){state=1;transform.position=startPosition;}
	void Start () {
		if(playerHead==null) {playerHead=GameObject.Find("Head").transform; ending=GameObject.Find("End").transform;}
		helicopterRotor=transform.Find("helicopterRotor");
		startPosition=transform.position;
		reset();
	}
	
	public void destroy(){state=0;vel.y=0;}
	
	// Update is called once per frame
	void Update () {
		if(LevelManagerScript.gameState==GameState.gsFinished) return;
		if(state==1){
			if(noTarget==true) {
				vel = speed;
				// The rotor turns at 180 degrees per second plus 90 for each unit of vertical
				// speed.
				helicopterRotor.Rotate(0,0,(Mathf.Abs(vel.y)*90+180)*Time.deltaTime);
			}
			else if(runsToEnd){
				// Because the full offset is clamped, the drone moves at up to speed per axis and
				// slows once it is within speed units of its goal.
				vel = (ending.position+displacement)-transform.position;
				vel.x=Mathf.Clamp(vel.x,-speed.x,speed.x);
				vel.y=0;
				vel.z=Mathf.Clamp(vel.z,-speed.z,speed.z);
				helicopterRotor.Rotate(0,0,(Mathf.Abs(vel.y)*90+180)*Time.deltaTime);
			}
			else{
				vel = (playerHead.position+displacement)-transform.position;
				vel.x=Mathf.Clamp(vel.x,-speed.x,speed.x);
				vel.y=Mathf.Clamp(vel.y,-speed.y,speed.y);
				vel.z=Mathf.Clamp(vel.z,-speed.z,speed.z);
				helicopterRotor.Rotate(0,0,(Mathf.Abs(vel.y)*90+180)*Time.deltaTime);
		}
	}
		else{
			// The fall accelerates at 9.8 units per second squared, starting from zero vertical
			// speed as set by destroy.
			vel.y-=9.8f*Time.deltaTime;
			helicopterRotor.Rotate(0,0,-(Mathf.Abs(vel.y)*20)*Time.deltaTime);
		}
		transform.position+=vel*Time.deltaTime;
	}
}
