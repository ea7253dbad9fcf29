/*
 * Drives the singleplayer campaign screen, where the player picks one of two historic campaigns, a
 * mission and a difficulty, then starts the mission. SelectCampaign maps the chosen enum to a
 * codename and finds the matching entry in GameData.Historics. It then fills the labels from
 * localization keys built on that codename and lists the campaign's active missions as options.
 * The mission selector's change event and SelectCampaign both call ReadjustBriefing, which maps
 * the selected option back to a mission through GetSelectedMission. OnStartCampaign stores
 * campaign, mission and difficulty in PlayerData.HistoricSettings and asks the Photon launcher to
 * load the campaign's map.
 */
using System;
using System.ComponentModel;
using CombatHelicopters.Enhanced.Common.UI;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JEM.Unity.Common;
using JEM.Unity.Extension;
using JEM.Unity.UI.Animation;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public sealed class EnhancedGUIPlayCampaign : JEMSingletonBehaviour<EnhancedGUIPlayCampaign>
    {
        public UIFadeAnimation rootPanel;
        public Button quitButton;
        [Space(20)] public EnhancedGUIPlayBrowserGamemode nguyenCampaign;
        public EnhancedGUIPlayBrowserGamemode khostCampaign;
        [Space(20)] public TextMeshProUGUI campaignHeader;
        public Image campaignImage;
        public Sprite campaignNguyenSprite;
        public Sprite campaignKhostSprite;
        [Space(20)] public TextMeshProUGUI campaignDescription;
        public TextMeshProUGUI campaignPlace;
        public TextMeshProUGUI campaignTime;
        public TextMeshProUGUI campaignSide;
        public TextMeshProUGUI campaignHelicopters;
        public TextMeshProUGUI campaignMode;
        public TextMeshProUGUI campaignEnemy;
        [Space(20)] public EnhancedUITextSelection campaignDifficulty;
        public EnhancedUITextSelection campaignMission;
        [Space(20)] public TextMeshProUGUI campaignBriefingHeader;
        public TextMeshProUGUI campaignBriefingDescription;
        [Space(20)] public Button startButton;
        /// <summary>
        /// Only SelectCampaign writes this value; ReadjustBriefing and OnStartCampaign return early
        /// while it equals Unknown.
        /// </summary>
        public CampaignType SelectedCampaign { get; private set; }

        protected override void OnAwake()
        {
            quitButton.onClick.AddListener(() => SetCampaignSelectionActive(false));
            startButton.onClick.AddListener(OnStartCampaign);

            // The panel is hidden during Awake; SetCampaignSelectionActive shows it later.
            rootPanel.SetActive(false, true);

            nguyenCampaign.OnGamemodeSelected += () => SelectCampaign(CampaignType.Nguyen);
            khostCampaign.OnGamemodeSelected += () => SelectCampaign(CampaignType.Khost);

            // Changing the mission option only rebuilds the briefing, since the other labels
            // depend on the campaign alone.
            campaignMission.OnSelectionChanged += (i, s) => ReadjustBriefing();
        }

        public void SetCampaignSelectionActive(in bool activeState)
        {
            rootPanel.SetActive(activeState);

            // Opening the screen with nothing chosen picks the Nguyen campaign, so the labels and
            // mission list are filled on first view.
            if (activeState && SelectedCampaign == CampaignType.Unknown)
            {
                SelectCampaign(CampaignType.Nguyen);
            }

            // The play screen is told about both opening and closing.
            EnhancedGUIPlay.GetInstance().ReportCampaignActiveState(activeState);
        }

        public void SelectCampaign(CampaignType type)
        {
            // Undefined values and Unknown throw before SelectedCampaign is written, so a bad call
            // keeps the current selection.
            if (!Enum.IsDefined(typeof(CampaignType), type))
            {
                throw new InvalidEnumArgumentException(nameof(type), (int)type, typeof(CampaignType));
            }

            if (type == CampaignType.Unknown)
            {
                throw new ArgumentException($"{nameof(type)} equals {nameof(CampaignType.Unknown)}.");
            }

            SelectedCampaign = type;

            // Swaps the picture and highlights exactly one of the two campaign buttons.
            switch (type)
            {
                case CampaignType.Nguyen:
                    campaignImage.sprite = campaignNguyenSprite;
                    nguyenCampaign.SetSelection(true);
                    khostCampaign.SetSelection(false);
                    break;

                case CampaignType.Khost:
                    campaignImage.sprite = campaignKhostSprite;
                    nguyenCampaign.SetSelection(false);
                    khostCampaign.SetSelection(true);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            string codename;

            switch (type)
            {
                case CampaignType.Nguyen:
                    codename = "Nguyen";
                    break;

                case CampaignType.Khost:
                    codename = "Khost";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            GameData.HistoricCampaign historicCampaign = null;

            // Linear search for the first historic entry with a matching codename; if none
            // matches, it throws with the codename as the message.
            for (int i = 0; i < GameData.Historics.Count; i++)
            {
                var campaign = GameData.Historics[i];
                if (campaign.codename == codename)
                {
                    historicCampaign = campaign;
                    break;
                }
            }

            if (historicCampaign == null)
            {
                throw new NullReferenceException(codename);
            }

            campaignHeader.text = "Campaign: " + Localization.Get($"{codename}.Scenario.Title");
            campaignDescription.text = Localization.Get($"{codename}.Scenario.LongDescription");
            // These single-line fields get their line breaks replaced by spaces, so a CRLF pair
            // becomes two spaces.
            campaignPlace.text = Localization.Get($"{codename}.Scenario.Place").Replace("\n", " ").Replace("\r", " ");
            campaignTime.text = Localization.Get($"{codename}.Scenario.Period").Replace("\n", " ").Replace("\r", " ");
            campaignSide.text = Localization.Get($"{codename}.Scenario.Side").Replace("\n", " ").Replace("\r", " ");
            campaignMode.text = Localization.Get($"{codename}.Scenario.Mode").Replace("\n", " ").Replace("\r", " ");
            campaignEnemy.text = Localization.Get($"{codename}.Scenario.Enemy").Replace("\n", " ").Replace("\r", " ");

            // The briefing is rebuilt from the mission selector's current Selection, which is read
            // before the options below are replaced.
            ReadjustBriefing();

            var helicopters = "";
            // Helicopter names are joined with a comma and a space, so three helicopters give x,
            // y, z.
            for (int i = 0; i < historicCampaign.allowedHelicopters.Count; i++)
            {
                var helicopter = historicCampaign.allowedHelicopters[i];
                if (helicopters != "")
                {
                    helicopters += ", ";
                }
                helicopters += GameData.GetHelicopterName(helicopter);
            }

            campaignHelicopters.text = helicopters;

            // Refresh missions.
            var missionNames = new System.Collections.Generic.List<string>();
            // Only active missions become options, each labeled No plus its number and its
            // upper-cased title. When a mission is inactive, option indexes therefore differ from
            // mission numbers.
            for (int i = 0; i < historicCampaign.missions.Count; i++)
            {
                var mission = historicCampaign.missions[i];
                if (mission.active)
                {
                    var missionName = Localization.Get($"{historicCampaign.codename}.Scenario.Mission.{mission.num}.Title");
                    missionNames.Add($"No{mission.num} {missionName.ToUpper()}");
                }
            }

            campaignMission.SetOptions(missionNames.ToArray());
            // Difficulty options are refreshed after the mission list is set.
            campaignDifficulty.RefreshSelection();
        }

        /// <summary>
        /// Runs the same codename lookup as SelectCampaign for the stored selection, and throws
        /// instead of returning null to keep the NotNull promise.
        /// </summary>
        [NotNull]
        private GameData.HistoricCampaign GetSelectedCampaign()
        {
            string codename;

            switch (SelectedCampaign)
            {
                case CampaignType.Nguyen:
                    codename = "Nguyen";
                    break;

                case CampaignType.Khost:
                    codename = "Khost";
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(SelectedCampaign), SelectedCampaign, null);
            }

            GameData.HistoricCampaign historicCampaign = null;

            for (int i = 0; i < GameData.Historics.Count; i++)
            {
                var campaign = GameData.Historics[i];
                if (campaign.codename == codename)
                {
                    historicCampaign = campaign;
                    break;
                }
            }

            if (historicCampaign == null)
            {
                throw new NullReferenceException(codename);
            }

            return historicCampaign;
        }

        private void ReadjustBriefing()
        {
            if (SelectedCampaign == CampaignType.Unknown)
            {
                return;
            }

            var campaign = GetSelectedCampaign();
            var missionNumber = GetSelectedMission(campaign).num;

            // The header joins the localized objectives label, No with the mission number, and the
            // mission title.
            campaignBriefingHeader.text = $"{Localization.Get("Lobby.Play.Mode.Singleplayer.Objectives")} No{missionNumber} " + Localization.Get($"{campaign.codename}.Scenario.Mission.{missionNumber}.Title");
            campaignBriefingDescription.text = Localization.Get($"{campaign.codename}.Scenario.Mission.{missionNumber}.Briefing");
        }

        /// <summary>The mission of the chosen option: the options list the campaign's active missions only.</summary>
        private GameData.HistoricMission GetSelectedMission(GameData.HistoricCampaign campaign)
        {
            // The option counter only advances for active missions, because && skips the increment
            // for inactive ones. With active flags true, false, true and Selection 1, the loop
            // returns the third mission; if nothing matches, the method returns null.
            for (int i = 0, option = 0; i < campaign.missions.Count; i++)
            {
                if (campaign.missions[i].active && option++ == campaignMission.Selection)
                {
                    return campaign.missions[i];
                }
            }

            return null;
        }

        private void OnStartCampaign()
        {
            if (SelectedCampaign == CampaignType.Unknown)
            {
                return;
            }

            var campaign = GetSelectedCampaign();
            GameData.HistoricMission historicMission = GetSelectedMission(campaign);

            if (historicMission == null)
            {
                Debug.LogError("Selected mission is not found!");
            }

            // Difficulty is one-based, so the first option gives 1.
            var difficulty = campaignDifficulty.Selection + 1;

            // The log shows the zero-based option index, not the mission number.
            Debug.Log("LaunchMission requested for " + campaign.codename + " mission number " + $"{campaignMission.Selection} on difficulty {difficulty}.");

            // Assign data for loaded scripts

            PlayerData.HistoricSettings = new PlayerData.HistoricCampaignSettings(campaign, historicMission, difficulty);

            var launcher = PhotonLauncher.GetInstance();
            // The map is loaded with a one-element generation list holding the campaign's
            // generation.
            launcher.LoadHistoricalMap(false, campaign.mapname, campaign.modename, new System.Collections.Generic.List<int> { campaign.generation });
        }
    }
}
