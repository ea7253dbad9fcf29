/*
 * Holds the client's user preferences as shared static state and moves them to and from the
 * SettingsWorker key-value store under "Settings."-prefixed keys. LoadValues fills the fields from
 * stored values, with in-code fallbacks, and also switches the Rewired controller maps for the
 * chosen control mode. SaveValues writes them back and calls SettingsWorker.Save once at the end.
 * Small helpers write single values as they change, some with an immediate Save and some without.
 * Graphics levels, screen resolution and per-model camo choices have their own accessors, and
 * TryLoadSpecialSettings can override some fields from an optional XML file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CombatHelicopters.HeliborneCommon.Utils;
using CombatHelicopters.EnhancedSettings;
using JetBrains.Annotations;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;

namespace CombatHelicopters.Client
{
	public static class GameSettings
	{

		/// <summary>
		/// Highest allowed level for each graphics group, returned by GetGraphicSettingMax; it has
		/// the same 25 keys as GraphicsDefault, and SaveGraphicSetting does not check values
		/// against it.
		/// </summary>
		private static readonly Dictionary<GraphicsSettingsGroup, int> GraphicsMax = new Dictionary<GraphicsSettingsGroup, int>
		{
			{GraphicsSettingsGroup.shader_quality, 3},
			{GraphicsSettingsGroup.trees_drawing_type, 1},
			{GraphicsSettingsGroup.trees_distance, 4},
			{GraphicsSettingsGroup.trees_fade_distance, 4},
			{GraphicsSettingsGroup.details_density, 3},
			{GraphicsSettingsGroup.details_distance, 3},
			{GraphicsSettingsGroup.shadows_quality, 4},
			{GraphicsSettingsGroup.shadows_distance, 3},
			{GraphicsSettingsGroup.textures_resolution, 3},
			{GraphicsSettingsGroup.antialiasing, 3},
			{GraphicsSettingsGroup.render_distance, 3},
			{GraphicsSettingsGroup.terrain_quality, 3},
			{GraphicsSettingsGroup.water_transparency_resolution, 1},
			{GraphicsSettingsGroup.water_transparency_distance, 3},
			{GraphicsSettingsGroup.water_reflection_quality, 4},
			{GraphicsSettingsGroup.water_reflection_resolution, 3},
			{GraphicsSettingsGroup.water_reflection_mode, 3},
			{GraphicsSettingsGroup.water_tessellation, 1},
			{GraphicsSettingsGroup.post_ao, 1},
			{GraphicsSettingsGroup.post_vignette, 1},
			{GraphicsSettingsGroup.post_bloom, 1},
			{GraphicsSettingsGroup.post_motionblur, 1},
			{GraphicsSettingsGroup.post_screenspacereflections, 1},
			{GraphicsSettingsGroup.post_color, 1},
			{GraphicsSettingsGroup.vsync, 1}
		};

		/// <summary>
		/// Level used when a graphics group was never stored, and the values RestoreGraphicSettings
		/// writes back; each default lies between 0 and its GraphicsMax entry, e.g. shadows_quality
		/// defaults to 2 of a maximum of 4.
		/// </summary>
		internal static readonly Dictionary<GraphicsSettingsGroup, int> GraphicsDefault = new Dictionary<GraphicsSettingsGroup, int>
		{
			{GraphicsSettingsGroup.shader_quality, 3},
			{GraphicsSettingsGroup.trees_drawing_type, 0},
			{GraphicsSettingsGroup.trees_distance, 0},
			{GraphicsSettingsGroup.trees_fade_distance, 2},
			{GraphicsSettingsGroup.details_density, 2},
			{GraphicsSettingsGroup.details_distance, 3},
			{GraphicsSettingsGroup.shadows_quality, 2},
			{GraphicsSettingsGroup.shadows_distance, 2},
			{GraphicsSettingsGroup.textures_resolution, 2},
			{GraphicsSettingsGroup.antialiasing, 2},
			{GraphicsSettingsGroup.render_distance, 2},
			{GraphicsSettingsGroup.terrain_quality, 2},
			{GraphicsSettingsGroup.water_transparency_resolution, 0},
			{GraphicsSettingsGroup.water_transparency_distance, 2},
			{GraphicsSettingsGroup.water_reflection_quality, 1},
			{GraphicsSettingsGroup.water_reflection_resolution, 1},
			{GraphicsSettingsGroup.water_reflection_mode, 0},
			{GraphicsSettingsGroup.water_tessellation, 1},
			{GraphicsSettingsGroup.post_ao, 1},
			{GraphicsSettingsGroup.post_vignette, 1},
			{GraphicsSettingsGroup.post_bloom, 1},
			{GraphicsSettingsGroup.post_motionblur, 1},
			{GraphicsSettingsGroup.post_screenspacereflections, 1},
			{GraphicsSettingsGroup.post_color, 1},
			{GraphicsSettingsGroup.vsync, 1}
		};

		#region Sound

		/// <summary>
		/// These start at full volume, but LoadValues replaces them, so they only matter before it
		/// runs.
		/// </summary>
		private static float _masterAudio = 1f;
		private static float _musicAudio = 1f;
		private static float _soundtrackAudio = 1f;
		private static float _uiAudio = 1f;

		#endregion

		#region Common

		/// <summary>
		/// The in-code starting values match the fallbacks LoadValues passes, e.g. 4 for the
		/// precision value, so behaviour is the same before and after a load with nothing stored.
		/// </summary>
		private static float _sens3D = 1f, _sensFirstPerson = 1f, _precisionValue = 4f, _lookAroundCoef = 1f, _lookAroundResetTimeout = 1f, _mouseInversion = 1f;
		/// <summary>
		/// Read as an int, but DebugModeBool treats only 1 as on.
		/// </summary>
		private static int _debugMode;
		private static bool _dontShowAndLock;
		private static bool _dumpNetworkDebug;
		private static bool _combatChatTimestamp;
		private static int _networkCountAllowance = 7;

		/// <summary>
		/// 0 - off, 1 - force on, 2 - debug mode on
		/// </summary>
		private static int _advancedCameraFollow = 1;

		/// <summary>
		/// Kept in 0..1 only by the AdvancedCameraLerp setter; LoadValues assigns the stored float
		/// directly.
		/// </summary>
		private static float _advancedCameraLerp = 1f;

		/// <summary>
		/// 0 - off, 1 - on, 2 - debug mode on
		/// </summary>
		private static int _advancedCameraMouseBlock;

		private static bool _cameraSway = true;
		private static float _cameraZoomPercent = 0.5f;
		private static bool _lookAroundTogglable;
		private static bool _showPlayerNicknames = true;
		private static bool _showHelicopterNames = true;
		private static bool _preferHelicopterNicknames = true;
		private static bool _advancedLookAroundReset = true;
		private static bool _thirdPersonCameraTilt;
		private static bool _firstPersonHudPicture;
		private static bool _showTrainingTips = true;
		/// <summary>
		/// Same fallback as LoadValues uses for Settings.LastHelmetSide.
		/// </summary>
		private static string _lastHelmetSide = "RU";
		private static int _lastProgressSide;
		/// <summary>
		/// Stored under the key Settings.OutputLogDetails, both by the LastOwnProfile setter and
		/// when LoadValues reads it.
		/// </summary>
		private static string _lastOwnProfile = "";
		private static int _spedometerUnits;
		private static int _altimeterUnits;
		/// <summary>
		/// Only 1 and 2 switch a Rewired map category on in EnableProperControllerMaps; any other
		/// value leaves both categories off.
		/// </summary>
		private static int _controlMode = 1; // 0 - Default, 1 - Simple, 2 - Advanced

		/// <summary>
		/// Each event starts with an empty handler, so the unit setters can invoke it without a
		/// null check even when nobody has subscribed.
		/// </summary>
		public static event Action OnSpeedometerUnitsChanged = () => { };
		public static event Action OnAltimeterUnitsChanged = () => { };

		#endregion

		#region Visual

		/// <summary>
		/// These values are read into and written from .Value by LoadValues and SaveValues; the
		/// constructor argument is the value before any load.
		/// </summary>
		public static readonly Beep<bool> TeamChatByDefault = new Beep<bool>(false);

		/// <summary>
		/// Used both as the starting HUD colour and as the fallback when no stored colour is found.
		/// </summary>
		public static Color InterfaceDefaultColor = new Color(0.769f, 0.914f, 0.722f);

		public static readonly Beep<float> InterfaceNightUIBrightness = new Beep<float>(1f);
		public static readonly Beep<float> InterfaceTangageTransparency = new Beep<float>(1f);
		public static readonly Beep<float> InterfaceAngleOfListTransparency = new Beep<float>(1f);
		public static readonly Beep<float> InterfaceCourseTransparency = new Beep<float>(1f);
		public static readonly Beep<float> InterfaceSpeedAndHeightTransparency = new Beep<float>(1f);

		/// <summary>
		/// Starts from InterfaceDefaultColor as it is when the class is first initialised.
		/// </summary>
		public static readonly Beep<Color> InterfaceColor = new Beep<Color>(InterfaceDefaultColor);

		#endregion

		#region User Prefs and Dev

		/// <summary>
		/// The setter is private; outside code changes it through HelmetSideChanged, which also
		/// writes it to SettingsWorker.
		/// </summary>
		public static string LastHelmetSide
		{
			get { return _lastHelmetSide; }
			private set { _lastHelmetSide = value; }
		}

		public static int LastProgressSide
		{
			get { return _lastProgressSide; }
			private set { _lastProgressSide = value; }
		}

		/// <summary>
		/// Unlike most properties here, setting this writes and saves at once, so SaveValues does
		/// not need to store it.
		/// </summary>
		public static string LastOwnProfile
		{
			get { return _lastOwnProfile; }
			set
			{
				_lastOwnProfile = value;
				SettingsWorker.SetString("Settings.OutputLogDetails", _lastOwnProfile);
				SettingsWorker.Save();
			}
		}

		/// <summary>
		/// Maps a model name to its chosen camo id; persisted as two parallel arrays by SaveValues
		/// and rebuilt in LoadValues.
		/// </summary>
		private static Dictionary<string, int> _preferedCamo = new Dictionary<string, int>();

		#endregion

		#region Special

		/// <summary>
		/// Filled from the special settings file by TryLoadSpecialSettings, which clears it to an
		/// empty string when the file is missing.
		/// </summary>
		public static string SpecialServer = "";
		public static string DevSecret = "";

		public static bool ShowDeveloperStatus = true;

		/// <summary>
		/// If `true`, game will load not only English translations, but all other defaults also.
		/// This was intended as a workaround for a translators to see if there are issues with some strings.
		/// </summary>
		public static bool TestLanguages = false;

		public static bool SteamInventory = true;

		public static bool LocalHitboxGhosting = false;

		/// <summary>
		/// Joined to the directory passed to TryLoadSpecialSettings with a "/" separator.
		/// </summary>
		private static string _specialSettingsFilename = "special_settings.xml";
		
		/// <summary>
		/// Both checks read _controlMode directly, so mode 0 makes both false.
		/// </summary>
		public static bool IsSimpleControl => _controlMode == 1;

		public static bool IsAdvancedControl => _controlMode == 2;

		#endregion

		#region SAVES

		public static float MasterAudio
		{
			get { return _masterAudio; }
			set { _masterAudio = value; }
		}

		public static float MusicAudio
		{
			get { return _musicAudio; }
			set { _musicAudio = value; }
		}

		public static float SoundtrackAudio
		{
			get { return _soundtrackAudio; }
			set { _soundtrackAudio = value; }
		}

		public static float UIAudio
		{
			get { return _uiAudio; }
			set { _uiAudio = value; }
		}

		/// <summary>
		/// As an auto-property it starts at 0 until LoadValues runs, which falls back to 1.
		/// </summary>
		public static float ChatterAudio { get; set; }
		
		public static float Sensitivity3DCoefficient
		{
			get { return _sens3D; }
			set { _sens3D = value; }
		}

		public static float SensitivityFirstPersonCoefficient
		{
			get { return _sensFirstPerson; }
			set { _sensFirstPerson = value; }
		}

		public static float PrecisionModeValue
		{
			get { return _precisionValue; }
			set { _precisionValue = value; }
		}

		public static bool CameraSway
		{
			get { return _cameraSway; }
			set { _cameraSway = value; }
		}

		/// <summary>
		/// The field can hold 2, but the getter reports true only for 1, and the setter can only
		/// write 0 or 1.
		/// </summary>
		public static bool AdvancedCameraFollow
		{
			get { return _advancedCameraFollow == 1; }
			set { _advancedCameraFollow = value ? 1 : 0; }
		}

		/// <summary>
		/// The setter clamps to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
		/// </summary>
		public static float AdvancedCameraLerp
		{
			get { return _advancedCameraLerp; }
			set { _advancedCameraLerp = Mathf.Clamp01(value); }
		}

		/// <summary>
		/// Same 0/1 mapping as AdvancedCameraFollow: a stored 2 reads as false.
		/// </summary>
		public static bool AdvancedCameraLookAroundBlockControls
		{
			get { return _advancedCameraMouseBlock == 1; }
			set { _advancedCameraMouseBlock = value ? 1 : 0; }
		}

		public static float LookAroundCoefficient
		{
			get { return _lookAroundCoef; }
			set { _lookAroundCoef = value; }
		}

		public static float LookAroundResetTimeout
		{
			get { return _lookAroundResetTimeout; }
			set { _lookAroundResetTimeout = value; }
		}

		public static bool AdvancedLookAroundReset
		{
			get { return _advancedLookAroundReset; }
			set { _advancedLookAroundReset = value; }
		}

		public static float MouseInversion
		{
			get { return _mouseInversion; }
			set { _mouseInversion = value; }
		}

		/// <summary>
		/// The change event fires on every assignment, even when the new value equals the old one.
		/// </summary>
		public static int SpeedometerUnits
		{
			get { return _spedometerUnits; }
			set
			{
				_spedometerUnits = value;
				OnSpeedometerUnitsChanged();
			}
		}

		public static int AltimeterUnits
		{
			get { return _altimeterUnits; }
			set
			{
				_altimeterUnits = value;
				OnAltimeterUnitsChanged();
			}
		}

		/// <summary>
		/// The private setter clamps to 0..1; outside code goes through CameraZoomPercentChanged.
		/// </summary>
		public static float CameraZoomPercent
		{
			get { return _cameraZoomPercent; }
			private set { _cameraZoomPercent = Mathf.Clamp01(value); }
		}

		public static int DebugMode
		{
			get { return _debugMode; }
			set { _debugMode = value; }
		}

		/// <summary>
		/// Only debug mode 1 counts as true, so mode 2 returns false.
		/// </summary>
		public static bool DebugModeBool
		{
			get { return _debugMode == 1; }
		}

		public static bool DontLockAndShowCursor
		{
			get { return _dontShowAndLock; }
			set { _dontShowAndLock = value; }
		}

		public static bool DumpNetworkDebug
		{
			get { return _dumpNetworkDebug; }
			set { _dumpNetworkDebug = value; }
		}

		public static int NetworkCountAllowance
		{
			get { return _networkCountAllowance; }
			set { _networkCountAllowance = value; }
		}

		public static bool CombatChatTimestamp
		{
			get { return _combatChatTimestamp; }
			set { _combatChatTimestamp = value; }
		}

		public static bool LookAroundTogglable
		{
			get { return _lookAroundTogglable; }
			set { _lookAroundTogglable = value; }
		}

		public static bool ShowPlayerNicknames
		{
			get { return _showPlayerNicknames; }
			set { _showPlayerNicknames = value; }
		}

		public static bool ShowHelicopterNames
		{
			get { return _showHelicopterNames; }
			set { _showHelicopterNames = value; }
		}

		/// <summary>
		/// If this one is false - player names will be prefered
		/// </summary>
		public static bool PreferHelicopterNicknames
		{
			get { return _preferHelicopterNicknames; }
			set { _preferHelicopterNicknames = value; }
		}

		/// <summary>
		/// Changed from outside through ChangeShowTrainingTipsTo, which also saves straight away.
		/// </summary>
		public static bool ShowTrainingTips
		{
			get { return _showTrainingTips; }
			private set { _showTrainingTips = value; }
		}

		public static bool ShowBuildAndFpsAlways { get; set; }

		public static bool ThirdPersonCameraTilt
		{
			get { return _thirdPersonCameraTilt; }
			set { _thirdPersonCameraTilt = value; }
		}

		public static bool FirstPersonHudPicture
		{
			get { return _firstPersonHudPicture; }
			set { _firstPersonHudPicture = value; }
		}

		#endregion

		/// <summary>
		/// Reads every stored preference into the fields, using the second argument of each getter
		/// as the value when nothing is stored. Needs Rewired ready for the controller map step; a
		/// failure there is logged rather than thrown.
		/// </summary>
		public static void LoadValues()
		{
			#region Audio 

			_masterAudio = SettingsWorker.GetFloat("Settings.MasterAudio", 1F);
			_musicAudio = SettingsWorker.GetFloat("Settings.MusicAudio", 1F);
			// The soundtrack falls back to 0.2 (1 × 0.2) rather than full volume like the other
			// channels.
			_soundtrackAudio = SettingsWorker.GetFloat("Settings.SoundtrackAudio", 1F * 0.2f);
			_uiAudio = SettingsWorker.GetFloat("Settings.UIAudio", 1F);
			ChatterAudio = SettingsWorker.GetFloat("Settings.ChatterAudio", 1F);

			#endregion

			#region Controls

			_sens3D = SettingsWorker.GetFloat("Settings.Sensivity3D", 1f);
			_sensFirstPerson = SettingsWorker.GetFloat("Settings.SensivityFirstPerson", 1f);
			_precisionValue = SettingsWorker.GetFloat("Settings.PrecisionModeValue", 4f);

			_advancedCameraFollow = SettingsWorker.GetInt("Settings.AdvancedCameraFollow", 1);
			_lookAroundCoef = SettingsWorker.GetFloat("Settings.LookAroundCoef", 1f);
			_lookAroundResetTimeout = SettingsWorker.GetFloat("Settings.LookAroundResetTimeout", 1f);
			_advancedCameraLerp = SettingsWorker.GetFloat("Settings.AdvancedCameraLerp", 1f);
			_advancedCameraMouseBlock = SettingsWorker.GetInt("Settings.AdvancedCameraLookAroundMouseBlock", 0);
			_mouseInversion = SettingsWorker.GetFloat("Settings.MouseInversion", 1f);
			_spedometerUnits = SettingsWorker.GetInt("Settings.SpeedometerUnits", 0);
			_altimeterUnits = SettingsWorker.GetInt("Settings.AltimeterUnits", 0);

			#endregion

			#region Common

			// On the first run the check key is absent: it is written as 1 and debug mode is
			// forced to 0, ignoring any stored Settings.DebugMode. After that the stored value is
			// used.
			if (SettingsWorker.GetInt("Settings.DebugMode.Check", 0) == 0)
			{
				SettingsWorker.SetInt("Settings.DebugMode.Check", 1);
				_debugMode = 0;
			}
			else
				_debugMode = SettingsWorker.GetInt("Settings.DebugMode", 0);

			_dumpNetworkDebug = SettingsWorker.GetBool("Settings.DumpNetworkDebug", false);
			_networkCountAllowance = SettingsWorker.GetInt("Settings.NetworkCountAllowance", 7);
			_combatChatTimestamp = SettingsWorker.GetBool("Settings.CombatChatTimestamp", false);

			const int columnSimple = 1;
			// The chained assignment keeps ControlMapper.ControlModeId equal to _controlMode,
			// defaulting to 1 (simple).
			ControlMapper.ControlModeId = _controlMode = SettingsWorker.GetInt("Settings.ControlMode", columnSimple);

			_cameraZoomPercent = SettingsWorker.GetFloat("Settings.CameraZoomPercent", 0.5f);
			_cameraSway = SettingsWorker.GetBool("Settings.CameraSway", true);
			_lookAroundTogglable = SettingsWorker.GetBool("Settings.LookAroundTogglable", false);

			_showPlayerNicknames = SettingsWorker.GetBool("Settings.ShowPlayerNicknames", true);
			_showHelicopterNames = SettingsWorker.GetBool("Settings.ShowHelicopterNames", true);
			_advancedLookAroundReset = SettingsWorker.GetBool("Settings.AdvancedLookAroundReset", true);
			_firstPersonHudPicture = SettingsWorker.GetBool("Settings.FirstPersonHUDPicture", false);
			_thirdPersonCameraTilt = SettingsWorker.GetBool("Settings.ThirdPersonCameraTilt", false);
			InterfaceNightUIBrightness.Value = SettingsWorker.GetFloat("Settings.NightTimeUIBrightness", 1F);

			TeamChatByDefault.Value = SettingsWorker.GetBool("Settings.TeamChatByDefault", false);
			_lastHelmetSide = SettingsWorker.GetString("Settings.LastHelmetSide", "RU");
			_lastProgressSide = SettingsWorker.GetInt("Settings.LastProgressSide", 0);
			_lastOwnProfile = SettingsWorker.GetString("Settings.OutputLogDetails", "");
			_showTrainingTips = SettingsWorker.GetBool("Settings.ShowTrainingTips", true);
			ShowBuildAndFpsAlways = SettingsWorker.GetBool("Settings.ShowBuildAndFPSAlways", false);
			// Must run after _controlMode is read just above, since it picks the controller maps
			// from that field.
			EnableProperControllerMaps();

			InterfaceTangageTransparency.Value = SettingsWorker.GetFloat(
				"Settings.InterfaceTangageTransparency", 1f);
			InterfaceAngleOfListTransparency.Value = SettingsWorker.GetFloat(
				"Settings.InterfaceAngleOfListTransparency", 1f);
			InterfaceCourseTransparency.Value = SettingsWorker.GetFloat(
				"Settings.InterfaceCourseTransparency", 1f);
			InterfaceSpeedAndHeightTransparency.Value = SettingsWorker.GetFloat(
				"Settings.InterfaceSpeedAndHeightTransparency", 1f);
			// The colour is read through PlayerPrefsX, while the other values go through
			// SettingsWorker.
			InterfaceColor.Value = PlayerPrefsX.GetColor("Settings.InterfaceHudColor", InterfaceDefaultColor);

			// Camo choices are stored as two arrays paired by index; if either is null the current
			// dictionary is left as it is.
			var camoModelKeys = SettingsWorker.GetStringArray("Settings.PreferedCamoList.Model");
			var camoIdKeys = SettingsWorker.GetIntArray("Settings.PreferedCamoList.Id");
			if (camoModelKeys != null && camoIdKeys != null)
			{
				// A length mismatch only logs an error and keeps the old dictionary, so e.g. 3
				// models with 2 ids load nothing.
				if (camoModelKeys.Length == camoIdKeys.Length)
				{
					_preferedCamo.Clear();
					// Pairs model i with id i; a model name repeated in the array would make Add
					// throw ArgumentException.
					for (int i = 0, l = camoModelKeys.Length; i < l; i++)
						_preferedCamo.Add(camoModelKeys[i], camoIdKeys[i]);
				}
				else
					Debug.LogError("GameSettings.LoadValues: prefered camo model and id array have different size! "
					               + camoModelKeys.Length + " and " + camoIdKeys.Length);
			}

			#endregion
		}

		/// <summary>
		/// Writes every preference back under the keys LoadValues reads, then flushes once.
		/// LastHelmetSide and LastOwnProfile are not written here; HelmetSideChanged and the
		/// LastOwnProfile setter store them.
		/// </summary>
		public static void SaveValues()
		{
			#region AUdio

			SettingsWorker.SetFloat("Settings.MasterAudio", _masterAudio);
			SettingsWorker.SetFloat("Settings.MusicAudio", _musicAudio);
			SettingsWorker.SetFloat("Settings.SoundtrackAudio", _soundtrackAudio);
			SettingsWorker.SetFloat("Settings.UIAudio", _uiAudio);
			SettingsWorker.SetFloat("Settings.ChatterAudio", ChatterAudio);

			#endregion

			#region Controls

			SettingsWorker.SetFloat("Settings.Sensivity3D", _sens3D);
			SettingsWorker.SetFloat("Settings.SensivityFirstPerson", _sensFirstPerson);
			SettingsWorker.SetFloat("Settings.PrecisionModeValue", _precisionValue);

			SettingsWorker.SetInt("Settings.AdvancedCameraFollow", _advancedCameraFollow);
			SettingsWorker.SetFloat("Settings.AdvancedCameraLerp", _advancedCameraLerp);
			SettingsWorker.SetInt("Settings.AdvancedCameraLookAroundMouseBlock", _advancedCameraMouseBlock);

			SettingsWorker.SetFloat("Settings.LookAroundCoef", _lookAroundCoef);
			SettingsWorker.SetFloat("Settings.LookAroundResetTimeout", _lookAroundResetTimeout);
			SettingsWorker.SetFloat("Settings.MouseInversion", _mouseInversion);

			#endregion

			#region Common

			SettingsWorker.SetInt("Settings.DebugMode", _debugMode);
			SettingsWorker.SetBool("Settings.DumpNetworkDebug", _dumpNetworkDebug);
			SettingsWorker.SetInt("Settings.NetworkCountAllowance", _networkCountAllowance);

			SettingsWorker.SetBool("Settings.CombatChatTimestamp", _combatChatTimestamp);

			SettingsWorker.SetInt("Settings.ControlMode", _controlMode);

			SettingsWorker.SetFloat("Settings.CameraZoomPercent", _cameraZoomPercent);
			SettingsWorker.SetBool("Settings.CameraSway", _cameraSway);
			SettingsWorker.SetBool("Settings.LookAroundTogglable", _lookAroundTogglable);

			SettingsWorker.SetBool("Settings.ShowPlayerNicknames", _showPlayerNicknames);
			SettingsWorker.SetBool("Settings.ShowHelicopterNames", _showHelicopterNames);
			SettingsWorker.SetBool("Settings.AdvancedLookAroundReset", _advancedLookAroundReset);
			SettingsWorker.SetBool("Settings.FirstPersonHUDPicture", _firstPersonHudPicture);
			SettingsWorker.SetBool("Settings.ThirdPersonCameraTilt", _thirdPersonCameraTilt);

			SettingsWorker.SetBool("Settings.ShowTrainingTips", _showTrainingTips);
			SettingsWorker.SetBool("Settings.TeamChatByDefault", TeamChatByDefault.Value);
			SettingsWorker.SetBool("Settings.ShowBuildAndFPSAlways", ShowBuildAndFpsAlways);
			SettingsWorker.SetInt("Settings.SpeedometerUnits", SpeedometerUnits);
			SettingsWorker.SetInt("Settings.AltimeterUnits", AltimeterUnits);
			SettingsWorker.SetInt("Settings.LastProgressSide", LastProgressSide);
			SettingsWorker.SetFloat("Settings.NightTimeUIBrightness", InterfaceNightUIBrightness.Value);

			SettingsWorker.SetFloat("Settings.InterfaceTangageTransparency", InterfaceTangageTransparency.Value);
			SettingsWorker.SetFloat("Settings.InterfaceAngleOfListTransparency", InterfaceAngleOfListTransparency.Value);
			SettingsWorker.SetFloat("Settings.InterfaceCourseTransparency", InterfaceCourseTransparency.Value);
			SettingsWorker.SetFloat("Settings.InterfaceSpeedAndHeightTransparency", InterfaceSpeedAndHeightTransparency.Value);
			SettingsWorker.SetColor("Settings.InterfaceHudColor", InterfaceColor.Value);

			// Both lists are filled in the same pass over the dictionary, so index i of each still
			// describes one pair, matching how LoadValues rebuilds them.
			var camoModelKeys = new List<string>();
			var camoIdKeys = new List<int>();
			foreach (var kvp in _preferedCamo)
			{
				camoModelKeys.Add(kvp.Key);
				camoIdKeys.Add(kvp.Value);
			}
			SettingsWorker.SetStringArray("Settings.PreferedCamoList.Model", camoModelKeys.ToArray());
			SettingsWorker.SetIntArray("Settings.PreferedCamoList.Id", camoIdKeys.ToArray());

			#endregion

			// The single Save call at the end covers every Set call above.
			SettingsWorker.Save();
		}

		/// <summary>
		/// Sets the flag and saves straight away, without waiting for SaveValues.
		/// </summary>
		public static void ChangeShowTrainingTipsTo(bool val)
		{
			_showTrainingTips = val;
			SettingsWorker.SetBool("Settings.ShowTrainingTips", _showTrainingTips);
			SettingsWorker.Save();
		}

		/// <summary>
		/// Clamps through the private setter before storing, so 2.0 is stored as 1; it does not
		/// call Save.
		/// </summary>
		public static void CameraZoomPercentChanged(float zoomPercent)
		{
			CameraZoomPercent = zoomPercent;
			SettingsWorker.SetFloat("Settings.CameraZoomPercent", CameraZoomPercent);
		}

		/// <summary>
		/// Writes the side without calling Save, unlike LastOpenedProgressSide.
		/// </summary>
		public static void HelmetSideChanged(string to)
		{
			LastHelmetSide = to;
			SettingsWorker.SetString("Settings.LastHelmetSide", LastHelmetSide);
		}

		/// <summary>
		/// Stores the side and saves immediately.
		/// </summary>
		public static void LastOpenedProgressSide(int side)
		{
			LastProgressSide = side;
			SettingsWorker.SetInt("Settings.LastProgressSide", LastProgressSide);
			SettingsWorker.Save();
		}

		#region Controller Map

		public static int GetControlModeId()
		{
			return _controlMode;
		}

		/// <summary>
		/// Updates the field and ControlMapper.ControlModeId together, writes the mode without
		/// calling Save, and switches the Rewired maps right away.
		/// </summary>
		public static void SaveControlMode(int mode)
		{
			ControlMapper.ControlModeId = _controlMode = mode;
			SettingsWorker.SetInt("Settings.ControlMode", _controlMode);
			EnableProperControllerMaps();
		}

		/// <summary>
		/// Turns Rewired map category 1 on only in simple mode (1) and category 2 only in advanced
		/// mode (2), turning the other off; for player 0 only.
		/// </summary>
		private static void EnableProperControllerMaps()
		{
			try
			{
				Player player = ReInput.players.GetPlayer(0);
				player.controllers.maps.SetMapsEnabled(_controlMode == 1, 1);
				player.controllers.maps.SetMapsEnabled(_controlMode == 2, 2);
			}
			catch (Exception e)
			{
				// Any exception from Rewired, e.g. when player 0 cannot be found, is logged and
				// the maps are left unchanged.
				Debug.LogException(e);
			}
		}

		#endregion

		#region Do we need legacy GraphicsSettingsGroup?

		/// <summary>
		/// Returns 0 for a model with no stored choice, so 0 means "no preference".
		/// </summary>
		public static int GetPreferedCamo(string modelName)
		{
			if (_preferedCamo.ContainsKey(modelName))
				return _preferedCamo[modelName];
			return 0;
		}

		/// <summary>
		/// An id of 0 is ignored, so it cannot clear an earlier choice; other ids add or replace in
		/// memory only, and reach storage on the next SaveValues.
		/// </summary>
		public static void SavePreferedCamo(string modelName, int camoId)
		{
			if (camoId == 0)
				return;
			if (_preferedCamo.ContainsKey(modelName))
				_preferedCamo[modelName] = camoId;
			else
				_preferedCamo.Add(modelName, camoId);
		}

		/// <summary>
		/// Writes width, height and fullscreen without calling Save.
		/// </summary>
		public static void SaveResolution(int width, int height, bool fullscreen)
		{
			SettingsWorker.SetInt("Settings.Resolution.Width", width);
			SettingsWorker.SetInt("Settings.Resolution.Height", height);
			SettingsWorker.SetBool("Settings.Resolution.Fullscreen", fullscreen);
		}

		/// <summary>
		/// Falls back to the largest resolution from GetResolutionMax for each part that was never
		/// stored.
		/// </summary>
		public static int[] GetResolutionPair()
		{
			var max = GetResolutionMax();
			return new[] 
			{
				SettingsWorker.GetInt("Settings.Resolution.Width", max[0]),
				SettingsWorker.GetInt("Settings.Resolution.Height", max[1])
			};
		}

		/// <summary>
		/// Takes the last entry of Screen.resolutions as the maximum; an empty array would throw
		/// IndexOutOfRangeException.
		/// </summary>
		public static int[] GetResolutionMax()
		{
			var resolutions = Screen.resolutions;
			return new[] {resolutions[resolutions.Length - 1].width, resolutions[resolutions.Length - 1].height};
		}

		/// <summary>
		/// Scans every enum value and compares its name exactly, case included, so
		/// "Shadows_quality" gives unknown; a null name throws ArgumentNullException.
		/// </summary>
		[Obsolete]
		public static GraphicsSettingsGroup ToSettingsGroup([NotNull] string group)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			foreach (var g in Enum.GetValues(typeof(GraphicsSettingsGroup)))
			{
				if (((GraphicsSettingsGroup)g).ToString() == group)
					return (GraphicsSettingsGroup)g;
			}
			return GraphicsSettingsGroup.unknown;
		}

		/// <summary>
		/// Save graphics setting. If there is no such a setting then new one will be created.
		/// </summary>
		[Obsolete]
		public static void SaveGraphicSetting(string groupName, int value)
		{
			var group = ToSettingsGroup(groupName);
			if (group == GraphicsSettingsGroup.unknown)
				throw new InvalidOperationException(
					"Failed to parse '" + groupName + "' in  to " + "GraphicsSettingsGroup" + ".");

			SaveGraphicSetting(group, value);
		}

		/// <summary>
		/// Accepts any value defined in the enum, unknown included, and any int, without checking
		/// GraphicsMax; writes without calling Save.
		/// </summary>
		public static void SaveGraphicSetting(GraphicsSettingsGroup setting, int value)
		{
			if (!Enum.IsDefined(typeof(GraphicsSettingsGroup), setting))
				throw new InvalidEnumArgumentException("setting", (int)setting, typeof(GraphicsSettingsGroup));
			// The key uses the enum name, e.g. shadows_quality becomes
			// "Settings.Graphics.shadows_quality".
			string settingsKey = "Settings.Graphics." + setting;
			SettingsWorker.SetInt(settingsKey, value);
		}

		/// <summary>
		/// Returns a value for the setting, or its default if it was never saved.
		/// If the name can't be parsed -1 will be returned. 
		/// </summary>
		[Obsolete]
		public static int GetGraphicSetting(string groupName)
		{
			var group = ToSettingsGroup(groupName);
			if (group == GraphicsSettingsGroup.unknown)
			{
				Debug.LogError("Failed to parse '" + groupName + "' in to " + "GraphicsSettingsGroup" + ".");
				return -1;
			}
			return GetGraphicSetting(group);
		}

		/// <summary>
		/// Returns the stored level, or the GraphicsDefault entry when none is stored.
		/// </summary>
		public static int GetGraphicSetting(GraphicsSettingsGroup group)
		{
			if (!Enum.IsDefined(typeof(GraphicsSettingsGroup), group))
				throw new InvalidEnumArgumentException("group", (int)group, typeof(GraphicsSettingsGroup));

			string groupKey = "Settings.Graphics." + group;
			// A defined group missing from GraphicsDefault, such as unknown, makes this indexer
			// throw KeyNotFoundException.
			return SettingsWorker.GetInt(groupKey, GraphicsDefault[group]);
		}

		/// <summary>
		/// Returns a maximum value for the setting.
		/// </summary>
		[Obsolete]
		public static int GetGraphicSettingMax([NotNull] string groupName)
		{
			if (groupName == null)
				throw new ArgumentNullException("groupName");

			var group = ToSettingsGroup(groupName);
			if (group == GraphicsSettingsGroup.unknown)
				throw new InvalidOperationException(
					"Failed to parse '" + groupName + "' in  to " + "GraphicsSettingsGroup" + ".");

			return GetGraphicSettingMax(group);
		}

		/// <summary>
		/// No range check: a group missing from GraphicsMax throws KeyNotFoundException.
		/// </summary>
		public static int GetGraphicSettingMax(GraphicsSettingsGroup setting)
		{
			return GraphicsMax[setting];
		}

		/// <summary>
		/// Writes each default level back through SaveGraphicSetting, overwriting stored values,
		/// without calling Save.
		/// </summary>
		public static void RestoreGraphicSettings()
		{
			foreach (var kvp in GraphicsDefault)
			{
				var group = kvp.Key;
				var value = kvp.Value;

				SaveGraphicSetting(group, value);
			}
		}

		/// <summary>
		/// Fullscreen is assumed when the mode was never saved.
		/// </summary>
		public static bool GetFullscreenMode()
		{
			return SettingsWorker.GetBool("Settings.Resolution.Fullscreen", true);
		}

		#endregion

		/// <summary>
		/// Reads optional overrides from an XML file in the given directory and returns whether the
		/// file existed. Each override comes from the first element with that name at any depth.
		/// Parse errors from the XML loader or from int.Parse are not caught here.
		/// </summary>
		public static bool TryLoadSpecialSettings(string path)
		{
			var fName = path + "/" + _specialSettingsFilename;
			if (File.Exists(fName))
			{
				Debug.Log("we have special settings file at " + fName);
				XDocument xdoc;
				// DTD content is ignored and no resolver is set, so external resources named by
				// the file are not fetched.
				var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (var reader = XmlReader.Create(fName, readerSettings))
					xdoc = XDocument.Load(reader);

				// server
				XElement xServer = (from element in xdoc.Descendants("server")
					select element).FirstOrDefault();

				// cursor lock
				XElement xCursorLock = (from element in xdoc.Descendants("cursor_lock")
					select element).FirstOrDefault();

				// show developer status
				XElement xShowDeveloperStatus = (from element in xdoc.Descendants("dev_status")
					select element).FirstOrDefault();

				XElement xDevSecret = (from element in xdoc.Descendants("dev_secret")
					select element).FirstOrDefault();

				XElement xTestLanguages = (from element in xdoc.Descendants("test_languages")
					select element).FirstOrDefault();

				XElement xMode = (from element in xdoc.Descendants("test_mode")
					select element).FirstOrDefault();

				XElement xControlMode = (from element in xdoc.Descendants("control_mode")
					select element).FirstOrDefault();

				XElement xSteamInventory = (from element in xdoc.Descendants("steam_inventory")
					select element).FirstOrDefault();

				XElement xLocalHitboxGhosting = (from element in xdoc.Descendants("local_hitbox_ghosting")
					select element).FirstOrDefault();

				// An empty server element still sets SpecialServer, to an empty string.
				if (xServer != null)
					SpecialServer = xServer.Value;

				// Only the exact text "false" changes anything; any other value leaves
				// DontLockAndShowCursor as it was.
				if (xCursorLock != null && (xCursorLock.Value == "false"))
				{
					DontLockAndShowCursor = true;
					Debug.Log(string.Format("SpecialSettings: DontLockAndShowCursor = {0}", DontLockAndShowCursor));
				}

				// Any text other than exactly "true" sets ShowDeveloperStatus to false when the
				// element is present.
				if (xShowDeveloperStatus != null)
				{
					ShowDeveloperStatus = xShowDeveloperStatus.Value == "true";
					Debug.Log(string.Format("SpecialSettings: ShowDeveloperStatus = {0}", ShowDeveloperStatus));
				}

				// Unlike the other overrides, these two are reset when their element is absent, so
				// an existing file without them clears them.
				DevSecret = xDevSecret == null ? "" : xDevSecret.Value;

				TestLanguages = xTestLanguages != null && xTestLanguages.Value == "true";

				if (xControlMode != null)
				{
					// int.Parse throws FormatException on non-numeric text. The mode is mirrored
					// to ControlMapper but not stored and the controller maps are not switched
					// here.
					ControlMapper.ControlModeId = _controlMode = int.Parse(xControlMode.Value);
					Debug.Log($"Settings.ControlMode read from xml = {_controlMode}");
				}

				if (xSteamInventory != null)
					SteamInventory = xSteamInventory.Value == "true";

				if (xLocalHitboxGhosting != null)
					LocalHitboxGhosting = xLocalHitboxGhosting.Value.ToLower() == "true";

				return true;
			}
			// Without the file only these four fields are reset; DevSecret, SteamInventory,
			// LocalHitboxGhosting and the control mode keep their current values.
			DontLockAndShowCursor = false;
			SpecialServer = "";
			ShowDeveloperStatus = true;
			TestLanguages = false;
			return false;
		}

	}
}
