/*
 * Lists the player's squad helicopters in battle, spawning one entry from heliPrefab for each
 * helicopter in PlayerData.CurrentSquad. Each entry is named after its model, and later updates
 * find it by that name. While the component is enabled, UpdateSquad runs every half second. It
 * rebuilds the list when the current squad has changed, then shows one of each entry's Ready,
 * Repair or Combat children, based on whether a local helicopter is in play and whether the model
 * is ready. Hovering an entry opens a shared details panel. Clicking an entry asks PhotonLauncher
 * for that helicopter. The prefab's child names (Base/Button, Ready, Repair/Remont/Vremya, Combat,
 * Modification/1..4) must match the lookups here.
 */
using CombatHelicopters.GUI.Small;
using CombatHelicopters.GUI.Squad;
using CombatHelicopters.HeliborneCommon.Utils;
using UnityEngine.EventSystems;
using CombatHelicopters.Photon;
using UnityEngine;
using UnityEngine.UI;


namespace CombatHelicopters.HUD.Game.TabMenu
{
    public class SquadHUD : MonoBehaviour
    {
        [Header("Корень списка вертолетов в бою")] public Transform squadList;

        [Header("Префаб вертолета")] public GameObject heliPrefab;

        [SerializeField] private GameObject HelicopterDetailsRoot;
        [SerializeField] private HelicopterDetailsScript HelicopterDetailsPrefab;
        private HelicopterDetailsScript HelicopterDetails;

        /// <summary>
        /// Unity calls OnEnable before Start on the first enable. The squad check in that first
        /// UpdateSquad has already built the list, so this builds it a second time. The details
        /// panel does not exist until this method has run.
        /// </summary>
        void Start()
        {
            BuildSquad();
            
            HelicopterDetails = HelicopterDetailsPrefab.Spawn(HelicopterDetailsRoot.transform);
        }

        void OnEnable()
        {
            UpdateSquad();
            HideHelicopterDetails();

            // The guard stops a second repeating invoke from stacking up; OnDisable cancels it, so
            // polling happens only while the list is shown.
            if (!IsInvoking("UpdateSquad"))
                InvokeRepeating("UpdateSquad", 0.5f, 0.5f);
        }

        private void OnDisable()
        {
            HideHelicopterDetails();

            CancelInvoke("UpdateSquad");
        }

        void ShowHelicopterDetails(SquadData.HelicopterData data)
        {
            HelicopterDetailsRoot.gameObject.SetActive(true);
            
            HelicopterDetails.SetHelicopter(data);
        }
        
        void HideHelicopterDetails()
        {
            HelicopterDetailsRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// The squad the entries were last built from; UpdateSquad compares it with
        /// PlayerData.CurrentSquad using != to decide on a rebuild.
        /// </summary>
        private SquadData squadWeBuilt;
        void BuildSquad()
        {
            // Old entries are removed before the new ones are spawned, so the list never shows
            // both.
            ClearChildren(squadList);

            squadWeBuilt = PlayerData.CurrentSquad;

            foreach (var helData in PlayerData.CurrentSquad.Helicopters)
            {
                AddSquadHelicopter(squadList, helData.Model);
            }

            UpdateSquad();
        }

        void UpdateSquad()
        {
            if (squadWeBuilt != PlayerData.CurrentSquad)
                BuildSquad();

            // With no entries there is nothing to update.
            if (squadList.childCount == 0)
                return;

            foreach (Transform heli in squadList)
            {
                UpdateSquadHelicopter(heli);
            }
        }

        void UpdateSquadHelicopter(Transform heli)
        {
            // The entry's name holds the model, set when AddSquadHelicopter spawned it.
            var modelName = heli.name;
            var roomName = PhotonLauncher.GetRoomName();

            var localLauncher = PhotonLauncher.Instance.CurrentLocalHelicopter;
            // With no local helicopter in play, the button is enabled only for a model that is
            // ready for battle in this room. The activeSelf checks skip switching states that are
            // already shown, but the repair time text is refreshed on every tick.
            if (localLauncher == null)
            {
                if (PlayerData.IsModelReadyForBattle(modelName, roomName))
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

                    heli.Find("Repair").Find("Remont").Find("Vremya").GetComponent<Text>().text =
                        PlayerData.GetModelRepairTimeString(modelName, roomName);
                }
            }
            else
            {
                // While a helicopter is in play, every button is disabled. The entry matching the
                // flying model shows Combat, and each other entry shows Repair, with its time, or
                // Ready.
                heli.Find("Base").Find("Button").GetComponent<Button>().enabled = false;
                if (modelName == localLauncher.GetModelName())
                {
                    heli.Find("Repair").gameObject.SetActive(false);
                    heli.Find("Combat").gameObject.SetActive(true);
                    heli.Find("Ready").gameObject.SetActive(false);
                }
                else
                {
                    if (!PlayerData.IsModelReadyForBattle(modelName, roomName))
                    {
                        heli.Find("Repair").Find("Remont").Find("Vremya").GetComponent<Text>().text =
                            PlayerData.GetModelRepairTimeString(modelName, roomName);
                        heli.Find("Repair").gameObject.SetActive(true);
                        heli.Find("Combat").gameObject.SetActive(false);
                        heli.Find("Ready").gameObject.SetActive(false);
                    }
                    else
                    {
                        heli.Find("Repair").gameObject.SetActive(false);
                        heli.Find("Combat").gameObject.SetActive(false);
                        heli.Find("Ready").gameObject.SetActive(true);
                    }
                }
            }
        }


