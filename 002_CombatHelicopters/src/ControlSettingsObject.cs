/*
 * Serialized asset holding named groups, each with its own array of key-bind strings.
 */
using System;
using UnityEngine;

public class ControlSettingsObject : ScriptableObject
{
	public ControlSettingsObject.KeysGroup[] KeysGroups;

	[Serializable]
	public class KeysGroup
	{
		public string GroupName;
		public string[] KeyBinds;
	}
}
