/*
 * Spins the object about its local Y axis at a fixed rate, then slows the spin linearly to zero,
 * and finally removes its own AudioSource (if enabled) and then this component. Start fixes the
 * two phase boundaries once, and Update picks the phase each frame by comparing the current time
 * with them.
 */
using UnityEngine;

public class BrokenRotorScript : MonoBehaviour
{
	[Tooltip("Стартовая скорость вращения сломаного винта")]
	public float rotorSpeed = 720;
	[Tooltip("Направление вращения - туда = 1 или обратно = -1")]
	public float direction = 1;
	[Tooltip("Через сколько секунд начать торможение вращения")]
	public float cooldown = 5f;
	[Tooltip("Сколько секунд требуется, чтобы вращение полностью остановилось")]
	public float timeToStop = 4f;
	[Tooltip("Останавливать ли звук на этом же объекте, если вращение прекратилось? (срабатывает только если звук прикреплен)")]
	public bool destroyAudio = true;

	private float first;
	private float second;

	private void Start()
	{
		first = Time.time + cooldown;
		second = Time.time + cooldown + timeToStop;
	}

	private void Update()
	{
		if (Time.time < first)
		{
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + direction * rotorSpeed * Time.deltaTime, transform.localEulerAngles.z);
		}
		else if (Time.time < second)
		{
			// Speed falls linearly from rotorSpeed to zero. With timeToStop 4 and 1 second left,
			// it is 720 * 1/4 = 180 degrees per second.
			var speed = rotorSpeed * ((second - Time.time) / (timeToStop));
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + direction * speed * Time.deltaTime, transform.localEulerAngles.z);
		}
		else
		{
			if (destroyAudio && GetComponent<AudioSource>() != null)
			{
				Destroy(GetComponent<AudioSource>());
			}

			Destroy(this);
		}
	}
}
