/*
 * A hidden object that animate shows and drops from its starting local position. It falls by
 * timer² * speed while turning 90 degrees per second about z, then hides itself after 1/speed
 * seconds.
 */
using UnityEngine;

public class FFScript : MonoBehaviour {

	float timer=-1;
	Vector3 eulers;
	Vector3 localPosition;
	public float speed=1;
	
	// Use this for initialization
	void Start () { eulers=transform.localEulerAngles; localPosition=transform.localPosition;
		reset();
	}
	public void reset(){GetComponent<Renderer>().enabled=false; timer=-1;}
	/// <summary>
	/// The timer starts just above zero because Update only advances a positive timer.
	/// </summary>
	public void animate(){GetComponent<Renderer>().enabled=true;timer=0.02f;}
	
	// Update is called once per frame
	void Update () {
		if(timer>0){
			timer+=Time.deltaTime;
				transform.localPosition = localPosition-Vector3.up*timer*timer*speed;
				Vector3 angles = transform.localEulerAngles;
				angles.z = timer*90;
				transform.localEulerAngles = angles;
		}
		if(timer>1f/speed) reset();
	}
}
