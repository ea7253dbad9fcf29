/*
 * Turns visual wheel transforms to match this object's WheelCollider: on frames with positive rpm
 * it rotates every listed transform about a fixed negative local axis, or, when no axis flag is
 * set, copies the collider's steer angle into their local Y. A camera distance check, run every
 * few seconds, switches this off while the camera is far away.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
[RequireComponent(typeof(WheelCollider))]
public class WheelMovement: MonoBehaviour
{
	[Header ("Каким объектам передавать кручение этого колеса")]
	public Transform[] kolesa; // объекты, которым следует сообщать о последней скорости вращения
	[Header("Коэфициент передачи числа оборотов")]
	public float coef=1; // коэффициент передачи числа оборотов
	[Header("Вращать вокруг синей оси")]
	public bool aroundForward=false; // Вращать вокруг синей оси
	[Header("Вращать вокруг красной оси")]
	public bool aroundUp=false; // Вращать вокруг красной оси
	[Header("Вращать вокруг зеленой оси")]
	public bool aroundRight=false; // Вращать вокруг зеленой оси
	
	[Space(10), Header("Период проверки необходимости визуализировать поворот колес"), SerializeField]
	private float EnableUpdatePeriod = 2f;
	private float NextEnableCheckTime = 0f;
	
	[Header("Максимальное расстояние до камеры, при котором двигать колеса (для спец. вида х4 дальше)"), SerializeField]
	private float MaxCameraDistance = 150;
	private bool RotationEnabled = true;
	
	WheelCollider wc;
	
	private Vector3 RotationVector = Vector3.zero;
	private bool IsKnownRotation = true;
	
	void Start ()
	{
		wc = GetComponent<WheelCollider>();
		// The random first delay spreads the camera checks of many wheels over different frames.
		NextEnableCheckTime = Random.Range(0f, EnableUpdatePeriod);
		
		IsKnownRotation = true;
		// Flags are checked in the order right, forward, up; the first set one wins, and the axis
		// is negated.
		if (aroundRight)
		{
			RotationVector = -Vector3.right;
		}
		else if (aroundForward)
		{
			RotationVector = -Vector3.forward;
		}
		else if (aroundUp)
		{
			RotationVector = -Vector3.up;
		}
		else
		{
			// With no flag Update copies steerAngle instead of spinning.
			IsKnownRotation = false;
		}
	}
	
	void Update ()
	{
		// Only positive rpm updates the visuals, so stopped or reversing wheels are left as they
		// are, steer copying included.
		if (wc.rpm > 0 && kolesa != null) {
			CheckEnableRotation();
			
			if (RotationEnabled) {
				// Degrees per second: rpm 60 with coef 1 gives 360, which is 7.2 degrees in a 0.02
				// s frame.
				float rotSpeed = coef * 360f * (wc.rpm/60f);
				float rot = rotSpeed * Time.deltaTime;
				
				Vector3 newRot = RotationVector * rot;
				
				foreach (Transform kolo in kolesa) {
					if (kolo == null) continue;
					
					if (IsKnownRotation)
					{
						kolo.Rotate(newRot);
					}
					else
					{
						Vector3 newRotation = kolo.localEulerAngles;
						newRotation.y = wc.steerAngle;
						kolo.localEulerAngles = newRotation;
					}
				}
			}
		}
	}
	
	void CheckEnableRotation ()
	{
		NextEnableCheckTime -= Time.deltaTime;
		if (NextEnableCheckTime <= 0) {
			CameraController cc = PhotonHelicopterBase.CameraController;
			float MaxDist = MaxCameraDistance;
			// Outside third person the range is four times larger, 600 with the default 150.
			if (!cc.IsThirdPerson) {
				MaxDist *= 4;
			}
			
			RotationEnabled = Vector3.Distance(transform.position, cc.transform.position) < MaxDist;
			NextEnableCheckTime = EnableUpdatePeriod;
		}
	}
}
