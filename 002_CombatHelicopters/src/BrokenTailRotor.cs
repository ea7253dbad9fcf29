/*
 * Spins the object about one chosen local axis with Transform.Rotate, slows the spin linearly to
 * zero over timeToStop seconds, and then removes this component.
 */
using UnityEngine;

public class BrokenTailRotor : MonoBehaviour
{
	[Tooltip("Стартовая скорость вращения сломаного винта")]
	public float rotorSpeed = 1020;
	[Header("крутится вокруг красной оси?")]
	public bool rightVector = true;
	[Header("крутится вокруг синей оси?")]
	public bool forwardVector = false;
	[Header("крутится вокруг зеленой оси?")]
	public bool upVector = false;
	[Tooltip("Через сколько секунд начать торможение вращения")]
	public float cooldown = 5f;
	[Tooltip("Сколько секунд требуется, чтобы вращение полностью остановилось")]
	public float timeToStop = 4f;

	private float first;
	private float second;

	private void Start()
	{
		first = Time.time + cooldown;
		second = Time.time + cooldown + timeToStop;
	}

	private void Update()
	{
		// The flags are checked in the order right, forward, up, and the first true one wins. With
		// all three false the axis is zero, so nothing turns while the timers still run.
		var vectorForRotation = rightVector ? Vector3.right : forwardVector ? Vector3.forward : upVector ? Vector3.up : Vector3.zero;

		if (Time.time < first)
		{
			this.transform.Rotate(vectorForRotation * rotorSpeed * Time.deltaTime);
		}
		else if (Time.time < second)
		{
			var speed = rotorSpeed * ((second - Time.time) / (timeToStop));
			this.transform.Rotate(vectorForRotation * speed * Time.deltaTime);
		}
		else
		{
			Destroy(this);
		}
	}
}
