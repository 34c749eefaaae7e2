/*
 * After animate is called, fades the renderer material's alpha from just under 1 to 0 over timeout
 * seconds. Then reset hides it and restores the one-second timeout.
 */
using System;
using UnityEngine;

[System.Serializable]
public class WhitenessScript : MonoBehaviour
{
	float timer = -1;
	float timeout = 1;
	// Use this for initialization
	public virtual void Start ()
	{
		reset();
	}
	
	public virtual void reset ()
	{
		timer = -1;
		Color color = transform.GetComponent<Renderer>().material.color;
		color.a = 0f;
		transform.GetComponent<Renderer>().material.color = color;
		timeout = 1;
	}
	
	public virtual void animate ()
	{
		
		// A small positive value starts the fade, since Update only advances a timer that is above
		// zero.
		timer = 0.02f;
	}
	
	public virtual void animate (float t)
	{
		
		timer = 0.02f;
		timeout = t;
	}
	
	// Update is called once per frame
	public virtual void Update ()
	{
		if (timer > 0)
		{
			timer += Time.deltaTime;
			
			// With timeout 2 and timer 0.52, alpha is (2 - 0.52) / 2 = 0.74.
			float alpha = Mathf.Clamp((timeout - timer) / (timeout), 0f, 1f);
			
			Color color = transform.GetComponent<Renderer>().material.color;
			color.a = alpha;
			transform.GetComponent<Renderer>().material.color = color;
		}
		
		
		// With an idle timer of -1 this never fires, because timeout stays positive.
		if (timer > timeout)
			reset();
	}
}
