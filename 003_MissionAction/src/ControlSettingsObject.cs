/*
 * Asset data: named groups, each listing key-binding strings, edited as a ScriptableObject.
 */
using UnityEngine;
using System;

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
