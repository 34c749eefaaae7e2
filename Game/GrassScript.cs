/// <summary>
/// Turns this object to face the main camera on every frame, billboard-style.
/// </summary>
[System.Serializable]
public class GrassScript : UnityEngine.MonoBehaviour
{
	public virtual void  Start()
	{
	}
	
	public virtual void  Update()
	{
		transform.LookAt(UnityEngine.Camera.main.transform.position);
	}
}
