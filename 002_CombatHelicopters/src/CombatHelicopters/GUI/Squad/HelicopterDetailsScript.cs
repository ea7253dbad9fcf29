/*
 * Shows one helicopter's name, armament description and per-type soldier counts. Slot i of
 * InfantryObjects stands for soldier type i and is hidden when that type's count is zero.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.GUI.Squad
{
    public class HelicopterDetailsScript : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] InfantryObjects;

        [SerializeField]
        private Text HelicopterName;
        [SerializeField]
        private Text ArmamentText;

        public void SetHelicopter([NotNull] SquadData.HelicopterData helicopterData)
        {
            // Null data is rejected up front because every line below reads from it.
            if (helicopterData == null) throw new System.ArgumentNullException(nameof(helicopterData));

            this.HelicopterName.text = GameData.GetHelicopterName(helicopterData);
            ArmamentText.GetComponent<Text>().text = GameData.GetHelicopterDescription(helicopterData.Model, helicopterData.Armament,
                helicopterData.DoorGunnerVariant, helicopterData.Flares);

            // Fewer than four slots only logs an error; the loop still fills the slots that exist.
            if (InfantryObjects.Length < 4)
            {
                Debug.LogError("Seet up troops icons in HelicopterDetailsScript!");
            }

            for (int i = 0; i < InfantryObjects.Length; i++)
            {
                GameObject go = InfantryObjects[i];
                int type = i;
                int amount = helicopterData.GetSoldierTypeAmount(type);
                if (amount == 0)
                {
                    go.SetActive(false);
                }
                else
                {
                    go.SetActive(true);
                    go.transform.Find("Amount").GetComponent<Text>().text = amount.ToString();
                }
            }
        }
    }
}
