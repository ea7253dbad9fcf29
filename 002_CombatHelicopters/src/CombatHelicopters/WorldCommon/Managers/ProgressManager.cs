using System;
using System.Collections.Generic;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.HeliborneCommon.Utils.Extensions;
using CombatHelicopters.HUD;
using CombatHelicopters.Photon;
using JetBrains.Annotations;
using ServerCommon.DataClasses;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace CombatHelicopters.WorldCommon.Managers
{
	public sealed class ProgressManager : SystemSingleton<ProgressManager>
	{
		[FormerlySerializedAs("calculateCostOnLoad")]
		public string CalculateCostOnLoad = "";
		public List<TechTreeHelicopter> ResearchedHelos = new List<TechTreeHelicopter>();

		protected override string SystemName { get; } = "PROGRESS MANAGER";

		public const bool TestModeAllResearched = false;

		public enum Status
		{
			None = -1,
			Blocked = 0, //гелик недоступен из-за нехватки очков, либо из-за нехватки предыдущих геликов в дереве.
			AvailableForPurchasing = 1, //гелик доступен для покупки
			Opened = 2 //гелик куплен / isBasic
		}

		public int CurrentPointsCount { get; private set; }

		private int[] _openedProgressItems;
		private TechTreeManager _techTreeManager;
		
		public TechTree TechTree
		{
			get { return _techTreeManager.Tree; }
		}

		[System.Serializable]
		public class HelicopterStatusUpdatedEvent : UnityEvent<string, Status>
		{

		}

		public static HelicopterStatusUpdatedEvent HelicopterStatusUpdated = new HelicopterStatusUpdatedEvent();
		public static global::UnityEventExtensions.Int PointsCountUpdated = new global::UnityEventExtensions.Int();
		public static UnityEvent HelicoptersTreeUpdated = new UnityEvent();
		public static UnityEvent ProgressManagerUpdated = new UnityEvent();
		public static global::UnityEventExtensions.TechTreeManager TechTreeWasUpdated = new global::UnityEventExtensions.TechTreeManager();

		public Status GetHelicopterStatus(int helicopterID)
		{
			if (IsHelicopterOpen(helicopterID)) 
				return Status.Opened;

			if (false == CanBuyHelicopter(helicopterID)) 
				return Status.Blocked;

			return Status.AvailableForPurchasing;
		}

		private int GetHelicopterParent(int helicopterID)
		{
			var conditions = _techTreeManager.GetItemConditions(helicopterID);
			if (!conditions.Empty()) 
				return conditions[0];

			return -1;
		}

		/// <summary>
		/// check the bought state for the whole helicopter including all modifications, gunners and flares.
		/// </summary>
		/// <param name="helicopterName"></param>
		/// <returns></returns>
		public bool IsHelicopterFullyPurchased([NotNull] string helicopterName)
		{
			if (helicopterName == null) 
				throw new ArgumentNullException(nameof(helicopterName));
			var heloData = _techTreeManager.GetHelicopter(helicopterName);
			return heloData != null && IsHelicopterFullyPurchased(heloData.Id);
		}

		/// <summary>
		/// check the bought state for the whole helicopter including all modifications, gunners and flares.
		/// </summary>
		/// <param name="helicopterID"></param>
		/// <returns></returns>
		public bool IsHelicopterFullyPurchased(int helicopterID)
		{
			TechTreeHelicopter heloData = _techTreeManager.GetHelicopter(helicopterID);
			if (heloData.Cost != 0 && false == _openedProgressItems.Contains(heloData.Id))
				return false;

			if (heloData.Variants != null && heloData.Variants.Count > 0 && heloData.Variants.Exists(v => false == IsModificationPurchased(v.Id)))
				return false;

			if (false == IsFlareOpen(helicopterID))
				return false;

			if (heloData.Gunners != null && heloData.Gunners.Count > 0 &&
				heloData.Gunners.Exists(g => false == IsItemResearched(g)))
				return false;
			return true;
		}

		/// <summary>
		/// есть элементы для покупки / улучшения
		/// </summary>
		public bool IsHelicopterHaveItemsToPurchase(int helicopterID)
		{
			TechTreeHelicopter heloData = _techTreeManager.GetHelicopter(helicopterID);
			if (IsHelicopterOpen(helicopterID))
			{
				if (heloData.Variants != null && heloData.Variants.Count > 0 &&
					heloData.Variants.Exists(v => false == IsModificationPurchased(v.Id)))
					return true;

				if (false == IsFlareOpen(helicopterID))
					return true;

				if (heloData.Gunners != null && heloData.Gunners.Count > 0 &&
					heloData.Gunners.Exists(g => false == IsItemResearched(g)))
					return true;
			}

			return false;
		}

		public bool IsHelicopterOpen(int helicopterID)
		{
			if (_techTreeManager.GetHelicopter(helicopterID).Cost == 0) 
				return true;
			return _openedProgressItems.Contains(helicopterID);
		}
		
		/// <summary>
		/// is specific helicopter opened (available for flight for current PLAYER)
		/// </summary>		
		public bool IsHelicopterOpen([NotNull] in string helicopterName)
		{
			if (helicopterName == null) 
				throw new ArgumentNullException(nameof(helicopterName));
			if (_techTreeManager == null) 
				return false;
			var helicopterData = _techTreeManager.GetHelicopter(helicopterName);
			return IsItemResearched(helicopterData);
		}

		public bool IsHelicopterOpen(string Model, int ArmamentNum, int GunnerVariant, bool WithFlares)
		{
			if (_techTreeManager == null)
				return false;

			TechTreeHelicopter HeloData = _techTreeManager.GetHelicopter(Model);
			if (HeloData == null)
				return false;

			if (ArmamentNum == 1)
			{
				if (false == IsItemResearched(HeloData))
					return false;
			}
			else
			{
				TechTreeHelicopterVariant VariantData = _techTreeManager.GetHelicopterVariant(HeloData.Id, ArmamentNum);
				if (false == IsItemResearched(VariantData))
					return false;
			}

			if (GunnerVariant != 0)
			{
				if (false == IsDoorGunnerOpen(HeloData.Id, GunnerVariant))
					return false;
			}

			if (WithFlares)
			{
				if (false == IsFlareOpen(HeloData.Id))
					return false;
			}

			return true;
		}

		public bool CanBuyHelicopter(string modelName)
		{
			//this method should not be called if offline mode
			if (PhotonLauncher.Instance.IsOfflinePlay) 
				return false;
			
			var heloData = _techTreeManager.GetHelicopter(modelName);
			return heloData != null && CanBuyHelicopter(heloData.Id);
		}

		public bool CanBuyHelicopter(int helicopterID)
		{
			//this method should not be called if offline mode
			if (PhotonLauncher.Instance.IsOfflinePlay) 
				return false;
			
			if (IsHelicopterOpen(helicopterID)) 
				return false;

			if (_techTreeManager.IsItemBlocked(helicopterID)) 
				return false; //для открытия гелика его предыдущий в дереве гелик должен быть открыт.

			if (false == IsGenerationRequirementMet(helicopterID)) 
				return false; //для открытия гелика, требуемого кол-ва гелей данного поколения должно быть куплено (IsOpen)

			int parentID = GetHelicopterParent(helicopterID);

			//если базового (первого) вертолета нет или он уже открыт по заданному пути - проверяем возможность открытия заданного.
			if (-1 == parentID || IsHelicopterOpen(parentID)) 
				return GetHelicopterPrice(helicopterID) <= CurrentPointsCount;
			
			return false;
		}

		public bool IsGenerationRequirementMet(int helicopterID)
		{
			var treeHelicopter = _techTreeManager.GetHelicopter(helicopterID);
			if (treeHelicopter.GenerationCondition == 0) //no such condition, all is open :)
				return true;

			var generationRequired = treeHelicopter.GenerationCondition;

			return ResearchedHelos.Exists
			(
				treeHeli =>
				{
					//get info about this heli, lock if no info found
					var helisData = HelicopterLoader.Instance.GetHelicopterInfo(treeHeli.Model);
					if (helisData == null)
						return false;

					return helisData.Generations[0] == generationRequired;
				}
			);
		}

		public bool IsModificationOpen(string model, int modificationIndex)
		{
			if (_techTreeManager == null) 
				return false; //server didn't send us the tech tree

			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null) 
				return false;
			return IsModificationOpen(heloData.Id, modificationIndex);
		}
		
		/// <summary>
		/// является ли модификация доступной (приобретенной)
		/// </summary>		
		public bool IsModificationOpen(int helicopterID, int modificationIndex)
		{
			var modificationID = GetModificationID(helicopterID, modificationIndex);
			return modificationID != -1 && IsItemIDResearched(modificationID);
		}

		public bool IsModificationConditionsMet(int helicopterID, int modificationIndex)
		{
			var modificationID = GetModificationID(helicopterID, modificationIndex);
			
			var conditions = _techTreeManager.GetItemConditions(modificationID);
			//если к покупке модификации есть и непройденные условия - этого делать нельзя.
			if (conditions != null && conditions.Exists(c => !IsItemIDResearched(c))) 
				return false;
			return true;
		}

		public bool IsModificationPurchased(int modificationId) => IsItemResearched(_techTreeManager.GetTechItem(modificationId));

		public bool IsDoorGunnerOpen(string model, int doorGunner)
		{
			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null) 
				return false;
			var doorData = _techTreeManager.FindDoorgunner(heloData.Id, doorGunner);
			if (doorData == null) 
				return false;
			
			return IsItemResearched(doorData);
		}

		public bool IsDoorGunnerOpen(int helicopterID, int doorGunner)
		{
			if (false == IsHelicopterOpen(helicopterID)) 
				return false;
			var doorData = _techTreeManager.FindDoorgunner(helicopterID, doorGunner);
			if (doorData == null) 
				return false;
			return IsItemResearched(doorData);
		}

		public bool IsFlareOpen(string model)
		{
			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null) 
				return false;
			
			var flaresData = _techTreeManager.FindFlares((TechTreeHelicopter) heloData);
			if (flaresData == null) 
				return true; //this no flare data - means these flares are presented from the start.
			return IsItemResearched(flaresData);
		}

		public bool IsFlareOpen(int helicopterID)
		{
			var flaresData = _techTreeManager.FindFlares(helicopterID);
			if (flaresData == null) 
				return true; //this no flare data - means these flares are presented from the start.
			return IsItemResearched(flaresData);
		}

		public bool IsItemResearched([CanBeNull] in TechTreePiece item)
		{
			if (item == null)
				return false;

			return item.Cost == 0 || _openedProgressItems.Contains(item.Id);
		}

		public bool IsItemIDResearched(int itemID)
		{
			return _techTreeManager.GetTechItem(itemID).Cost == 0 || _openedProgressItems.Contains(itemID);
		}

		public bool IsItemIdInOpenedItems(int itemID) => _openedProgressItems.Contains(itemID);

		public bool CanBuyModification(string heloName, int modificationIndex)
		{
			var heloData = _techTreeManager.GetHelicopter(heloName);
			return heloData != null && CanBuyModification(heloData.Id, modificationIndex);
		}
		
		public bool CanBuyModification(int helicopterID, int modificationIndex)
		{
			return IsHelicopterOpen(helicopterID)                                 //helo is opened
			       && !IsModificationOpen(helicopterID, modificationIndex)        //modification is not bought yet
			       && IsModificationConditionsMet(helicopterID, modificationIndex)//all conditions for modification are met
			       && GetModificationPrice(helicopterID, modificationIndex) <= CurrentPointsCount; //modification is available for purchase
		}

		public bool CanBuyDoorGunner(string model, int gunner)
		{
			return CanBuyDoorGunner(GetHelicopterId(model), gunner);
		}

		public bool CanBuyDoorGunner(int helicopterID, int gunner)
		{
			var doorgunnerData = _techTreeManager.FindDoorgunner(helicopterID, gunner);
			if (doorgunnerData == null) 
				return false; //what's the price? This doorgunner is not bound into the tech tree!
			
			if (doorgunnerData.Condition.Exists(c => false == _openedProgressItems.Contains(c)))
				return false;
			
			if (doorgunnerData.Cost <= CurrentPointsCount) 
				return true;
			return false;
		}

		public bool CanBuyFlares(string model)
		{
			return CanBuyFlares(GetHelicopterId(model));
		}

		public bool CanBuyFlares(int helicopterID)
		{
			var flareData = _techTreeManager.FindFlares(helicopterID);
			if (flareData == null) 
				return false; //this item doesn't exist in the tech tree - what price should we expect to have?
			
			if (flareData.Condition.Exists(c => false == _openedProgressItems.Contains(c)))
				return false;
			
			if (flareData.Cost <= CurrentPointsCount) 
				return true;
			return false;
		}

		public int GetHelicopterPrice(int helicopterID)
		{
			return _techTreeManager.GetItemCost(helicopterID);
		}

		public int GetModificationPrice(string model, int modificationIndex)
		{
			return GetModificationPrice(GetHelicopterId(model), modificationIndex);
		}

		public int GetModificationPrice(int helicopterID, int modificationIndex)
		{
			return _techTreeManager.GetVariantCost(helicopterID, modificationIndex);
		}

		public int GetDoorgunnerPrice(string model, int gunner)
		{
			return GetDoorgunnerPrice(GetHelicopterId(model), gunner);
		}

		public int GetDoorgunnerPrice(int helicopterID, int gunner)
		{
			var doorgunner = _techTreeManager.FindDoorgunner(helicopterID, gunner);
			if (doorgunner != null) 
				return doorgunner.Cost;
			return -1; //нельзя купить этого курсового со стоимостью = 0
		}

		public int GetFlarePriceByHelicopter(int helicopterID)
		{
			var flareData = _techTreeManager.FindFlares(helicopterID);
			if (flareData != null) 
				return flareData.Cost;

			return -1;
		}

		public int GetFlarePrice(int flareId)
		{
			var flares = _techTreeManager.GetTechItem(flareId);
			if (flares != null) 
				return flares.Cost;
			return -1;
		}

		public int GetFlareID(string model)
		{
			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null)
			{
				UnityEngine.Debug.Log($"flare data == null for {model} cannot find!");
				return -1;
			}

			var flareData = _techTreeManager.FindFlares(heloData);
			if (null != flareData)
				return flareData.Id;

			UnityEngine.Debug.Log($"flare data == null for {model}");
			return -1;
		}

		public int GetDoorgunnerID(string model, int gunner)
		{
			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null) return -1;
			var doorData = _techTreeManager.FindDoorgunner(heloData.Id, gunner);
			if (doorData != null)
				return doorData.Id;
			return -1;
		}

		public int GetHelicopterId([NotNull] string model)
		{
			if (model == null) 
				throw new ArgumentNullException(nameof(model));
			
			var heloData = _techTreeManager.GetHelicopter(model);
			if (heloData == null) return -1;
			return heloData.Id;
		}

		public int GetModificationID([NotNull] string model, int modificationIndex)
		{
			if (model == null) 
				throw new ArgumentNullException(nameof(model));
		
			return GetModificationID(GetHelicopterId(model), modificationIndex);
		}

		public int GetModificationID(int helicopterID, int modificationIndex)
		{
			return _techTreeManager.GetVariantID(helicopterID, modificationIndex);
		}

		public string GetHelicopterName(int helicopterID)
		{
			return _techTreeManager.GetHelicopterName(helicopterID);
		}

		[NotNull]
		public List<TechTreePaintScheme> GetListOfPaintSchemes([NotNull] string helicopterName)
		{
			if (helicopterName == null)
				throw new ArgumentNullException(nameof(helicopterName));
			
			var info = _techTreeManager.GetHelicopter(helicopterName);
			return info?.PaintOptions == null
				? new List<TechTreePaintScheme>()
				: info.PaintOptions.FindAll(p => PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev() || !p.Hidden || IsItemIdInOpenedItems(p.Id) || p.DLC != 0 && IsDLCBought(p.DLC));
		}

		public bool IsPaintOpen(int paintId)
		{
			var dlcId = GetPaintDLC(paintId);
			return dlcId == 0 ? IsItemIDResearched(paintId) : IsDLCBought(dlcId);
		}

		public int GetPaintPrice(int paintId)
		{
			var paint = (TechTreePaintScheme) _techTreeManager.GetTechItem(paintId);
			if (paint != null) 
				return paint.Cost;
			return -1;
		}

		public bool IsPaintAffordable(int paintId)
		{
			if (GetPaintDLC(paintId) != 0)
				return false; //donated paints are not affordable anyway
			return _techTreeManager.IsResearchable(paintId, CurrentPointsCount, _openedProgressItems);
		}

		public int GetPaintDLC(int paintId)
		{
			var paint = (TechTreePaintScheme) _techTreeManager.GetTechItem(paintId);
			if (paint != null) 
				return paint.DLC;
			return 0;
		}

		public bool IsPaintBuyable(int paintId)
		{
			return GetPaintDLC(paintId) != 0;
		}

		public bool IsDLCBought(int dlcId) => true;

		public void RecalculateHeloInfo()
		{
			RecalculateResearchedHelos();
			RecalculateStartingHelos();
		}
		
		private bool haveBasicHelosReadyToResearch = false;

		public void RecalculateStartingHelos()
		{
			haveBasicHelosReadyToResearch = false; 
			
			//найдем все гелики в дереве первый уровень которых куплен, а нам доступен второй уровень 
			foreach (var item in _techTreeManager.GetAllHelicopters())
			{
				var heliInTree = item.Value;
				if (heliInTree.Condition == null || heliInTree.Condition.Count == 0)
					continue;
				
				//получаем доступность "родительского" гелика ну и главное - открыт ли он
				var parentHeli = _techTreeManager.GetHelicopter(heliInTree.Condition[0]);
				if (parentHeli != null && parentHeli.Cost == 0 && CanBuyHelicopter(heliInTree.Id))
				{
					//we can't find what's to research if we don't have the pi$$ to do it 
					haveBasicHelosReadyToResearch = true;
					return;
				}
			}
		}

		public void RecalculateResearchedHelos()
		{
			ResearchedHelos.Clear();
			
			foreach (var item in _techTreeManager.GetAllHelicopters())
			{
				var helirInTree = item.Value;
				if (IsItemResearched(helirInTree))
				{
					ResearchedHelos.Add(helirInTree);
				}
			}
		}

		/// <summary>
		/// fast access method to estimate whether player has enough pi$$ to research TIER 0 helicopters
		/// </summary>
		/// <returns></returns>
		public bool HaveBasicItemsNotResearched()
		{
			return haveBasicHelosReadyToResearch;
		}

		public void ProvideRawTechTreeData([NotNull] string content)
		{
			if (content == null) 
				throw new ArgumentNullException(nameof(content));
			Debug.Log($"Raw tech_tree data provided.");
			_techTreeManager = new TechTreeManager(content);
			CheckCost();
			HelicoptersTreeUpdated.Invoke();
		}
		
		public bool IsReady() => _openedProgressItems != null && _techTreeManager != null;

		private void OnPlayerProfileReceived(GameUserProfile profile, int actorID)
		{
			if (-1 != actorID) //it's not our actor/player
				return;
			//don't process same information multiple times
			if (profile.Points != 0 && CurrentPointsCount == profile.Points) 
				return;
			CurrentPointsCount = profile.Points;
			
			PointsCountUpdated.Invoke(CurrentPointsCount);

			//if we have an actual player profile - we can update tech tree without loosing points amount to proceed
			_openedProgressItems = profile.ProgressItems;
			RecalculateHeloInfo();
			HelicoptersTreeUpdated.Invoke();
			ProgressManagerUpdated.Invoke();
		}

		private void OnLobbyWasJoined()
		{
			
		}

		private void OnTechTreeReceived(TechTreeManager newTechTree)
		{
			_techTreeManager = newTechTree;
			TechTreeWasUpdated.Invoke(_techTreeManager);
		}

		private void CheckCost()
		{
			if(string.IsNullOrEmpty(CalculateCostOnLoad))
				return;

			var temp = 0;
			var arr = CalculateCostOnLoad.Split(',');
			for (int i = 0; i < arr.Length ; i++)
			{
				int id = int.Parse(arr[i].Trim());
				temp += _techTreeManager.GetItemCost(id);
			}
		}
		
		protected override System.Collections.IEnumerator OnPrepareBeforePhoton()
		{
			//on unity4 you can only process unity API methods on MAIN THREAD. 
			yield return null;
			
			PhotonLauncher.LobbyWasJoined.AddListener(OnLobbyWasJoined);
			PhotonStarter.TechTreeReceived.AddListener(OnTechTreeReceived);
			PlayersProfilesManager.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
		}

		protected override void OnSingletonDestroyed()
		{
			PhotonStarter.TechTreeReceived.RemoveListener(OnTechTreeReceived);
			PhotonLauncher.LobbyWasJoined.RemoveListener(OnLobbyWasJoined);
			PlayersProfilesManager.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
		}
	}
}
