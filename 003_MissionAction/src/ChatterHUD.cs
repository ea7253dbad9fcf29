/*
 * Keeps a short list of timed chatter lines. AddChatter evicts the oldest lines beyond
 * maximumChatterEntries, spawns a new entry with localized text and records when its CanvasGroup
 * should be fully faded. Update then lowers each entry's alpha over the last fadeTime seconds
 * before that moment. Instance is a static reference set in Start.
 */
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.HUD;

public class ChatterHUD : MonoBehaviour
{
    public GameObject chatterShowRoot;
    public Transform chatterList;
    public GameObject chatterPrefab;
    public static ChatterHUD Instance;

    public int maximumChatterEntries = 3;
    public float fadeTime = 40.0f;

    /// <summary>
    /// Maps each entry's CanvasGroup to the time its fade ends: the add time plus forTime plus
    /// fadeTime.
    /// </summary>
    Dictionary<CanvasGroup, float> timeToFade = new Dictionary<CanvasGroup, float>();

    void Start()
    {
        Instance = this;
    }

    void Update()
    {
        foreach ( CanvasGroup entry in timeToFade.Keys )
        {
            float fadeTimestamp = timeToFade[ entry ];
            // Alpha only changes inside the fade window. Example: added at 0 with forTime 120 and
            // fadeTime 40, the end is 160. Alpha is left alone before 120, is 0.5 at 140 and is no
            // longer touched after 160.
            if ( Time.time < fadeTimestamp && Time.time > fadeTimestamp - fadeTime )
            {
                entry.alpha = 1.0f * Mathf.Max( 0.0f, fadeTimestamp - Time.time ) / fadeTime;
            }
        }
    }

    public void ShowChatter(bool visible)
    {
        chatterShowRoot.SetActiveWithTest(visible);
    }

    public void AddChatter(string chatterCode, float forTime = 120)
    {
        // Removes children from index 0, the oldest, because new entries are moved last.
        // DestroyImmediate lowers childCount at once, which this loop needs in order to end. The
        // childCount > 0 check stops it when the maximum is zero or less.
        while ( chatterList.childCount >= maximumChatterEntries && chatterList.childCount > 0 )
        {
            Transform removeent = chatterList.GetChild(0);
            timeToFade.Remove( removeent.GetComponent<CanvasGroup>() );
            DestroyImmediate( removeent.gameObject );
        }

        var chatter = chatterPrefab.Spawn(chatterList);
        chatter.transform.SetAsLastSibling();
        chatter.transform.Find( "Text" ).GetComponent<Text>().text = Localization.Get( chatterCode );
        timeToFade.Add( chatter.GetComponent<CanvasGroup>(), Time.time + forTime + fadeTime );
    }
}
