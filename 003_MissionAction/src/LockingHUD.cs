/*
 * Component whose DrawLocking method has an empty body and does nothing.
 */
using UnityEngine;

public class LockingHUD : MonoBehaviour
{
    public void DrawLocking()
    {
    }
}
