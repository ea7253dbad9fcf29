using UnityEngine;

/// <summary>
/// Spins the local Y angle at full speed for cooldown seconds, slows linearly to zero over
/// timeToStop, then removes itself and optionally its AudioSource.
/// </summary>
public class BrokenRotorScript : MonoBehaviour {
//пример: разбитый винт крутится 5 секунд на полной скорости, потом 4 секунды замедляется и останавливается

	float first, second;

	[Tooltip("Стартовая скорость вращения сломаного винта")]
	public float rotorSpeed = 720f;
	[Tooltip("Направление вращения - туда = 1 или обратно = -1")]
	public float direction = 1f;
	[Tooltip("Через сколько секунд начать торможение вращения")]
	public float cooldown = 5f;
	[Tooltip("Сколько секунд требуется, чтобы вращение полностью остановилось")]
	public float timeToStop = 4f;
	[Tooltip("Останавливать ли звук на этом же объекте, если вращение прекратилось? (срабатывает только если звук прикреплен)")]
	public bool destroyAudio = true;

	void Start(){
		// Both deadlines are fixed once at Start, so changing cooldown or timeToStop later has no
		// effect.
		first = Time.time + cooldown; 					//пераое "сколько секунд еще крутиться"
		second = Time.time + cooldown + timeToStop;		//плюс "сколько до прекращения крутиться"
	}

	void Update(){

		if(Time.time < first)
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + direction*rotorSpeed*Time.deltaTime, transform.localEulerAngles.z);
		else if(Time.time < second){
			// Speed falls linearly to zero, e.g. 2 s before the end with timeToStop 4: 720*2/4 =
			// 360 deg/s. With timeToStop 0 this branch is never reached, so there is no division
			// by zero.
			float thisSpeed = rotorSpeed * (second-Time.time)/timeToStop; //считаем текущую скорость 
			transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y + direction * thisSpeed*Time.deltaTime, transform.localEulerAngles.z); //крутимся с неёй 
		}
		else {
			if(destroyAudio) if(GetComponent<AudioSource>()!=null) Destroy (GetComponent<AudioSource>()); //если надо то уничтожаем аудио
			Destroy (this); //а свой скрипт уничтожаем всегда
		}
	}
}
