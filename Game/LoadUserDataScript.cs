/*
 * On Awake, logs a message and has GameManagerScript initialize the player.
 */
using UnityEngine;

public class LoadUserDataScript : MonoBehaviour {

	// Use this for initialization
	public virtual void Awake () {
        Debug.Log("load user data scrhipt!");
        GameManagerScript.initializePlayer();
	}
}
