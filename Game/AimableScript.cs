using UnityEngine;

// A target for the gun's auto-aim (LevelManagerScript.autoAimSnap): a killed one is no target until it is reset.
public class AimableScript : MonoBehaviour {

	/// <summary>
	/// kill() clears this and reset() sets it again.
	/// </summary>
	public bool isalive = true;

	public void kill(){ isalive = false; }
	public void reset(){ isalive = true; }
}
