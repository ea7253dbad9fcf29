/*
 * Plays the clips in random order on the attached AudioSource, picking again each time playback
 * stops.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {

	public AudioClip[] clips;
    private int prevId = -1;

    // Use this for initialization
    void Start()
    {
        if (GetComponent<AudioSource>())
        {
            // Looping is off so isPlaying turns false when a clip ends, which triggers the next
            // pick.
            GetComponent<AudioSource>().loop = false;
        }
		
	}
	
	// Update is called once per frame
	void Update ()
    {
        if(GetComponent<AudioSource>())
        {
            if (!GetComponent<AudioSource>().isPlaying)
            {
                int id = UnityEngine.Random.Range(0, clips.Length);
                // Redraws until the clip differs from the last one; with a single clip the loop is
                // skipped and it repeats.
                while(id == prevId && clips.Length > 1)
                {
                    id = UnityEngine.Random.Range(0, clips.Length);
                }
                prevId = id;
                GetComponent<AudioSource>().clip = clips[id];
                GetComponent<AudioSource>().Play();
            }
        }
	}

}
