/*
 * Shows or hides its own object and sets the text of its GUIText.
 */
using UnityEngine;

public class MessagePrompt : MonoBehaviour {

    public bool showControllerType = false;

    public virtual void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public virtual void SetText(string text)
    {
        (GetComponent(typeof(GUIText)) as GUIText).text = text;
    }
}
