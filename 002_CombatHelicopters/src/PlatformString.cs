/*
 * Holds per-platform strings set in the inspector; Value returns AllPlatforms when it is non-empty
 * and otherwise returns Other.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformString
{

    [SerializeField]
    string AllPlatforms = "";

    [SerializeField]
    string Android = "";

    [SerializeField]
    string IOS = "";

    [SerializeField]
    string Other = "";


    public string Value
    {
	    get
	    {
            if (!string.IsNullOrEmpty(AllPlatforms))
            {
                return AllPlatforms;

            }
            return Other;
		}
    }

}
