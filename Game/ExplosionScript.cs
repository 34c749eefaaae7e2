using UnityEngine;

public class ExplosionScript : MonoBehaviour
{
	float startTime;
	public float life;
	public float scaleTo;

	// Use this for initialization
	void Start ()
	{startTime=Time.time;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Scale grows linearly from 0 to scaleTo over life; with life 2 and scaleTo 4, it is 2
		// after one second.
		float scale=(Time.time-startTime)/life*scaleTo;
		transform.localScale=new Vector3(scale,scale,scale);


		if(Time.time-startTime>life) Destroy(gameObject);
	}
}
