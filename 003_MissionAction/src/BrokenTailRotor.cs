using UnityEngine;

/// <summary>
/// Full speed for cooldown seconds, then linear slowdown over timeToStop, then the script removes
/// itself. The AudioSource is left in place.
/// </summary>
public class BrokenTailRotor : MonoBehaviour {
//пример: разбитый хвостовой винт крутится 5 секунд на полной скорости, потом 4 секунды замедляется и останавливается
	
	float first, second; 
	                                                                                                             
	[Tooltip("Стартовая скорость вращения сломаного винта")]
	public float rotorSpeed = 1020f;

	[Header("крутится вокруг красной оси?")]
	public bool rightVector = true;
	
	[Header("крутится вокруг синей оси?")]
	public bool forwardVector;
		
	[Header("крутится вокруг зеленой оси?")]
	public bool upVector;
		
	[Tooltip("Через сколько секунд начать торможение вращения")]
	public float cooldown = 5f;

	[Tooltip("Сколько секунд требуется, чтобы вращение полностью остановилось")]
	public float timeToStop = 4f;

	void Start(){
		first = Time.time + cooldown; 					//пераое "сколько секунд еще крутиться"
		second = Time.time + cooldown + timeToStop;		//плюс "сколько до прекращения крутиться"
	}
	
	void Update(){

		// The axis is picked by priority: right, then forward, then up. With no flag set the
		// vector is zero and nothing turns.
		Vector3 rot = rightVector ? Vector3.right : (forwardVector ?  Vector3.forward : (upVector ? Vector3.up : Vector3.zero) );
		   
		if(Time.time < first)
			transform.Rotate (rot * rotorSpeed*Time.deltaTime);
		else if(Time.time < second){
			// For example, 1 s before the end with timeToStop 4: 1020*1/4 = 255 deg/s.
			float thisSpeed = rotorSpeed * (second-Time.time)/timeToStop; //считаем текущую скорость 
			transform.Rotate (rot * thisSpeed*Time.deltaTime); //крутимся с неёй 
		}
		else Destroy (this); //а свой скрипт уничтожаем всегда
	}
}
