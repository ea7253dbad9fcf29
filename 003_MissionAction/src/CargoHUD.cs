/*
 * Shows one cargo panel for the local helicopter: a panel for the cargo hooked to it, or failing
 * that, a panel for the nearest cargo. Cargo code reports changes through RegisterNearestCargo and
 * RegisterConnectedCargo, and each call makes EstablishPanels choose and fill the visible panel.
 * Show and Hide toggle the whole display. Update refreshes the visible panel at most every 0.1 s,
 * giving direction hints until the hook lines up with the cargo.
 */
using UnityEngine;
using UnityEngine.UI;

public class CargoHUD : MonoBehaviour {

    public GameObject nearCargoPanel;
    public Text nearName;
    public Text nearCondition;
    public Text nearDrop;

    public GameObject connectedCargoPanel;
    public Text connectedName;
    public Text connectedDrop;

    /// <summary>
    /// Set in Start, so the last instance started replaces any earlier one.
    /// </summary>
    public static CargoHUD Instance;

    VisualElements NearConditionColoring;
    VisualElements NearDropColoring;
    VisualElements ConnectedDropColoring;

    /// <summary>
    /// The time after which Update may refresh again.
    /// </summary>
    float timeToRepopulate = 0f;
    float repopulateCooldown = 0.1f;
    CargoBehaviour nearest = null;
    CargoBehaviour connected = null;

    bool showHUD = true;

    void Start () {
        Instance = this;

        NearConditionColoring = new VisualElements(nearCondition.gameObject);
        NearConditionColoring.SetListeners();
        NearDropColoring = new VisualElements(nearDrop.gameObject);
        NearDropColoring.SetListeners();
        ConnectedDropColoring = new VisualElements(connectedDrop.gameObject);
        ConnectedDropColoring.SetListeners();

        EstablishPanels();
    }

    void OnDestroy()
    {
        NearConditionColoring.RemoveListeners();
        NearDropColoring.RemoveListeners();
        ConnectedDropColoring.RemoveListeners();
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
	
	// Update is called once per frame
	void Update () {
		// Throttles refreshes: at Time.time 5.03 with a stored 5.0, the panel refreshes and the
		// next refresh waits until 5.13. Frames before that return early.
		if(timeToRepopulate < Time.time)
        {
            timeToRepopulate = Time.time + repopulateCooldown;
        } else
        {
            return;
        }

        // Panels are re-evaluated here only when the helicopter is missing or dead. They reopen
        // only through Show or a Register call.
        if(!HelicopterAlive)
        {
            EstablishPanels();
        }

        if(connectedCargoPanel.activeSelf)
        {
            PopulateConnectedPanel();
        } else if(nearCargoPanel.activeSelf)
        {
            PopulateNearPanel();
        } else
        {
            return;
        }
	}

    public void RegisterNearestCargo(CargoBehaviour newNearest)
    {
        nearest = newNearest;
        EstablishPanels();
    }

    public void RegisterConnectedCargo(CargoBehaviour newConnected)
    {
        connected = newConnected;
        EstablishPanels();
    }

    void EstablishPanels()
    {
        // The hooked cargo takes priority, so the near panel shows only when nothing is hooked.
        connectedCargoPanel.SetActiveWithTest(showHUD && HelicopterAlive && connected != null);
        nearCargoPanel.SetActiveWithTest(showHUD && HelicopterAlive && connected == null && nearest != null);

        if (connectedCargoPanel.activeSelf)
        {
            PopulateConnectedPanel();
        }
        else if (nearCargoPanel.activeSelf)
        {
            PopulateNearPanel();
        }
    }

    bool HelicopterAlive
    {
        get
        {
            return IngameHUD.Ref.plh != null && !IngameHUD.Ref.plh.IsDead();
        }
    }

    PhotonLocalHelicopter Helicopter
    {
        get
        {
            return IngameHUD.Ref.plh;
        }
    }

    void PopulateNearPanel()
    {
        CargoBehaviour nearest = this.nearest;
        
        if(this.nearest == null)
        {
            nearCargoPanel.SetActiveWithTest(false);
            return;
        }

        nearName.text = nearest.GetDescription();
        
        // The hook point is the helicopter landing center's cargo connection.
        Vector3 hookPosition = this.Helicopter.GetLandingCenter().CargoConnection.transform.position;

        // Height is positive when the hook is above the cargo's attach point. Height is checked
        // first, then fore/aft, then sideways; for example, height 6 gives MoveDown even when
        // aligned, and height 3 with z of −4 gives MoveBackward.
        float height = hookPosition.y - nearest.GetIdealAttachingPosition().y;
        // In the hook's local space, z is fore/aft and x is sideways relative to the hook's
        // orientation.
        Vector3 positionComparedToHook = this.Helicopter.GetLandingCenter().CargoConnection.transform.InverseTransformPoint(nearest.GetIdealAttachingPosition());
        float zOffset = positionComparedToHook.z;
        float xOffset = positionComparedToHook.x;

        // Cleared so that the hook prompt appears only in the ready case.
        nearDrop.text = string.Empty;

        if (height > 5f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveDown");
        }
        else if(height < -2.5f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveUp");
        }
        else if (zOffset < -3f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveBackward");

        }
        else if (zOffset > 3f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveForward");

        }
        else if (xOffset > 3f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveRight");

        }
        else if (xOffset < -3f)
        {
            nearCondition.text = Localization.Get("Cargo.MoveLeft");
        } else
        {
            nearCondition.text = Localization.Get("Cargo.ReadyToHook");
            string hookKey = GameKey.GetButtonOnlyKey("Hook Cargo", true, false);
            // If no key is bound, the prompt shows "???" in its place.
            if (hookKey == string.Empty)
            {
                hookKey = "???";
            }

            nearDrop.text = string.Format(Localization.Get("Cargo.PressToHook"), hookKey);
        }
    }

    void PopulateConnectedPanel()
    {
        CargoBehaviour connected = this.connected;

        if (this.connected == null)
        {
            connectedCargoPanel.SetActiveWithTest(false);
            return;
        }

        connectedName.text = connected.GetDescription();

        string hookKey = GameKey.GetButtonOnlyKey("Hook Cargo", true, false);
        if (hookKey == string.Empty)
        {
            hookKey = "???";
        }

        connectedDrop.text = string.Format(Localization.Get("Cargo.PressToUnhook"), hookKey);
    }
}