        void AddSquadHelicopter(Transform root, string model)
        {
            var heliData = PlayerData.CurrentSquad.FindHelicopter(model);
            var heliObject = heliPrefab.Spawn(root);
            heliObject.name = model;
            var heliInfo = GameData.GetHelicopterInfo(model);

            heliObject.transform.Find("Base").Find("Name").GetComponent<Text>().text = GameData.GetHelicopterName(heliData);

            var button = heliObject.transform.Find("Base").Find("Button");

            var heliInfoIcon = button.Find("Icon");

            if (heliInfo != null)
            {
                // Exactly one of the class badges is shown when the class is Reconnaissance,
                // Attack or Transport. The badges are left as they are when GameData has no info
                // for the model.
                button.Find("Recon").gameObject.SetActive(heliInfo.GetCombatClass(heliData.Armament) ==
                                                          EnhancedHelicopterCombatClass.Reconnaissance);
                button.Find("Attack").gameObject.SetActive(heliInfo.GetCombatClass(heliData.Armament) ==
                                                           EnhancedHelicopterCombatClass.Attack);
                button.Find("Transport").gameObject.SetActive(heliInfo.GetCombatClass(heliData.Armament) ==
                                                              EnhancedHelicopterCombatClass.Transport);
            }
            
            // Walks the modification slots "1" to "4". A slot is visible when the model has at
            // least i armaments, and only the slot equal to the chosen Armament shows Enabled. For
            // example, with ArmamentAmount 3 and Armament 2, slots 1 to 3 are visible, slot 2 is
            // Enabled, slots 1 and 3 are Disabled, and slot 4 is hidden.
            for (int i = 1, iMax = 4; i <= iMax; i++)
            {
                var disabledRoot = button.Find("Modification").Find(i.ToString()).gameObject;
                var modRoot = button.Find("Modification").Find(i.ToString()).Find("Enabled").gameObject;
                var disabled = button.Find("Modification").Find(i.ToString()).Find("Disabled").gameObject;
                if (heliInfo != null)
                {
                    disabledRoot.SetActive(heliInfo.ArmamentAmount >= i);
                }

                modRoot.SetActive(i == heliData.Armament);
                disabled.SetActive(!(i == heliData.Armament));
            }

            if (heliInfo != null)
            {
                // The image starts on IconActive. ChangeHelicopterIcon gets the passive icon as
                // bright and the active icon as dark.
                heliInfoIcon.GetComponent<Image>().overrideSprite = heliInfo.IconActive;
                heliInfoIcon.GetComponent<ChangeHelicopterIcon>().brightIcon = heliInfo.IconPassive;
                heliInfoIcon.GetComponent<ChangeHelicopterIcon>().darkIcon = heliInfo.IconActive;
            }

            button.GetComponent<Button>().onClick.AddListener(() => { TakeHelicopter(heliData); });
            // All three states start hidden; the next UpdateSquad picks one.
            heliObject.transform.Find("Repair").gameObject.SetActive(false);
            heliObject.transform.Find("Combat").gameObject.SetActive(false);
            heliObject.transform.Find("Ready").gameObject.SetActive(false);

            PointerEvents heliPointerEvents = heliObject.GetComponent<PointerEvents>();
            heliPointerEvents.PointerEnter.AddListener((pointerData) =>
            {
                ShowHelicopterDetails(heliData);
            });
            heliPointerEvents.PointerExit.AddListener((pointerData) =>
            {
                HideHelicopterDetails();
            });
        }

        /// <summary>
        /// The conditions are checked again here because the button state comes from the last
        /// half-second tick. A refused request is only logged.
        /// </summary>
        void TakeHelicopter(SquadData.HelicopterData helicopter)
        {
            if (PhotonLauncher.Instance.CurrentLocalHelicopter == null &&
                PlayerData.IsModelReadyForBattle(helicopter.Model, PhotonLauncher.GetRoomName()))
            {
                PhotonLauncher.Instance.HUDHelicopterChoosen(helicopter);
            }
            else
            {
                Debug.LogError(string.Format("Trying to take helicopter {0} while current is not null!", helicopter.Model));
                return;
            }
        }

        private void ClearChildren(Transform parent)
        {
            // Goes backwards because DestroyImmediate detaches each child at once, which shifts
            // the indices after it.
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(parent.GetChild(i).gameObject);
            }
        }
    }
}
