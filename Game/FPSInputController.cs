using System;
using System.Linq;
using UnityEngine.SceneManagement;
// FPS INPUT CONTROLLER
// Required Component: CharacterMotor
// Converts player input into motion sent to CharacterMotor
// Also responsible for playing sounds, collisions, and death.

[System.Serializable]
[UnityEngine.RequireComponent(typeof(CharacterMotor))]
[UnityEngine.AddComponentMenu("Character/FPS Input Controller")]
public class FPSInputController : UnityEngine.MonoBehaviour
{
  private CharacterMotor motor; // REQUIRED
  private Gun gun; // Self explanatory. This is the actual Gun object. In the current design, it is a child of the player object.
  private UnityEngine.GameObject gunObject;
  private float fallHeight = -100; // The Fall Height of the level, or where the player will respawn upon falling.
  private UnityEngine.Vector3 startPosition; // The initial position of the player.
  private float startAngle; // The y value of the euler angles of the player at the start

  private UnityEngine.Vector3 directionVector;
  private MouseLook mouseLook; // The script that controls mouse input
  private MouseLook cameraMouseLook;

  private bool shotTaken = false; // If the player has taken a shot, used to make the player shoot when playing the intro level
  private bool takeShot = false; // If the player keyboard has taken a shot, to make them shoot
  
  public UnityEngine.Transform snapTargetCircle; // The circle that appears when a target to snap towards is selected.
  private AimableScript snapTargetAimable; /// The target to snap towards
  private float snapTimer = 0; // How long the snap has been held for.

  // Use this for initialization
  public virtual void Start()
  {
    // Get the gun.
    this.gunObject = UnityEngine.GameObject.Find("Gun");
    this.gun = this.gunObject.GetComponent("Gun") as Gun;

    // Set up variables.
    this.fallHeight = LevelManagerScript.GetFallHeight();
    // The pose is recorded before resetLevel so that reset() has a spawn pose to restore.
    this.startPosition = this.transform.position;
    this.startAngle = this.transform.eulerAngles.y;

    // Reset the player.
    LevelManagerScript.resetLevel();
  }

  // Used to initialize stuff we always get
  public virtual void Awake()
  {
    this.motor = this.GetComponent("CharacterMotor") as CharacterMotor; // Get the CharacterMotor
    this.mouseLook = this.GetComponent("MouseLook") as MouseLook; // Get the Player's MouseLook script
    // Requires a child named "Main Camera" with a MouseLook, and snapTargetCircle assigned in the
    // inspector.
    this.cameraMouseLook = (this.transform.Find("Main Camera")).GetComponent("MouseLook") as MouseLook; // Get the camera's MouseLook script.

    this.snapTargetCircle.parent = null; // Detach the snap target circle from the player, so it isn't affected by the scaling of its transform.
  }

  // Resets the player to their initial state.
  public virtual void reset()
  {
    // Set the transform and angle to the initial transform and angle.
    this.snapTargetCircle.localScale = UnityEngine.Vector3.zero;

    this.transform.position = this.startPosition;
    var eulers = this.transform.eulerAngles;
    eulers.y = this.startAngle;
    this.transform.eulerAngles = eulers;
    this.motor.FixToGround();
    this.motor.unfreeze();

    // Activate the gun.
    this.gunObject.SetActive(true);
    this.gun.reset();

    // Reset necessary variables.
    this.shotTaken = false;
    this.takeShot = false;
    this.snapTargetAimable = null;
  }

