/*
 * Fills a squad list row for one helicopter from its loaded prefab: icon, combat-class badge, four
 * modification slots and name. If no prefab or info component is found, it logs the error and
 * clears the icon and badges instead of stopping. Pointer enter and leave then ask for the stored
 * helicopter's details to be shown or cleared, through the callback pack saved by SetHelicopter or
 * else through PlayMenuGUI.
 */
using CombatHelicopters.Common;
using CombatHelicopters.GUI.Lobby;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using CombatHelicopters.HUD;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using System;
using JEM.Unity.Common;

namespace CombatHelicopters.GUI.Squad
{
    public class HelicopterSquadInfo : GUIBehaviour
    {
        public delegate void ShowHelicopterDetailsRequest(SquadData.HelicopterData helicopterData);
        public delegate void ClearHelicopterDetailsRequest();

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

        /// <summary>
        /// Kept from SetHelicopter so the pointer handlers can report this row's helicopter; they
        /// need SetHelicopter to have run first.
        /// </summary>
        private SquadData.HelicopterData _helicopterData;
        private SinglePlayerMenuGUI.MenuCallbackPack callbackPack;

        public void SetHelicopter([NotNull] SquadData.HelicopterData helicopterData, SinglePlayerMenuGUI.MenuCallbackPack callbacks = null)
        {
            _helicopterData = helicopterData ?? throw new ArgumentNullException(nameof(helicopterData));
            callbackPack = callbacks;

            GameObject helicopterPrefab = HelicopterLoader.Instance.GetHelicopterPrefab(helicopterData.Model);
            EnhancedHelicopterInfo helicopterInfo = null;

            if (helicopterPrefab == null)
            {
                Debug.LogError($"Unable to set quad info of helicopter of name '{helicopterData.Model}'. Failed to get " +
                    $"prefab of helicopter of given name.", this);
            }
            else
            {
                helicopterInfo = helicopterPrefab.GetComponent<EnhancedHelicopterInfo>();
            }
            
            if (helicopterInfo != null)
            {
                HelicopterImage.sprite = helicopterInfo.IconActive;

                // At most one badge stays on, the one matching the class the info gives for the
                // chosen armament; other classes leave all three off.
                ReconImage.SetActive(helicopterInfo.GetCombatClass(helicopterData.Armament) == EnhancedHelicopterCombatClass.Reconnaissance);
                AttackImage.SetActive(helicopterInfo.GetCombatClass(helicopterData.Armament) == EnhancedHelicopterCombatClass.Attack);
                TransportImage.SetActive(helicopterInfo.GetCombatClass(helicopterData.Armament) == EnhancedHelicopterCombatClass.Transport);
            }
            else
            {
                HelicopterImage.sprite = null;

                ReconImage.SetActive(false);
                AttackImage.SetActive(false);
                TransportImage.SetActive(false);
            }

            // Armament is numbered from 1: slot i - 1 is shown when the helicopter has at least i
            // armaments and marked Enabled when i is the chosen one. With 2 armaments and choice
            // 2, slots 0 and 1 show and slot 1 is enabled. Modifications needs four entries.
            for (int i = 1, n = 4; i <= n; i++)
            {
                if (helicopterInfo != null)
                {
                    Modifications[i - 1].SetActive(helicopterInfo.ArmamentAmount >= i);
                }
                else
                {
                    Modifications[i - 1].SetActive(false);
                }
                // Enabled and Disabled children are set even for hidden slots, so a row reused for
                // another helicopter never keeps a stale mark.
                Modifications[i - 1].transform.Find("Enabled").gameObject.SetActive(helicopterData.Armament == i);
                Modifications[i - 1].transform.Find("Disabled").gameObject.SetActive(!(helicopterData.Armament == i));
            }

            string name = GameData.GetHelicopterName(helicopterData);
            HelicopterName.text = name;
        }

        public void PointerOverHelicopter()
        {
            if (callbackPack != null)
            {
                callbackPack.onShowDetails.Invoke(_helicopterData);
            }
            else
            {
                PlayMenuGUI.ShowHelicopterDetails(_helicopterData);
            }
        }

        public void PointerLeftHelicopter()
        {
            if (callbackPack != null)
            {
                callbackPack.onClearDetails.Invoke();
            }
            else
            {
                PlayMenuGUI.ClearHelicopterDetails();
            }
        }
    }
}
