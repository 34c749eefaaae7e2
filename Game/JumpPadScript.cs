/*
 * Launches a Player-tagged collider along the pad's up axis at strength speed through its
 * CharacterMotor, and plays the pad's sound unless audio is muted.
 */
using UnityEngine;

public class JumpPadScript : MonoBehaviour
{
public float strength = 50;

public void Start()
{
}


public void Update() {

}

public void OnTriggerEnter (Collider collider) {
	if (collider.tag == "Player"){
		CharacterMotor ch = collider.GetComponent("CharacterMotor") as CharacterMotor;
		ch.SetVelocity (transform.up*strength);
		if (GameManagerScript.classAudio.mute == false){
			GetComponent<AudioSource>().Play();
		}
	}
}
}
