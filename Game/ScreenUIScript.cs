using UnityEngine;
using UnityEngine.UI;

// The on-screen button labels of the main menu.
public class ScreenUIScript : MonoBehaviour {

	public Text backText, moveText, selectText;

	/// <summary>
	/// All three labels must be assigned; a missing one throws.
	/// </summary>
	public void SetTexts(string back, string move, string select){
		backText.text = back;
		moveText.text = move;
		selectText.text = select;
	}
}
