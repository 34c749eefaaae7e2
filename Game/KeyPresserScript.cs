using UnityEngine;

/// <summary>
/// Class for a "key" that can be placed in a level that must be picked up
/// in order to pass a LockScript / Lock script communicates with KeyPresser
/// scripts
/// </summary>
public class KeyPresserScript : MonoBehaviour
{
public string id;
private Vector3 savedScale;
public InputType inputType;
	
/// <summary>
/// start
/// </summary>
	
public void Start()
{
	// Captured once in Start, so it holds the scale the object spawned with.
	savedScale = transform.localScale;
}

/// <summary>
/// update
/// </summary>
	
public void Update()
{					
	
}
}