  public virtual void SnapFrame()
  {
    UnityEngine.Quaternion rot = UnityEngine.Quaternion.FromToRotation(this.gun.transform.forward, this.snapTargetAimable.transform.position - this.gun.transform.position); // Radial distance between snap target and crosshair area.
    // rot is the turn that would carry the gun's forward onto the target, so applying rot to the
    // body aims the gun rather than the body's own forward. RotateTowards caps each step at 275
    // degrees per second; at 60 fps that is about 4.6 degrees per frame.
    this.transform.rotation = UnityEngine.Quaternion.RotateTowards(this.transform.rotation, rot * this.transform.rotation, UnityEngine.Time.deltaTime * 275f); // Rotate towards snap target by up to 275 degrees per second.
    this.mouseLook.Snap(); // Update the mouselook to match the new rotation.
    // The camera gets its own capped step from the same rot, computed before the body turned. This
    // means the camera's pitch also moves toward the target.
    this.cameraMouseLook.transform.rotation = UnityEngine.Quaternion.RotateTowards(this.cameraMouseLook.transform.rotation, rot * this.cameraMouseLook.transform.rotation, UnityEngine.Time.deltaTime * 275f);
    this.cameraMouseLook.Snap();
  }

  // Update is called once per frame
  public virtual void Update()
  {
    // Nothing below runs while a prompt is up, so the motor input fields keep whatever they were
    // last given.
    if (GameManagerScript.GetIsPromptShown()) return;

    // Cheatery
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetCheatKey1Down())
    {
      LevelManagerScript.exitReachedCheat();
    }

    // Invert Mouse Potential Setter
    if (UnityEngine.Input.GetKeyUp("i"))
    {
      GameManagerScript.invertMousePotential();
      this.cameraMouseLook.potentialChanged();
      this.gun.mousePotentialChanged();
    }

