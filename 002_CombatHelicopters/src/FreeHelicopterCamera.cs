/*
 * Drives a spectator camera rig made of this transform, a child offset and that child's camera.
 * With no target, the rig flies freely under mouse look and keyboard thrust. A left click locks
 * onto the next helicopter from HelicopterLoader and moves the rig with it; right drag and scroll
 * then orbit and zoom, and Space drops the lock. Start records the offset and camera defaults that
 * Dispose restores before removing the component.
 */
using CombatHelicopters.Common;
using UnityEngine;

public class FreeHelicopterCamera : MonoBehaviour {
    private Transform target;

    private Transform offset;
    private Transform CameraTransform;

    private Vector3 offsetPosDefault;
    private Quaternion offsetRotDefault;

    private Quaternion cameraRotDefault;

    private Quaternion desiredRotation;

    private Transform prevHeli;


    // Use this for initialization
    void Start() {
        Cursor.visible = false;
        offset = transform.GetChild(0);

        offsetPosDefault = offset.localPosition;
        offsetRotDefault = offset.localRotation;

        // This sets a world position after the local defaults were saved, so Dispose can still
        // restore them.
        offset.position = new Vector3(0, 0, 20);

        CameraTransform = offset.GetChild(0);

        cameraRotDefault = CameraTransform.localRotation;
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.T)) {
            MakeScreenshot();
        }

        if (Input.GetMouseButtonDown(0)) {
            LockNextHeli();
        }

        if (Input.GetKeyDown(KeyCode.Space)) {
            DropHeli();
        }

        // Free flight and following exclude each other, chosen by whether a target is locked.
        if (target == null) {
            FreeFlight();
        } else {
            SmoothFollow();
        }
    }

    public void Dispose() {
        transform.rotation = Quaternion.identity;
        offset.localPosition = offsetPosDefault;
        offset.localRotation = offsetRotDefault;

        CameraTransform.localRotation = cameraRotDefault;

        Destroy(this);
    }

    void FreeFlight() {
        float h = Input.GetAxis("Mouse X") * rotationSpeed * Time.deltaTime;
        float v = -Input.GetAxis("Mouse Y") * yawSpeed * Time.deltaTime;

        // The turn toward the mouse target is capped at rotationSpeed degrees per second, then
        // eased in with a slerp factor of deltaTime / 2.5.
        desiredRotation = Quaternion.RotateTowards(desiredRotation,
            Quaternion.Euler(transform.eulerAngles.x + v, desiredRotation.eulerAngles.y + h,
            desiredRotation.eulerAngles.z), rotationSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, Time.deltaTime / 2.5f);

        float z = 0;
        float x = 0;
        float y = 0;

        if (Input.GetKey(KeyCode.W)) {
            z = speedMax.z;
        }
        // Checked after W, so holding both moves backward; Space likewise wins over LeftShift.
        if (Input.GetKey(KeyCode.S)) {
            z = -speedMax.z;
        }

        if (Input.GetKey(KeyCode.D)) {
            x = speedMax.x;
        }
        if (Input.GetKey(KeyCode.A)) {
            x = -speedMax.x;
        }

        if (Input.GetKey(KeyCode.LeftShift)) {
            y = -speedMax.y;
        }
        if (Input.GetKey(KeyCode.Space)) {
            y = speedMax.y;
        }

        // Each axis ramps toward its target: holding W from rest reaches 40 forward after 4
        // seconds at acceleration 10.
        speed.x = Mathf.MoveTowards(speed.x, x, Time.deltaTime * acceleration.x);
        speed.y = Mathf.MoveTowards(speed.y, y, Time.deltaTime * acceleration.y);
        speed.z = Mathf.MoveTowards(speed.z, z, Time.deltaTime * acceleration.z);
        Debug.Log("speed = " + speed);
        // Translate uses the rig's local axes, so thrust follows its facing.
        transform.Translate(speed * Time.deltaTime);
    }

    void SmoothFollow() {
        if (target == null) {
            return;
        }

        if (Input.GetMouseButton(1)) {
            // Right drag pitches the offset around the rig and yaws the rig, both at 40 degrees
            // per second per axis unit.
            offset.RotateAround(transform.position, transform.right, -Input.GetAxis("Mouse Y") * 40 * Time.deltaTime);
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y + Input.GetAxis("Mouse X") * 40 * Time.deltaTime, transform.eulerAngles.z);
        }

        var scroll = Input.GetAxis("Mouse ScrollWheel");

        if (scroll != 0) {
            // Each scroll unit moves the offset 7 units along its own forward axis.
            offset.Translate(7 * (Vector3.forward * scroll));
        }
        CameraTransform.LookAt(target);
    }

    void LockNextHeli() {
        prevHeli = PickNextHeli(prevHeli);

        // With no helicopter found, the current target is kept.
        if (prevHeli != null) {
            target = prevHeli;
            target.gameObject.GetComponent<ModelBehaviour>().MoveTogether(transform);
        }
    }

    Transform PickNextHeli(Transform current) {
        bool found = false;

        // Returns the helicopter after current in key order, or the first when current is null; if
        // current is last or absent, the second loop wraps to the first, and null comes only from
        // an empty set.
        foreach (var heli in HelicopterLoader.GetHeliTeams().Keys) {
            if (current != null) {
                if (heli == current) {
                    found = true;
                    continue;
                }
                if (found) {
                    return heli;
                }
            } else {
                return heli;
            }
        }
        foreach (var heli in HelicopterLoader.GetHeliTeams().Keys) {
            return heli;
        }
        return null;
    }

    void DropHeli() {
        if (target == null) {
            return;
        }
        // Camera bump is turned back on for the offset when following ends.
        offset.GetComponent<CameraBump>().enabled = true;
        target.gameObject.GetComponent<ModelBehaviour>().DontMoveTogether(transform);
        target = null;
    }

    void MakeScreenshot() {
        ScreenCapture.CaptureScreenshot("Heliborne_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png");
    }

    /// <summary>
    /// Turn cap in degrees per second; yawSpeed scales vertical mouse movement.
    /// </summary>
    float rotationSpeed = 75;
    float yawSpeed = 1080;

    Vector3 speed = new Vector3(0, 0, 0);
    Vector3 acceleration = new Vector3(4, 3, 10);
    Vector3 speedMax = new Vector3(30, 15, 40);
}
