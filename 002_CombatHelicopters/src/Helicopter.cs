/*
 * Holds references to a helicopter's parts and a set of movement tuning values, and switches the
 * rotors between their stopped and spinning objects and shows or hides the aim object. Update is
 * empty, so nothing in this class reads the tuning fields.
 */
using UnityEngine;

public class Helicopter : MonoBehaviour
{
	public GameObject body;
	/// <summary>
	/// Each Stop array and its matching Go array are alternatives: EnableRotor hides the Stop
	/// objects and shows the Go ones, and DisableRotor does the opposite.
	/// </summary>
	public GameObject[] rotorStop;
	public GameObject[] rotorGo;
	public GameObject[] tailRotorStop;
	public GameObject[] tailRotorGo;
	public GameObject[] rocketPod;
	public GameObject aim;

	public float defaultTangage;

	/// <summary>
	/// Each hint string sits just before the group of tuning fields it precedes, and none of the
	/// code here reads them.
	/// </summary>
	public string horhint = "Горизонтальное движение";
	public float horizontalAcceleration = 10f;
	/// <summary>
	/// With the defaults, deceleration (15) is larger than acceleration (10), so losing speed is
	/// set to happen faster than gaining it.
	/// </summary>
	public float horizontalDecceleration = 15f;
	public float horizontalMaxSpeed = 50f;

	public float horizontalMaxAngle = 15f;

	public string strhint = "Стрейф вправо-влево";
	public float strafeAcceleration = 10f;
	public float strafeDecceleration = 20f;
	public float strafeMaxSpeed = 30f;
	public float strafeMaxAngle = 30f;

	public string hythint = "Макс угол крена при рыскании";
	public float horizontalYawTiltMaxAngle = 15f;

	public string hafhint = "Макс угол наклона по тангажу вверх/вниз";
	public float horizontalAngleForcedMax = 10f;

	public string verhint = "Вертикальное движение";
	public float verticalAcceleration = 5f;
	public float verticalDecceleration = 10f;
	public float verticalMaxSpeed = 20f;

	public string yawhint = "Рыскание по горизонтали";
	public float yawAcceleration = 45f;
	public float yawLimit = 60f;

	void Update() {
	}

	public void EnableAim() {
		aim.SetActive(true);
	}

	public void DisableAim() {
		aim.SetActive(false);
	}

	/// <summary>
	/// The tail arrays are checked for null but the main rotor arrays are not, so rotorStop and
	/// rotorGo must be assigned before this is called.
	/// </summary>
	public void EnableRotor() {
		foreach (var item in rotorStop) {
			item.SetActive(false);
		}

		if (tailRotorStop != null) {
			foreach (var item in tailRotorStop) {
				item.SetActive(false);
			}
		}

		foreach (var item in rotorGo) {
			item.SetActive(true);
		}

		if (tailRotorGo != null) {
			foreach (var item in tailRotorGo) {
				item.SetActive(true);
			}
		}
	}

	/// <summary>
	/// This runs the same steps as EnableRotor with the active flags reversed, so a helicopter
	/// without tail rotors also works here.
	/// </summary>
	public void DisableRotor() {
		foreach (var item in rotorStop) {
			item.SetActive(true);
		}

		if (tailRotorStop != null) {
			foreach (var item in tailRotorStop) {
				item.SetActive(true);
			}
		}

		foreach (var item in rotorGo) {
			item.SetActive(false);
		}

		if (tailRotorGo != null) {
			foreach (var item in tailRotorGo) {
				item.SetActive(false);
			}
		}
	}
}
