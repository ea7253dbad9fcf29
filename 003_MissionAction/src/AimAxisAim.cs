/*
 * Declares two static fields, an aim layer and an aim vector, shared process-wide, plus an empty
 * Update.
 */
using UnityEngine;

public class AimAxisAim : MonoBehaviour
{
    public static int AimLayer = 0;
    public static Vector3 Aim = Vector3.zero;

    void Update()
    {
    }
}
