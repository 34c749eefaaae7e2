using UnityEngine;

// A bullet of LevelManagerScript's pool. It flies with its Rigidbody, a homing one turning toward the player's head.
// Its first hit is reported to LevelManagerScript: a wall gets debris and the hit sound, a player's shot that meets an
// enemy bullet parries it; the next frame it deactivates, suggesting a restart if the player's shot was wasted.
public class Bullet : MonoBehaviour {

	public bool refundable, homing;
	public DudeTurretScript owner;
	public float speed = 30;
	public AimableScript aimable;

	public static Transform playerHead;
	bool hit;

	/// <summary>
	/// Pooled bullets are enabled again and again, so the hit flag is cleared on every enable.
	/// </summary>
	void OnEnable () { hit = false; }

	void Update () {
		// The bullet is deactivated in the frame after the hit, not in the hit itself.
		if(hit){
			if(refundable) LevelManagerScript.suggestRestart();
			gameObject.SetActive(false);
		}
		else if(homing){
			if(playerHead == null) playerHead = GameObject.Find("Head").transform;
			Rigidbody body = GetComponent<Rigidbody>();
			// Each frame it turns a Time.deltaTime·2 share toward the head, while the speed stays
			// fixed.
			Vector3 dir = Vector3.Lerp(body.velocity.normalized, (playerHead.position - transform.position).normalized, Time.deltaTime * 2).normalized;
			body.velocity = dir * speed;
			transform.LookAt(transform.position + dir);
		}
	}

	void OnCollisionEnter (Collision collision) {
		// Only the first contact counts, and the owning turret's collider is ignored.
		if(hit || (owner != null && collision.collider.gameObject == owner.gameObject)) return;
		hit = true;
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		Vector3 pos = collision.contacts[0].point;
		if(collision.collider.tag == "bullet"){
			// A refundable bullet parries only a bullet that the player did not fire.
			if(refundable && !LevelManagerScript.isPlayersBullet(collision.collider.gameObject)){
				LevelManagerScript.parryAt(pos);
				GameManagerScript.incrementTotalHardParries();
				LevelManagerScript.attemptRefund(gameObject);
			}
		}
		else{
			LevelManagerScript.emitParticle(pos, collision.contacts[0].normal);
			LevelManagerScript.bulletHitAt(pos);
		}
	}
}
