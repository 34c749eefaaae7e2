/// <summary>
/// An enemy that turns to face the player's head whenever an unobstructed raycast reaches the
/// player. A bullet hit switches it from state 1 to dying state 0. Over about a third of a second
/// it then shrinks while turning toward the side the bullet came from, and afterwards it restarts
/// the level with codFF. Start caches the head in a static field shared by all instances. Start
/// also captures the starting rotation that reset restores.
/// </summary>
[System.Serializable]
public class GoodDudeScript : UnityEngine.MonoBehaviour
{
	private  int  state = 1;

	
	[System.NonSerializedAttribute]
	public static UnityEngine.Transform  playerHead;
	
	private  UnityEngine.Vector3  swallowDir;

	private  UnityEngine.Vector3  deathForward;

	private  UnityEngine.Vector3  eulers;
	
	private  bool  canSeePlayer;
	
	public  UnityEngine.AudioClip  hurtSound;

	
	public virtual void  reset()
	{
		state = 1;
		canSeePlayer = false;
		transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
		transform.localEulerAngles = eulers;
	}
	
	public virtual void  Start()
	{
		playerHead = UnityEngine.GameObject.Find("Head").transform;
		// The rotation is captured before reset, which applies it back.
		eulers = transform.localEulerAngles;
		reset();
	}
	
	public virtual void  Update()
	{
		if(state == 0)
		{
			if(transform.localScale.x > 0)
			{
				// Scale drops by 3 per second, so going from 1 to 0 takes about 0.33 s. Facing
				// blends toward swallowDir as the scale falls.
				transform.localScale = transform.localScale - new UnityEngine.Vector3(1f, 1f, 1f) * UnityEngine.Time.deltaTime * 3;
				transform.LookAt(transform.position + UnityEngine.Vector3.Lerp(deathForward, swallowDir, 1f - transform.localScale.x));
			}
			else
			{
				transform.localScale = new UnityEngine.Vector3(0, 0, 0);
				if(LevelManagerScript.gameState == GameState.gsPlaying)
				{
					// While the game stays in gsPlaying, this runs on every frame in which the
					// scale is zero.
					LevelManagerScript.restartAfterFailure(CauseOfDeath.codFF);
				}
			}
		}
		else
		{
			UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
			UnityEngine.Vector3 dir = playerHead.position - transform.position;
			// Colliders on layers 9, 10 and 15 are skipped by the ray.
			int pickMask = ((1 << 9) | (1 << 10)) | (1 << 15);
			if(UnityEngine.Physics.Raycast(transform.position, dir, out hit, +UnityEngine.Mathf.Infinity, ~pickMask))
			{
				// The root tag is checked, so a hit on any collider under the player's root
				// counts.
				if(hit.collider.transform.root.tag == "Player")
				{
					transform.LookAt(playerHead);
					if(!canSeePlayer)
			{
						canSeePlayer = true;
					}
				}
			}
		}
	}
	
	public virtual void  OnCollisionEnter(UnityEngine.Collision  collision)
	{
		if(collision.collider.tag == "bullet" && state == 1)
		{
			state = 0;
			deathForward = transform.forward;
			UnityEngine.Vector3 toBullet = collision.collider.transform.position - transform.position;
			// The two cross products together leave the part of the bullet direction that is
			// perpendicular to the facing. Scaled to length 5, it is the direction the enemy turns
			// toward while dying.
			toBullet = UnityEngine.Vector3.Cross(deathForward, toBullet);
			swallowDir = UnityEngine.Vector3.Normalize(UnityEngine.Vector3.Cross(toBullet, deathForward)) * 5;
			GetComponent<UnityEngine.AudioSource>().clip = hurtSound;
			if(!GameManagerScript.classAudio.mute)
			{
				GetComponent<UnityEngine.AudioSource>().Play();
			}
		}
	}
}
