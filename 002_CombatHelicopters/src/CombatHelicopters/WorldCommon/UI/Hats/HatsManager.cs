/*
 * Keeps helmet customisations per actor and per side. The local player's set is stored under actor
 * ID -1, and every other actor's set is filled from received profiles. Before Photon starts, it
 * loads the local set from saved settings as JSON and then fills any missing side, model or paint
 * with that side's defaults from Options. Save writes the set back and sends it as DatabaseHelmet
 * entries through PhotonStarter. Ownership checks compare choices with InventoryManager items
 * through the SteamItemToHelmet and SteamItemToSticker maps, and check flags against
 * Options.Flags. On reset, every actor except the local one is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CombatHelicopters.Enhanced.Common;
using CombatHelicopters.Photon;
using CombatHelicopters.WorldCommon.Managers;
using JetBrains.Annotations;
using JEM.Unity;
using JEM.Unity.Common;
using Newtonsoft.Json;
using ServerCommon.DataClasses;
using UnityEngine;

namespace CombatHelicopters.WorldCommon.UI.Hats
{
	public sealed class HatsManager : SystemSingleton<HatsManager>
	{
		/// <summary>
		/// The outer key is the actor ID, with -1 for the local player, and the inner key is the
		/// side index. Inner dictionaries are created on first lookup by GetHatsByActorID.
		/// </summary>
		public Dictionary<int, Dictionary<int, PlayersHat>> AllHats = new Dictionary<int, Dictionary<int, PlayersHat>>();

		public Dictionary<int, PlayersHat> ThisHats
		{
			// Reading never returns null, because GetHatsByActorID creates the -1 entry when it is
			// absent.
			get { return GetHatsByActorID(-1); }
			private set
			{
				if (AllHats.ContainsKey(-1)) AllHats[-1] = value;
				else
					AllHats.Add(-1, value);
			}
		}

		protected override string SystemName { get; } = "HATS";

		private const string PlayerPrefsKey = "HelmetsCustomizationSaver";
		public HelmetsCustomizationOptions Options;
		public SteamItemToHelmet SteamItemToHelmet;
		public SteamItemToSticker SteamItemToSticker;
		public DBItemToFlag DBItemToFlag;
		private bool _isLoaded = false;

		protected override IEnumerator OnPrepareBeforePhoton()
		{
			PlayersProfilesManager.PlayerProfileReceived.AddListener(OnPlayerProfileReceived);
			PlayersProfilesManager.ResetIsComing.AddListener(OnResetIsComing);
			// Load must finish before InitDefaults, so the defaults only fill gaps in the saved
			// data instead of being replaced by it.
			yield return Load();
			yield return InitDefaults(Options);
		}

		protected override void OnSingletonDestroyed()
		{
			PlayersProfilesManager.PlayerProfileReceived.RemoveListener(OnPlayerProfileReceived);
			PlayersProfilesManager.ResetIsComing.RemoveListener(OnResetIsComing);
		}

		private IEnumerator Load()
		{
			// An empty or absent saved string still marks loading as done, so the defaults can be
			// saved later.
			var json = EnhancedSettings.SettingsWorker.GetString(PlayerPrefsKey, string.Empty);
			if (string.IsNullOrEmpty(json))
			{
				_isLoaded = true;
				yield break;
			}
			Debug.LogFormat("HatsManager.Load\n{0}", json);
			try
			{
				// Replaces the whole local set. On a parse error the saved key is deleted and the
				// previous set stays.
				ThisHats = JsonConvert.DeserializeObject<Dictionary<int, PlayersHat>>(json);
			}
			catch (Exception exception)
			{
				Debug.LogErrorFormat("HatsManager.Load ERROR:\n{0}", exception);
				EnhancedSettings.SettingsWorker.DeleteKey(PlayerPrefsKey);
			}
			yield return ThisHats;
			_isLoaded = true;
		}

		public void Save()
		{
			// Saving is refused until Load has run, so the stored value cannot be overwritten by a
			// set built before it was read.
			if (!_isLoaded) return;
			var json = JsonConvert.SerializeObject(ThisHats);
			EnhancedSettings.SettingsWorker.SetString(PlayerPrefsKey, json);
			EnhancedSettings.SettingsWorker.Save();

			var helmets = new List<DatabaseHelmet>(ThisHats.Count);
			foreach (var item in ThisHats)
			{
				// A default model and paint pair, or one that no owned item maps to, gives an
				// empty ModelID. A missing or unmatched sticker or flag gives an empty PatchID or
				// FlagID.
				var helmet = new DatabaseHelmet
					{
						Team = item.Key,
						ModelID = GetSteamItemIDofModel(item.Value.Model, item.Value.Paint, item.Key),
						PatchID = GetSteamItemIDofSticker(item.Value.Sticker),
						FlagID = GetDBItemIDofFlag(item.Value.Flag)
					};
				helmets.Add(helmet);
			}
			PhotonStarter.Ref.EquipHelmets(helmets);
		}

		private IEnumerator InitDefaults(HelmetsCustomizationOptions options)
		{
			var sides = Sides.All;
			for (int i = 0, n = sides.N(); i < n; i++)
			{
				yield return InitDefaultSide(options, i);
			}
		}

		public void GetHatByActorID(int actorID, int side, [NotNull] Action<int, int, PlayersHat> callback)
		{
			if (null == callback) throw new ArgumentNullException("callback");
			// Both the current real actor ID and -1 mean the local player, and the callback then
			// receives -1. Local hats are checked against ownership before the lookup. If the side
			// has no hat, only an error is logged and the callback is not invoked.
			if (PlayersProfilesManager.CurrentActorIDReal == actorID) actorID = -1;
			if (-1 == actorID) TestAvailability();
			PlayersHat playersHat;
			if (GetHatsByActorID(actorID).TryGetValue(side, out playersHat))
			{
				callback(actorID, side, playersHat);
			}
			else
				Debug.LogErrorFormat("HatsManager.GetHatByPlayerID ERROR: hat for user={0} side={1} is not available!", actorID, side);
		}

		public void TestAvailability()
		{
			// Edits the stored PlayersHat objects in place. An unowned model and paint pair is
			// reset to both side defaults together, and an unowned sticker or an unlisted flag is
			// cleared. Nothing is saved here.
			foreach (var item in ThisHats)
			{
				if (!TestModelAndPaint(item.Value.Model, item.Value.Paint, item.Key))
				{
					Debug.LogErrorFormat("HatsManager.TestAvailability modelID='{0}' and paintID='{1}' will be replace by default values", item.Value.Model, item.Value.Paint);
					item.Value.Model = GetDefaultModel(item.Key);
					item.Value.Paint = GetDefaultPaint(item.Key);
				}
				if (!TestSticker(item.Value.Sticker))
				{
					Debug.LogErrorFormat("HatsManager.TestAvailability sticker='{0}' will be removed", item.Value.Sticker);
					item.Value.Sticker = null;
				}
				if (!TestFlag(item.Value.Flag))
				{
					Debug.LogErrorFormat("HatsManager.TestAvailability flag='{0}' will be removed", item.Value.Flag);
					item.Value.Flag = null;
				}
			}
		}

		public HatModelItem GetDefaultModel(int sideID)
		{
			var side = Sides.IntToString(sideID);
			// Sides.IntToString turns sideID into the string key of Options.Sides.Dictionary.
			return Options.Sides.Dictionary[side].DefaultModel;
		}

		public HatPaintItem GetDefaultPaint(int sideID)
		{
			var side = Sides.IntToString(sideID);
			return Options.Sides.Dictionary[side].DefaultPaint;
		}

		[NotNull]
		private Dictionary<int, PlayersHat> GetHatsByActorID(int id)
		{
			// Same mapping as in GetHatByActorID, so callers may pass either the real local actor
			// ID or -1.
			if (PlayersProfilesManager.CurrentActorIDReal == id) id = -1;
			Dictionary<int, PlayersHat> hats;
			if (!AllHats.TryGetValue(id, out hats))
			{
				hats = new Dictionary<int, PlayersHat>();
				AllHats.Add(id, hats);
			}

			return hats;
		}

		private bool TestModelAndPaint([NotNull] HatModelItem modelID, [NotNull] HatPaintItem paintID, int side)
		{
			if (null == modelID) throw new ArgumentNullException("modelID");
			if (null == paintID) throw new ArgumentNullException("paintID");
			var steamItems = SteamItemToHelmet.Items.Dictionary;
			var items = InventoryManager.GetInstance().Items;
			foreach (var item in items)
			{
				SteamItemToHelmet.SteamItem steamItem;
				if (steamItems.TryGetValue(item.TypeID, out steamItem))
				{
					if (steamItem.Model == modelID && steamItem.Paint == paintID)
					{
						return true;
					}
				}
			}

			// A pair counts as available when an owned inventory item maps to exactly this model
			// and paint, or when it is this side's default pair. A default model with a
			// non-default paint must therefore be owned.
			return modelID == GetDefaultModel(side) && paintID == GetDefaultPaint(side);
		}

		private bool TestSticker([CanBeNull] HatStickerItem stickerID)
		{
			// Having no sticker is always allowed; otherwise an owned item must map to this
			// sticker.
			if (null == stickerID) return true;
			var steamItems = SteamItemToSticker.Items.Dictionary;
			var items = InventoryManager.GetInstance().Items;
			foreach (var item in items)
			{
				SteamItemToSticker.SteamItem steamItem;
				if (steamItems.TryGetValue(item.TypeID, out steamItem))
				{
					if (steamItem.Sticker == stickerID)
					{
						return true;
					}
				}
			}

			return false;
		}

		private bool TestFlag([CanBeNull] HatStickerItem flagID)
		{
			// Flags are checked against the options list only, not against the inventory.
			return null == flagID || Options.Flags.Contains(flagID);
		}

		[NotNull]
		private string GetSteamItemIDofModel([NotNull] HatModelItem model, [NotNull] HatPaintItem paint, int side)
		{
			// Example: a side using its own default model and paint gives an empty string, even
			// when the player owns an item that maps to that same pair.
			if (null == model || null == paint || (GetDefaultModel(side) == model && GetDefaultPaint(side) == paint))
				return string.Empty;
			var steamItems = SteamItemToHelmet.Items.Dictionary;
			var items = InventoryManager.GetInstance().Items;
			foreach (var item in items)
			{
				SteamItemToHelmet.SteamItem steamItem;
				if (steamItems.TryGetValue(item.TypeID, out steamItem))
				{
					if (steamItem.Model == model && steamItem.Paint == paint)
					{
						return steamItem.ID;
					}
				}
			}

			return string.Empty;
		}

		[NotNull]
		private string GetSteamItemIDofSticker([CanBeNull] HatStickerItem sticker)
		{
			if (null == sticker) return string.Empty;
			var steamItems = SteamItemToSticker.Items.Dictionary;
			var items = InventoryManager.GetInstance().Items;
			foreach (var item in items)
			{
				SteamItemToSticker.SteamItem steamItem;
				if (steamItems.TryGetValue(item.TypeID, out steamItem))
				{
					if (steamItem.Sticker == sticker)
					{
						return steamItem.ID;
					}
				}
			}

			return string.Empty;
		}

		[NotNull]
		private string GetDBItemIDofFlag([CanBeNull] HatStickerItem flag)
		{
			if (null == flag) return string.Empty;
			// Linear search over the array; the first entry whose Flag matches gives the ID.
			var items = DBItemToFlag.Items.Array;
			foreach (var item in items)
			{
				if (item.Flag == flag)
				{
					return item.ID;
				}
			}

			return string.Empty;
		}
		
		private IEnumerator InitDefaultSide(HelmetsCustomizationOptions options, int sideID)
		{
			var side = Sides.IntToString(sideID);
			var hats = ThisHats;
			PlayersHat playersHat;
			// Only model and paint get defaults. Sticker and flag are left as loaded, possibly
			// null.
			if (!hats.TryGetValue(sideID, out playersHat))
			{
				playersHat = new PlayersHat();

				hats.Add(sideID, playersHat);
			}

			if (null == playersHat.Model)
			{
				playersHat.Model = GetDefaultModel(sideID);
			}

			if (null == playersHat.Paint)
			{
				playersHat.Paint = GetDefaultPaint(sideID);
			}
			yield return playersHat;
		}

		private void OnPlayerProfileReceived(GameUserProfile profile, int actorID)
		{
			// For the local actor this resolves to -1, so a received profile replaces the local
			// set as well. The set is cleared and rebuilt, and each team may appear only once in
			// profile.Helmets because Add throws on a repeated key.
			var hats = GetHatsByActorID(actorID);
			hats.Clear();
			var helmets = profile.Helmets;
			foreach (var helmet in helmets)
			{
				var playersHat = new PlayersHat();
				hats.Add(helmet.Team, playersHat);
				SteamItemToHelmet.SteamItem steamItem;
				if (SteamItemToHelmet.Items.Dictionary.TryGetValue(helmet.ModelID, out steamItem))
				{
					playersHat.Model = steamItem.Model;
					playersHat.Paint = steamItem.Paint;
				}
				else
				{
					// An empty ID is treated as no choice and falls back to the defaults silently;
					// a non-empty ID that is not found is also logged.
					if(!string.IsNullOrEmpty(helmet.ModelID))
						Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", helmet.ModelID);
					playersHat.Model = GetDefaultModel(helmet.Team);
					playersHat.Paint = GetDefaultPaint(helmet.Team);
				}
				SteamItemToSticker.SteamItem stickerItem;
				if (SteamItemToSticker.Items.Dictionary.TryGetValue(helmet.PatchID, out stickerItem))
				{
					playersHat.Sticker = stickerItem.Sticker;
				}
				else
				{
					if(!string.IsNullOrEmpty(helmet.PatchID))
						Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", helmet.PatchID);
					playersHat.Sticker = null;
				}
				DBItemToFlag.Item dbItem;
				if (DBItemToFlag.Items.Dictionary.TryGetValue(helmet.FlagID, out dbItem))
				{
					playersHat.Flag = dbItem.Flag;
				}
				else
				{
					if(!string.IsNullOrEmpty(helmet.FlagID))
						Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived dbItem={0} not found", helmet.FlagID);
					playersHat.Flag = null;
				}
			}
			// Sides absent from the profile get the default model and paint, so every side index
			// from 0 up to Sides.All.N() has an entry afterwards.
			for (int i = 0, n = Sides.All.N(); i < n; i++)
			{
				if(!hats.ContainsKey(i))
				{
					var playersHat = new PlayersHat
					{
						Model = GetDefaultModel(i),
						Paint = GetDefaultPaint(i)
					};
					hats.Add(i, playersHat);
				}
			}
		}

		public PlayersHat ConstructHatFromProfile(GameUserProfile profile, int side)
		{
			var result = new PlayersHat();
			// side is used as a position in profile.Helmets, while the fallback defaults come from
			// that helmet's Team. The hat is returned without being stored in AllHats.
			var helmet = profile.Helmets[side];
			SteamItemToHelmet.SteamItem steamItem;
			if (SteamItemToHelmet.Items.Dictionary.TryGetValue(helmet.ModelID, out steamItem))
			{
				result.Model = steamItem.Model;
				result.Paint = steamItem.Paint;
			}
			else
			{
				if(!string.IsNullOrEmpty(helmet.ModelID))
					Debug.LogErrorFormat("HatsManager.ConstructHatFromProfile steamItem={0} not found", helmet.ModelID);
				result.Model = GetDefaultModel(helmet.Team);
				result.Paint = GetDefaultPaint(helmet.Team);
			}
			SteamItemToSticker.SteamItem stickerItem;
			if (SteamItemToSticker.Items.Dictionary.TryGetValue(helmet.PatchID, out stickerItem))
			{
				result.Sticker = stickerItem.Sticker;
			}
			else
			{
				if(!string.IsNullOrEmpty(helmet.PatchID))
					Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived steamItem={0} not found", helmet.PatchID);
				result.Sticker = null;
			}
			DBItemToFlag.Item dbItem;
			if (DBItemToFlag.Items.Dictionary.TryGetValue(helmet.FlagID, out dbItem))
			{
				result.Flag = dbItem.Flag;
			}
			else
			{
				if(!string.IsNullOrEmpty(helmet.FlagID))
					Debug.LogErrorFormat("HatsManager.OnPlayerProfileReceived dbItem={0} not found", helmet.FlagID);
				result.Flag = null;
			}
			return result;
		}

		private void OnResetIsComing()
		{
			// Keys are copied to an array first, because removing from a Dictionary while
			// enumerating it throws.
			var keys = AllHats.KeysToArray();
			for (int i = 0, n = keys.N(); i < n; i++)
			{
				var key = keys[i];
				if (key != -1)
					AllHats.Remove(key);
			}
		}
	}
}
