/*
 * Re-broadcasts the component's enable and disable as two UnityEvents, so listeners wired in the
 * inspector can react to them.
 */
using UnityEngine;
using UnityEngine.Events;
using Rewired;

namespace CombatHelicopters.GUI
{
  public class RewiredSettingsStarter : MonoBehaviour
  {
    private void OnEnable()
    {
      OnComponentEnable.Invoke();
    }

    private void OnDisable()
    {
      OnComponentDisable.Invoke();
    }

    public UnityEvent OnComponentEnable = new UnityEvent();
    public UnityEvent OnComponentDisable = new UnityEvent();
  }
}
