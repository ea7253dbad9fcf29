/*
 * Singleton holding an application id, an optional Steam id and two counters; its awake hook does
 * nothing.
 */
using JEM.Unity.Common;
using UnityEngine;

public sealed class DiscordRichPresence : JEMSingletonBehaviour<DiscordRichPresence> {
    public string applicationId;
    public string optionalSteamId;
    public int clickCounter;
    public int callbackCalls;

    protected override void OnAwake() {
    }
}
