using UnityEngine;

// Moves the Player through its CharacterController, as Unity's standard CharacterMotor: it walks toward inputMoveDirection,
// falls with gravity and jumps on inputJump. What the player lands on or walks into is handed on: a ForestDude is
// stepped on, an icicle breaks, and a blue floor freezes the player in place for a moment.
[RequireComponent(typeof(CharacterController))]
public class CharacterMotor : MonoBehaviour {

	public Vector3 inputMoveDirection = Vector3.zero;
	public bool inputJump = false;

	public float maxSpeed = 10;
	public float groundAcceleration = 30, airAcceleration = 20;
	public float gravity = 20, maxFallSpeed = 40;
	public float jumpHeight = 1, cheatJumpHeight = 30;
	public float freezeTime = 1;

	CharacterController controller;
	Vector3 velocity;
	bool grounded, onBlueFloor;
	float frozenTimer;
	FreezingScript frozenOn;

	void Awake () { controller = GetComponent<CharacterController>(); }

	void Update () {
		Vector3 desired = frozenTimer > 0 ? Vector3.zero : inputMoveDirection * maxSpeed;
		Vector3 horizontal = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), new Vector3(desired.x, 0, desired.z), (grounded ? groundAcceleration : airAcceleration) * Time.deltaTime);
		velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
		// From v² = 2gh: jumpHeight 1 and gravity 20 give an upward speed of about 6.32.
		if(grounded && inputJump && frozenTimer <= 0) velocity.y = Mathf.Sqrt(2 * jumpHeight * gravity);
		velocity.y = Mathf.Max(velocity.y - gravity * Time.deltaTime, -maxFallSpeed);

		// Cleared before Move because OnControllerColliderHit runs during Move and sets it again
		// while the player stands on blue floor.
		onBlueFloor = false;
		CollisionFlags flags = controller.Move(velocity * Time.deltaTime);
		grounded = (flags & CollisionFlags.Below) != 0;
		// Landing on other ground after a freeze has ended lets the next blue floor freeze the
		// player again.
		if(grounded && !onBlueFloor && frozenTimer <= 0) frozenOn = null;
		if(grounded && velocity.y < 0 || (flags & CollisionFlags.Above) != 0 && velocity.y > 0) velocity.y = 0;

		if(frozenTimer > 0){
			frozenTimer -= Time.deltaTime;
			if(frozenTimer <= 0){
				frozenOn.unfreeze();
				GameManagerScript.playUnfreezeSound();
			}
		}
	}

	void OnControllerColliderHit (ControllerColliderHit hit) {
		bool below = hit.normal.y > 0.5f;
		ForestDudeScript dude = hit.gameObject.GetComponent("ForestDudeScript") as ForestDudeScript;
		if(dude != null && below) dude.step(transform.position);
		IcicleScript icicle = hit.gameObject.GetComponent("IcicleScript") as IcicleScript;
		if(icicle != null) icicle.trigger();
		if(below && hit.gameObject.tag == "bluefloor"){
			onBlueFloor = true;
			// While frozenOn is set, standing on blue floor does not restart the freeze.
			if(frozenOn == null){
				frozenOn = hit.gameObject.GetComponent("FreezingScript") as FreezingScript;
				frozenOn.freeze(freezeTime);
				frozenTimer = freezeTime;
			}
		}
	}

	public bool IsGrounded () { return grounded; }
	public Vector3 GetVelocity () { return velocity; }

	public void SetVelocity (Vector3 v) {
		velocity = v;
		// Cleared so that the next Update uses air acceleration and cannot jump until Move finds
		// ground again.
		grounded = false;
	}

	// After a teleport to the start: stand on the ground below, at rest.
	public void FixToGround () {
		velocity = Vector3.zero;
		RaycastHit hit;
		if(Physics.Raycast(transform.position, Vector3.down, out hit, 1000, Physics.DefaultRaycastLayers)){
			// Puts the centre half the y scale above the ground, e.g. 1 unit up for a scale of 2.
			transform.position = hit.point + Vector3.up * transform.lossyScale.y * 0.5f;
			grounded = true;
		}
	}

	public void unfreeze () {
		if(frozenOn != null) frozenOn.unfreeze();
		frozenOn = null;
		frozenTimer = 0;
	}

	public void CheatJump () {
		// cheatJumpHeight 30 with gravity 20 gives an upward speed of about 34.6.
		velocity.y = Mathf.Sqrt(2 * cheatJumpHeight * gravity);
		grounded = false;
	}
}
