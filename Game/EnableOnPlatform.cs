using UnityEngine;

public class EnableOnPlatform : MonoBehaviour {
	
	public bool pcControllerEnable;
	public bool pcControllerDisable;

		
		// Use this for initialization
	void Start () {
		doShow();
	}

	public void doShow(){
		// If both flags are set, disable wins because it is applied last.
		if(pcControllerEnable) gameObject.SetActive(true);
		if(pcControllerDisable) gameObject.SetActive(false);

	}
	
	
	
		
		// Update is called once per frame
		void Update () {

	}
}
