/*
 * Serializable holder for two float values, both defaulting to 7.62.
 */
using System;
using UnityEngine;

[Serializable]
public class ArmorValue 
{
	public float full = 7.62f;
	public float none = 7.62f;
}
