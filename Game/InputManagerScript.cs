/*
 * Declares rotation-axis choices and input source kinds, each numbered explicitly from zero.
 */
using System;
using UnityEngine;

[System.Serializable]
public enum RotaionAxes
{
	MouseXAndY = 0,
	MouseX = 1,
	MouseY = 2
}

[System.Serializable]
public enum InputType
{
	Button = 0,
	Key = 1, 
	AxisPlus = 2,
	AxisMinus = 3
}
