/*
 * Shows sling-load cargo hints: a panel for cargo hooked to the local helicopter, or otherwise a
 * panel for the nearest cargo with steering advice until it can be hooked. Other code reports the
 * nearest and connected cargo through RegisterNearestCargo and RegisterConnectedCargo. Each of
 * those calls, like Show and Hide, re-runs EstablishPanels to pick which panel is visible. Update
 * repopulates the visible panel at most every 0.1 seconds and hides both panels once the
 * helicopter is missing or dead.
 */
using CombatHelicopters.Client;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.HUD.Game.WeaponsHUD
{
    public class CargoHUD : MonoBehaviour
    {
        public GameObject nearCargoPanel;
        public Text nearName;
        public Text nearCondition;
        public Text nearDrop;

        public GameObject connectedCargoPanel;
        public Text connectedName;
        public Text connectedDrop;

        /// <summary>
        /// Set in Start to the latest instance, overwriting any earlier value.
        /// </summary>
        public static CargoHUD Instance;

        VisualElements NearConditionColoring;
        VisualElements NearDropColoring;
        VisualElements ConnectedDropColoring;

        
        void Start()
        {
            Instance = this;

            this.NearConditionColoring = new VisualElements(nearCondition.gameObject);
            this.NearConditionColoring.SetListeners();

            this.NearDropColoring = new VisualElements(nearDrop.gameObject);
            this.NearDropColoring.SetListeners();

            this.ConnectedDropColoring = new VisualElements(connectedDrop.gameObject);
            this.ConnectedDropColoring.SetListeners();

            EstablishPanels();
        }

        private bool showHUD = true;

        void OnDestroy()
        {
            this.NearConditionColoring?.RemoveListeners();
            this.NearDropColoring?.RemoveListeners();
            this.ConnectedDropColoring?.RemoveListeners();
        }

        public void Show()
        {
            showHUD = true;
            EstablishPanels();
        }

        public void Hide()
        {
            showHUD = false;
            EstablishPanels();
        }

        float repopulateCooldown = 0.1f;
        float timeToRepopulate;
        void Update()
        {
            // Throttles the rest of Update to once per repopulateCooldown, e.g. roughly every
            // sixth frame at 60 fps.
            if (Time.time > timeToRepopulate)
            {
                timeToRepopulate = Time.time + repopulateCooldown;
            }
            else
            {
                return;
            }


            // Only the dead case re-runs EstablishPanels here; otherwise the panel choice changes
            // only through Start, Show, Hide and the register calls.
            if (!HelicopterAlive)
            {
                EstablishPanels();
            }

            if (connectedCargoPanel.activeSelf)
            {
                PopulateConnectedPanel();
            }
            else if (nearCargoPanel.activeSelf)
            {
                PopulateNearPanel();
            }
        }

        CargoBehaviour nearest;
        CargoBehaviour connected;
        public void RegisterNearestCargo(CargoBehaviour newNearest)
        {
            this.nearest = newNearest;

            EstablishPanels();
        }

        public void RegisterConnectedCargo(CargoBehaviour newConnected)
        {
            this.connected = newConnected;

            EstablishPanels();
        }

        void EstablishPanels()
        {
            // Connected cargo takes precedence: the near panel can be on only when nothing is
            // connected.
            this.connectedCargoPanel.SetActive(showHUD && HelicopterAlive && connected != null);
            this.nearCargoPanel.SetActive(showHUD && HelicopterAlive && connected == null && nearest != null);
            if (this.connectedCargoPanel.activeSelf)
            {
                PopulateConnectedPanel();
            }
            else if (this.nearCargoPanel.activeSelf)
            {
                PopulateNearPanel();
            }
        }


        bool HelicopterAlive => IngameHUD.Ref.LocalHelicopter != null && !IngameHUD.Ref.LocalHelicopter.IsDead();

        PhotonLocalHelicopter Helicopter => IngameHUD.Ref.LocalHelicopter;

        void PopulateNearPanel()
        {
            var near = this.nearest;
            if (this.nearest == null)
            {
                nearCargoPanel.SetActive(false);
                return;
            }

            nearName.text = near.GetDescription();

            // ySep is positive when the connection point is above the cargo's attach point; local
            // holds the attach point in the connection's own axes, with z fore-aft and x sideways.
            var ySep = Helicopter.GetLandingCenter().CargoConnection.transform.position.y - near.GetIdealAttachingPosition().y;

            var local = Helicopter.GetLandingCenter().CargoConnection.transform.InverseTransformPoint(near.GetIdealAttachingPosition());

            var fbSep = local.z;
            var sep = local.x;

            nearDrop.text = "";

            // Checks run vertical, then fore-aft, then lateral, and only the first one that fails
            // is shown; e.g. ySep 4, z 1 and x -4 pass the first four checks and show MoveLeft.
            if (ySep > 5)
            {
                nearCondition.text = Localization.Get("Cargo.MoveDown");
                return;
            }

            if (ySep < -2.5)
            {
                nearCondition.text = Localization.Get("Cargo.MoveUp");
                return;
            }

            if (fbSep < -3)
            {
                nearCondition.text = Localization.Get("Cargo.MoveBackward");
                return;
            }

            if (fbSep > 3)
            {
                nearCondition.text = Localization.Get("Cargo.MoveForward");
                return;
            }

            if (sep > 3)
            {
                nearCondition.text = Localization.Get("Cargo.MoveRight");
                return;
            }

            if (sep < -3)
            {
                nearCondition.text = Localization.Get("Cargo.MoveLeft");
                return;
            }
            
            // Reaching here means ySep lies within -2.5 to 5 and both horizontal offsets lie
            // within -3 to 3.
            nearCondition.text = Localization.Get("Cargo.ReadyToHook");

            var cargoKey = GameKey.GetButtonOnlyKey("Hook Cargo", true);
            // With no bound key, the prompt shows "???" in its place.
            if (cargoKey == "")
            {
                cargoKey = "???";
            }

            // The localized string takes the key as its first format argument.
            nearDrop.text = string.Format(Localization.Get("Cargo.PressToHook"), cargoKey);
        }

        void PopulateConnectedPanel()
        {
            var conn = this.connected;
            // A cleared connection hides the panel instead of reading a null cargo.
            if (connected == null)
            {
                connectedCargoPanel.SetActive(false);
                return;
            }

            connectedName.text = conn.GetDescription();

            var cargoKey = GameKey.GetButtonOnlyKey("Hook Cargo", true);
            if (cargoKey == "")
            {
                cargoKey = "???";
            }

            connectedDrop.text = string.Format(Localization.Get("Cargo.PressToUnhook"), cargoKey);
        }
    }
}
