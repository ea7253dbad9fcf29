/*
 * Holds a cargo's visual variants and swaps between them: SwitchState maps each CargoBehaviour
 * state to one child object, and MakeSureStateIsActive enables it while disabling the others.
 * CargoBehaviour also reads connectionPoint for attach distances, takes rope length from
 * GetConnectionToBaseDifference, and walks colliderRoot's children when leaving a wreck.
 */
using UnityEngine;
using Color  = UnityEngine.Color;

public class CargoContainer : MonoBehaviour
{
    public Transform connectionPoint; 
    public GameObject colliderRoot;
    public GameObject deployedState;
    public GameObject connectedState;
    public GameObject fallingState;
    public GameObject destroyedState;
    public GameObject explosionEffect;
    public GameObject hardLandingEffect;
    public GameObject waterLandingEffect;


    public void SwitchState(CargoBehaviour.CargoState newState)
    {
        switch (newState)
        {
            case CargoBehaviour.CargoState.CARGO_DEPLOYED:
                MakeSureStateIsActive(deployedState);
                break;
            case CargoBehaviour.CargoState.CARGO_CONNECTED:
                MakeSureStateIsActive(connectedState);
                break;
            case CargoBehaviour.CargoState.CARGO_FALLING:
                MakeSureStateIsActive(fallingState);
                break;
            default:
                Debug.LogError("CargoContainer.SwitchState newState is " + CargoBehaviour.CargoState.CARGO_UNKNOWN + ", wtf?");
                break;
            case CargoBehaviour.CargoState.CARGO_DESTROYED:
                MakeSureStateIsActive(destroyedState);
                break;
        }
    }

    /// <summary>
    /// The deployed and connected objects are required; the falling and destroyed objects may be
    /// left unassigned.
    /// </summary>
    void MakeSureStateIsActive (GameObject stateObject)
    {
        deployedState.SetActive (deployedState == stateObject);
        connectedState.SetActive (connectedState == stateObject);
        if (fallingState != null) {
            fallingState.SetActive (fallingState == stateObject);
        }
        if (destroyedState != null) {
            destroyedState.SetActive (destroyedState == stateObject);
        }
    }

    /// <summary>
    /// Cargo base position in the connection point's local space; its magnitude becomes
    /// ropeMaxLength in CargoBehaviour.AttachTo.
    /// </summary>
    public Vector3 GetConnectionToBaseDifference()
    {
        return connectionPoint.InverseTransformPoint(transform.position);
    }

    void OnDrawGizmosSelected()
    {
        if (connectionPoint != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere (connectionPoint.position, 1f);    
        }
    }
}
