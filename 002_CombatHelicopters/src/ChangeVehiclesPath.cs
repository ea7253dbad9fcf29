/*
 * Hands its configured path name and index to the vehicle's ResetPath when ByVehicle is called.
 */
using UnityEngine;

public class ChangeVehiclesPath : MonoBehaviour
{
    [SerializeField]
    private string Path;

    [SerializeField]
    private int Index;

    public void ByVehicle(Vehicle vehicle)
    {
        vehicle.ResetPath(Path, Index);
    }
}
