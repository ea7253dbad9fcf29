/*
 * Tracks which tech-tree items (helicopters, armament variants, door gunners, flares and paint
 * schemes) the local player has unlocked, and answers whether each is open, buyable or affordable
 * against the current point balance. Unlock state has two sources, and IsReady is true only once
 * both are set: the local player's profile supplies the point count and the array of opened item
 * ids, while the tree is first loaded from a packed local file at Start and may later be replaced
 * by one received over the network. Most queries resolve a model name or id through
 * TechTreeManager, then count an item as researched when its cost is zero or its id is in the
 * opened array. Listeners are notified through the UnityEvents when the profile or the tree
 * changes, and a static test flag makes most checks report everything as unlocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ServerCommon.DataClasses;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System.Text;
using Beebyte.Obfuscator;
using Steamworks;
using UnityEngine.Events;

public class ProgressManager : Singleton<ProgressManager>
{
	/// <summary>
	/// Ids the player has bought, replaced as a whole from each accepted profile; it stays null
	/// until the first local profile arrives, and the Contains lookups below rely on it being set.
	/// </summary>
	private int[] OpenedProgressItems;
		
	private TechTreeManager TechTreeManager = null;
	
    /// <summary>
    /// Global override: when true, the research and open checks return true before they consult the
    /// opened array.
    /// </summary>
    public static bool TestModeAllResearched = false;

	#region events
	[Serializable]
	public class HelicopterStatusUpdatedEvent : UnityEvent<string, Status> { }
	public HelicopterStatusUpdatedEvent HelicopterStatusUpdated = new HelicopterStatusUpdatedEvent();
    public UnityEventExtensions.Int PointsCountUpdated = new UnityEventExtensions.Int();
	public UnityEvent HelicoptersTreeUpdated = new UnityEvent();
	public UnityEvent ProgressManagerUpdated = new UnityEvent();
	public UnityEventExtensions.TechTreeManager TechTreeWasUpdated = new UnityEventExtensions.TechTreeManager();
    #endregion

	/// <summary>
	/// Comma-separated item ids whose costs CheckCost sums after the local tree loads; null or
	/// empty skips the step, and every entry must parse as an int.
	/// </summary>
	public string calculateCostOnLoad = string.Empty;

	/// <summary>
	/// GetHelicopterStatus produces only Blocked, AvailableForPurchasing and Opened; None is never
	/// returned here.
	/// </summary>
	public enum Status
	{
		None = -1,
		Blocked = 0,
		AvailableForPurchasing = 1,
		Opened = 2,
	}

	/// <summary>
	/// Set by RecalculateStartingHelos and read through HaveBasicItemsNotResearched.
	/// </summary>
	private bool haveBasicHelosReadyToResearch = false;
    public int CurrentPointsCount { get ; private set; }

	public TechTree TechTree { get { return TechTreeManager.Tree; } }

	/// <summary>
	/// The open check comes first because CanBuyHelicopter returns false for a helicopter that is
	/// already open.
	/// </summary>
	public Status GetHelicopterStatus(int helicopterID)
	{
		if (IsHelicopterOpen(helicopterID)) {
			return Status.Opened;
		}
		else if (CanBuyHelicopter(helicopterID)) {
			return Status.AvailableForPurchasing;
		}
		else {
			return Status.Blocked;
		}
	}

	/// <summary>
	/// The first condition is treated as the tree parent; -1 means the helicopter has no
	/// conditions, and CanBuyHelicopter treats that as a root with no parent requirement.
	/// </summary>
	public int GetHelicopterParent(int helicopterID)
	{
		List<int> conditions = TechTreeManager.GetItemConditions(helicopterID);
		if (!conditions.Empty())
			return conditions[0];
		return -1;
	}

	public bool IsHelicopterFullyPurchased(string Model)
	{
		return IsHelicopterFullyPurchased(TechTreeManager.GetHelicopter(Model).Id);
	}

	/// <summary>
	/// Fully purchased means the base helicopter plus every variant, its flares if any exist, and
	/// every door gunner are unlocked. For example, a zero-cost helicopter with one unbought
	/// variant passes the cost check and returns false at the variant check.
	/// </summary>
	public bool IsHelicopterFullyPurchased(int helicopterID)
	{
		TechTreeHelicopter helicopter = TechTreeManager.GetHelicopter(helicopterID);

		if (TestModeAllResearched)
		{
			return true;
		}
		if (helicopter.Cost != 0 && !OpenedProgressItems.Contains(helicopter.Id))
		{
			return false;
		}
		if (helicopter.Variants != null && helicopter.Variants.Count > 0 && helicopter.Variants.Exists(v => !IsModificationPurchased(v.Id)))
		{
			return false;
		}
		if (!IsFlareOpen(helicopterID))
		{
			return false;
		}
		if (helicopter.Gunners != null && helicopter.Gunners.Count > 0 && helicopter.Gunners.Exists(g => !IsItemResearched(g)))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reports missing extras only for an open helicopter; a closed one returns false even when
	/// none of its extras are bought.
	/// </summary>
	public bool IsHelicopterHaveItemsToPurchase(int helicopterID)
	{
		TechTreeHelicopter helicopter = TechTreeManager.GetHelicopter(helicopterID);
		if (IsHelicopterOpen(helicopterID))
		{
			if (helicopter.Variants != null && helicopter.Variants.Count > 0 && helicopter.Variants.Exists(v => !IsModificationPurchased(v.Id)))
			{
				return true;
			}
			if (!IsFlareOpen(helicopterID))
			{
				return true;
			}
			if (helicopter.Gunners != null && helicopter.Gunners.Count > 0 && helicopter.Gunners.Exists(g => !IsItemResearched(g)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Zero-cost helicopters count as open without appearing in the opened array.
	/// </summary>
	public bool IsHelicopterOpen(int helicopterID)
	{
		if (TestModeAllResearched)
			return true;

		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(helicopterID);
		if (heli.Cost == 0)
		{
			return true;
		}

		return OpenedProgressItems.Contains(helicopterID);
	}

	public bool IsHelicopterOpen(string Model)
	{
		var heli = TechTreeManager.GetHelicopter(Model);

		return IsItemResearched(heli);
	}

	/// <summary>
	/// Armament number 1 is the base helicopter; any other number looks up the matching variant. A
	/// gunner variant of 0 and WithFlares false skip those checks. For example, ("X", 2, 0, true)
	/// needs variant 2 researched and the flares open.
	/// </summary>
	public bool IsHelicopterOpen(string Model, int ArmamentNum, int GunnerVariant, bool WithFlares)
	{
		var heli = TechTreeManager.GetHelicopter(Model);
		
		if (heli == null)
		{
			if (TestModeAllResearched)
				return true;

			return false;
		}

		if (ArmamentNum == 1)
		{
			if (!IsItemResearched(heli))
				return false;
		}
		else
		{
			var heliVariant = TechTreeManager.GetHelicopterVariant(heli.Id, ArmamentNum);

			if (!IsItemResearched(heliVariant))
				return false;
		}

		if (GunnerVariant != 0)
		{
			if (!IsDoorGunnerOpen(heli.Id, GunnerVariant))
				return false;
		}

		if (WithFlares)
		{
			if (!IsFlareOpen(heli.Id))
				return false;
		}

		return true;
	}

	public bool CanBuyHelicopter(string modelName)
	{
	    // Offline play never allows purchases.
	    if (PhotonLauncher.Ref.IsOfflinePlay)
	        return false;

		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(modelName);
		if (heli != null)
		{
			return CanBuyHelicopter(heli.Id);
		}
		return false;
	}

	public bool CanBuyHelicopter(int helicopterID)
	{
	    // Offline play never allows purchases, and an open helicopter cannot be bought again.
	    if (PhotonLauncher.Ref.IsOfflinePlay)
	        return false;

		if (IsHelicopterOpen(helicopterID))
			return false;
		
		if (TechTreeManager.IsItemBlocked(helicopterID))
			return false;

		if (!IsGenerationRequirementMet(helicopterID))
			return false;

		// A helicopter with a parent needs that parent open, while a root (-1) skips this check.
		int parentID = GetHelicopterParent(helicopterID);
		if (!(parentID == -1 || IsHelicopterOpen(parentID))) // its helicopter from tree - have a parent;
			return false;

		// Affordable when the price is at most the balance: a price of 500 with 500 points passes.
		int pointsCost = GetHelicopterPrice(helicopterID);
		return pointsCost <= CurrentPointsCount;
	}

	/// <summary>
	/// A GenerationCondition of 0 means no requirement. Otherwise some already researched
	/// helicopter's first listed generation must equal it, so the result depends on ResearchedHelos
	/// having been rebuilt since the last profile update.
	/// </summary>
	public bool IsGenerationRequirementMet(int helicopterID)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(helicopterID);

		if (heli.GenerationCondition == 0)
			return true;

		int generationRequired = heli.GenerationCondition;
		return ResearchedHelos.Exists(helo => HelicopterLoader.Ref.GetHelicopterInfo(helo.Model).generations[0] == generationRequired);
	}

	public bool IsModificationOpen(string model, int modificationIndex)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);
		if (heli == null)
			return false;
		return IsModificationOpen(heli.Id, modificationIndex);
	}

	public bool IsModificationOpen(int helicopterID, int modificationIndex)
	{
		int modificationID = GetModificationID(helicopterID, modificationIndex);
		// GetModificationID returns -1 when no such variant exists.
		if (modificationID != -1)
		{
			return IsItemIDResearched(modificationID);
		}
		return false;
	}

	/// <summary>
	/// Every listed condition must be researched, so an item with an empty condition list passes.
	/// </summary>
	public bool IsModificationConditionsMet(int helicopterID, int modificationIndex)
	{
		int modificationID = GetModificationID(helicopterID, modificationIndex);
		List<int> conditions = TechTreeManager.GetItemConditions(modificationID);
		if (conditions.Exists(c => !IsItemIDResearched(c)))
		{
			return false;
		}
		return true;
	}

	public bool IsModificationPurchased(int modificationId)
	{
		TechTreePiece tpObj = TechTreeManager.GetTechItem(modificationId);
		return IsItemResearched(tpObj);
	}

	/// <summary>
	/// The model-name form does not require the helicopter itself to be open, unlike the id form
	/// below.
	/// </summary>
	public bool IsDoorGunnerOpen(string model, int doorGunner)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);
		if (heli == null)
		{
			return false;
		}
		TechTreeDoorgunnerVariant variant = TechTreeManager.FindDoorgunner(heli.Id, doorGunner);
		if (variant == null)
		{
			return false;
		}
		return IsItemResearched(variant);
	}

	public bool IsDoorGunnerOpen(int helicopterID, int doorGunner)
	{
		if (!IsHelicopterOpen(helicopterID))
			return false;

		TechTreeDoorgunnerVariant variant = TechTreeManager.FindDoorgunner(helicopterID, doorGunner);
		if (variant == null)
		{
			return false;
		}
		return IsItemResearched(variant);
	}

	/// <summary>
	/// A helicopter that has no flares entry in the tree counts as having its flares open.
	/// </summary>
	public bool IsFlareOpen(string model)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);
		if (heli == null)
		{
			if (TestModeAllResearched)
				return true;
			
			return false;
		}

		TechTreeHelicopterFlares flares = TechTreeManager.FindFlares(heli);

		if (flares == null)
		{
			return true;
		}

		return IsItemResearched(flares);
	}

	public bool IsFlareOpen(int helicopterID)
	{
		TechTreeHelicopterFlares flares = TechTreeManager.FindFlares(helicopterID);

		if (flares == null)
		{
			return true;
		}

		return IsItemResearched(flares);
	}

    public bool IsItemResearched(TechTreePiece item)
	{
	    const bool desired = true;

	    if (TestModeAllResearched)
			return true;

		if (item == null)
		{
			return false;
		}
		// Researched means a cost of zero or an id in the opened array; comparing with the
		// constant true leaves the result unchanged.
		return (item.Cost == 0 || OpenedProgressItems.Contains(item.Id)) == desired;
	}

	public bool IsItemIDResearched(int itemID)
	{
	    const bool desired = true;
        
	    if (TestModeAllResearched)
			return true;


		// Applies the same rule as IsItemResearched, but looks the item up by id.
		var item = TechTreeManager.GetTechItem(itemID);

		return (item.Cost == 0 || OpenedProgressItems.Contains(itemID)) == desired;
	}

	/// <summary>
	/// A plain membership test, so zero-cost items count only if they were actually bought.
	/// </summary>
	public bool IsItemIdInOpenedItems(int itemID)
	{
		if (TestModeAllResearched)
			return true;

		return OpenedProgressItems.Contains(itemID);
	}

    public bool CanBuyModification(string heloName, int modificationIndex)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(heloName);
		if (heli != null)
		{
			return CanBuyModification(heli.Id, modificationIndex);
		}
		return false;
	}

	public bool CanBuyModification(int helicopterID, int modificationIndex)
	{
	    if (!IsHelicopterOpen(helicopterID))
	    {
	        return false;
	    }
        // Buyable only when the variant is not yet open, all its conditions are researched and its
        // price fits the balance.
        if (!IsModificationOpen(helicopterID, modificationIndex) && IsModificationConditionsMet(helicopterID, modificationIndex))
		{
			int pointsCost = GetModificationPrice(helicopterID, modificationIndex);
			return pointsCost <= CurrentPointsCount;
		}
		return false;
	}

	//	routines for doorGunner
	public bool CanBuyDoorGunner(string model, int gunner)
	{
		return CanBuyDoorGunner(GetHelicopterId(model), gunner);
	}

	public bool CanBuyDoorGunner(int helicopterID, int gunner)
	{
		TechTreeDoorgunnerVariant doorgunnerData = TechTreeManager.FindDoorgunner(helicopterID, gunner);
		if (doorgunnerData == null)
			return false;
		// Conditions are matched against the opened array only, so a zero-cost prerequisite that
		// was never bought fails here, unlike in IsItemIDResearched.
		if (doorgunnerData.Condition.Exists(c => !OpenedProgressItems.Contains(c)))
		{
			return false;
		}
		if (doorgunnerData.Cost <= CurrentPointsCount)
		{
			return true;
		}
		return false;
	}

	//	routines for flares and smoke generator
	public bool CanBuyFlares(string model)
	{
		return CanBuyFlares(GetHelicopterId(model));
	}

	public bool CanBuyFlares(int helicopterID)
	{
		TechTreeHelicopterFlares flares = TechTreeManager.FindFlares(helicopterID);
		if (flares == null)
			return false;
	
		// Same rule as for door gunners: every condition id must be in the opened array, and the
		// cost must be at most the balance.
		if (flares.Condition.Exists(c => !OpenedProgressItems.Contains(c)))
		{
			return false;
		}
		if (flares.Cost <= CurrentPointsCount)
		{
			return true;
		}
		return false;
	}

	public int GetHelicopterPrice(int helicopterID)
	{
		return TechTreeManager.GetItemCost(helicopterID);
	}

	public int GetModificationPrice(string model, int modificationIndex)
	{
		return GetModificationPrice(GetHelicopterId(model), modificationIndex);
	}

	public int GetModificationPrice(int helicopterID, int modificationIndex)
	{
		return TechTreeManager.GetVariantCost(helicopterID, modificationIndex);
	}

	public int GetDoorgunnerPrice(string model, int gunner)
	{
		return GetDoorgunnerPrice(GetHelicopterId(model), gunner);
	}

	public int GetDoorgunnerPrice(int helicopterID, int gunner)
	{
		// -1 signals that the helicopter has no gunner with that number.
		TechTreeDoorgunnerVariant variant = TechTreeManager.FindDoorgunner(helicopterID, gunner);
		if (variant != null)
		{
			return variant.Cost;
		}
		return -1;
	}

	public int GetFlarePriceByHelicopter(int helicopterID)
	{
		TechTreeHelicopterFlares flares = TechTreeManager.FindFlares(helicopterID);
		if (flares != null)
		{
			return flares.Cost;
		}
		return -1;
	}

	public int GetFlarePrice(int flareId)
	{
		TechTreePiece flares = TechTreeManager.GetTechItem(flareId);
		if (flares != null)
		{
			return flares.Cost;
		}
		return -1;
	}

	public int GetFlareID(string model)
	{
        // Returns -1 and logs when the model is unknown or has no flares.
        var heli = TechTreeManager.GetHelicopter(model);

		if (heli == null)
		{
            Debug.Log("flare data == null for " + model + " cannot find!");
			return -1;
		}
        var flareData = TechTreeManager.FindFlares(heli);
        if (flareData != null)
		{
			return flareData.Id;
		}
        Debug.Log("flare data == null for " + model);

		return -1;
	}

	public int GetDoorgunnerID(string model, int gunner)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);

		if (heli == null)
		{
			return -1;
		}
		TechTreeDoorgunnerVariant variant = TechTreeManager.FindDoorgunner(heli.Id, gunner);
		if (variant != null)
		{
			return variant.Id;
		}
		return -1;
	}

	/// <summary>
	/// Returns -1 for an unknown model; the name-based wrappers pass that -1 on to the id lookups.
	/// </summary>
	public int GetHelicopterId(string model)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);
		if (heli == null)
		{
			return -1;
		}
		return heli.Id;
	}

	public int GetModificationID(string model, int modificationIndex)
	{
		return GetModificationID(GetHelicopterId(model), modificationIndex);
	}

	public int GetModificationID(int helicopterID, int modificationIndex)
	{
		return TechTreeManager.GetVariantID(helicopterID, modificationIndex);
	}

	public string GetHelicopterName(int helicopterID)
	{
		return TechTreeManager.GetHelicopterName(helicopterID);
	}

	public List<TechTreePaintScheme> GetListOfPaintSchemes(string model)
	{
		TechTreeHelicopter heli = TechTreeManager.GetHelicopter(model);

		if (heli == null || heli.PaintOptions == null)
			return new List<TechTreePaintScheme>();
		
		// A scheme is listed when the current Steam account is a developer account, when it is not
		// hidden, when its id is in the opened array, or when it has a nonzero DLC id whose DLC is
		// installed; && binds tighter than ||.
		List<TechTreePaintScheme> paints = heli.PaintOptions.FindAll(p => PhotonStarter.Ref.IsCurrentSteamIdBelongsToDev() || ((!p.Hidden) || IsItemIdInOpenedItems(p.Id) || p.DLC != 0 && IsDLCBought(p.DLC)));
		
		for (int i = 0; i < paints.Count; i++)
		{
		    Debug.Log(paints[i]);
		}

		return paints;
	}

	public bool IsPaintOpen(int paintId)
	{
		int dlcId = GetPaintDLC(paintId);
		if (dlcId != 0)
		{
			return true;
		}

		return IsItemIDResearched(paintId);
	}

	public int GetPaintPrice(int paintId)
	{
		// The cast throws if the id refers to a tech item that is not a paint scheme.
		TechTreePaintScheme paintObj = (TechTreePaintScheme)TechTreeManager.GetTechItem(paintId);
		if (paintObj != null)
		{
			return paintObj.Cost;
		}
		return -1;
	}

	public bool IsPaintAffordable(int paintId)
	{
		// Paints tied to a DLC are not bought with points, so they are never affordable here;
		// other paints are checked by TechTreeManager against the balance and the opened ids.
		if (GetPaintDLC(paintId) != 0)
			return false;

		return TechTreeManager.IsResearchable(paintId, CurrentPointsCount, OpenedProgressItems);
	}

	public int GetPaintDLC(int paintId)
	{
		// 0 means no DLC, and it is also returned when the item lookup gives null.
		var paintObj = (TechTreePaintScheme)TechTreeManager.GetTechItem(paintId);
		if (paintObj != null)
		{
			var cost = paintObj.DLC;
			return cost;
		}
		return 0;
	}

	public bool IsPaintBuyable(int paintId)
	{
		return GetPaintDLC(paintId) != 0;
	}

    // Steam routines
	public bool IsDLCBought(int dlcId)
	{
		if (TestModeAllResearched)
			return true;

		// Without an initialized Steam client the DLC counts as not owned; otherwise the id is
		// used as a Steam app id and ownership is taken from the installed check.
		if (SteamManager.Initialized)
		{
			AppId_t appId = new AppId_t((uint)dlcId);
			return SteamApps.BIsDlcInstalled(appId);
		}
		return false;
	}

	public void RecalculateHeloInfo()
	{
		// Researched helicopters must be rebuilt first, because the starting check calls
		// CanBuyHelicopter, which reads ResearchedHelos through IsGenerationRequirementMet.
		RecalculateResearchedHelos();

		RecalculateStartingHelos();
	}

	public void RecalculateStartingHelos()
	{
		haveBasicHelosReadyToResearch = false;

		// The flag is set when some helicopter whose parent (its first condition) costs zero can
		// currently be bought; the loop stops at the first match.
		foreach (KeyValuePair<string, TechTreeHelicopter> techTreeHelicopter in TechTreeManager.GetAllHelicopters())
		{
			TechTreeHelicopter techHeli = techTreeHelicopter.Value;

			if (techHeli.Condition == null || techHeli.Condition.Count == 0)
				continue;

			TechTreeHelicopter parentTechHeli = TechTreeManager.GetHelicopter(techHeli.Condition[0]);
			if (parentTechHeli != null && parentTechHeli.Cost == 0 && CanBuyHelicopter(techHeli.Id))
			{
				haveBasicHelosReadyToResearch = true;
				break;
			}
		}
	}
	
	/// <summary>
	/// Rebuilt from scratch on each recalculation and read by the generation check.
	/// </summary>
	public List<TechTreeHelicopter> ResearchedHelos = new List<TechTreeHelicopter>();

	public void RecalculateResearchedHelos()
	{
		ResearchedHelos.Clear();

		foreach (KeyValuePair<string, TechTreeHelicopter> techTreeHelicopter in TechTreeManager.GetAllHelicopters())
		{
			TechTreeHelicopter techHeli = techTreeHelicopter.Value;

			if (!IsItemResearched(techHeli))
				continue;

			ResearchedHelos.Add(techHeli);
		}
	}

	public bool HaveBasicItemsNotResearched()
	{
		return haveBasicHelosReadyToResearch;
	}
	
	/// <summary>
	/// Reads the packed tree file through WWW, decodes it and builds the TechTreeManager.
	/// HelicoptersTreeUpdated fires in every case, including on error or empty text.
	/// </summary>
	[SkipAttribute]
	IEnumerator LoadData()
	{
		string url = Utils.FileServer + Application.dataPath + "/level0.extra";
		WWW www = new WWW(url);
		yield return www;
		if (www.error == null)
		{
			if (!string.IsNullOrEmpty(www.text))
			{
			    
                string text = Uncode(www.bytes);
		        TechTreeManager = new TechTreeManager(text);
			
				CheckCost();
			}
		}
		else
		{
			Debug.LogErrorFormat("ProgressManager.LoadData error: {0}", www.error);
		}
		HelicoptersTreeUpdated.Invoke();
	}
    
    public static void CopyTo(Stream src, Stream dest)
    {
        // Copies in 4096-byte chunks until Read returns 0; both streams are left open for the
        // caller.
        byte[] bytes = new byte[4096];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
        {
            dest.Write(bytes, 0, cnt);
        }
    }
    
	private static string Uncode(byte[] bytes)
	{
		// Drops a leading block whose length equals the UTF-8 byte length of this constant string,
		// then gunzips the rest. Input shorter than that block gives a negative array size and
		// throws.
		var unsingArray = Encoding.UTF8.GetBytes("y u do dis? we are just few devs trying to get by");
		var copyArray = new byte[bytes.Length - unsingArray.Length];
		Array.Copy(bytes, unsingArray.Length, copyArray, 0, bytes.Length - unsingArray.Length);
		var xmlWithData = Unzip(copyArray);

		return xmlWithData;
	}

	private static string Unzip(byte[] bytes)
	{
		using (var msi = new MemoryStream(bytes))
		using (var mso = new MemoryStream())
		{
			// The gzip stream is disposed before the output buffer is read; the result is decoded
			// as UTF-8 text.
			using (var gs = new GZipStream(msi, CompressionMode.Decompress))
			{
				CopyTo(gs, mso);
			}

			return Encoding.UTF8.GetString(mso.ToArray());
		}
	}
	private void RefreshData()
	{
		StartCoroutine(LoadData());
	}

    public bool IsReady()
	{
		// True only after both a local profile and a tree have arrived.
		return (OpenedProgressItems != null && TechTreeManager != null);
	}

	private void OnPlayerProfileReceived(GameUserProfile profile, int actorID)
	{
		// Only the profile for actorID -1 is applied. It is applied when the points changed or are
		// zero, so a first profile with zero points still sets the opened items.
		if (actorID == -1)
		{
		    if ((profile.Points == 0 || CurrentPointsCount != profile.Points))
		    {
		        CurrentPointsCount = profile.Points;
		        
		        // Listeners of PointsCountUpdated run before the opened items are replaced, so
		        // during that call they see the new points with the previous opened array.
		        PointsCountUpdated.Invoke(CurrentPointsCount);
		        
		        OpenedProgressItems = profile.ProgressItems;
		        
		        // Must follow the assignment above, because the recalculation reads the opened
		        // array.
		        RecalculateHeloInfo();
		        
		        HelicoptersTreeUpdated.Invoke();

				ProgressManagerUpdated.Invoke();
		    }
		}
	}

	private void OnLobbyWasJoined()
	{
	    
	}
    
	/// <summary>
	/// A tree received over the network replaces the locally loaded one; the researched lists are
	/// not rebuilt here.
	/// </summary>
	private void OnTechTreeReceived(TechTreeManager newTechTree)
	{
		TechTreeManager = newTechTree;
		TechTreeWasUpdated.Invoke(TechTreeManager);
	   
	}

	private void CheckCost()
	{
		if (calculateCostOnLoad == null || calculateCostOnLoad == string.Empty)
		{
			return;
		}

		// Adds up the tree cost of each listed id.
		var totalCost = 0;

		var strs = calculateCostOnLoad.Split(',');
		foreach (var str in strs)
		{
			int id = int.Parse(str.Trim());
			totalCost += TechTreeManager.GetItemCost(id);
		}
	}

	private void Start()
	{
		// Starts the local tree load, then subscribes to lobby, network tree and profile events.
		RefreshData();
		PhotonLauncher.Ref.LobbyWasJoined.AddListener(OnLobbyWasJoined);
		PhotonStarter.Ref.TechTreeReceived.AddListener(OnTechTreeReceived);
		Singleton<PlayersProfilesManager>.Instance.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
	}

	private void OnDestroy()
	{
		base.OnDestroy();
        // Each unsubscription first checks that its source still exists, since those objects may
        // already be gone during teardown.
        if (Singleton<PlayersProfilesManager>.Exists(false))
		    Singleton<PlayersProfilesManager>.Instance.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);

		if (PhotonStarter.Ref != null)
			PhotonStarter.Ref.TechTreeReceived.RemoveListener(OnTechTreeReceived);

		if (PhotonLauncher.Ref != null)
			PhotonLauncher.Ref.LobbyWasJoined.RemoveListener(OnLobbyWasJoined);
	}
}
