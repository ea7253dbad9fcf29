/*
 * Holds a cargo crate's per-state visuals, effect prefabs and hook connection point, and keeps
 * only the visual matching the state from CargoBehaviour active. It also reports the crate root's
 * position relative to the connection point, which CargoBehaviour uses as rope length and anchor
 * when attaching.
 */
using UnityEngine;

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
            case CargoBehaviour.CargoState.CARGO_DESTROYED:
                MakeSureStateIsActive(destroyedState);
                break;
            default:
                Debug.LogError("CargoContainer.SwitchState newState is " + CargoBehaviour.CargoState.CARGO_UNKNOWN + ", wtf?");
                break;
        }
    }

    /// <summary>
    /// Deployed and connected visuals are required, but falling and destroyed may be unassigned, in
    /// which case switching to that state only turns the other visuals off.
    /// </summary>
    void MakeSureStateIsActive(GameObject stateObject)
    {
        deployedState.SetActiveWithTest(deployedState == stateObject);
        connectedState.SetActiveWithTest(connectedState == stateObject);
        if (fallingState != null)
        {
            fallingState.SetActiveWithTest(fallingState == stateObject);
        }
        if (destroyedState != null)
        {
            destroyedState.SetActiveWithTest(destroyedState == stateObject);

        }
    }
    public Vector3 GetConnectionToBaseDifference()
    {
        // Crate root in the connection point's local space, e.g. a root 8 units below an
        // unrotated, unscaled connection point gives (0, -8, 0).
        return connectionPoint.InverseTransformPoint(this.transform.position);
    }

    void OnDrawGizmosSelected()
    {
        if (connectionPoint != null)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(connectionPoint.position, 1f);
        }
    }
}
