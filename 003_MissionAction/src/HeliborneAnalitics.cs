/*
 * Static helpers that pack gameplay figures into parameter dictionaries and send them as named
 * events through AnalyticsManager.Instance. Scene, helicopter and battle events put the scene,
 * model or map name into the event name, so each one gets its own event. Scene and helicopter
 * durations are converted from seconds to minutes before sending, while battle results send
 * seconds unchanged.
 */
using System.Collections.Generic;

using Beebyte.Obfuscator;
using CaltaNo;
using UnityEngine;


[Skip]
public class HeliborneAnalitics : MonoBehaviour
{
    private void Start()
    {
    }

    public static void SendSessionTime(int timeStep)
    {
        // The step becomes a label, for example 5 becomes "step_5".
        var parameters = new Dictionary<string, object>
        {
            { "time_step", string.Format("step_{0}", timeStep) },
        };
        AnalyticsManager.Instance.SendEvent("SessionTimeStep", parameters);
    }

    /// <param name="scene">use SceneManager.GetActiveScene().name</param>
    public static void SendSceneTime(string scene, float duration, int count)
    {
        // Seconds become minutes, for example 90 becomes 1.5; the event name is "SceneTime."
        // followed by the scene name.
        var durationInMinutes = duration/60;
        var eventName = string.Format("SceneTime.{0}", scene);
        var parameters = new Dictionary<string, object>
        {
            { "Duration", durationInMinutes },
            { "Count", count },
        };
        AnalyticsManager.Instance.SendEvent(eventName, parameters);
    }

    public static void SendHelicopterTime(string model, float durationInSeconds, int numberOfTimes)
    {
        // Same conversion as scene time, under "HelicopterTime." followed by the model name.
        var durationInMinutes = durationInSeconds/60;
        var eventName = string.Format("HelicopterTime.{0}", model);
        var parameters = new Dictionary<string, object>
        {
            { "Duration", durationInMinutes },
            { "NumberOfTimes", numberOfTimes },
        };
        AnalyticsManager.Instance.SendEvent(eventName, parameters);
    }

    public static void SendSquadConstructor(bool isCreatedFromScratch, bool isTroopersOpened, bool isModifiedHelicopter, bool isModifiedTroopers, bool isChanged)
    {
        // One summary of a squad-construction session; isChanged is sent under the key IsChanged.
        var parameters = new Dictionary<string, object>
        {
            { "IsCreatedFromScratch", isCreatedFromScratch },
            { "IsTroopersOpened", isTroopersOpened },
            { "IsModifiedHelicopter", isModifiedHelicopter },
            { "IsModifiedTroopers", isModifiedTroopers },
            { "IsChanged", isChanged },
        };
        AnalyticsManager.Instance.SendEvent("SquadConstructor", parameters);
    }

    public static void SendOpenSettings(int count)
    {
        // Count is the number of openings since the last send.
        var parameters = new Dictionary<string, object>
        {
            { "NumberOfTimes", count },
        };
        AnalyticsManager.Instance.SendEvent("Settings.Open", parameters);
    }

    public static void SendGraphicsSettings(int withChanges, int withoutChanges)
    {
        // Counts of graphics-settings visits that ended with changes and without changes.
        var parameters = new Dictionary<string, object>
        {
            { "WithChanges", withChanges },
            { "WithoutChanges", withoutChanges },
        };
        AnalyticsManager.Instance.SendEvent("Settings.Graphics", parameters);
    }

    public static void SendControlsSettings(int withChanges, int withoutChanges)
    {
        // Same pair of counts as the graphics event, for the controls settings.
        var parameters = new Dictionary<string, object>
        {
            { "WithChanges", withChanges },
            { "WithoutChanges", withoutChanges },
        };
        AnalyticsManager.Instance.SendEvent("Settings.Controls", parameters);
    }

    public static void SendBattleResults(string mapName, bool isTimerExpired, int durationInSeconds, int winner, int team1Score, int team2Score)
    {
        // Winner is sent as "team_" plus its number, for example 1 gives "team_1"; Duration stays
        // in seconds here.
        var eventName = string.Format("Battle.Results.{0}", mapName);
        var parameters = new Dictionary<string, object>
        {
            { "IsTimerExpired", isTimerExpired },
            { "Duration", durationInSeconds },
            { "Winner", string.Format("team_{0}", winner) },
            { "Score1", team1Score },
            { "Score2", team2Score },
        };
        AnalyticsManager.Instance.SendEvent(eventName, parameters);
    }

    public static void SendLeaveBattle(string mapName, string way, string winner, string dominatorOnScores, string dominatorOnPlayers)
    {
        // way carries the leave reason, and the other values are team labels formed by the caller.
        var eventName = string.Format("Battle.Leave.{0}", mapName);
        var parameters = new Dictionary<string, object>
        {
            { "way", way },
            { "winner", winner },
            { "dominator_on_scores", dominatorOnScores },
            { "dominator_on_players", dominatorOnPlayers },
        };
        AnalyticsManager.Instance.SendEvent(eventName, parameters);
    }
}
