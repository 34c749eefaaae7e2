using System;
using UnityEngine.SceneManagement;
/*
  FOREST DUDE SCRIPT
  Does the dude creep on the player?
  Does the dude get squished? Squashed? Does he smell?
  Find out in Forest Dude Script.
*/

[System.Serializable]
public class ForestDudeScript : UnityEngine.MonoBehaviour
{
  // Behavior
  private int state = 1;
  [System.NonSerialized]
  public static UnityEngine.Transform playerHead;
  [System.NonSerialized]
  public static CharacterMotor playerMotor;

  private UnityEngine.Vector3 swallowDir;
  private UnityEngine.Vector3 deathForward;

  // Resetting
  private UnityEngine.Vector3 eulers;

  // Emoticons
  private bool canSeePlayer = false;

  // Sounds
  public UnityEngine.AudioClip[] hurtSounds;

  public virtual void reset()
  {
    if (this.transform.GetComponent<UnityEngine.Light>()) this.transform.GetComponent<UnityEngine.Light>().range = 10;
    this.state = 1;
    this.canSeePlayer = false;
    this.transform.localScale = new UnityEngine.Vector3(1, 1, 1);
    this.transform.localEulerAngles = this.eulers;
    this.transform.GetComponent<UnityEngine.Collider>().isTrigger = false;
  }

  public virtual void Start()
  {
    if (playerHead == null)
    {
      playerHead = UnityEngine.GameObject.Find("Head").transform;
      playerMotor = UnityEngine.GameObject.Find("Player").GetComponent("CharacterMotor") as CharacterMotor;
    }
    this.eulers = this.transform.localEulerAngles;
    this.reset();
  }

  // Update is called once per frame
  public virtual void Update()
  {
    // Unlike the turrets, the death shrink here pauses whenever the game is not playing.
    if (LevelManagerScript.gameState != GameState.gsPlaying) return;

    if (this.state == 0)
    {
      // We're dead
      if (!(this.transform.localScale.x <= 0))
      {
        // Wee are de-coming
        this.transform.localScale = this.transform.localScale - new UnityEngine.Vector3(1, 1, 1) * UnityEngine.Time.deltaTime * 3;
        this.transform.LookAt(this.transform.position + UnityEngine.Vector3.Lerp(this.deathForward, this.swallowDir, 1 - this.transform.localScale.x));
      } else
      {
        this.transform.localScale = new UnityEngine.Vector3(0, 0, 0);
      }
    } else
    {
      // We're alive
      UnityEngine.RaycastHit hit = default(UnityEngine.RaycastHit);

      // Raycast to see if the player is visible and intersectable.
      var direction = playerHead.position - this.transform.position;
      // Ignores layers 9, 10 and 15; unlike in DudeTurretScript, layer 8 blocks the sight line
      // here.
      int bitmask = (1 << 9) + (1 << 10) + (1 << 15);
      if ((UnityEngine.Physics.Raycast(this.transform.position, direction, out hit, float.PositiveInfinity, ~bitmask))
          && hit.collider.transform.root.tag == "Player")
      {
        // Look at the player.
        this.transform.LookAt(playerHead.position);
        if (!this.canSeePlayer) // Emoticon display
          this.canSeePlayer = true;
      } else
      {
        // Don't look at anything.
        if (this.canSeePlayer) // Emoticon display
          this.canSeePlayer = false;
      }
    }

  }

  // Called when this dude steps
  public virtual void step(UnityEngine.Vector3 pos)
  {
    // There is no alive check: every step restarts the death, replays a hurt sound and shows the
    // defeat text again.
    this.state = 0;
    // As a trigger the body no longer blocks the player; reset() turns this back.
    this.transform.GetComponent<UnityEngine.Collider>().isTrigger = true;
    this.deathForward = this.transform.forward;

    UnityEngine.Vector3 right = pos - this.transform.position;
    right = UnityEngine.Vector3.Cross(this.deathForward, right);
    // Same swallow direction as DudeTurretScript.kill, taken from the position that stepped on it.
    this.swallowDir = UnityEngine.Vector3.Normalize(UnityEngine.Vector3.Cross(right, this.deathForward)) * 5;

    // With int bounds the index always stays below hurtSounds.Length.
    this.GetComponent<UnityEngine.AudioSource>().clip = this.hurtSounds[(int)(UnityEngine.Mathf.Floor(UnityEngine.Random.Range(0, this.hurtSounds.Length)))];
    this.GetComponent<UnityEngine.AudioSource>().Play();
    LevelManagerScript.defeatAt(this.transform.position + UnityEngine.Vector3.up);
  }
}
