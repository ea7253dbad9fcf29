/*
 * One helicopter row in a squad list: icon, combat-class badge, armament slots and name. Hovering
 * forwards to the callback pack or to PlayMenuGUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelicopterSquadInfo : GuiBehaviour
{
	[SerializeField]
	private Image HelicopterImage;

	[SerializeField]
	private Text HelicopterName;

	[SerializeField]
	private GameObject ReconImage;

	[SerializeField]
	private GameObject AttackImage;

	[SerializeField]
	private GameObject TransportImage;

	[SerializeField]
	private GameObject[] Modifications;

	private SquadData.HelicopterData helo;

	private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

	public void SetHelicopter(SquadData.HelicopterData helicopter, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
	{
		helo = helicopter;
		callbackPack = callbacks;
		HelicopterInfo component = HelicopterLoader.Ref.GetHelicopterPrefab(helicopter.Model).GetComponent<HelicopterInfo>();
		Sprite sprite = component.iconActive;
		HelicopterImage.sprite = sprite;
		// At most one badge is active, and none when the class is another value.
		ReconImage.SetActive(component.GetCombatClass(helicopter.Armament) == HelicopterInfo.CombatClass.Reconnaissance);
		AttackImage.SetActive(component.GetCombatClass(helicopter.Armament) == HelicopterInfo.CombatClass.Attack);
		TransportImage.SetActive(component.GetCombatClass(helicopter.Armament) == HelicopterInfo.CombatClass.Transport);
		// Armament numbers run 1 to 4. A slot shows if the model has at least that many armaments,
		// and Enabled marks the current one. For example, with armamentAmount 2 and Armament 2,
		// slots 1 and 2 show, slot 2 is enabled, and slots 3 and 4 are hidden.
		for (int i = 1; i <= 4; i++)
		{
			Modifications[i - 1].SetActiveWithTest(component.armamentAmount >= i);
			Modifications[i - 1].transform.Find("Enabled").gameObject.SetActiveWithTest(helicopter.Armament == i);
			Modifications[i - 1].transform.Find("Disabled").gameObject.SetActiveWithTest(helicopter.Armament != i);
		}
		string helicopterName = GameData.GetHelicopterName(helicopter);
		HelicopterName.text = helicopterName;
	}

	/// <summary>
	/// Uses the helicopter stored by SetHelicopter, so that must be called first.
	/// </summary>
	public void PointerOverHelicopter()
	{
		if (callbackPack != null)
		{
			callbackPack.onShowDetails(helo);
		}
		else
		{
			PlayMenuGUI.ShowHelicopterDetails(helo);
		}
	}

	public void PointerLeftHelicopter()
	{
		if (callbackPack != null)
		{
			callbackPack.onClearDetails();
		}
		else
		{
			PlayMenuGUI.ClearHelicopterDetails();
		}
	}

	public delegate void ClearHelicopterDetailsRequest();

	public delegate void ShowHelicopterDetailsRequest(SquadData.HelicopterData helo);
}
