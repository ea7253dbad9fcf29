/*
 * Shows the player's squad in battle as one row per helicopter model, each row having Ready,
 * Repair and Combat state children. Rows are built from PlayerData.CurrentSquad and rebuilt when
 * that squad changes. While enabled, UpdateSquad runs every half second and sets each row's state
 * and button from whether a local helicopter is active and whether the model is ready in the
 * current room. Clicking a row requests that helicopter, and hovering over it fills a shared
 * details panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class SquadHUD : MonoBehaviour
{
	[Header("Корень списка вертолетов в бою")]
	public Transform squadList;
	
	[Header("Префаб вертолета")]
	public GameObject heliPrefab;

    [SerializeField]
    private GameObject HelicopterDetailsRoot;

    [SerializeField]
    private HelicopterDetailsScript HelicopterDetailsPrefab;
    /// <summary>
    /// Spawned once in Start under HelicopterDetailsRoot and reused for every hover.
    /// </summary>
    private HelicopterDetailsScript HelicopterDetails;

	/// <summary>
	/// The squad the rows were built from; UpdateSquad compares it with PlayerData.CurrentSquad to
	/// detect a change and rebuild.
	/// </summary>
	private SquadData squadWeBuilt;

	private void Start ()
	{
		BuildSquad ();
        HelicopterDetails = HelicopterDetailsPrefab.Spawn (HelicopterDetailsRoot.transform);
	}

	private void OnEnable ()
	{
		// Unity runs OnEnable before Start, so on the first enable squadWeBuilt is still null and
		// this call builds the rows itself when a current squad exists.
		UpdateSquad ();

        HideHelicopterDetails();

		// The guard keeps a second repeating invoke from being scheduled.
		if (!IsInvoking("UpdateSquad"))
		{
			InvokeRepeating("UpdateSquad", 0.5f, 0.5f);
		}
	}

	private void OnDisable ()
	{
        HideHelicopterDetails();

		CancelInvoke ("UpdateSquad");
	}

    private void ShowHelicopterDetails(SquadData.HelicopterData data)
    {
        HelicopterDetailsRoot.gameObject.SetActive(true);
        HelicopterDetails.SetHelicopter(data);
    }

    private void HideHelicopterDetails()
    {
        HelicopterDetailsRoot.gameObject.SetActive(false);
    }

	private void BuildSquad()
	{
		ClearChildren (squadList);
		
		squadWeBuilt = PlayerData.CurrentSquad;
		
		foreach (var helicopter in PlayerData.CurrentSquad.Helicopters)
		{
			AddSquadHelicopter(squadList, helicopter.Model);
		}
		
		UpdateSquad ();
	}
	
	private void UpdateSquad ()
	{
		if (squadWeBuilt != PlayerData.CurrentSquad)
		{
			BuildSquad();
		}

		if (squadList.childCount == 0)
		{
			return;
		}

		foreach (Transform heli in squadList)
		{
			UpdateSquadHelicopter(heli);
		}
	}

	private void UpdateSquadHelicopter(Transform heli)
	{
		// The row name is the model name set in AddSquadHelicopter and serves as the key for
		// readiness and repair-time queries.
		string heliName = heli.name;
		string roomName = PhotonLauncher.GetRoomName();

        PhotonLocalHelicopter currentHelicopter = PhotonLauncher.Ref.CurrentLocalHelicopter;
        if (currentHelicopter == null) // currently we don't have a chopper, it pause or waitscreen right now
        {
            // Ready models get a clickable button and the Ready child; the activeSelf checks
            // switch children only on a state change, while the repair time text is rewritten on
            // every tick.
            if (PlayerData.IsModelReadyForBattle(heliName, roomName))
            {
                heli.Find("Base").Find("Button").GetComponent<Button>().enabled = true;
                if (!heli.Find("Ready").gameObject.activeSelf)
                {
                    heli.Find("Ready").gameObject.SetActive(true);
                    heli.Find("Repair").gameObject.SetActive(false);
                    heli.Find("Combat").gameObject.SetActive(false);
                }
            }
            else
            {
                heli.Find("Base").Find("Button").GetComponent<Button>().enabled = false;
                if (!heli.Find("Repair").gameObject.activeSelf)
                {
                    heli.Find("Repair").gameObject.SetActive(true);
                    heli.Find("Combat").gameObject.SetActive(false);
                    heli.Find("Ready").gameObject.SetActive(false);
                }
                heli.Find("Repair").Find("Remont").Find("Vremya").GetComponent<Text>().text = PlayerData.GetModelRepairTimeString(heliName, roomName);
            }
        }
        else // we are on wait screen - current or selected
        {
            // While a helicopter is active no row can be clicked; the rows only report which model
            // is in combat, repairing or ready.
            heli.Find("Base").Find("Button").GetComponent<Button>().enabled = false;
            if (heliName == currentHelicopter.GetModelName())  // our current heli
            {
                heli.Find("Repair").gameObject.SetActive(false);
                heli.Find("Combat").gameObject.SetActive(true);
                heli.Find("Ready").gameObject.SetActive(false);
            }
            else if (!PlayerData.IsModelReadyForBattle(heliName, roomName)) // yet not ready heli
            {
                heli.Find("Repair").Find("Remont").Find("Vremya").GetComponent<Text>().text = PlayerData.GetModelRepairTimeString(heliName, roomName);
                heli.Find("Repair").gameObject.SetActive(true);
                heli.Find("Combat").gameObject.SetActive(false);
                heli.Find("Ready").gameObject.SetActive(false);

            }
            else // ready chopper
            {
                heli.Find("Repair").gameObject.SetActive(false);
                heli.Find("Combat").gameObject.SetActive(false);
                heli.Find("Ready").gameObject.SetActive(true);
            }
        }
	}


	private void AddSquadHelicopter(Transform root, string model)
	{
		SquadData.HelicopterData currentHelicopter = PlayerData.CurrentSquad.FindHelicopter(model);

		GameObject newHeli = heliPrefab.Spawn(root);
		newHeli.name = model;

		HelicopterInfo helicopter = GameData.GetHelicopterInfo(model);

		var baseT = newHeli.transform.Find ("Base");
		baseT.Find("Name").GetComponent<Text>().text = GameData.GetHelicopterName(currentHelicopter);
		
		Transform buttonT = baseT.Find ("Button");
		Transform iconT   = buttonT.Find ("Icon");

		buttonT.Find ("Recon").gameObject.SetActive(helicopter.GetCombatClass(currentHelicopter.Armament) == HelicopterInfo.CombatClass.Reconnaissance);
		buttonT.Find ("Attack").gameObject.SetActive(helicopter.GetCombatClass(currentHelicopter.Armament) == HelicopterInfo.CombatClass.Attack);
		buttonT.Find ("Transport").gameObject.SetActive(helicopter.GetCombatClass(currentHelicopter.Armament) == HelicopterInfo.CombatClass.Transport);

		// Tabs 1 to 4 are shown up to armamentAmount, and only the chosen armament is marked
		// Enabled. Example: armamentAmount 2 and Armament 2 show tabs 1 and 2, with tab 2 Enabled,
		// tab 1 Disabled, and tabs 3 and 4 hidden.
		for (int i = 1; i <= 4; i++)
		{
			GameObject modTab      = buttonT.Find("Modification").Find(""+i).gameObject;
			GameObject modEnabled  = buttonT.Find("Modification").Find(""+i).Find("Enabled").gameObject;
			GameObject modDisabled = buttonT.Find("Modification").Find(""+i).Find("Disabled").gameObject;

			modTab.SetActiveWithTest       (helicopter.armamentAmount >= i);
			modEnabled.SetActiveWithTest   (i == currentHelicopter.Armament);
			modDisabled.SetActiveWithTest  (i != currentHelicopter.Armament);
		}

		iconT.GetComponent<Image>().overrideSprite = helicopter.iconActive;
		ChangeHelicopterIcon changeIconScript = iconT.GetComponent<ChangeHelicopterIcon>();
		changeIconScript.brightIcon = helicopter.iconPassive;
		changeIconScript.darkIcon = helicopter.iconActive;
		
		// The click and hover handlers capture the HelicopterData found at build time and keep
		// using that object until the squad is rebuilt.
		buttonT.GetComponent<Button>().onClick.AddListener(() =>
		{
			TakeHelicopter(currentHelicopter);
		});
		
		// All state children start hidden; the next UpdateSquad pass turns on the right one.
		newHeli.transform.Find("Repair").gameObject.SetActive(false);
		newHeli.transform.Find("Combat").gameObject.SetActive(false);
		newHeli.transform.Find("Ready").gameObject.SetActive(false);

		var events = newHeli.GetComponent<PointerEvents>();
		events.PointerEnter.AddListener((pointerData) =>
			{
				ShowHelicopterDetails(currentHelicopter);
			});
		events.PointerExit.AddListener((pointerData) =>
		    {
				HideHelicopterDetails();
			});

	}


	private void TakeHelicopter(SquadData.HelicopterData helicopter)
	{
        // The request goes through only when no local helicopter is active and the model is ready
        // in the current room, which is the same rule that enables the row button in
        // UpdateSquadHelicopter.
        if (PhotonLauncher.Ref.CurrentLocalHelicopter == null && PlayerData.IsModelReadyForBattle(helicopter.Model, PhotonLauncher.GetRoomName()))
        {
		    PhotonLauncher.Ref.HUDHelicopterChoosen (helicopter);
        }
        else
        {
            Debug.LogError(string.Format("Trying to take helicopter {0} while current is not null!", helicopter.Model));
        }
    }

	private void ClearChildren(Transform parent)
	{
		for (int i = parent.childCount-1; i >=0; i--)
		{
			Transform child = parent.GetChild(i);
			// DestroyImmediate removes the children at once, so childCount and the row loop in
			// UpdateSquad no longer see the old rows within the same frame.
			DestroyImmediate(child.gameObject);
		}
	}
}
