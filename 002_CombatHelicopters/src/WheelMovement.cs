/*
 * Turns the visual wheel transforms to follow the WheelCollider on the same object. Start picks a
 * local axis from the flags, checking right first, then forward, then up. If none of the flags is
 * set, Update instead copies the collider's steer angle into each transform's local Y. Every
 * EnableUpdatePeriod seconds, the wheels stop being animated once they are farther from the camera
 * than the allowed distance.
 */
using UnityEngine;

[Beebyte.Obfuscator.Skip]
[RequireComponent(typeof(WheelCollider))]
public class WheelMovement : MonoBehaviour 
{
	[Header("Каким объектам передавать кручение этого колеса")]
	public Transform[] kolesa;
	[Header("Вращать вокруг синей оси")]
	public bool aroundForward;
	[Header("Вращать вокруг красной оси")]
	public bool aroundUp;
	[Header("Вращать вокруг зеленой оси")]
	public bool aroundRight;
	[Header("Коэфициент передачи числа оборотов")]
	public float coef = 1;

	[Space(10f)]
	[Header("Период проверки необходимости визуализировать поворот колес")]
	[SerializeField] private float EnableUpdatePeriod = 2.0f;

	[Header("Максимальное расстояние до камеры, при котором двигать колеса (для спец. вида х4 дальше)")]
	[SerializeField] private float MaxCameraDistance = 150f;

	private Vector3 RotationVector = Vector3.zero;
	private bool IsKnownRotation = true;
	private bool RotationEnabled = true;

	private float NextEnableCheckTime;
    private WheelCollider wc;

	void Start()
	{
		wc = GetComponent<WheelCollider>();
        // A random first delay keeps wheels from all running the camera check on the same frame.
        NextEnableCheckTime = Random.Range(0, EnableUpdatePeriod);

		IsKnownRotation = true;
		if (aroundRight)
			RotationVector = -Vector3.right;
		else
			if (aroundForward)
				RotationVector = -Vector3.forward;
			else
				if (aroundUp)
					RotationVector = -Vector3.up;
				else
					IsKnownRotation = false;
	}
	
	void Update()
	{
		// Nothing moves at zero or negative rpm, so the wheels don't turn while reversing.
		if (wc.rpm > 0.0f && kolesa != null)
		{
			CheckEnableRotation();

			if (RotationEnabled)
			{
				// Converts rpm to degrees this frame: 60 rpm, coef 1 and 0.02 s give 7.2 degrees.
				float rate = coef * 360 * (wc.rpm / 60) * Time.deltaTime;
				Vector3 rot = RotationVector * rate;
				
				foreach (Transform koleso in kolesa)
					if (koleso != null)
					{
						if (IsKnownRotation)
							koleso.Rotate(rot); //абсолютная оборотка
						else
						{
							Vector3 wheelrot = koleso.localEulerAngles;
							wheelrot.y = wc.steerAngle;
							koleso.localEulerAngles = wheelrot;
						}
					}
			}
		}
	}

	private void CheckEnableRotation()
	{
		NextEnableCheckTime -= Time.deltaTime;

		if (NextEnableCheckTime <= 0f)
		{
			CameraController cam = PhotonHelicopterBase.CameraController;
			float distVisible = MaxCameraDistance;

			// Outside third-person view the visible range is four times larger, e.g. 600 instead
			// of 150.
			if (!cam.IsThirdPerson)
				distVisible *= 4f;

			RotationEnabled = Vector3.Distance(transform.position, cam.transform.position) < distVisible;
			NextEnableCheckTime = EnableUpdatePeriod;
		}
	}
}
