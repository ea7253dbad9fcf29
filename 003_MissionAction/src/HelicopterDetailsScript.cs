/*
 * Shows a helicopter's name, its armament description and the count of each soldier type aboard.
 */
using UnityEngine;
using UnityEngine.UI;

public class HelicopterDetailsScript : MonoBehaviour
{
	[SerializeField]
	private Text HelicopterName;

	[SerializeField]
	private Text ArmamentText;

	[SerializeField]
	private GameObject[] InfantryObjects;

	public void SetHelicopter(SquadData.HelicopterData helo)
	{
		HelicopterName.text = GameData.GetHelicopterName(helo);
		ArmamentText.GetComponent<Text>().text = GameData.GetHelicopterDesctription(helo.Model, helo.Armament, helo.DoorGunnerVariant, helo.Flares);
		// With fewer than four slots it logs an error but still fills the slots it has.
		if (InfantryObjects.Length < 4)
		{
			Debug.LogError("Seet up troops icons in HelicopterDetailsScript!");
		}
		// The slot index is the soldier type, and types with a zero count are hidden.
		for (int i = 0; i < InfantryObjects.Length; i++)
		{
			GameObject obj = InfantryObjects[i];
			int soldierType = i;
			int soldierTypeAmount = helo.GetSoldierTypeAmount(soldierType);
			if (soldierTypeAmount == 0)
			{
				obj.SetActive(false);
				continue;
			}
			obj.SetActive(true);
			obj.transform.Find("Amount").GetComponent<Text>().text = soldierTypeAmount.ToString();
		}
	}
}
