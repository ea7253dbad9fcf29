/*
 * Spins a rotor about its local Z axis every frame and can give it a spherical wind zone. On start
 * it gives the audio custom rolloff with a volume curve. When the helicopter three parents up has
 * audio variants for its model, it switches to a random variant clip with linear rolloff.
 */
using CombatHelicopters.Enhanced.Audio;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using UnityEngine;

public class RotorScript : MonoBehaviour
{
	public float rotorSpeed = 720;
	public float direction = 1;
	public bool useWindZone = true;
	public AnimationCurve rotorVolumeCurve;
	public WindZone windZone;
	private new AudioSource audio;

	void Awake()
	{
		if (useWindZone == false)
			return;

		// An existing WindZone is reused, and one with these spherical defaults is added only when
		// none is present.
		windZone = GetComponent<WindZone>();

		if(windZone == null)
		{
			windZone = this.gameObject.AddComponent<WindZone>();
			windZone.mode = WindZoneMode.Spherical;
			windZone.windMain = 2f;
			windZone.windTurbulence = 1;
			windZone.radius = 25;
		}
    }

	void Start()
	{
		this.SendMessageUpwards("RotorStarted", SendMessageOptions.DontRequireReceiver);

		audio = GetComponent<AudioSource>();

		if (audio != null)
		{
			var curve = EnhancedAudio.GetDefaultRotorVolumeCurve();

			// An inspector curve with fewer than two keys counts as unset, so the default curve is
			// kept.
			if (rotorVolumeCurve.keys.Length > 1)
				curve = rotorVolumeCurve;

			audio.rolloffMode = AudioRolloffMode.Custom;
			audio.maxDistance = 500;

			if (curve != null)
				audio.SetCustomCurve(AudioSourceCurveType.CustomRolloff, curve);

			// Each parent level is null-checked, so a shallower hierarchy skips the variant lookup
			// and keeps the curve setup.
			if (this.transform.parent != null && this.transform.parent.parent != null && this.transform.parent.parent.parent != null)
			{
				var photonHeli = this.transform.parent.parent.parent.GetComponent<PhotonHelicopterBase>();

				if (photonHeli != null)
				{
					var audioVariants = EnhancedAudio.GetAudioVariants(photonHeli.GetModelName());

					if (audioVariants != null && audioVariants.Variants.Count > 0)
					{
						audio.Stop();

						audio.clip = audioVariants.Variants.Random();
						audio.rolloffMode = AudioRolloffMode.Linear;
						audio.Play();
					}
				}
			}
		}
	}

	void Update()
	{
		this.transform.Rotate(Vector3.forward, direction * rotorSpeed * Time.deltaTime);
	}
}
