/*
 * Singleton component that requires a DiscordClient on the same GameObject and exposes inspector
 * toggles; its awake hook does nothing.
 */
using UnityEngine;
using Discord;
using JEM.Unity.Common;

[RequireComponent(typeof(DiscordClient))]
public sealed class DiscordManager : JEMSingletonBehaviour<DiscordManager>
{
    #region Inspector
    [Header("Использовать ли дискорд вообще")]
    public bool UseDiscord = true;

    [SerializeField]
    private bool UseSDK = true;

    [SerializeField]
    private bool PrintSdkLogs = false;
    #endregion

    protected override void OnAwake()
    {
    }
}
