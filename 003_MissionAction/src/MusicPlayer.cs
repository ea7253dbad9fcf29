/*
 * Plays a randomly chosen clip whenever the AudioSource on this object is idle. Looping is turned
 * off at Start, so each clip ends and Update picks the next one.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour {
	
	public AudioClip[] clips;

	private int prevId = -1;

	// Use this for initialization
	void Start () {
		if (GetComponent<AudioSource>())
		{
			GetComponent<AudioSource> ().loop = false;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (GetComponent<AudioSource>() && !GetComponent<AudioSource> ().isPlaying)
		{
			int id = UnityEngine.Random.Range (0, clips.Length);
			// Keeps rerolling until the pick differs from the last clip played, so one clip never
			// plays twice in a row; with a single clip the loop is skipped.
			while(id == prevId && clips.Length > 1)
			{
				id = UnityEngine.Random.Range (0, clips.Length);
			}
			prevId = id;
			GetComponent<AudioSource> ().clip = clips [id];
			GetComponent<AudioSource> ().Play ();
		}
	}
}
