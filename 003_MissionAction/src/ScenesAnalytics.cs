/*
 * Times each active scene and reports it through SendSceneTime: a record starts for the scene
 * active at Start, and every active-scene change closes the current record and opens one for the
 * new scene.
 */
using Beebyte.Obfuscator;
using UnityEngine.SceneManagement;

using Scene = UnityEngine.SceneManagement.Scene;

/// <summary>
/// Send info about a scene.
/// </summary>
[Skip]
public class ScenesAnalytics : AutocachedAnalytics<ScenesAnalytics>
{
    protected override string PlayerPrefsKey { get { return "Analytics.ScenesAnalytics"; } }

    protected override void SendData(string name, float duration, int numberOfTimes)
    {
        HeliborneAnalitics.SendSceneTime(name, duration, numberOfTimes);
    }

    protected void Start()
    {
        base.Start();
        StartRecord(SceneManager.GetActiveScene().name);
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene currentScene)
    {
        // Stopping first closes the previous scene's time before the next record opens.
        StopRecord();
        StartRecord(currentScene.name);
    }

    private void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        base.OnDestroy();
    }
}
