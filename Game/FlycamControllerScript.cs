using System;
using System.Linq;
using UnityEngine.SceneManagement;
/* 
  Flycam Controller Script
  Simple WASDZ flying controller. Useful for giving players control of the camera in the title screen.
*/

[System.Serializable]
public class FlycamControllerScript : UnityEngine.MonoBehaviour
{
  private UnityEngine.CharacterController controller;
  private float floor;
  private float ceiling;

  public virtual void Awake()
  {
    this.controller = (UnityEngine.CharacterController)this.GetComponent(typeof(UnityEngine.CharacterController));
  }

  public virtual void Start()
  {
    this.floor = LevelManagerScript.GetFallHeight();
    this.ceiling = LevelManagerScript.GetCeiling();
  }

  // Update is called once per frame
  public virtual void Update()
  {
    // Translate
    var movementVector = new UnityEngine.Vector3(UnityEngine.Input.GetAxis("Horizontal"), 0, UnityEngine.Input.GetAxis("Vertical"));

    // Make sure we keep the player directed in the right direction, and clamp the speed.
    if (movementVector != UnityEngine.Vector3.zero) // Capped to about 1.
    {
      var directionLength = movementVector.magnitude;
      movementVector = movementVector / directionLength;
      directionLength = UnityEngine.Mathf.Min(1, directionLength);
      // Squaring gives finer control near the centre. Half deflection moves at a quarter speed.
      directionLength *= directionLength;
      movementVector = movementVector * directionLength;
    }

    // Apply movement
    this.controller.Move((this.transform.rotation * movementVector) * 0.2f);

    // Keep the player above the fall height, and below the ceiling height.
    if (!(this.transform.position.y >= this.floor)) this.controller.Move(UnityEngine.Vector3.up * (this.floor - this.transform.position.y));
    if (!(this.transform.position.y <= this.ceiling)) this.controller.Move(UnityEngine.Vector3.up * (this.ceiling - this.transform.position.y));
  }
}
