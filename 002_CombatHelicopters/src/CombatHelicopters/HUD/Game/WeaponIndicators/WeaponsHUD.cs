/*
 * Builds and updates a vertical stack of indicators for the local helicopter: weapons, troops,
 * evacuees, countermeasures, radio spotter and change helicopter. Init recycles the previous
 * indicators, then spawns new ones from pooled prefabs. Each CreateIndicator call moves a shared
 * position down by Padding, and SpecialPadding adds gaps between groups. Update does nothing until
 * Init has created the gun array. After that it highlights the indicator for the current weapon
 * and pushes ammo, troop, evacuee and progress values every frame. Gun indicators are indexed by
 * weapon slot, while door gunners get a separate indicator.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;

namespace CombatHelicopters.HUD.Game.WeaponIndicators
{
	public sealed class WeaponsHUD : GUIBehaviour
	{
		public void Init()
		{
			// Init may run again. Old indicators are recycled and every reference is cleared, so
			// Update never reads a recycled object.
			this.DestroyIndicators();
			PhotonLocalHelicopter localHelicopter = IngameHUD.Ref.LocalHelicopter;
			Dictionary<int, ArmamentController> weapons = localHelicopter.GetWeapons();
			// Returning here leaves _gunIndicators null, and Update stays idle.
			if (weapons == null || weapons.Count == 0)
			{
				return;
			}
			// Layout starts at this transform's origin and grows downward.
			Vector3 indicatorPosition = Vector3.zero;
			// Guns is read by slot number below, so it must hold WEAPON_TOTAL entries. This check
			// only logs.
			if (this.Parameters.Guns.Length < Constants.WEAPON_TOTAL)
			{
				Debug.LogError("HUD Parameters for weapon indicators not set (need " + Constants.WEAPON_TOTAL.ToString() + ")");
			}
			this._gunIndicators = new AirRefillableIndicator[Constants.WEAPON_TOTAL];
			// Slot 0 never gets an indicator. The array is sized to WEAPON_TOTAL so slot numbers
			// index it directly.
			for (int i = 1; i < Constants.WEAPON_TOTAL; i++)
			{
				ArmamentController armamentController;
				if (weapons.TryGetValue(i, out armamentController))
				{
					WeaponsHUD.IndicatorParameters indicatorParameters = this.Parameters.Guns[i];
					GunController gunController = armamentController as GunController;
					if (gunController != null)
					{
						// IndicatorParameters is a class, so this writes into the serialized entry
						// itself. Once a reloadable gun sets ShowAmountText, it stays true for
						// later Init calls.
						indicatorParameters.ShowAmountText |= gunController.IsRealoadingPossible;
					}
					// The door-gunner slot gets a DoorGunnerIndicator kept apart from the array.
					// Its _gunIndicators entry stays null.
					if (i == Constants.WEAPON_GUNNERS)
					{
						this._doorGunIndicator = (weapons.ContainsKey(i) ? this.CreateIndicator(ref indicatorPosition, indicatorParameters, this.DoorGunnerIndicatorPrefab, GameKey.GetGunButtonKey(i)).GetComponent<DoorGunnerIndicator>() : null);
						if (this._doorGunIndicator)
						{
							string keyTag = GameKey.GetButtonKey("Weapon Mode");
							this._doorGunIndicator.SetChangeModeKey(keyTag);
						}
					}
					else
					{
						this._gunIndicators[i] = (weapons.ContainsKey(i) ? this.CreateIndicator(ref indicatorPosition, indicatorParameters, this.AirRefillableIndicator, GameKey.GetGunButtonKey(i)).GetComponent<AirRefillableIndicator>() : null);
					}
				}
			}
			// Offsets the position by -SpecialPadding on y, separating guns from the next group.
			indicatorPosition.Add(0f, -this.SpecialPadding, 0f);
			if (localHelicopter.HasLandingBay())
			{
				if (this.Parameters.Troops.Length < 4)
				{
					Debug.LogError("HUD Parameters for troop indicators not set (need " + 4.ToString() + ")");
				}
				// There are four troop slots. Slot 0 is also followed by the evacuee indicator.
				this._troopIndicators = new TroopIndicator[4];
				for (int j = 0; j < 4; j++)
				{
					// Slots with no soldiers in total get no indicator. Their null entries are
					// skipped in UpdateAmounts.
					if (localHelicopter.GetTotalSoldierAmount(j) > 0)
					{
						string trooperButtonKey = GameKey.GetTrooperButtonKey(j);
						this._troopIndicators[j] = this.CreateIndicator(ref indicatorPosition, this.Parameters.Troops[j], this.TroopIndicatorPrefab, trooperButtonKey).GetComponent<TroopIndicator>();
						string pickUpKeyTag = GameKey.GetButtonKey("Pickup Trooper");
						this._troopIndicators[j].SetPickUpTrooperKeyTag(pickUpKeyTag);
						if (j == 0)
						{
							// The evacuee indicator sits right below slot 0 and stays hidden until
							// there are evacuees.
							this._troopEvacuatedIndicator = this.CreateIndicator(ref indicatorPosition, this.Parameters.EvacuatedTroops, this.TroopIndicatorPrefab, "").GetComponent<TroopIndicator>();
							this._troopEvacuatedIndicator.SetPickUpTrooperKeyTag(pickUpKeyTag);
							this._troopEvacuatedIndicator.gameObject.SetActive(false);
						}
					}
				}
			}
			if (localHelicopter.IRCMAvailible)
			{
				this._ircmIndicator = this.CreateIndicator(ref indicatorPosition, this.Parameters.IRCM, this.AirRefillableIndicator, GameKey.GetButtonKey("Drop IRCM")).GetComponent<AirRefillableIndicator>();
			}
			if (localHelicopter.HasRadioSpotter)
			{
				this._spotterIndicator = this.CreateIndicator(ref indicatorPosition, this.Parameters.RadioSpotter, this.RadioSpotterIndicatorPrefab, GameKey.GetButtonKey("Radio Spot")).GetComponent<RadioSpotterIndicator>();
			}
			indicatorPosition.Add(0f, -this.SpecialPadding, 0f);
			// This indicator uses the default IndicatorPrefab and is always created.
			this._changeHelicopterIndicator = this.CreateIndicator(ref indicatorPosition, this.Parameters.ChangeHelicopter, GameKey.GetButtonKey("Change Helicopter"));
			if (this._changeHelicopterIndicator.ChangeHeliText != null)
			{
				this._changeHelicopterIndicator.ChangeHeliText.gameObject.SetActive(true);
			}
			// Runs one update at once, so values are correct before the next frame.
			this.Update();
		}

		private WeaponIndicator CreateIndicator(ref Vector3 position, WeaponsHUD.IndicatorParameters parameters, string keybind)
		{
			return this.CreateIndicator(ref position, parameters, this.IndicatorPrefab, keybind);
		}

		private WeaponIndicator CreateIndicator(ref Vector3 position, WeaponsHUD.IndicatorParameters parameters, GameObject prefab, string keybind)
		{
			// Spawns at the current position under this transform, then steps down. With Padding
			// 40 and three guns, they sit at y 0, -40 and -80. The next group starts at -120 - 20
			// = -140 after SpecialPadding.
			WeaponIndicator indicator = ObjectPoolExtensions.Spawn(prefab, base.transform, position).GetComponent<WeaponIndicator>();
			indicator.SetParameters(parameters, keybind);
			position.Add(0f, -this.Padding, 0f);
			this._indicators.Add(indicator);
			return indicator;
		}

		private void DestroyIndicators()
		{
			// Turns off the highlight before its indicator goes back to the pool.
			if (this._activeIndicator != null)
			{
				this._activeIndicator.SetActive(false);
			}
			this._activeIndicator = null;
			for (int i = 0; i < this._indicators.Count; i++)
			{
				WeaponIndicator weaponIndicator = this._indicators[i];
				if (weaponIndicator != null)
				{
					// Indicators go back to the pool rather than being destroyed. Null entries are
					// skipped.
					weaponIndicator.gameObject.Recycle();
				}
			}
			this._indicators.Clear();
			this._troopIndicators = null;
			this._troopEvacuatedIndicator = null;
			this._gunIndicators = null;
			this._ircmIndicator = null;
			this._doorGunIndicator = null;
			this._spotterIndicator = null;
		}

		private void Update()
		{
			// _gunIndicators is null before Init and when the helicopter has no weapons.
			if (IngameHUD.Ref.LocalHelicopter == null || this._gunIndicators == null)
			{
				return;
			}
			this.UpdateActiveWeapon();
			this.UpdateAmounts();
		}

		private void UpdateActiveWeapon()
		{
			// A slot with no indicator yields null, which simply clears the highlight.
			int currentWeapon = IngameHUD.Ref.LocalHelicopter.GetCurrentWeapon();
			WeaponIndicator weaponIndicator;
			if (currentWeapon != Constants.WEAPON_GUNNERS)
			{
				weaponIndicator = this._gunIndicators[currentWeapon];
			}
			else
			{
				weaponIndicator = this._doorGunIndicator;
			}
			// Switches only when the weapon changes, so SetActive is not called every frame.
			if (weaponIndicator == this._activeIndicator)
			{
				return;
			}
			if (this._activeIndicator != null)
			{
				this._activeIndicator.SetActive(false);
			}
			this._activeIndicator = weaponIndicator;
			if (this._activeIndicator != null)
			{
				this._activeIndicator.SetActive(true);
			}
		}

		private void UpdateAmounts()
		{
			PhotonLocalHelicopter localHelicopter = IngameHUD.Ref.LocalHelicopter;
			if (localHelicopter == null)
			{
				return;
			}
			bool isLanded = localHelicopter.IsLanded();
			bool inWeaponZone = localHelicopter.IsLandedInWeaponReinforcementZone();
			Dictionary<int, ArmamentController> weapons = localHelicopter.GetWeapons();
			for (int i = 1; i < Constants.WEAPON_TOTAL; i++)
			{
				if (i == Constants.WEAPON_GUNNERS)
				{
					if (!(this._doorGunIndicator == null))
					{
						// The door-gunner tip panel shows only while door guns are the selected
						// weapon.
						bool showTipPanel = localHelicopter.GetCurrentWeapon() == Constants.WEAPON_GUNNERS;
						this._doorGunIndicator.SetMode(((DoorGunnerController)weapons[Constants.WEAPON_GUNNERS]).GetMode(), showTipPanel);
						this._doorGunIndicator.ShowTipPanel = showTipPanel;
					}
				}
				else
				{
					AirRefillableIndicator airRefillableIndicator = this._gunIndicators[i];
					if (!(airRefillableIndicator == null))
					{
						ArmamentController armamentController = weapons[i];
						int amount = armamentController.Amount();
						// The maximum is passed only while landed in a weapon reinforcement zone;
						// otherwise 0 is passed.
						int maxAmount = inWeaponZone ? armamentController.MaxAmount() : 0;
						// Air-refillable weapons also pass their refill state and progress. Other
						// weapons get the plain amount and fill.
						if (armamentController.IsAirRefillable)
						{
							airRefillableIndicator.SetAmount(amount, maxAmount, armamentController.IsRefillingInAir, armamentController.AirRefillProgress);
						}
						else
						{
							WeaponsHUD.SetAmount(airRefillableIndicator, amount, maxAmount);
						}
					}
				}
			}
			bool inSoldierZone = localHelicopter.IsLandedInSoldierReinforcementZone();
			if (localHelicopter.HasLandingBay())
			{
				for (int j = 0; j < 4; j++)
				{
					TroopIndicator troopIndicator = this._troopIndicators[j];
					if (!(troopIndicator == null))
					{
						bool deploymentEnabled = inSoldierZone;
						bool isTroopSlot = j != 0;
						// Deployed counts show in a soldier zone or while marking the map, and
						// only for slots 1 to 3.
						bool showDeployedAmount = inSoldierZone || GameKey.IsMarkingMap();
						bool showTroopsAmount = showDeployedAmount && isTroopSlot;
						troopIndicator.ShowTroopsAmount = showTroopsAmount;
						if (showTroopsAmount)
						{
							troopIndicator.SetTroopsAmount(localHelicopter.GetDeployedSoldierAmount(j));
						}
						else
						{
							// Otherwise the pick-up hint shows when landed and at least one
							// suitable warrior exists for that slot.
							bool showPickUp = false;
							if (isLanded && isTroopSlot)
							{
								int suitableWarriorCount = localHelicopter.CountMySuitableWarrior(j);
								showPickUp = (0 < suitableWarriorCount);
							}
							troopIndicator.ShowPickUp = showPickUp;
						}
						if (j == 0)
						{
							// Slot 0 shows its current count with a maximum of 0.
							WeaponsHUD.SetAmount(troopIndicator, localHelicopter.GetCurrentSoldierAmount(j), 0);
							int evacuatedOnBoardCount = localHelicopter.GetEvacuatedOnBoardCount();
							int amountOfEvacueesAround = localHelicopter.GetAmountOfEvacueesAround();
							// The evacuee indicator stays visible while anyone is on board or
							// nearby. Its pick-up hint needs a landing and at least one evacuee
							// nearby.
							if (evacuatedOnBoardCount > 0 || amountOfEvacueesAround > 0)
							{
								this._troopEvacuatedIndicator.gameObject.SetActive(true);
								WeaponsHUD.SetAmount(this._troopEvacuatedIndicator, evacuatedOnBoardCount, 0);
								this._troopEvacuatedIndicator.ShowPickUp = (isLanded && amountOfEvacueesAround > 0);
								this._troopEvacuatedIndicator.ShowTroopsAmount = false;
							}
							else
							{
								this._troopEvacuatedIndicator.gameObject.SetActive(false);
							}
						}
						else
						{
							// The slot total is passed as the maximum only inside a soldier zone.
							WeaponsHUD.SetAmount(troopIndicator, localHelicopter.GetCurrentSoldierAmount(j), deploymentEnabled ? localHelicopter.GetTotalSoldierAmount(j) : 0);
						}
					}
				}
			}
			if (this._ircmIndicator != null)
			{
				DropIRCM ircm = localHelicopter.GetIRCM();
				// The IRCM maximum follows the same weapon-zone rule as the guns.
				this._ircmIndicator.SetAmount(ircm.CurrentAmount, inWeaponZone ? ircm.MaxAmount : 0, ircm.IsRefillingInAir, ircm.AirRefillProgress);
			}
			if (this._spotterIndicator != null)
			{
				localHelicopter.GetIRCM();
				this._spotterIndicator.SetFillAmount(localHelicopter.GetRadioSpotterProgress(-1f));
			}
			bool isLandedOnBase = localHelicopter.IsLandedOnBase();
			// Change helicopter shows only while landed on base.
			this._changeHelicopterIndicator.gameObject.SetActive(isLandedOnBase);
		}

		/// <summary>
		/// Sets both the number and the fill from one pair of values.
		/// </summary>
		private static void SetAmount(WeaponIndicator indicator, int amount, int maxAmount)
		{
			indicator.SetAmount(amount);
			indicator.SetFillAmount(amount, maxAmount);
		}

		[SerializeField]
		private float Padding = 40f;

		[SerializeField]
		private float SpecialPadding = 20f;

		[SerializeField]
		[Space]
		private GameObject IndicatorPrefab;

		[SerializeField]
		private GameObject TroopIndicatorPrefab;

		[SerializeField]
		private GameObject AirRefillableIndicator;

		[SerializeField]
		private GameObject DoorGunnerIndicatorPrefab;

		[SerializeField]
		private GameObject RadioSpotterIndicatorPrefab;

		[SerializeField]
		[Space]
		private WeaponsHUD.IndicatorsParameters Parameters;

		/// <summary>
		/// Indexed by weapon slot. Slot 0, the door-gunner slot and absent weapons stay null.
		/// </summary>
		private AirRefillableIndicator[] _gunIndicators;

		private WeaponIndicator _activeIndicator;

		private TroopIndicator[] _troopIndicators;

		private TroopIndicator _troopEvacuatedIndicator;

		private WeaponIndicator _changeHelicopterIndicator;

		private AirRefillableIndicator _ircmIndicator;

		private DoorGunnerIndicator _doorGunIndicator;

		private RadioSpotterIndicator _spotterIndicator;

		/// <summary>
		/// Every indicator spawned by Init, recycled together by DestroyIndicators.
		/// </summary>
		private readonly List<WeaponIndicator> _indicators = new List<WeaponIndicator>();

		[Serializable]
		private class IndicatorsParameters
		{
			public WeaponsHUD.IndicatorParameters[] Guns;

			public WeaponsHUD.IndicatorParameters[] Troops;

			public WeaponsHUD.IndicatorParameters EvacuatedTroops;

			[Space]
			public WeaponsHUD.IndicatorParameters PickUpTrooper;

			[Space]
			public WeaponsHUD.IndicatorParameters IRCM;

			[Space]
			public WeaponsHUD.IndicatorParameters ChangeHelicopter;

			[Space]
			public WeaponsHUD.IndicatorParameters RadioSpotter;
		}

		[Serializable]
		public class IndicatorParameters
		{
			public Sprite Active;

			public Sprite Inactive;

			[Space]
			public bool ShowAmountText = true;
		}
	}
}