    // Snap
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetSnapKeyDown() && (this.snapTargetAimable = LevelManagerScript.autoAimSnap()) != null)
    {
      this.snapTimer = 1;
      this.SnapFrame();
    }

    // The timer drops 7 per second from 1. The circle's size factor 0.2 + Clamp01(timer * 0.4)
    // starts at 0.6 and settles at 0.2 after about 0.14 s. Further negative values are clamped.
    this.snapTimer -= UnityEngine.Time.deltaTime * 7;
    if (this.snapTargetAimable != null && !this.snapTargetAimable.isalive)
    {
      this.snapTargetAimable = null;
    }

    if (this.snapTargetAimable != null && this.snapTargetAimable.isalive)
    {
      if (UnityEngine.EventSystems.MyStandaloneInputModule.GetSnapKey()) this.SnapFrame();

      this.snapTargetCircle.position = this.snapTargetAimable.transform.position;
      // Scaling by distance keeps the circle at a roughly constant size on screen.
      this.snapTargetCircle.localScale = UnityEngine.Vector3.one * UnityEngine.Vector3.Distance(this.snapTargetCircle.position, this.transform.position) * (0.2f + UnityEngine.Mathf.Clamp01(this.snapTimer * 0.4f));
    } else
    {
      this.snapTargetCircle.localScale = UnityEngine.Vector3.zero;
    }

    // Lock the cursor when the trigger is pressed.
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetTriggerKeyDown()) UnityEngine.Screen.lockCursor = true;

    // Handle pressing the back key.
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetBackKeyDown())
    {
      UnityEngine.Debug.Log("GET BACK KEY UP!" + LevelManagerScript.gameState);
      if (LevelManagerScript.gameState == GameState.gsPlaying)
      {
        if (this.gun.backButtonPressed())
        {
          LevelManagerScript.toMainMenu(false); // Back to Main Menu
        }
      }
      else
      {
        LevelManagerScript.toMainMenu(false); // Back to Main Menu
      }
    }
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetRestartKeyDown())
    {
      LevelManagerScript.resetLevel();
    }

    // Reset our movement vector.
    this.directionVector.x = this.directionVector.z = 0;

    // Forward gun walking motion
    this.gun.parentVelocity = this.motor.GetVelocity();

    // The walk cycle resets when nearly stationary or airborne. Otherwise it advances by speed
    // capped at 10, so at speed 4 it gains 4 per second.
    if ((this.gun.parentVelocity.magnitude < 0.01f || !this.motor.IsGrounded())) this.gun.walkTimer = 0;
    else this.gun.walkTimer += UnityEngine.Time.deltaTime * UnityEngine.Mathf.Clamp(this.gun.parentVelocity.magnitude, 0, 10); 

    // Game state actions
    if (LevelManagerScript.gameState == GameState.gsReady) // READY STATE
    {
      if (UnityEngine.EventSystems.MyStandaloneInputModule.GetLookKeyDown()) LevelManagerScript.lookButtonPressed();
      if (UnityEngine.EventSystems.MyStandaloneInputModule.GetTriggerKeyDown() || UnityEngine.EventSystems.MyStandaloneInputModule.GetOkKeyDown() || this.takeShot) LevelManagerScript.playerForwardButton();
    }
    else if (LevelManagerScript.gameState == GameState.gsPlaying) // PLAYING STATE: Most of the game happens here.
    {
      // Reset our movement vector.
      this.directionVector.x = this.directionVector.y = 0;

      // Movement input
      this.directionVector.x += UnityEngine.EventSystems.MyStandaloneInputModule.GetAxisMoveX() * 2;
      this.directionVector.z += UnityEngine.EventSystems.MyStandaloneInputModule.GetAxisMoveY() * 2;

      // Did the player reach the bottom of the level? If so, restart the level.
      if (!(this.transform.position.y >= this.fallHeight))
      {
        GameManagerScript.playKilledByDropSound();
        LevelManagerScript.restartAfterFailure(CauseOfDeath.codFall);
      }

      if ((UnityEngine.EventSystems.MyStandaloneInputModule.GetTriggerKeyDown() || this.takeShot)) this.gun.pullTrigger(); // PULL THE TRIGGER!!!
    }
    else if (LevelManagerScript.gameState == GameState.gsFinished) // FINISHED STATE
    {
      if ((UnityEngine.EventSystems.MyStandaloneInputModule.GetOkKeyDown() || this.takeShot)) LevelManagerScript.playerForwardButton();
    }
    
    // Make sure we keep the player directed in the right direction, and clamp the speed.
    if (this.directionVector != UnityEngine.Vector3.zero) // Capped to about 1.
    {
      // Axes are doubled above, so any input past half deflection already reaches full speed. The
      // cap keeps diagonals from moving faster: (2,0,2) has length 2.83 and becomes a length-1
      // vector.
      var directionLength = this.directionVector.magnitude;
      this.directionVector = this.directionVector / directionLength;
      directionLength = UnityEngine.Mathf.Min(1, directionLength);
      this.directionVector = this.directionVector * directionLength;
    }

    // directionVector is in the player's local frame and is turned into world space here.
    this.motor.inputMoveDirection = this.transform.rotation * this.directionVector;
    this.motor.inputJump = UnityEngine.EventSystems.MyStandaloneInputModule.GetJumpKey();
    if (UnityEngine.EventSystems.MyStandaloneInputModule.GetCheatKey2Down()) this.motor.CheatJump();
  }

  // Called when the player collides with something.
  public virtual void OnCollisionEnter(UnityEngine.Collision collision)
  {
    // Collisions only count while playing.
    if (LevelManagerScript.gameState != GameState.gsPlaying) return;

    if (collision.collider.tag == "bullet")  // Don't take harm from non-bullet collisions
    {
      // This assumes the collision reports at least one contact point.
      LevelManagerScript.hitMarkerAt(collision.contacts[0].point); // Show a hitmarker at the point of the bullet hit

      if (LevelManagerScript.attemptRefund(collision.collider.gameObject))
      {
        GameManagerScript.awardHarakiriAchievement(); // Award the achievement if the refund succeeded
      }


      LevelManagerScript.restartAfterFailure(CauseOfDeath.codBullet); // Restart the level after failure.
    }
  }

  // Called when the player triggers something.
  public virtual void OnTriggerEnter(UnityEngine.Collider collider)
  {
    if (collider.tag == "end")
    {
      // The gun is hidden on reaching the exit, and reset() turns it back on.
      this.gunObject.SetActive(false);
      LevelManagerScript.exitReached();
    }
  }
}
