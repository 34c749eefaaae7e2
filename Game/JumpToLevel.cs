/*
 * Loads the scene named by levelName when a Player-tagged collider enters this trigger.
 */
using UnityEngine;

public class JumpToLevel : MonoBehaviour
{
public string levelName;

public void Start () {
}

public void Update() {
}

public void OnTriggerEnter (Collider collider) {
	if (collider.tag == "Player"){
		Application.LoadLevel(levelName);
	}
}
}
