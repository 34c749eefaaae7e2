/*
 * Drives a rotating laser. While the level is playing and state is 1, it spins about y at omega
 * degrees per second and stretches the beam to whatever it hits. It restarts the level if that is
 * a Player. A bullet hit sets state to 0, which stops it and collapses the beam, and reset
 * restores state 1 and the starting yaw.
 */
using UnityEngine;

/// <summary>
/// Script for the rotating laser looker DUDE
/// </summary>
public class LaserDudeScript : MonoBehaviour
{
private Transform laser;
private Transform feet;
private float startingRotation;
public float omega;
public int state = 1;
private DroneScript attachedDrone;

public void Start ()
{
	laser = transform.Find("laser");
	feet = transform.Find("ldFeet");
	startingRotation = transform.localEulerAngles.y;
}
   
public void reset () {
   state = 1;
   
   // reset / straighten it up
   var v = transform.localEulerAngles;
   v.y = startingRotation;
   transform.localEulerAngles = v;
   
   v = feet.localEulerAngles;
   v.y = -startingRotation;
   feet.localEulerAngles = v;
}

public void Update()
{
   if (LevelManagerScript.gameState != GameState.gsPlaying) return;
   
   if ( state == 1 )
   {
	   Vector3 angles = transform.localEulerAngles;
	   angles.y += omega*Time.deltaTime;
	   transform.localEulerAngles = angles;
	   // manage feet
	   angles = feet.localEulerAngles;
	   // The feet take the negated yaw of the body, so their world facing stays fixed while the
	   // body turns.
	   angles.y = -transform.localEulerAngles.y;
	   feet.localEulerAngles = angles;
	   
		Vector3 scale = laser.localScale;
		scale.z = 1.0f;
		laser.localScale = scale;
	   
		// The ray starts 1.1 units along the beam. The hit distance then gets 1.1 added back, so
		// the beam length is measured from the laser's own position.
		Ray laserRay = new Ray(laser.position + laser.forward*1.1f, laser.forward);
		RaycastHit hitInfo;
		if (Physics.Raycast(laserRay, out hitInfo, Mathf.Infinity)){
			scale = laser.localScale;
			scale.z = hitInfo.distance+1.1f;
			laser.localScale = scale;
		
		   if (hitInfo.collider.tag == "Player")
			{
				LevelManagerScript.restartAfterFailure(CauseOfDeath.codKey);
			}
		}
		else {
			scale = laser.localScale;
			// With no hit, the beam is drawn 1000 units long.
			scale.z = 1000;
			laser.localScale = scale;
		}
   }
}

public void OnCollisionEnter(Collision collision)
{
   if (collision.collider.tag == "bullet")
   {
      // Only the first bullet hit counts; later hits find state 0 and do nothing.
      if ( state == 1 )
      {
          state = 0;
          Vector3 scale = laser.localScale;
          scale.z = 0;
          laser.localScale = scale;
          GetComponent<AudioSource>().Play();
      }
   }
}
}
