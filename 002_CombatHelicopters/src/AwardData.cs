/*
 * Serializable record of an award's ID, localization key and three sprites.
 */
using Beebyte.Obfuscator;
using System;
using UnityEngine;

[Serializable]
[Skip]
public class AwardData
{
    public int ID;
    public string LocalizationID;
    public Sprite Icon;
    public Sprite HiddenIcon;
    public Sprite MipMapIcon;
}
