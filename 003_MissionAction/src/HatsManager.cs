/*
 * Keeps helmet customizations per actor and per side. The local player is stored under key -1, and
 * the real local actor ID is folded into -1 on every lookup. Start subscribes to profile events,
 * loads, and then fills in the default model and paint for every side. Received profiles rebuild a
 * remote actor's map from item IDs. Save does the reverse: it turns the local hats into item IDs
 * by scanning the inventory and sends them through PhotonStarter. PlayersHatSerializer writes each
 * hat as JSON using asset names.
 */
using System;
using Photon;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class HatsManager : Singleton<HatsManager>
{
	private const string PlayerPrefsKey = "HelmetsCustomizationSaver";

	public HelmetsCustomizationOptions Options;
	public SteamItemToHelmet SteamItemToHelmet;
	public SteamItemToSticker SteamItemToSticker;
	public DBItemToFlag DBItemToFlag;


	/// <summary>
	/// The outer key is an actor ID, with -1 for the local player, and the inner key is a side
	/// index. GetHatsByActorID creates entries when they are first needed.
	/// </summary>
	public Dictionary<int, Dictionary<int, PlayersHat>> AllHats = new Dictionary<int, Dictionary<int, PlayersHat>>();

	/// <summary>
	/// This is the local player's map. The getter adds an empty map under -1 if none exists, so it
	/// never returns null.
	/// </summary>
	public Dictionary<int, PlayersHat> ThisHats
	{
		get
		{
			var id = -1;
			var result = GetHatsByActorID(id);
			return result;
		}
		private set
		{
			var id = -1;
			if (AllHats.ContainsKey(id))
			{
				AllHats[id] = value;
			}
			else
			{
				AllHats.Add(id, value);
			}
		}
	}

	#region MonoBehaviour

	/// <summary>
	/// Load runs before InitDefaults so that defaults only fill a model or paint that is still null
	/// afterwards.
	/// </summary>
	void Start()
	{
		Singleton<PlayersProfilesManager>.Instance.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
		Singleton<PlayersProfilesManager>.Instance.ResetIsComing.AddListener(OnResetIsComing);

		Load();
		InitDefaults(Options);
	}

	private void OnDestroy()
	{
		Singleton<PlayersProfilesManager>.Instance.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
		Singleton<PlayersProfilesManager>.Instance.ResetIsComing.RemoveListener(OnResetIsComing);

		base.OnDestroy();
	}

	#endregion

	#region Class methods
	/// <summary>
	/// Stores the local hats in PlayerPrefs as JSON, then sends one DatabaseHelmet per side. An
	/// empty ID stands for the default helmet, no sticker or no flag.
	/// </summary>
	public void Save()
	{
		var jsonString = JsonConvert.SerializeObject(ThisHats);

		PlayerPrefs.SetString(PlayerPrefsKey, jsonString);
		PlayerPrefs.Save();

		var listToServer = new List<ServerCommon.DataClasses.DatabaseHelmet>(ThisHats.Count);
		foreach (var hat in ThisHats)
		{
			var e = new ServerCommon.DataClasses.DatabaseHelmet();
			e.Team = hat.Key;
			// The side's default model and paint give an empty ID, as does a pair that no
			// inventory item matches.
			e.ModelID = GetSteamItemIDofModel(hat.Value.Model, hat.Value.Paint, hat.Key);
			e.PatchID = GetSteamItemIDofSticker(hat.Value.Sticker);
			e.FlagID = GetDBItemIDofFlag(hat.Value.Flag);

			listToServer.Add(e);
		}

		PhotonStarter.Ref.EquipHelmets(listToServer);
	}

	public void Load()
	{
		var jsonString = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
		if (!string.IsNullOrEmpty(jsonString))
		{
			try
			{
			}
			catch (Exception ex)
			{
				Debug.LogErrorFormat("HatsManager.Load ERROR:\n{0}", ex);
				PlayerPrefs.DeleteKey(PlayerPrefsKey);
			}
		}
	}

	public void InitDefaults(HelmetsCustomizationOptions options)
	{
		// Every index from 0 up to the side count is treated as a side ID.
		for (int i = 0, imax = Sides.All.N(); i < imax; i++)
		{
			InitDefaultSide(options, i);
		}
	}

	/// <summary>
	/// Hands the hat for one actor and side to the callback, along with the normalized actor ID (-1
	/// for the local player). For the local player it runs TestAvailability first, so an item that
	/// is no longer owned is swapped out before use. If the side is missing, it only logs an error
	/// and never calls the callback.
	/// </summary>
	public void GetHatByActorID(int actorID, int side, System.Action<int, int, PlayersHat> callback)
	{
		if (PlayersProfilesManager.CurrentActorIDReal == actorID)
		{
			actorID = -1;
		}
		if (actorID == -1)
		{
			TestAvailability();
		}
		var map = GetHatsByActorID(actorID);
		if (map.TryGetValue(side, out var current))
		{
			callback(actorID, side, current);
		}
		else
		{
			Debug.LogErrorFormat("HatsManager.GetHatByPlayerID ERROR: hat for user={0} side={1} is not available!", actorID, side);
		}
	}

	/// <summary>
	/// Проверяет, что все выбранные шлемы вообще доступны
	/// В противном случае меняет доступность на стандартную
	/// </summary>
	public void TestAvailability()
	{
		// Changes the PlayersHat objects in place, so ThisHats reflects the changes at once. It
		// does not call Save.
		foreach (var entry in ThisHats)
		{
			var modelOk = TestModelAndPaint(entry.Value.Model, entry.Value.Paint, entry.Key);
			if (!modelOk)
			{
				Debug.LogErrorFormat("HatsManager.TestAvailability modelID='{0}' and paintID='{1}' will be replace by default values", entry.Value.Model, entry.Value.Paint);
				entry.Value.Model = GetDefaultModel(entry.Key);
				entry.Value.Paint = GetDefaultPaint(entry.Key);
			}
			var stickerOk = TestSticker(entry.Value.Sticker);
			if (!stickerOk)
			{
				Debug.LogErrorFormat("HatsManager.TestAvailability sticker='{0}' will be removed", entry.Value.Sticker);
				entry.Value.Sticker = null;
			}
			var flagOk = TestFlag(entry.Value.Flag);
			if (!flagOk)
			{
				Debug.LogErrorFormat("HatsManager.TestAvailability flag='{0}' will be removed", entry.Value.Flag);
				entry.Value.Flag = null;
			}
		}
	}

	public HatModelItem GetDefaultModel(int sideID)
	{
		var sideIDstr = Sides.IntToString(sideID);
		// Throws KeyNotFoundException if Options has no entry for the side's string form.
		return Options.Sides.Dictionary[sideIDstr].DefaultModel;
	}

	public HatPaintItem GetDefaultPaint(int sideID)
	{
		string sideIDstr = Sides.IntToString(sideID);
		return Options.Sides.Dictionary[sideIDstr].DefaultPaint;
	}
	#endregion

	#region Class internal methods
	/// <summary>
	/// Maps the real local actor ID to -1. It then returns the stored map, or adds and returns a
	/// new empty one. Callers change the returned map directly.
	/// </summary>
	private Dictionary<int, PlayersHat> GetHatsByActorID(int id)
	{
		if (PlayersProfilesManager.CurrentActorIDReal == id)
		{
			id = -1;
		}

		if (!AllHats.TryGetValue(id, out var hatMap))
		{
			hatMap = new Dictionary<int, PlayersHat>();
			AllHats.Add(id, hatMap);
		}

		return hatMap;
	}
	/// <summary>
	/// Существует ли предмет в курретном инвентаре и если нет, то является ли он дефолтным
	/// </summary>
	private bool TestModelAndPaint(HatModelItem modelID, HatPaintItem paintID, int side)
	{
		// The pair passes if any inventory item maps to exactly this model and paint, or if it is
		// the side's default pair.
		var allItems = Singleton<HatsManager>.Instance.SteamItemToHelmet.Items.Dictionary;
		foreach (var entry in Singleton<InventoryManager>.Instance.Items)
		{
			SteamItemToHelmet.SteamItem steamItem;
			if (allItems.TryGetValue(entry.TypeID, out steamItem))
			{
				if (steamItem.Model == modelID && steamItem.Paint == paintID) return true;
			}
		}
		if (modelID == GetDefaultModel(side) && paintID == GetDefaultPaint(side)) return true;
		return false;
	}
	/// <summary>
	/// Существует ли предмет в курретном инвентаре
	/// </summary>
	private bool TestSticker(HatStickerItem stickerID)
	{
		// Having no sticker always passes.
		if (null == stickerID) return true;
		var allItems = Singleton<HatsManager>.Instance.SteamItemToSticker.Items.Dictionary;
		foreach (var entry in Singleton<InventoryManager>.Instance.Items)
		{
			SteamItemToSticker.SteamItem steamItem;
			if (allItems.TryGetValue(entry.TypeID, out steamItem))
			{
				if (steamItem.Sticker == stickerID) return true;
			}
		}
		return false;
	}

	private bool TestFlag(HatStickerItem flagID)
	{
		if (null == flagID) return true;
		// Flags are checked against the configured Options.Flags, not against the inventory.
		if (Singleton<HatsManager>.Instance.Options.Flags.Contains(flagID)) return true;
		return false;
	}
	/// <summary>
	/// В случае ошибки возвращает пустую строку
	/// </summary>
	private string GetSteamItemIDofModel(HatModelItem model, HatPaintItem paint, int side)
	{
		// A null part, or the side's default pair, returns an empty ID without scanning the
		// inventory.
		if (null == model || null == paint || (GetDefaultModel(side) == model && GetDefaultPaint(side) == paint)) return string.Empty;
		var allItems = Singleton<HatsManager>.Instance.SteamItemToHelmet.Items.Dictionary;
		foreach (var entry in Singleton<InventoryManager>.Instance.Items)
		{
			SteamItemToHelmet.SteamItem steamItem;
			if (allItems.TryGetValue(entry.TypeID, out steamItem))
			{
				if (steamItem.Model == model && steamItem.Paint == paint) return steamItem.ID;
			}
		}
		//Если дошли сюда, значит речь идет о стандарной одежде, но она почему то не проходит под ранее введенные условия
		return string.Empty;
	}
	/// <summary>
	/// В случае ошибки возвращает пустую строку
	/// </summary>
	private string GetSteamItemIDofSticker(HatStickerItem sticker)
	{
		if (null == sticker) return string.Empty;
		var allItems = Singleton<HatsManager>.Instance.SteamItemToSticker.Items.Dictionary;
		foreach (var entry in Singleton<InventoryManager>.Instance.Items)
		{
			SteamItemToSticker.SteamItem steamItem;
			if (allItems.TryGetValue(entry.TypeID, out steamItem))
			{
				if (steamItem.Sticker == sticker) return steamItem.ID;
			}
		}
		return string.Empty;
	}
	/// <summary>
	/// В случае ошибки возвращает пустую строку
	/// </summary>
	private string GetDBItemIDofFlag(HatStickerItem flag)
	{
		if (null == flag) return string.Empty;
		// Searches the array in order, and the first entry whose Flag matches wins.
		DBItemToFlag.Item[] items = this.DBItemToFlag.Items.Array;
		foreach (DBItemToFlag.Item item in items)
		{
			if (item.Flag == flag) return item.ID;
		}
		return string.Empty;
	}

	private void InitDefaultSide(HelmetsCustomizationOptions options, int sideID)
	{

		var sideIDstr = Sides.IntToString(sideID);

		// Read once, because the getter may create the -1 map; that same instance is then filled.
		var thisHats = ThisHats;
		if (!thisHats.TryGetValue(sideID, out var current))
		{
			current = new PlayersHat();
			thisHats.Add(sideID, current);
		}
		// Only null fields get defaults, so a loaded or earlier choice is kept.
		if (null == current.Model)
		{
			current.Model = GetDefaultModel(sideID);
		}
		if (null == current.Paint)
		{
			current.Paint = GetDefaultPaint(sideID);
		}
	}
	#endregion

	/// <summary>
	/// Rebuilds an actor's map from scratch, with each helmet's Team as the side key. Unknown IDs
	/// fall back to the side defaults, or to no sticker or flag; an error is logged only when the
	/// ID was non-empty. Two helmets with the same Team make Add throw. Afterwards, every side the
	/// profile lacks gets defaults, so the map covers every side index.
	/// </summary>
	private void OnPlayerProfileReceived(ServerCommon.DataClasses.GameUserProfile profile, int actorID)
	{
		var hatByActorID = GetHatsByActorID(actorID);
		// Clears the map rather than replacing it, so existing references to this map see the new
		// data.
		hatByActorID.Clear();

		foreach (var helmet in profile.Helmets)
		{
			PlayersHat hat = new PlayersHat();
			hatByActorID.Add(helmet.Team, hat);

			SteamItemToHelmet.SteamItem steamItemToHelmet;
			if (SteamItemToHelmet.Items.Dictionary.TryGetValue(helmet.ModelID, out steamItemToHelmet))
			{
				hat.Model = steamItemToHelmet.Model;
				hat.Paint = steamItemToHelmet.Paint;
			}
			else
			{
				if (!string.IsNullOrEmpty(helmet.ModelID))
				{
					Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", helmet.ModelID);
				}
				hat.Model = GetDefaultModel(helmet.Team);
				hat.Paint = GetDefaultPaint(helmet.Team);
			}

			SteamItemToSticker.SteamItem steamItemToSticker;
			if (SteamItemToSticker.Items.Dictionary.TryGetValue(helmet.PatchID, out steamItemToSticker))
			{
				hat.Sticker = steamItemToSticker.Sticker;
			}
			else
			{
				if (!string.IsNullOrEmpty(helmet.PatchID))
				{
					Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", helmet.PatchID);
				}
				hat.Sticker = null;
			}
			DBItemToFlag.Item dbItem;
			if (DBItemToFlag.Items.Dictionary.TryGetValue(helmet.FlagID, out dbItem))
			{
				hat.Flag = dbItem.Flag;
			}
			else
			{
				if (!string.IsNullOrEmpty(helmet.FlagID))
				{
					Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived dbItem={0} not found", helmet.FlagID);
				}
				hat.Flag = null;

			}
		}
		for (int i = 0, imax = Sides.All.N(); i < imax; i++)
		{
			if (!hatByActorID.ContainsKey(i))
			{
				var currHat = new PlayersHat();
				currHat.Model = GetDefaultModel(i);
				currHat.Paint = GetDefaultPaint(i);
				hatByActorID.Add(i, currHat);
			}
		}
	}

	/// <summary>
	/// Builds a separate hat without touching AllHats. The helmet is picked by position, using side
	/// as the index into profile.Helmets, while the defaults use that helmet's Team. An index past
	/// the end throws.
	/// </summary>
	public PlayersHat ConstructHatFromProfile(ServerCommon.DataClasses.GameUserProfile profile, int side)
	{
		PlayersHat playerHelmet = new PlayersHat();

		ServerCommon.DataClasses.DatabaseHelmet serverHelmetInfo = profile.Helmets[side];

		SteamItemToHelmet.SteamItem steamItemToHelmet;
		if (SteamItemToHelmet.Items.Dictionary.TryGetValue(serverHelmetInfo.ModelID, out steamItemToHelmet))
		{
			playerHelmet.Model = steamItemToHelmet.Model;
			playerHelmet.Paint = steamItemToHelmet.Paint;
		}
		else
		{
			if (!string.IsNullOrEmpty(serverHelmetInfo.ModelID))
			{
				Debug.LogErrorFormat("HatsManager.ConstructHatFromProfile steamItem={0} not found", serverHelmetInfo.ModelID);
			}
			playerHelmet.Model = GetDefaultModel(serverHelmetInfo.Team);
			playerHelmet.Paint = GetDefaultPaint(serverHelmetInfo.Team);
		}

		SteamItemToSticker.SteamItem steamItemToSticker;
		if (SteamItemToSticker.Items.Dictionary.TryGetValue(serverHelmetInfo.PatchID, out steamItemToSticker))
		{
			playerHelmet.Sticker = steamItemToSticker.Sticker;
		}
		else
		{
			if (!string.IsNullOrEmpty(serverHelmetInfo.PatchID))
			{
				Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", serverHelmetInfo.PatchID);
			}
			playerHelmet.Sticker = null;
		}

		DBItemToFlag.Item dbItem;
		if (DBItemToFlag.Items.Dictionary.TryGetValue(serverHelmetInfo.FlagID, out dbItem))
		{
			playerHelmet.Flag = dbItem.Flag;
		}
		else
		{
			if (!string.IsNullOrEmpty(serverHelmetInfo.FlagID))
			{
				Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived dbItem={0} not found", serverHelmetInfo.FlagID);
			}
			playerHelmet.Flag = null;

		}

		return playerHelmet;
	}

	/// <summary>
	/// Removes every remote actor's hats but keeps key -1. The keys are copied to an array first,
	/// because removing from a dictionary while enumerating it throws.
	/// </summary>
	private void OnResetIsComing()
	{
		var actorsToDelete = AllHats.KeysToArray();
		for (int i = 0, imax = actorsToDelete.N(); i < imax; i++)
		{
			var a = actorsToDelete[i];
			if (a != -1)
			{
				AllHats.Remove(a);
			}
		}
	}
}

