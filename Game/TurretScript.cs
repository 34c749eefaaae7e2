/*
 * Aims a turret's gun at the player's head and fires a bullet every interval seconds while a
 * raycast finds the head unobstructed. State 1 is active, and state 0 disables it after a bullet
 * hits the turret; reset re-activates it. playerHead is static and is looked up again in each
 * turret's Start.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TurretScript : MonoBehaviour
{
	public int state = 1;

	public float interval = 1;

	float lastShot = 0;

	Component levelManager;
	Transform gun;

	[System.NonSerialized]
	public static Transform playerHead;

	public virtual void reset ()
	{
		state = 1;
	}

	// Use this for initialization
	public virtual void Start ()
	{
		state = 1;
		playerHead = GameObject.Find("Head").transform;
		gun = transform.Find("AutoGun");
	}

	// Update is called once per frame
	public virtual void Update ()
	{
		if (state == 0) return;

		RaycastHit hit = new RaycastHit();
		Vector3 fwd = playerHead.position - transform.position;
		// Layer 8 is excluded from the raycast, so objects on it never block line of sight.
		int layerMask = 1 << 8;
		if (Physics.Raycast(transform.position, fwd, out hit, Mathf.Infinity, ~layerMask) == true && hit.transform == playerHead) 
		{
			gun.LookAt(playerHead);		

			// lastShot starts at 0, so the first shot comes only once Time.time exceeds interval.
			if (Time.time - lastShot > interval)
			{
				lastShot = Time.time;
				Rigidbody bullet = LevelManagerScript.spawnBullet(gun.position + gun.forward * 1.1f, gun.rotation).GetComponent<Rigidbody>();
				// The bullet spawns 1.1 units ahead of the gun and travels 30 units per second
				// along the gun's forward direction.
				bullet.velocity = gun.TransformDirection(Vector3.forward * 30);				
			}
			
		}
	}			

	public virtual void  OnCollisionEnter ( Collision collision ){
		if (collision.collider.tag == "bullet")
		   {
			   if (state == 1)
			   {
				   state = 0;
			   }
		   }	
	}

}
