using UnityEngine;
using System.Collections;

/// <summary>
/// Tail-rotor version of StopRotorScript. It has a fixed top speed and no sound or direction. When
/// the ramp ends it activates the first sibling TailRotorScript.
/// </summary>
public class StopTailRotorScript : MonoBehaviour {
	//объект включен раньше работающего винта; винт включается только когда объект выключается
	
	const float finalSpeed = 3240f; //конечная скорость
	const float SlowRotationSpeed = 150f;
	const float RotationBoostTime = 3f; //time to put speed to max
	const float RotationPauseTime = 0.5f;

	TailRotorScript tailrotor = null;
	bool goStart = false;
	float startElapsed = 0f; //time since goStart turned on

	public float startingTime = 20f; //сколько ротор раскручивается

	void Awake () {
		//ищем настоящий хвостовой винт среди соседних объектов
		foreach(Transform child in transform.parent){
			if(child.GetComponent<TailRotorScript>()!=null) {
				tailrotor = child.GetComponent<TailRotorScript>();
				break;
			}
		}
	}
	
	void Update () {
		if(!goStart) return; //если просто кусочек - ничего не делаем, он скрипт лишь отображает
		startElapsed += Time.deltaTime;
		if(startElapsed<startingTime) { //крутим пока не закончится время
			// For example, 5 s after goStart with startingTime 20: 3240*5/20 = 810 deg/s around local
			// X.
			float speed = finalSpeed * startElapsed / startingTime; 
			transform.Rotate(Vector3.right, speed * Time.deltaTime);
		}
		else { //выключаем объект, включаем настоящий ротор
			gameObject.SetActive(false);
			tailrotor.gameObject.SetActive(true);
		}
	}
	
	//такая функция вызывается когда все уже выключилось (горючее кончилось и тп) но еще продолжают крутиться неостановившиеся объекты
	//т.е вращения вроде бы нет и задачей является дождаться момента нулевой скорости ротора, чтобы начнал работать этот скрипт (главное чтобы главный корпус выключился сразу)
	void StopRotor(){
		gameObject.SetActive(true); //объект включаем
		goStart = true;
		startElapsed = 0f;
	}

	public void StartSlowRotation(Vector3 dir) {
		// Stops any earlier ramp first, so the rotations never stack.
		StopSlowRotation();
		StartCoroutine( SlowRotation(dir) );
	}
	
	public void StopSlowRotation() {
		StopAllCoroutines();
	}
	
	/// <summary>
	/// dir is a local-space axis. The object waits 0.5 s, ramps to 150 deg/s over 3 s, then spins
	/// until stopped.
	/// </summary>
	System.Collections.IEnumerator SlowRotation(Vector3 dir) {
		yield return new WaitForSeconds(RotationPauseTime);
		float elapsed = 0;
		while(elapsed < RotationBoostTime) {
			float factor = elapsed / RotationBoostTime;
			transform.Rotate(dir, SlowRotationSpeed * Time.deltaTime * factor);
			elapsed += Time.deltaTime;
			yield return null;
		}
		while(true) {
			transform.Rotate(dir, SlowRotationSpeed * Time.deltaTime);
			yield return null;
		}
	}
}
