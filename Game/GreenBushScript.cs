/// <summary>
/// A bush that swallows the player on contact. It reports the defeat, then over a quarter second
/// shrinks to zero while sliding to the contact point. Bullets only make it play one of two crumple
/// sounds. Start records the original pose, which reset restores.
/// </summary>
[System.Serializable]
public class GreenBushScript : UnityEngine.MonoBehaviour
{
	private  int  state = 1;
	
	private  float  animTime;

	private  UnityEngine.Vector3  swallowPos;

	private  UnityEngine.Vector3  scale;

	private  UnityEngine.Vector3  position;

	public  UnityEngine.AudioClip  crumple1;
	
	public  UnityEngine.AudioClip  crumple2;
	
	public  UnityEngine.AudioClip  hurt;

	

	public virtual void  reset()
	{
		state = 1;
		transform.position = position;
		transform.localScale = scale;
		animTime = 0;
	}
	
	public virtual void  Start()
	{
		scale = transform.localScale;
		position = transform.position;
		reset();
	}
	
	public virtual void  Update()
	{
		// Outside gsPlaying the animation freezes where it is.
		if(LevelManagerScript.gameState != GameState.gsPlaying)
		{
			return;
		}
		if(state == 0)
		{
			if(animTime < 1)
			{
				// animTime rises 4 per second and is capped at 1, so the shrink takes about 0.25
				// s.
				animTime += UnityEngine.Time.deltaTime * 4;
			}
			else
			{
				animTime = 1;
			}
			transform.localScale = UnityEngine.Vector3.Lerp(scale, new UnityEngine.Vector3(0f, 0f, 0f), animTime);
			transform.position = UnityEngine.Vector3.Lerp(position, swallowPos, animTime);
		}
	}
	
	public virtual bool  swallow(UnityEngine.Vector3  pos)
	{
		// A second call while swallowing returns false and does not restart the animation.
		if(state==0)
		return 		false;
		
		state = 0;
		swallowPos = pos;
		transform.GetComponent<UnityEngine.Collider>().isTrigger = true;
		// Pitch falls with size. The average scale is clamped to 1..2, so scale 1 gives pitch 2
		// and scale 2 gives pitch 1.
		GetComponent<UnityEngine.AudioSource>().pitch = 3 - UnityEngine.Mathf.Clamp((transform.localScale.x + transform.localScale.y + transform.localScale.z) / 3, 1f, 2f);
		GetComponent<UnityEngine.AudioSource>().clip = hurt;
		GetComponent<UnityEngine.AudioSource>().Play();
		return 		true;
	}
	
	public virtual void  OnTriggerEnter(UnityEngine.Collider  collider)
	{
		if(collider.tag == "Player" && state == 1)
		{
			LevelManagerScript.defeatAt(collider.transform.position);
			swallow(collider.transform.position);
		}
		if(collider.tag == "bullet" && state == 1)
		{
			GetComponent<UnityEngine.AudioSource>().clip = UnityEngine.Random.value <= 0.5f ? crumple1 : crumple2;
			GetComponent<UnityEngine.AudioSource>().Play();
		}
	}
}
