/*
 * Serializable string with per-platform variants, resolved through Value.
 */
using System;
using UnityEngine;

[Serializable]
public class PlatformString
{
    [SerializeField]
    private string AllPlatforms = string.Empty;

    [SerializeField]
    private string Android = string.Empty;

    [SerializeField]
    private string IOS = string.Empty;

    [SerializeField]
    private string Other = string.Empty;

    /// <summary>
    /// Returns AllPlatforms when it holds text; otherwise falls back to Other, which may itself be
    /// empty.
    /// </summary>
    public string Value
    {
        get
        {
            if(!String.IsNullOrEmpty(AllPlatforms))
            {
                return AllPlatforms;
            }
            
            return Other;
        }
    }
}
