/*
 * A minimap marker for one landing zone. SetZone binds the zone and label, and Refresh shows at
 * most one icon panel, chosen from the zone's view type, its team relative to
 * PlayerData.CurrentTeam, and its flags. The shown panel is remembered so a later visibility
 * change can toggle just it and the label. Clicks go out through the static OnZonePressed action,
 * and StartPing spawns a ping child and plays the AudioSource.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;

namespace CombatHelicopters.HUD.Game.Minimap
{
	public sealed class MapZoneHUD : GUIBehaviour
	{
		[SerializeField] private Text			LabelZoneAlias;

		[Header("Zone Panels")]
		[SerializeField] 		private GameObject ZoneNeutralPanel;
		[SerializeField] 		private GameObject ZoneContestedPanel;
		[SerializeField] 		private GameObject ZoneFriendPanel;
		[SerializeField] 		private GameObject ZoneEnemyPanel;
		[SerializeField] 		private GameObject ZoneFriendSoldiersPanel;
		[SerializeField] 		private GameObject ZoneEnemySoldiersPanel;
		[SerializeField] 		private GameObject ZoneFriendVehiclesPanel;
		[SerializeField] 		private GameObject ZoneEnemyVehiclesPanel;
		[SerializeField] 		private GameObject ZoneDockPanel;
		[SerializeField] 		private GameObject ZoneFriendAttackPanel;

		[Space(10)]
		[SerializeField] private GameObject PingPrefab;

		/// <summary>
		/// Starts as an empty lambda, so invoking it needs no null check.
		/// </summary>
		public 	static	Action<LandingZone>	OnZonePressed 	= a => { };

		private GameObject[] _allZones;
		private GameObject _lastEnabled;

		public LandingZone Zone { get; private set; }

		public Vector2 Position
		{
			get => RectTransform.anchoredPosition;
			set => RectTransform.anchoredPosition = value;
		}

		private void Awake()
		{
			// Collects every panel so UpdateZoneImage can hide them all and then find the one left
			// active.
			_allZones = new []
			{
				ZoneNeutralPanel,
				ZoneContestedPanel,
				ZoneFriendPanel,
				ZoneEnemyPanel,
				ZoneFriendSoldiersPanel,
				ZoneEnemySoldiersPanel,
				ZoneFriendVehiclesPanel, 
				ZoneEnemyVehiclesPanel,
				ZoneDockPanel,
				ZoneFriendAttackPanel
			};
		}

		public void SetZone(LandingZone zone)
		{
			Zone 				= zone;
			LabelZoneAlias.text = Zone.Alias;
		}

		public void Refresh()
		{
			UpdateZone(PlayerData.CurrentTeam);
		}

		private void UpdateZone(EnhancedNationTeam playerTeam)
		{
			if (Zone == null)
			{
				Debug.LogError("Zone is not set!");
				return;
			}

			bool 	showZone 	= Zone.ShowOnMinimap();

			// Only the last shown panel and the label are toggled. When the zone is hidden, the
			// method returns before choosing a panel.
			if (_lastEnabled != null && (_lastEnabled.activeSelf != showZone))
			{
				_lastEnabled.SetActive(showZone);
				LabelZoneAlias.enabled = showZone;
			}

			if (!showZone) return;

			LabelZoneAlias.text = Zone.Alias;
			UpdateZoneImage(playerTeam, Zone.GetTeam());
		}

		private void UpdateZoneImage(EnhancedNationTeam playerTeam, EnhancedNationTeam zoneTeam)
		{
			// Reset so a view type that activates nothing leaves no stale panel to toggle.
			_lastEnabled = null;

			for (int i = 0; i < _allZones.Length; i++)
			{
				_allZones[i].SetActive(false);
			}

			// For regular zones the tests run in order: neutral (contested or plain),
			// soldiers-only, vehicles-only, friendly (attack-ready or plain), then enemy. An enemy
			// zone flagged soldiers-only therefore shows ZoneEnemySoldiersPanel.
			switch (Zone.viewType)
			{
				case LandingZone.ViewType.Regular:
				{
					bool isFriend = zoneTeam == playerTeam;

					if (zoneTeam == EnhancedNationTeam.Neutral)
					{
						if (Zone.ShowContestedIcon())
						{
							ZoneContestedPanel.SetActive(true);
						}
						else
						{
							ZoneNeutralPanel.SetActive(true);
						}
					}
					else if (Zone.ShowOnlySoldiersIcon())
					{
						if (isFriend)
						{
							ZoneFriendSoldiersPanel.SetActive(true);
						}
						else
						{
							ZoneEnemySoldiersPanel.SetActive(true);
						}
					}
					else if (Zone.ShowOnlyVehiclesIcon())
					{
						if (isFriend)
						{
							ZoneFriendVehiclesPanel.SetActive(true);
						}
						else
						{
							ZoneEnemyVehiclesPanel.SetActive(true);
						}
					}
					else if (isFriend)
					{
						if (Zone.ShowActionReady())
						{
							ZoneFriendAttackPanel.SetActive(true);
						}
						else
						{
							ZoneFriendPanel.SetActive(true);
						}
					}
					else
					{
						ZoneEnemyPanel.SetActive(true);
					}
					
					break;
				}
				
				case LandingZone.ViewType.Dock:
					ZoneDockPanel.SetActive(true);
					break;
				
				// An unknown view type leaves every panel hidden.
				default:
					Debug.LogError("default ViewType");
					break;
			}

			// Records the single active panel for the visibility toggling in UpdateZone.
			for (int i = 0; i < _allZones.Length; i++)
			{
				if (_allZones[i].activeSelf) _lastEnabled = _allZones[i];
			}
		}

		public void ZonePressed()
		{
			if (Zone != null)
			{
				OnZonePressed(Zone);
			}
			else
			{
				Debug.LogError("Zone is not set, can't click on it!");
			}
		}

		public void StartPing()
		{
			// Moving to the last sibling draws this marker and its ping above the other markers.
			transform.SetAsLastSibling();
			PingPrefab.Spawn(transform);
			// Requires an AudioSource on the same object.
			GetComponent<AudioSource>().Play();
		}
	}
}
