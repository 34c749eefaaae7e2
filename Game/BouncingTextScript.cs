using UnityEngine;

// A text that pops up where something happened ("defeated", "parry"), bounces for a moment, then hides itself.
public class BouncingTextScript : MonoBehaviour {

	/// <summary>
	/// Negative means idle; replace() starts the bounce from zero.
	/// </summary>
	float timer = -1;
	Vector3 position;

	public void replace(Vector3 pos){
		position = pos;
		transform.position = pos;
		timer = 0;
	}

	void Update () {
		if(timer < 0) return;
		timer += Time.deltaTime;
		// Lift is |sin(8t)|·(1−t)·0.5, so each bounce is lower and the lift reaches zero at t = 1
		// s.
		transform.position = position + Vector3.up * Mathf.Abs(Mathf.Sin(timer * 8)) * (1 - timer) * 0.5f;
		if(timer > 1) { timer = -1; gameObject.SetActive(false); }
	}
}
