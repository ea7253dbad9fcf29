/*
 * Flashes a friendly-fire warning for ShowTime seconds. Each call restarts the timer, so repeated
 * hits keep it visible until ShowTime after the last one.
 */
using Rewired;
using UnityEngine;

public class FriendlyFireHUD : MonoBehaviour
{
    [SerializeField] private GameObject WarningObject = null;
    public float ShowTime = 1.5f;

    public void Init()
    {
        HideWarning();
    }

    public void FriendlyFireOccured()
    {
        ShowWarning();
    }

    protected void Awake()
    {
        Init();
    }

    private void ShowWarning()
    {
        WarningObject.SetActive(true);

        // Invoke finds the method by its name string, so renaming HideWarning stops the hide from
        // running.
        CancelInvoke("HideWarning");
        Invoke("HideWarning", ShowTime);
    }

    private void HideWarning()
    {
        WarningObject.SetActive(false);
    }
}
