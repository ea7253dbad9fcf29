/*
 * Loads game audio clips at run time from folders under the data path and files them in lookup
 * tables. The keys are lowercase names taken from the file names, and static getters serve the
 * clips through the single Instance. Start fills the radio, voice-warning, weapon and
 * background-chatter tables by launching one coroutine per folder. Each coroutine fetches its
 * files one at a time through WWW and yields every frame until the current download finishes, so
 * the tables grow over several frames. The soundtrack and mission chatter load later on request,
 * and ClearUnusedAudio empties those two tables again. Most getters return null when Instance is
 * unset or the key is missing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CombatHelicopters.HUD;
using CombatHelicopters.HUD.Game;
using CombatHelicopters.Common;
using CombatHelicopters.HeliborneCommon.Utils;

public class AudioData : MonoBehaviour
{
	/// <summary>
	/// Fallback pool for hit sounds. Start also appends every clip of any variant set whose name
	/// begins with "hit".
	/// </summary>
	public List<AudioClip> helicopterHitClips;
	public List<AudioClip> helicopterHitSerieClips;
	public List<AudioClip> helicopterSmallCaliberHits;
	public List<AudioClip> helicopterMediumHits;
	public List<AudioClip> helicopterCannonHits;
	public List<AudioClip> farExplosionClips;
	public AnimationCurve farExplosionCustomRolloff;
	public List<WeaponAudioLoop> presetWeaponAudioLoops;
	public List<AudioVariants> presetAudioVariants;
	public AudioClip defaultPing;
	public AnimationCurve defaultRotorVolumeCurve;
	public AnimationCurve weapon2DspreadCurve;
	/// <summary>
	/// Radio clips per ping type. While this is null, Start treats the component as not yet
	/// initialised.
	/// </summary>
	private Dictionary<PingData.Type, RadioCommandAudioVariants> radioAudio;
	/// <summary>
	/// Voice warnings by lowercase code, each holding clips tagged with a language.
	/// </summary>
	private Dictionary<string, VoiceWarning> voiceWarnings;
	/// <summary>
	/// Start, loop and end clips by lowercase weapon name. Presets are added first, then clips from
	/// the .start, .loop/.mid and .end weapon files.
	/// </summary>
	private Dictionary<string, WeaponAudioLoop> weaponLoops;
	/// <summary>
	/// Interchangeable clip sets by lowercase name, filled from presets and from weapon files whose
	/// last name part begins with "var".
	/// </summary>
	private Dictionary<string, AudioVariants> audioVariants;
	/// <summary>
	/// Chatter clip sets grouped by file name, read through GetBackgroundChatter.
	/// </summary>
	private Dictionary<string, AudioVariants> backgroundChatterVariants;

	/// <summary>
	/// Assigned as the last step of Start. Until then every static accessor behaves as if no audio
	/// exists.
	/// </summary>
	public static AudioData Instance;
	/// <summary>
	/// One clip per lowercase file name from the current mission folder.
	/// </summary>
	private Dictionary<string, AudioClip> missionRadioChatter = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Becomes true once LoadSoundtrack has walked its whole folder, even if no clip loaded.
	/// ClearUnusedAudio resets it.
	/// </summary>
	private bool SoundtrackLoaded = false;
	/// <summary>
	/// LoadSoundtrack only ever adds the keys "prime" and "random" here.
	/// </summary>
	private Dictionary<string, AudioVariants> soundtrack = new Dictionary<string, AudioVariants>();

	/// <summary>
	/// One warning code together with its clips in each available language.
	/// </summary>
	private class VoiceWarning
	{
		public string code = string.Empty;
		public List<RadioClip> localizedClips = new List<RadioClip>();

		/// <summary>
		/// Returns a clip in mainLanguage if one exists, otherwise the first clip tagged
		/// fallbackLanguage. When one language has several clips, the first one added wins.
		/// </summary>
		public AudioClip GetClip(string mainLanguage, string fallbackLanguage)
		{
			if (localizedClips.Exists(rc =>	rc.language == mainLanguage))
			{
				return localizedClips.Find(rc =>	rc.language == mainLanguage).clip;
			}

			return localizedClips.Find(rc => rc.language == fallbackLanguage).clip;
		}

		public void AddClip(AudioClip loadedClip, string lang)
		{
			localizedClips.Add(new RadioClip(lang, loadedClip));
		}
	}

	/// <summary>
	/// All clips for one ping type, each tagged with the assignment part of its radio file name.
	/// </summary>
	private class RadioCommandAudioVariants
	{
		public List<RadioClip> relatedAudio = new List<RadioClip>();

		public AudioClip GetClip(string language)
		{
			// Picks uniformly among clips tagged with this language; if none match, returns null.
			var matching = relatedAudio.FindAll(rc =>
				rc.language == language);
			if (matching.Count == 0)
			{
				return null;
			}
			return matching.Random().clip;
		}

		/// <summary>
		/// The assignment becomes the clip's language tag. GetAudioClip asks for "ru" or "en", so
		/// only radio files whose second underscore part is ru or en can be found.
		/// </summary>
		public void AddClip(AudioClip loadedClip, string assignment, string variant)
		{
			relatedAudio.Add(new RadioClip(assignment, loadedClip));
		}
	}

	private class RadioClip
	{
		public AudioClip clip;
		public string language;

		public RadioClip(string lang, AudioClip cl)
		{
			language = lang;
			clip = cl;
		}
	}

	/// <summary>
	/// Serializable so presets can be filled in the Unity inspector. Name is lowercased before it
	/// is used as a key.
	/// </summary>
	[Serializable]
	public class WeaponAudioLoop
	{
		public string Name;
		public AudioClip Start;
		public AudioClip Loop;
		public AudioClip End;
	}
	/// <summary>
	/// A named set of interchangeable clips. Callers pick one at random or by index.
	/// </summary>
	[Serializable]
	public class AudioVariants
	{
		public string Name;
		public List<AudioClip> Variants;
	}

	/// <summary>
	/// The body runs only while radioAudio is still null. Each coroutine runs synchronously up to
	/// its first yield before the next line executes, so the checks further down see the presets
	/// plus whatever the coroutines added before yielding.
	/// </summary>
	private void Start()
	{
		if (radioAudio == null)
		{
			radioAudio = new Dictionary<PingData.Type, RadioCommandAudioVariants>();
			StartCoroutine(LoadAudioRadio());
			voiceWarnings = new Dictionary<string, VoiceWarning>();
			StartCoroutine(LoadAudioVoice());
			weaponLoops = new Dictionary<string, WeaponAudioLoop>();
			audioVariants = new Dictionary<string, AudioVariants>();
			if (presetWeaponAudioLoops != null && presetWeaponAudioLoops.Count > 0)
			{
				// Presets go in first, and Dictionary.Add throws if two presets share a lowercased
				// name. A weapon file with the same name later overwrites the matching Start, Loop
				// or End of that preset object.
				presetWeaponAudioLoops.ForEach(wal => weaponLoops.Add(wal.Name.ToLower(), wal));
			}
			StartCoroutine(LoadAudioWeapons());
			backgroundChatterVariants = new Dictionary<string, AudioVariants>();
			StartCoroutine(LoadBackgroundChatter());
			if (presetAudioVariants != null && presetAudioVariants.Count > 0)
			{
				// A preset is skipped when a set with that lowercased name is already present.
				presetAudioVariants.ForEach(pav =>
				{
					if (!audioVariants.ContainsKey(pav.Name.ToLower()))
					{
						audioVariants.Add(pav.Name.ToLower(), pav);
					}
				});
			}
			// Iterates over a copy of the keys because entries are removed inside the loop.
			// Dropping empty sets means any set present at this point has at least one clip.
			foreach (var item in new List<string>(audioVariants.Keys))
			{
				if (audioVariants[item].Variants == null ||
				    audioVariants[item].Variants.Count == 0)
				{
					audioVariants.Remove(item);
					Debug.LogError("AudioData removed '" + item + "' from list of audioVariants because there are no audio under that name");
				}
			}
			// For example, a preset named "hit.metal" adds all of its clips to helicopterHitClips.
			foreach (var variantName in audioVariants.Keys)
			{
				if (variantName.StartsWith("hit"))
				{
					foreach (var v in audioVariants[variantName].Variants)
					{
						helicopterHitClips.Add(v);
					}
				}
			}

			SoundtrackLoaded = false;

			// Published last, so the static getters never see half-created tables.
			Instance = this;
		}
	}

	/// <summary>
	/// Does nothing if called before Start has set Instance.
	/// </summary>
	public static void LoadMissionSpecificChatter(string campaignCodename, int missionNum)
	{
		if (Instance != null)
		{
			Instance.StartLoadMissionChatter(campaignCodename, missionNum);
		}
	}

	public static void LoadMapSoundtrack(string themeName)
	{
		if (Instance != null)
		{
			Instance.StartLoadSoundtrack(themeName);
		}
	}

	/// <summary>
	/// Callers can poll this after LoadMapSoundtrack to wait for the soundtrack coroutine to
	/// finish.
	/// </summary>
	public static bool IsSoundtrackReady()
	{
		return Instance != null && Instance.SoundtrackLoaded;
	}

	private void StartLoadSoundtrack(string themeName)
	{
		StartCoroutine(LoadSoundtrack(themeName));
	}

	private void StartLoadMissionChatter(string campaignCodename, int missionNum)
	{
		StartCoroutine(LoadMissionChatter(campaignCodename, missionNum));
	}

	/// <summary>
	/// Drops the per-map mission chatter and soundtrack. The tables filled in Start stay.
	/// </summary>
	public static void ClearUnusedAudio()
	{
		if (Instance != null)
		{
			Instance.missionRadioChatter.Clear();
			Instance.soundtrack.Clear();
			Instance.SoundtrackLoaded = false;
		}
	}

	public static AudioClip GetMissionChatter(string code)
	{
		if (Instance == null)
		{
			return null;
		}

		// Keys are lowercased file names, so the lookup ignores case. A null code throws on
		// ToLower.
		if (Instance.missionRadioChatter.ContainsKey(code.ToLower()))
		{
			return Instance.missionRadioChatter[code.ToLower()];
		}

		return null;
	}

	public static AudioClip GetBackgroundChatter(string code, int syncSeed = 0)
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.backgroundChatterVariants.ContainsKey(code.ToLower()))
		{
			// A zero seed picks a random clip. Any other seed picks a fixed index so callers
			// sharing a seed get the same clip; for example, seed 7 over 3 variants gives index 1.
			if (syncSeed == 0)
			{
				return Instance.backgroundChatterVariants[code.ToLower()].Variants.Random();
			}
			else
			{
				int ind = syncSeed % Instance.backgroundChatterVariants[code.ToLower()].Variants.Count;
				return Instance.backgroundChatterVariants[code.ToLower()].Variants[ind];
			}
		}

		return null;
	}

	/// <summary>
	/// Translates the HUD melody code into a soundtrack key through melodyCoding, then picks a
	/// random clip under that key. Unknown codes return null.
	/// </summary>
	public static AudioClip GetMelody(int melodyCode)
	{
		if (Instance == null)
		{
			return null;
		}
		if (!melodyCoding.ContainsKey(melodyCode))
		{
			return null;
		}
		var key = melodyCoding[melodyCode];
		if (Instance.soundtrack.ContainsKey(key))
		{
			return Instance.soundtrack[key].Variants.Random();
		}

		return null;
	}

	/// <summary>
	/// The "prime" set holds a single clip, the first soundtrack file whose name part is exactly
	/// "prime".
	/// </summary>
	public static AudioClip GetPrimeMelody()
	{
		if (Instance == null)
		{
			return null;
		}
		var key = "prime";
		if (Instance.soundtrack.ContainsKey(key))
		{
			return Instance.soundtrack[key].Variants.Random();
		}

		return null;
	}

	/// <summary>
	/// The "random" set holds every soundtrack clip of a "var" type, including the prime one.
	/// </summary>
	public static AudioClip GetRandomMelody()
	{
		if (Instance == null)
		{
			return null;
		}
		var key = "random";
		if (Instance.soundtrack.ContainsKey(key))
		{
			return Instance.soundtrack[key].Variants.Random();
		}

		return null;
	}

	public static AudioVariants GetAudioVariants(string name)
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.audioVariants.ContainsKey(name.ToLower()))
		{
			return Instance.audioVariants[name.ToLower()];
		}

		return null;
	}

	public static WeaponAudioLoop GetWeaponAudioLoop(string weaponName)
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.weaponLoops.ContainsKey(weaponName.ToLower()))
		{
			return Instance.weaponLoops[weaponName.ToLower()];
		}

		return null;
	}

	/// <summary>
	/// Each branch also requires its list to be non-empty, so a caliber that fails one branch can
	/// land in the next. With no small-caliber clips, caliber 8 takes the medium list. Caliber 15
	/// with an empty medium list matches no branch and falls back to GetRandomHitClip.
	/// </summary>
	public static AudioClip GetProperHitCLip(float caliber)
	{
		if (Instance == null)
		{
			return null;
		}

		AudioClip result = null;
		// small caliber
		if (caliber <= 10f && Instance.helicopterSmallCaliberHits.Count > 0)
		{
			result = Instance.helicopterSmallCaliberHits[UnityEngine.Random.Range(0, Instance.helicopterSmallCaliberHits.Count)];
		}
		else if (caliber < 20f && Instance.helicopterMediumHits.Count > 0)
		{
			// middle caliber
			result = Instance.helicopterMediumHits[UnityEngine.Random.Range(0, Instance.helicopterMediumHits.Count)];
		}
		else if (caliber >= 20f && Instance.helicopterCannonHits.Count > 0)
		{
			// large caliber
			result = Instance.helicopterCannonHits[UnityEngine.Random.Range(0, Instance.helicopterCannonHits.Count)];
		}

		if (result != null)
		{
			return result;
		}

		return GetRandomHitClip();
	}

	public static AudioClip GetRandomHitClip()
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.helicopterHitClips.Count == 0)
		{
			return null;
		}

		// The int overload of UnityEngine.Random.Range excludes the upper bound, so the index
		// stays inside the list.
		return Instance.helicopterHitClips[UnityEngine.Random.Range(0, Instance.helicopterHitClips.Count)];
	}

	public static AudioClip GetRandomHitSerieClip()
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.helicopterHitSerieClips.Count == 0)
		{
			return null;
		}

		return Instance.helicopterHitSerieClips[UnityEngine.Random.Range(0, Instance.helicopterHitSerieClips.Count)];
	}

	public static AudioClip GetRandomFarExplosionClip()
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.farExplosionClips.Count == 0)
		{
			return null;
		}

		return Instance.farExplosionClips[UnityEngine.Random.Range(0, Instance.farExplosionClips.Count)];
	}

	public static AnimationCurve GetDefaultRotorVolumeCurve()
	{
		if (Instance == null)
		{
			return null;
		}

		return Instance.defaultRotorVolumeCurve;
	}

	/// <summary>
	/// Team A senders get "ru" clips and everyone else gets "en". A ping type with no loaded clips
	/// falls back to defaultPing. A type whose clips lack the wanted language returns null.
	/// </summary>
	public static AudioClip GetAudioClip(PingData ping)
	{
		if (Instance == null)
		{
			return null;
		}

		if (Instance.radioAudio.ContainsKey(ping.PingType))
		{
			string language = (ping.SenderHelicopter.GetTeam() == EnhancedNationTeam.TeamA) ? "ru" : "en";
			return Instance.radioAudio[ping.PingType].GetClip(language);
		}

		return Instance.defaultPing;
	}

	public static AudioClip GetVoiceWarningClip(string code, string language)
	{
		if (Instance == null)
		{
			return null;
		}

		// Code and language are both lowercased, and Localization.DefaultEnglish, also lowercased,
		// is the fallback language.
		if (Instance.voiceWarnings.ContainsKey(code.ToLower()))
		{
			return Instance.voiceWarnings[code.ToLower()].GetClip(language.ToLower(), Localization.DefaultEnglish.ToLower());
		}
		return null;
	}

	/// <summary>
	/// Loads every .wav and .ogg in Audio/Chatter as a 3D clip, one download at a time.
	/// </summary>
	private IEnumerator LoadBackgroundChatter()
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/Chatter/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav") ||
			filePath.EndsWith(".ogg"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.LastIndexOf('.'));

				var filenameSplit = filename.Split('.');
				var name = filename.ToLower();
				var type = string.Empty;
				// Names with more than three dot-separated parts lose their last part so numbered
				// takes group together. "a.b.c.var1" joins set "a.b.c", while "a.b.var1" stays a
				// set of its own.
				if (filenameSplit.Length > 3)
				{
					name = filename.Substring(0, filename.LastIndexOf('.')).ToLower();
					type = filenameSplit[filenameSplit.Length - 1];
				}

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(true, false);
					if (!backgroundChatterVariants.ContainsKey(name))
					{
						backgroundChatterVariants.Add(name, new AudioVariants
						{
							Name = name,
							Variants = new List<AudioClip>()
						});
					}

					backgroundChatterVariants[name].Variants.Add(clip);
					clipCount++;
				}
			}
		}

		Debug.Log("total BACKGROUND CHATTER clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// Reads Audio/Soundtrack/&lt;themeName&gt;/. Each clip is loaded as 2D and not streamed.
	/// </summary>
	private IEnumerator LoadSoundtrack(string themeName)
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/Soundtrack/" + themeName + "/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav") ||
			filePath.EndsWith(".ogg"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.LastIndexOf('.'));

				var filenameSplit = filename.Split('.');
				var firstIndex = filename.IndexOf('.');

				// Expects names shaped prefix.name.type, with the name taken from between the
				// first and last dot. For example, "01.prime.var2" gives name "prime" and type
				// "var2".
				var name = filename.Substring(firstIndex + 1, filename.LastIndexOf('.') - (firstIndex + 1));
				var type = filenameSplit[filenameSplit.Length - 1];

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(false, false);
					// Files whose type does not begin with "var" are downloaded but not stored.
					if (type.StartsWith("var"))
					{
						// The comparison is case-sensitive, and only the first prime file becomes
						// the prime entry. That file is still added to "random" below.
						if (name == "prime" && !soundtrack.ContainsKey(name.ToLower()))
						{
							soundtrack.Add(name.ToLower(), new AudioVariants
							{
								Name = name.ToLower(),
								Variants = new List<AudioClip>
								{
									clip
								}
							});
						}

						if (!soundtrack.ContainsKey("random"))
						{
							soundtrack.Add("random", new AudioVariants
							{
								Name = "random",
								Variants = new List<AudioClip>()
							});
						}
						soundtrack["random"].Variants.Add(clip);
						// Loads the clip's sample data now rather than on first play.
						clip.LoadAudioData();

						clipCount++;
					}
				}
			}
		}

		// Set after the loop whether or not any file loaded, so readiness means the folder has
		// been processed, not that clips exist.
		SoundtrackLoaded = true;

		Debug.Log("total SOUNDTRACK clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// Reads Audio/Historic/&lt;campaign&gt;/&lt;mission&gt;/. Dictionary.Add throws on a repeated
	/// key, which ends the coroutine. Two files that differ only in extension collide this way, and
	/// loading the same mission twice needs ClearUnusedAudio in between.
	/// </summary>
	private IEnumerator LoadMissionChatter(string campaignCodename, int missionNum)
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/Historic/" + campaignCodename + "/" + missionNum + "/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav") ||
			filePath.EndsWith(".ogg"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.LastIndexOf('.'));

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(false, false);
					missionRadioChatter.Add(filename.ToLower(), clip);
				}
			}
		}

		Debug.Log("total MISSION CHATTER clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// Reads Audio/Weapons/ as 3D clips. "gun.start", "gun.loop" or "gun.mid", and "gun.end" fill
	/// the WeaponAudioLoop "gun", while "gun.fire.var1" joins variant set "gun.fire".
	/// </summary>
	private IEnumerator LoadAudioWeapons()
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/Weapons/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav") ||
			filePath.EndsWith(".ogg"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.LastIndexOf('.'));

				var filenameSplit = filename.Split('.');
				var name = filename.Substring(0, filename.LastIndexOf('.'));
				var type = filenameSplit[filenameSplit.Length - 1];

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(true, false);
					if (type.StartsWith("var"))
					{
						if (!audioVariants.ContainsKey(name.ToLower()))
						{
							audioVariants.Add(name.ToLower(), new AudioVariants
							{
								Name = name.ToLower(),
								Variants = new List<AudioClip>()
							});
						}

						audioVariants[name.ToLower()].Variants.Add(clip);
					}
					else
					{
						// Creates an empty loop entry on first sight of a weapon name. Its parts
						// are then filled one file at a time.
						if (!weaponLoops.ContainsKey(name.ToLower()))
						{
							weaponLoops.Add(name.ToLower(), new WeaponAudioLoop
							{
								Name = name.ToLower()
							});
						}

						if (type == "start")
						{
							weaponLoops[name.ToLower()].Start = clip;
						}
						else if (type == "loop" || type == "mid")
						{
							weaponLoops[name.ToLower()].Loop = clip;
						}
						else if (type == "end")
						{
							weaponLoops[name.ToLower()].End = clip;
						}
						else
						{
							// Unrecognised type suffixes are logged, but the empty loop entry
							// created above stays in the table.
							Debug.LogError("Unknown type of weapon audio '" + type + "' for filePath = " + filePath);
						}
					}
				}
			}
		}

		Debug.Log("total WEAPON AUDIO clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// Reads only .wav files. Each name starts with a language part; for example, "en.low.fuel"
	/// gives language "en" and code "low.fuel".
	/// </summary>
	private IEnumerator LoadAudioVoice()
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/VoiceWarning/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.LastIndexOf('.'));

				var filenameSplit = filename.Split('.');
				var language = filenameSplit[0];
				// Removes the leading language part together with the dot after it.
				var code = filename.Remove(filename.IndexOf(language), language.Length + 1);

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(false, false);
					if (!voiceWarnings.ContainsKey(code.ToLower()))
					{
						voiceWarnings.Add(code.ToLower(), new VoiceWarning());
					}

					voiceWarnings[code.ToLower()].AddClip(clip, language.ToLower());
				}
			}
		}

		Debug.Log("total AUDIO VOICE clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// The name is cut at its first dot and split on underscores as command_assignment_variant. For
	/// example, "attack_ru_2.wav" gives command "attack" and tag "ru". A name with fewer than three
	/// parts throws and stops the coroutine.
	/// </summary>
	private IEnumerator LoadAudioRadio()
	{
		var timeStart = Time.time;
		var clipCount = 0;
		var files = Directory.GetFiles(Application.dataPath + "/Audio/Radio/");
		foreach (var filePath in files)
		{
			if (filePath.EndsWith(".wav"))
			{
				var splitter = '/';
				var filePathSplit = filePath.Split(splitter);
				var filename = filePathSplit[filePathSplit.Length - 1];
				filename = filename.Substring(0, filename.IndexOf('.'));

				var filenameSplit = filename.Split('_');
				var radio = filenameSplit[0];
				var assignment = filenameSplit[1];
				var variant = filenameSplit[2];

				var path = GetCorrectWWWPath(filePath);
				path = path.EscapePath();
				var loadAudio = new WWW(path);
				while (!loadAudio.isDone)
				{
					yield return null;
				}

				if (loadAudio.error == null)
				{
					var clip = loadAudio.GetAudioClip(false, false);
					var pingType = GetPingType(radio);
					// Zone is what GetPingType returns for unknown codes, so such files are only
					// logged and then discarded.
					if (pingType == PingData.Type.Zone)
					{
						Debug.Log("audio message not recognized: '" + radio + "' assignment '" + assignment + "' variant '" + variant + "' filePath: '" + filePath + "' clip length = " + clip.length);
					}
					else
					{
						if (!radioAudio.ContainsKey(pingType))
						{
							radioAudio.Add(pingType, new RadioCommandAudioVariants());
						}

						radioAudio[pingType].AddClip(clip, assignment, variant);
						clipCount++;
					}
				}
			}
		}

		Debug.Log("total audio clips loaded = " + clipCount + " time taken = " + (Time.time - timeStart));
	}

	/// <summary>
	/// Prefixes the absolute file path with CommonUtils.FileServer to form the address WWW
	/// downloads from.
	/// </summary>
	private string GetCorrectWWWPath(string filepath)
	{
		return CommonUtils.FileServer + filepath;
	}

	/// <summary>
	/// Maps the command part of a radio file name to a ping type, with Zone for anything not
	/// listed.
	/// </summary>
	private PingData.Type GetPingType(string radioCode)
	{
		switch (radioCode)
		{
		case "affirm":
			return PingData.Type.LongYes;
		case "neg":
			return PingData.Type.LongNo;
		case "assist":
			return PingData.Type.LongHelp;
		case "attack":
			return PingData.Type.LongAttacking;
		case "cover":
			return PingData.Type.LongCover;
		case "enemy":
			return PingData.Type.ShortSpotted;
		case "follow":
			return PingData.Type.LongFollow;
		case "rotb":
			return PingData.Type.LongBacking;
		
		default:
			return PingData.Type.Zone;
		}
	}

	// audioInHUD mode message codes
	public static Dictionary<int, string> melodyCoding = new Dictionary<int, string>
	{
		{ AudioInHUD.MELODY_CALM, "calm" },
		{ AudioInHUD.MELODY_BATTLE, "battle" },
		{ AudioInHUD.MELODY_INFANTRY, "infantry" },
		{ AudioInHUD.MELODY_AMBUSH, "ambush" },
		{ AudioInHUD.MELODY_DAMAGED, "calm.damaged" },
		{ AudioInHUD.MELODY_BEHIND_ENEMY_LINES, "behind.enemy.lines" },
		{ AudioInHUD.MELODY_ENEMY_SPOTTED, "enemy.spotted" },
		{ AudioInHUD.MELODY_VICTORY, "victory.close" },
		{ AudioInHUD.MELODY_DEFEAT, "defeat.close" }
	};

}
