using UnityEngine;
using System.Collections;
/// <summary>
/// Helicopter rotor autorotation animation during start
/// </summary>
public  class StopRotorScript : MonoBehaviour {
	public float startingTime = 20f;           // Duartion of the startup phase
	public float finalSpeed = 1440f;        // Target speed (degrees per second)
	public float startingPitch = .1f;       // Initial pitch by heli engine sound
	private float direction = 1f;           // Rotor direction (-1 or 1)
	private float finalPitch = 1f;          // Final maximum pitch by heli engine sound
	private RotorScript rotor;              // Rotorscript component on main rotor
    private bool goStart;
    private float startElapsed;             // Time since goStart turned on

    /// <summary>
    /// Takes the first child of the parent that has a RotorScript, which can include this object.
    /// If none is found, rotor stays null and direction stays 1.
    /// </summary>
    private void Awake() {
        foreach (Transform child in this.transform.parent) {
			if (child.GetComponent <RotorScript>() != null) {
				rotor = child.GetComponent <RotorScript>();
				direction = rotor.direction;
				break;
			}
		}

		if (this.GetComponent <AudioSource>() != null) {
			// The clip's configured pitch is read before anything changes it, so it becomes the
			// pitch reached at the end of start-up.
			finalPitch = this.GetComponent <AudioSource>().pitch;
			if (!goStart)
				this.GetComponent <AudioSource>().enabled = false;
		}
	}

	// Increasing animation is simulating constant rotor acceleration from 0 to final speed
	private void Update() {
		if (goStart) {
            startElapsed += Time.deltaTime;
            if (startElapsed < startingTime) {
				// The ramp is measured from when goStart turned on. For example, 10 s after that
				// with startingTime 20, the speed is
				// 1440 * 10 / 20 = 720 deg/s and the pitch is 0.1 + 0.9 * 0.5 = 0.55.
				float currentSpeed = finalSpeed * startElapsed / startingTime;
				this.transform.Rotate(Vector3.forward, direction * currentSpeed * Time.deltaTime);
				if (this.GetComponent <AudioSource>() != null) {
					float currentPitch = startingPitch + (finalPitch - startingPitch) * startElapsed / startingTime;
					this.GetComponent <AudioSource>().pitch = currentPitch;
				}
			} else {
				// When start-up ends, this object is hidden and the real rotor object is shown in
				// its place.
				this.gameObject.SetActive(false);
				rotor.gameObject.SetActive(true);
			}
		}
	}

	// Cancel rotation
	private void StopRotor() {
		this.gameObject.SetActive(true);
		goStart = true;
		startElapsed = 0f;
		if (this.GetComponent <AudioSource>() != null)
			this.GetComponent <AudioSource>().enabled = true;
	}

    /// <summary>
    /// This field is static, so every instance shares it and a change affects all main rotors.
    /// </summary>
    public static float SlowRotationSpeed = 70;
    private float RotationBoostTime = 3f;
    private float RotationPauseTime = 0.5f;

    public void StartSlowRotation(float dir)
    {
        // Stopping first keeps only one spin coroutine running. This also stops any other
        // coroutine on this behaviour.
        StopSlowRotation();
        StartCoroutine(SlowRotation(dir));    
    }


    public void StopSlowRotation()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Waits 0.5 s, then speeds up in a straight line over 3 s, then spins until StopSlowRotation
    /// is called or the object is deactivated. For example, 1.5 s into the speed-up the rate is 70
    /// * 0.5 = 35 deg/s.
    /// </summary>
    IEnumerator SlowRotation(float dir)
    {
        yield return new WaitForSeconds(RotationPauseTime);
        float tElapsed = 0;

        float tEnd = RotationBoostTime;
        while (tElapsed < tEnd)
        {
            float boostFraction = tElapsed / tEnd;
            transform.Rotate(Vector3.forward, dir * SlowRotationSpeed * Time.deltaTime*boostFraction);
            tElapsed += Time.deltaTime;
            yield return null;
        }

        while (true)
        {
            transform.Rotate(Vector3.forward, dir * SlowRotationSpeed * Time.deltaTime);
            yield return null;
        }
    }
}
