/*
 * An animated minimap ping marker. The first instance to wake builds a static table from its
 * inspector list, mapping each type to its clip, sound and repeat count. SetType plays the clip
 * for the ping type, optionally plays a radio sound, and recycles the object after the clip length
 * times the repeat count.
 */
using System;
using System.Collections.Generic;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.HeliborneCommon.Utils.ModernBehaviour;
using UnityEngine;
using UnityEngine.UI;
using static CombatHelicopters.HeliborneCommon.Utils.ObjectPoolExtensions;

namespace CombatHelicopters.HUD.Game.Minimap
{
	[RequireComponent(typeof(Image))]
	[RequireComponent(typeof(Animation))]
	public class MapPingHUD : GUIBehaviour
	{
		[Serializable]
		private class PingTypeDataStorage
		{
			public PingData.Type Type;
			public PingTypeData Data;
		}
		
		[Serializable]
		private class PingTypeData
		{
			public AudioClip Audio;
			public AnimationClip Clip;
			public int RepeatTimes = 1;
		}
		
		[SerializeField] private List<PingTypeDataStorage> PingTypes;

		/// <summary>
		/// Static and shared by all markers, so only the list of the first instance to wake is
		/// used.
		/// </summary>
		private static Dictionary<PingData.Type, PingTypeData> PingData;
		
		private Animation Animation;
		
		#region Instance data
		
		private PingData.Type Type;
		
		#endregion
		
		private void Awake()
		{
			Animation = GetComponent<Animation>();
			
			if (PingData == null)
			{
				PingData = new Dictionary<PingData.Type, PingTypeData>(PingTypes.Count);
				foreach (PingTypeDataStorage storage in PingTypes)
				{
					// Dictionary.Add throws if two entries share a Type.
					PingData.Add(storage.Type, storage.Data);
				}
			}
		}
		
		private void Update()
		{
			Image.SetAllDirty();
		}
		
		public void SetType(PingData.Type type, AudioClip clipToPlay)
		{
			Type = type;
			
			// An unlisted type falls back to whichever entry the dictionary enumerates first.
			if (!PingData.TryGetValue(Type, out PingTypeData found))
			{
				Debug.LogError("Couldn't find ping parameters in MapPingHUD for ping " + Type);
				foreach (PingTypeData data in PingData.Values)
				{
					found = data;
					break;
				}
			}
			
			Animation.Play(found.Clip.name);
			// A 0.5 s clip with RepeatTimes 3 returns the marker to the pool after 1.5 s.
			Invoke(nameof(DestroyObject), found.Clip.length * found.RepeatTimes);
			if (clipToPlay != null)
			{
				AudioInHUD.PlayRadioPingClip(clipToPlay);
			}
		}
		
		private void DestroyObject()
		{
			gameObject.Recycle();
		}
	}
}
