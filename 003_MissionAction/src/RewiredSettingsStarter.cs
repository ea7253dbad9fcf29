/*
 * Raises inspector-wired UnityEvents when this component is enabled and disabled, so other objects
 * can react to its activation.
 */
using UnityEngine;
using UnityEngine.Events;

public class RewiredSettingsStarter : MonoBehaviour
{
    public UnityEvent OnComponentEnable = new UnityEvent();
    public UnityEvent OnComponentDisable = new UnityEvent();

    private void OnEnable()
    {
        OnComponentEnable.Invoke();
    }

    private void OnDisable()
    {
        OnComponentDisable.Invoke();
    }
}
