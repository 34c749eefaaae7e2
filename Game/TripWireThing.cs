/*
 * Runs a trip wire as a three-state machine: 0 idle, 1 charging, 2 armed. A player entering the
 * trigger volume starts the charge, or autoEngage does so on reset; that plays chargeSound and
 * shows yellowHead. Update then counts timer down from chargeTime while growing redSphere, and
 * once timer goes below zero the wire arms, showing redHead and playing clickSound. Once armed, a
 * player who enters or stays in the volume restarts the level with codTransAcid.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TripWireThing : MonoBehaviour
{
	
	int state;
	float timer;
	public float chargeTime = 2f;
	GameObject redHead;
	GameObject redSphere;
	Vector3 sphereScale;
	GameObject yellowHead;
	
	public AudioClip chargeSound;
	public AudioClip clickSound;
	
	public bool autoEngage = false;
	
	// Use this for initialization
	public virtual void Start ()
	{
		redHead = transform.Find("redHead").gameObject;
		yellowHead = transform.Find("yellowHead").gameObject;
		redSphere = transform.Find("redSphere").gameObject;
		Debug.Log("zdept red spehere = " + redSphere.GetComponent<MeshRenderer>().material.GetFloat("_ZWrite"));
		// Full scale must be read before reset shrinks the sphere to zero.
		sphereScale = redSphere.transform.localScale;
		reset();
	}
	
	public virtual void reset ()
	{
		GetComponent<AudioSource>().Stop();
		redSphere.transform.localScale = Vector3.zero;
		redHead.SetActive(false);
		yellowHead.SetActive(false);
		state = 0;
		timer = chargeTime;
		if (autoEngage) state = 1;
	}
	
	// Update is called once per frame
	public virtual void Update ()
	{
	
	
		if (state == 1)
		{
			timer -= Time.deltaTime;
			// The lerp factor is elapsed seconds, not a fraction of chargeTime: with chargeTime 2,
			// timer 1.5 gives factor 0.5, and from timer 1 on the sphere stays full until arming.
			redSphere.transform.localScale = Vector3.Lerp(Vector3.zero, sphereScale, Mathf.Clamp01(chargeTime - timer));
			
			
			if (timer < 0)
			{
				state = 2;
				redHead.SetActive(true);
				if (transform.GetComponent<ParticleEmitter>() != null) transform.GetComponent<ParticleEmitter>().emit = false;
				GetComponent<AudioSource>().clip = clickSound;
				if (!GameManagerScript.classAudio.mute) GetComponent<AudioSource>().Play();
			}
		}
	
	
	}
	
	public virtual void trigger ()
	{
		if (LevelManagerScript.gameState != GameState.gsPlaying) return;
		
		if (state == 0)
		{
			GetComponent<AudioSource>().clip = chargeSound;
			if (!GameManagerScript.classAudio.mute) GetComponent<AudioSource>().Play();
			state = 1;
			yellowHead.SetActive(true);
		}
		else if (state == 2)
			LevelManagerScript.restartAfterFailure(CauseOfDeath.codTransAcid);
	}
	
	
	public virtual void OnTriggerEnter (Collider collider)
	{
		if (collider.tag == "Player")
		{
			trigger();
		}
	}
	public virtual void OnTriggerStay (Collider collider)
	{
		if (collider.tag == "Player")
		{
			// Staying only counts once the wire is armed, so a player still inside when charging
			// ends is caught at once.
			if (state == 2) 
				trigger();
		}
	}
}
