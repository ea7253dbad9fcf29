/*
 * Measures how long the local player flies each helicopter model and reports it through
 * SendHelicopterTime. A record starts when CombatStatistics reports a helicopter chosen for the
 * local player's ID, and it stops when that helicopter is lost. An active-scene change also stops
 * the record. The three subscriptions are made in Start after base.Start, and they are removed in
 * OnDestroy before base.OnDestroy.
 */
using Beebyte.Obfuscator;
using UnityEngine.SceneManagement;

using Scene = UnityEngine.SceneManagement.Scene;
using CombatHelicopters.Photon;

/// <summary>
/// Send data about the time a player is playing with this helicopter.
/// </summary>
[Skip]
public class HelicoptersAnalytics : AutocachedAnalytics<ScenesAnalytics>
{
    /// <summary>
    /// Uses its own key, different from the ScenesAnalytics key.
    /// </summary>
    protected override string PlayerPrefsKey { get { return "Analytics.HelicoptersAnalytics"; } }

    protected override void SendData(string name, float duration, int numberOfTimes)
    {
        HeliborneAnalitics.SendHelicopterTime(name, duration, numberOfTimes);
    }

    /// <summary>
    /// Events for other players are ignored; the record is named after the model, so time is
    /// grouped per helicopter model.
    /// </summary>
    public void OnHelicopterWasChosen(CombatStatistics.PlayerRecord record)
    {
        if (record.ID == PhotonStarter.Ref.LocalPlayerId())
        {
            StartRecord(record.Model);
        }
    }

    public void OnHelicopterWasLost(CombatStatistics.PlayerRecord record)
    {
        if (record.ID == PhotonStarter.Ref.LocalPlayerId())
        {
            StopRecord();
        }
    }

    protected void Start()
    {
        base.Start();

        CombatStatistics.OnHelicopterWasChosen += OnHelicopterWasChosen;
        CombatStatistics.OnHelicopterWasLost += OnHelicopterWasLost;
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    /// <summary>
    /// Only the instance for which IsItOriginal holds stops the record.
    /// </summary>
    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        // This is a fix for a case, when the scene is changed without notification in the CombatStatistics.
        if (IsItOriginal)
        {
            StopRecord();
        }
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        CombatStatistics.OnHelicopterWasChosen -= OnHelicopterWasChosen;
        CombatStatistics.OnHelicopterWasLost -= OnHelicopterWasLost;
        base.OnDestroy();
    }
}
