/*
 * Trigger for the Player-tagged collider: it can fade out the music and, when endGame is set,
 * reports the exit and loads the credits scene.
 */
using UnityEngine;

public class MiscScript : MonoBehaviour {

	public bool endGame = false;

	public bool musicOff = false;

	// Use this for initialization
	public virtual void Start () { }

	// Update is called once per frame
	public virtual void Update () { }

	public virtual void OnTriggerEnter(Collider collider)
	{
		if (collider.tag == "Player")
		{
			if (musicOff)
				GameManagerScript.gameMusic.panVolume(0, 3);

			if ( endGame )
			{
				LevelManagerScript.exitReached(true);
                Application.LoadLevel("credits");
            }
		}
	}
}
