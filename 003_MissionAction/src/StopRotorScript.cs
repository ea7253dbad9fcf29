using UnityEngine;
using System.Collections;

public class StopRotorScript : MonoBehaviour {
	//объект включен раньше работающего винта; винт включается только когда объект выключается

	public static float SlowRotationSpeed = 70f;
	const float RotationBoostTime = 3f; //time to put speed to max
	const float RotationPauseTime = 0.5f;

	RotorScript rotor = null;
	bool goStart = false;
	float startElapsed = 0f; //time since goStart turned on
	
	public float startingTime = 20f; //сколько ротор раскручивается
	public float finalSpeed = 1440f; //конечная скорость
	public float startingPitch = 0.1f; //начальный питч
	float direction = 1f;		//направление вращения остается таким же как у основного ротора
	float finalPitch = 1f; //будет засекан

	/// <summary>
	/// Needs a parent. It takes the first sibling that has a RotorScript.
	/// </summary>
	void Awake () {
		//нужно направление вращения; на него лучше смотреть не в corpse control (там настраивают другие параметры), а в компоненте Rotor
		foreach(Transform child in transform.parent){
			if(child.GetComponent<RotorScript>()!=null) {
				rotor = child.GetComponent<RotorScript>();
				direction = rotor.direction;
				break;
			}
		}
		if(GetComponent<AudioSource>()!=null) {
			// Read the pitch before the source is disabled, because it is the target of the pitch
			// ramp.
			finalPitch = GetComponent<AudioSource>().pitch; //считаем финальный питч, кооторый будет на звуке ротора
			if(!goStart) GetComponent<AudioSource>().enabled = false; //если это обычный кусочек - выключаем его звук
		}
	}

	void Update () {
		if(!goStart) return; //если просто кусочек - ничего не делаем, он скрипт лишь отображает
		startElapsed += Time.deltaTime;
		if(startElapsed<startingTime) { //крутим пока не закончится время
			// The ramp is measured from when goStart turned on. For example, 10 s after that
			// with startingTime 20: 1440*10/20 = 720 deg/s.
			float speed = finalSpeed * startElapsed / startingTime;
			transform.Rotate(Vector3.forward, direction * speed * Time.deltaTime);
			if(GetComponent<AudioSource>()!=null) { //если есть одиночный звук - меняем его питч
				// For example, at 10 s of 20: 0.1 + 0.9*0.5 = 0.55.
				float thisPitch = startingPitch + (finalPitch - startingPitch) * startElapsed / startingTime;
				GetComponent<AudioSource>().pitch = thisPitch;
			}
		}
		else { //выключаем объект, включаем настоящий ротор
			gameObject.SetActive(false);
			rotor.gameObject.SetActive(true);
		}
	}

	//такая функция вызывается когда все уже выключилось (горючее кончилось и тп) но еще продолжают крутиться неостановившиеся объекты
	//т.е вращения вроде бы нет и задачей является дождаться момента нулевой скорости ротора, чтобы начнал работать этот скрипт (главное чтобы главный корпус выключился сразу)
	void StopRotor(){
		// This activates the object and its sound. The spin-up happens in Update.
		gameObject.SetActive(true); //объект включаем
		goStart = true;
		startElapsed = 0f;
		if(GetComponent<AudioSource>()!=null) GetComponent<AudioSource>().enabled = true;
	}
	
	public void StartSlowRotation(float dir) {
		// Stops any running ramp first so that only one SlowRotation turns the object at a time.
		StopSlowRotation();
		StartCoroutine( SlowRotation(dir) );
	}

	public void StopSlowRotation() {
		// This stops every coroutine on this component, not only SlowRotation.
		StopAllCoroutines();
	}

	/// <summary>
	/// Waits 0.5 s, ramps linearly up to SlowRotationSpeed over 3 s, then spins forever until
	/// StopSlowRotation. SlowRotationSpeed is static, so it is shared by every instance.
	/// </summary>
	System.Collections.IEnumerator SlowRotation(float dir) {
		yield return new WaitForSeconds(RotationPauseTime);
		float elapsed = 0;
		while(elapsed < RotationBoostTime) {
			float factor = elapsed / RotationBoostTime;
			transform.Rotate(Vector3.forward, dir * SlowRotationSpeed * Time.deltaTime * factor);
			elapsed += Time.deltaTime;
			yield return null;
		}
		while(true) {
			transform.Rotate(Vector3.forward, dir * SlowRotationSpeed * Time.deltaTime);
			yield return null;
		}
	}
}
