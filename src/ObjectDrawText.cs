/*
 * Draw accepts a position, text, distance and colour, but its body is empty.
 */
using System;
using UnityEngine;
using ZALVATIA;

[System.Serializable]
public class ObjectDrawText
{
	public static GUIStyle style;

	public static void Draw (Vector3 pos, string text, float distance, Color c)
	{
	}
}
