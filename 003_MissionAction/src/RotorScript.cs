using UnityEngine;

/// <summary>
/// Main rotor. It spins around local forward at direction*rotorSpeed deg/s.
/// </summary>
public class RotorScript : MonoBehaviour {
	public AnimationCurve rotorVolumeCurve;
	AudioSource audio;
	public float rotorSpeed = 720f;
	public float direction=1f; //направление вращения: по часовой или против
	
	void Start () 
	{
		//сообщаем родительским объектам, что винт заработал
		SendMessageUpwards("RotorStarted", SendMessageOptions.DontRequireReceiver);	
		
		audio = GetComponent<AudioSource>();
		if(audio!=null)
		{
				AnimationCurve curve = AudioData.GetDefaultRotorVolumeCurve();
				// The inspector curve is used only if it has at least two keys; otherwise the
				// shared default is used.
				if(this.rotorVolumeCurve.keys.Length>1)
					curve = this.rotorVolumeCurve;
				
				audio.rolloffMode = AudioRolloffMode.Custom;
				audio.maxDistance = 500f;
				audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, curve);
					
				
			// The helicopter must be exactly three levels up. At any other depth the clip and the
			// custom rolloff stay as they are.
			if(transform.parent!=null) 
			if(transform.parent.parent!=null) 
			if(transform.parent.parent.parent!=null) //то есть ротор внутри модели внутри какой то подгруппы внутри вертолета, который выше
			if(transform.parent.parent.parent.GetComponent<PhotonHelicopterBase>()!=null) 
			{
				PhotonHelicopterBase h = transform.parent.parent.parent.GetComponent<PhotonHelicopterBase>();
				
				//меняем аудиоклип на случайный из доступных данному вертолету
				string vehicle = h.GetModelName();
				AudioData.AudioVariants av = AudioData.GetAudioVariants(vehicle);
				if(av!=null) if(av.Variants.Count>0) //всё нужная инфа есть
				{
					audio.Stop();
					audio.clip = av.Variants.Random();
					audio.volume = 1f;
					audio.pitch = 1f;
					// When a variant clip is used, this replaces the custom rolloff set above.
					audio.rolloffMode = AudioRolloffMode.Linear;
					audio.Play();
				}

			}
		}
	}
	
	void Update () {
		transform.Rotate(Vector3.forward, direction*rotorSpeed * Time.deltaTime);
	}
}
