using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class UIScript : MonoBehaviour
{
	public RectTransform[] uiElements;
	public virtual void OnEnable ()
	{
		float newY = -50;
		
		for(int i = 0; i < uiElements.Length; i ++)
		{
			float newIndY = newY;
			Vector3 pos = uiElements[i].localPosition;
			Vector3 tempPos = pos;
			tempPos.y = newIndY;
			pos = tempPos;
			uiElements[i].localPosition = tempPos;
			
			if (uiElements[i].gameObject.activeSelf) newY -= 50;
		}
	}
}
