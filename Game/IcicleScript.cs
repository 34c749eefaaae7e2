/// <summary>
/// A hazard that, when triggered, plays a sound at a random pitch and hides itself. It does so by
/// disabling its collider and renderer. reset re-enables both and moves it back to the position
/// recorded in Start.
/// </summary>
[System.Serializable]
public class IcicleScript : UnityEngine.MonoBehaviour
{
	private  float  sinkTime = 1f;

	private  UnityEngine.Vector3  position;

	public virtual void  Start()
	{
		position = transform.position;
	}
	
	public virtual void  reset()
	{
		transform.position = position;
		transform.GetComponent<UnityEngine.Collider>().enabled = true;
		transform.GetComponent<UnityEngine.Renderer>().enabled = true;
	}
	
	public virtual void  trigger()
	{
		// Integer Range excludes 100, so the pitch falls between 1.5 and 2.49.
		GetComponent<UnityEngine.AudioSource>().pitch = 1.5f + (float)UnityEngine.Random.Range(0, 100) / 100;
		GetComponent<UnityEngine.AudioSource>().Play();
		transform.GetComponent<UnityEngine.Collider>().enabled = false;
		transform.GetComponent<UnityEngine.Renderer>().enabled = false;
	}
}
