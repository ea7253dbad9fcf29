/*
 * Shows WarningObject when friendly fire occurs and hides it ShowTime seconds later. Each new call
 * cancels the pending hide and restarts the timer, so repeated hits keep it visible. Invoke finds
 * HideWarning by its name.
 */
namespace CombatHelicopters.HUD.Game
{
    using UnityEngine;

    public class FriendlyFireHUD : MonoBehaviour
    {
        public float ShowTime = 1.5f;

        [SerializeField]
        private GameObject WarningObject;

        public void Init ()
        {
            HideWarning ();
        }

        public void FriendlyFireOccured ()
        {
            ShowWarning ();
        }

        protected void Awake ()
        {
            Init ();
        }

        private void ShowWarning ()
        {
            WarningObject.SetActive (true);

            CancelInvoke ("HideWarning");
            Invoke ("HideWarning", ShowTime);
        }

        private void HideWarning ()
        {
            WarningObject.SetActive (false);
        }
    }
}
