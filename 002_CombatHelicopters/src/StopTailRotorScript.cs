using UnityEngine;
using System.Collections;

/// <summary>
/// Tail rotor autorotation animaion during startup
/// </summary>
public class StopTailRotorScript : MonoBehaviour {
	public float startingTime = 20f;           // Duartion of the startup phase
	private float finalSpeed = 3240f;       // Target speed (degrees per second)
	private TailRotorScript tailrotor;      // Tailrotorscript component on tail rotor
    private bool goStart;
    private float startElapsed;             // Time since goStart turned on

    private void Awake() {
        // Stores the first child of the parent that has a TailRotorScript. If none is found, the
        // swap at the end of start-up has no target.
        foreach (Transform child in this.transform.parent) {
			if (child.GetComponent <TailRotorScript>() != null) {
				tailrotor = child.GetComponent <TailRotorScript>();
				break;
			}
		}
	}

	private void Update() {
		if (goStart) {
            startElapsed += Time.deltaTime;
            if (startElapsed < startingTime) {
				// Same ramp as the main rotor, from when goStart turned on, about the local right
				// axis. For example, 5 s after that the speed is 3240 * 5 / 20 = 810 deg/s.
				float currentSpeed = finalSpeed * startElapsed / startingTime;
				this.transform.Rotate(Vector3.right, currentSpeed * Time.deltaTime);
			} else {
				this.gameObject.SetActive(false);
				tailrotor.gameObject.SetActive(true);
			}
		}
	}

	private void StopRotor() {
		this.gameObject.SetActive(true);
		goStart = true;
		startElapsed = 0f;
	}


    private float SlowRotationSpeed = 150;
    private float RotationBoostTime = 3f;
    private float RotationPauseTime = 0.5f;

    public void StartSlowRotation(Vector3 dir)
    {
        StopSlowRotation();
        StartCoroutine(SlowRotation(dir));
    }


    public void StopSlowRotation()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Waits 0.5 s, then speeds up to 150 deg/s over 3 s and keeps spinning until stopped. The
    /// sense of rotation comes from dir.
    /// </summary>
    IEnumerator SlowRotation(Vector3 dir)
    {
        yield return new WaitForSeconds(RotationPauseTime);
        float tElapsed = 0;

        float tEnd = RotationBoostTime;
        while (tElapsed < tEnd)
        {
            float boostFraction = tElapsed / tEnd;
            transform.Rotate(dir, SlowRotationSpeed * Time.deltaTime * boostFraction);
            tElapsed += Time.deltaTime;
            yield return null;
        }

        while (true)
        {
            transform.Rotate(dir, SlowRotationSpeed * Time.deltaTime);
            yield return null;
        }
    }
}