[JsonConverterAttribute(typeof(PlayersHatSerializer))]
public class PlayersHat
{
	public HatModelItem Model;

	public HatPaintItem Paint;

	public HatStickerItem Sticker;

	public HatStickerItem Flag;

	public string SideID = string.Empty;
}

public class PlayersHatSerializer : JsonConverter
{
	/// <summary>
	/// Always writes Side, then Model, Paint, Sticker and Flag by asset name, each only when it is
	/// not null. For example, a hat with a model and paint but no sticker or flag becomes
	/// {"Side":"","Model":"&lt;name&gt;","Paint":"&lt;name&gt;"}.
	/// </summary>
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		PlayersHat hat = value as PlayersHat;
		writer.WriteStartObject();

		writer.WritePropertyName("Side");
		serializer.Serialize(writer, hat.SideID);

		if (hat.Model != null)
		{
			writer.WritePropertyName("Model");
			serializer.Serialize(writer, hat.Model.name);
		}

		if (hat.Paint != null)
		{
			writer.WritePropertyName("Paint");
			serializer.Serialize(writer, hat.Paint.name);
		}

		if (hat.Sticker != null)
		{
			writer.WritePropertyName("Sticker");
			serializer.Serialize(writer, hat.Sticker.name);
		}

		if (hat.Flag != null)
		{
			writer.WritePropertyName("Flag");
			serializer.Serialize(writer, hat.Flag.name);
		}

		writer.WriteEndObject();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
	}

	/// <summary>
	/// Matches PlayersHat and any subclass of it.
	/// </summary>
	public override bool CanConvert(Type objectType)
	{
		return typeof(PlayersHat).IsAssignableFrom(objectType);
	}
}
