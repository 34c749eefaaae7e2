/*
 * On each enable, stacks uiElements downward from y = -50 in 50-unit steps; an inactive element
 * takes the current y without advancing it, so active ones leave no gaps.
 */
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
			Vector3 pos = uiElements[i].localPosition;
			pos.y = newY;
			uiElements[i].localPosition = pos;
			
			if (uiElements[i].gameObject.activeSelf) newY -= 50;
		}
	}
}
