/*
 * An enemy figure that, while alive and the game is playing, turns to face the main camera about
 * its initial up axis. When a collider tagged "bullet" hits it, it tells aimable and
 * LevelManagerScript, disables its collider, plays its sound unless muted, and shrinks to nothing
 * in half a second while twisting to one side. reset restores the rotation saved in Start.
 */
using UnityEngine;

public class DudeGuyScript : MonoBehaviour {

	public int state=1;
	Vector3 up, eulers;
	int deathDir;

	public AimableScript aimable;
	
	// Use this for initialization
	public void reset(){
		aimable.reset();
		state=1;transform.localEulerAngles=eulers;transform.localScale=new Vector3(1,1,1);transform.GetComponent<Collider>().enabled=true;deathDir=1;
	}
	void Start () { up=transform.up; eulers=transform.localEulerAngles;
		reset();
	}
	
	// Update is called once per frame
	void Update () {
		if(state==0) if(transform.localScale.x>0){
		transform.localScale-=new Vector3(1,1,1)*Time.deltaTime*2;
		transform.LookAt(transform.position+transform.forward-deathDir*Time.deltaTime*80*transform.right*0.5f*(1-transform.localScale.x),transform.up);
		}
		else transform.localScale=new Vector3(0,0,0);

		if(LevelManagerScript.gameState!=GameState.gsPlaying) return;
		
		if(state!=0){
			Vector3 dir = Camera.main.transform.position-transform.position;
			// OrthoNormalize removes the part of dir along the saved up axis, so the figure only
			// turns around that axis.
			Vector3.OrthoNormalize(ref up,ref dir);
			transform.LookAt(transform.position+dir,transform.up);
		}
	}
	public void OnCollisionEnter(Collision collision) {
		if(collision.collider.tag=="bullet" && state==1) {

			aimable.kill();
		state=0;if(!GameManagerScript.classAudio.mute)GetComponent<AudioSource>().Play();
		LevelManagerScript.defeatAt(transform.position+Vector3.up);transform.GetComponent<Collider>().enabled=false;
			// Picks the twist direction from the side of the figure the bullet passed, measured in
			// the figure's local frame.
			deathDir = (transform.InverseTransformDirection(Vector3.Cross( collision.collider.transform.forward, collision.collider.transform.position-transform.position )).y<=0?-1:1);
			LevelManagerScript.attemptRefund(collision.collider.gameObject);
		}
	}
}
