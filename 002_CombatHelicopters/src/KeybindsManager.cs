/*
 * Keeps every named input binding of the game in one list, keyed by tag, and answers static
 * queries about them through Instance. On Awake, Load reads the allow-multiple flag and rebuilds
 * the list. Entries from the default key table and the value table are filled from saved settings
 * slot by slot, falling back to the table defaults; then fixed mouse binds and Num.0 to Num.9 are
 * appended. The SetBind overloads change one slot of a tagged bind and, unless told otherwise,
 * CheckRepeating clears other slots holding the same input. Restore puts the table defaults back
 * without that check, and Update marks every bind dirty each frame.
 */
using System;
using System.Collections.Generic;
using JEM.Unity.Common;
using CombatHelicopters.EnhancedSettings;
using UnityEngine;

public sealed class KeybindsManager : JEMRegenerableBehaviour<KeybindsManager> {
	/// <summary>
	/// Lookups scan this list in order and return the first tag match, so Load empties and refills
	/// it as a whole.
	/// </summary>
	public List<Keybind> Keybinds = new List<Keybind>();

	private const string AllowMultipleKeybindsPrefs = "Keybinds.Params.AllowMultiple";

	bool _allowKeyMultipleBinds;
	/// <summary>
	/// The setter writes the value to settings straight away, so even the read in Load writes the
	/// loaded value back.
	/// </summary>
	public bool AllowKeyMultipleBinds {
		get { return _allowKeyMultipleBinds; }
		set {
			_allowKeyMultipleBinds = value;
			SettingsWorker.SetBool(AllowMultipleKeybindsPrefs, value);
		}
	}

	/// <summary>
	/// Set by LoadMouseBinds and null before Load runs; CheckRepeating compares against these
	/// references to leave them alone.
	/// </summary>
	public Keybind MouseLeft;
	public Keybind MouseRight;
	public Keybind MouseMiddle;

	public readonly static string NoKeybind = "-----";
	public readonly static string MousewheelAxis = "Mouse ScrollWheel";
	public readonly static string MouseWheelName = "MWheel";
	/// <summary>
	/// Display names for the top-row digit keys, 0 through 9.
	/// </summary>
	public readonly static Dictionary<KeyCode, string> KeycodeNames = new Dictionary<KeyCode, string>()
	{
		{ KeyCode.Alpha0, "0" },
		{ KeyCode.Alpha1, "1" },
		{ KeyCode.Alpha2, "2" },
		{ KeyCode.Alpha3, "3" },
		{ KeyCode.Alpha4, "4" },
		{ KeyCode.Alpha5, "5" },
		{ KeyCode.Alpha6, "6" },
		{ KeyCode.Alpha7, "7" },
		{ KeyCode.Alpha8, "8" },
		{ KeyCode.Alpha9, "9" },
	};
	public readonly static Dictionary<int, string> MouseButtonNames = new Dictionary<int, string>()
	{
		{ 0, "Mouse Left" },
		{ 1, "Mouse Right" },
		{ 2, "Mouse Middle" },
	};
	public readonly static List<string> AvailibleAxes = new List<string>()
	{
		MousewheelAxis,
	};

	/// <summary>
	/// Item1 is the default for slot 0 and Item2 for slot 1; null means the slot starts empty and
	/// is cleared by Restore. Some defaults share an input, such as Space for up and
	/// SpectateFollow, or Tab for team_list and chat_switch; Load and Restore never run
	/// CheckRepeating, so these pairs stay bound together.
	/// </summary>
	readonly static Dictionary<string, Tuple<KeybindParameters, KeybindParameters>> DefaultKeyBinds
		= new Dictionary<string, Tuple<KeybindParameters, KeybindParameters>>()
	{
		{ "forward", Tuple.Create(new KeybindParameters(KeyCode.W), (KeybindParameters)null) },
		{ "backward", Tuple.Create(new KeybindParameters(KeyCode.S), (KeybindParameters)null) },
		{ "strafe_left", Tuple.Create(new KeybindParameters(KeyCode.A), (KeybindParameters)null) },
		{ "strafe_right", Tuple.Create(new KeybindParameters(KeyCode.D), (KeybindParameters)null) },
		{ "up", Tuple.Create(new KeybindParameters(KeyCode.Space), (KeybindParameters)null) },
		{ "down", Tuple.Create(new KeybindParameters(KeyCode.LeftShift), (KeybindParameters)null) },
		{ "deploy_ircm", Tuple.Create(new KeybindParameters(KeyCode.Q), (KeybindParameters)null) },
		{ "radio_spotter", Tuple.Create(new KeybindParameters(KeyCode.V), (KeybindParameters)null) },
		{ "deploy_trooper_1", Tuple.Create(new KeybindParameters(KeyCode.E), (KeybindParameters)null) },
		{ "deploy_trooper_2", Tuple.Create(new KeybindParameters(KeyCode.R), (KeybindParameters)null) },
		{ "deploy_trooper_3", Tuple.Create(new KeybindParameters(KeyCode.T), (KeybindParameters)null) },
		{ "pick_up_trooper", Tuple.Create(new KeybindParameters(KeyCode.Z), (KeybindParameters)null) },
		{ "choose_gun_1", Tuple.Create(new KeybindParameters(KeyCode.Alpha1), (KeybindParameters)null) },
		{ "choose_gun_2", Tuple.Create(new KeybindParameters(KeyCode.Alpha2), (KeybindParameters)null) },
		{ "choose_gun_3", Tuple.Create(new KeybindParameters(KeyCode.Alpha3), (KeybindParameters)null) },
		{ "choose_gun_4", Tuple.Create(new KeybindParameters(KeyCode.Alpha4), (KeybindParameters)null) },
		{ "choose_gun_5", Tuple.Create(new KeybindParameters(KeyCode.Alpha5), (KeybindParameters)null) },
		{ "choose_gun_6", Tuple.Create(new KeybindParameters(KeyCode.Alpha6), (KeybindParameters)null) },
		{ "choose_gun_7", Tuple.Create(new KeybindParameters(KeyCode.Alpha7), (KeybindParameters)null) },
		{ "switch_cockpit", Tuple.Create(new KeybindParameters(KeyCode.C), new KeybindParameters(2)) },
		{ "switch_zoom", Tuple.Create(new KeybindParameters(KeyCode.F), (KeybindParameters)null) },
		{ "rear_view", Tuple.Create(new KeybindParameters(KeyCode.X), (KeybindParameters)null) },
		{ "SpectateFollow", Tuple.Create(new KeybindParameters(KeyCode.Space), (KeybindParameters)null) },
		{ "go_repair", Tuple.Create(new KeybindParameters(KeyCode.G), (KeybindParameters)null) },
		{ "attack", Tuple.Create(new KeybindParameters(0), (KeybindParameters)null) },
		{ "rotate", Tuple.Create(new KeybindParameters(1), (KeybindParameters)null) },
		{ "Weapon_Next", Tuple.Create(new KeybindParameters(MousewheelAxis, false), (KeybindParameters)null) },
		{ "Weapon_Prev", Tuple.Create(new KeybindParameters(MousewheelAxis, true), (KeybindParameters)null) },
		{ "show_nicknames", Tuple.Create(new KeybindParameters(KeyCode.LeftAlt), (KeybindParameters)null) },
		{ "Send_Ping", Tuple.Create(new KeybindParameters(KeyCode.LeftControl), (KeybindParameters)null) },
		{ "Show_Ping_Menu", Tuple.Create(new KeybindParameters(KeyCode.BackQuote), (KeybindParameters)null) },
		{ "Radio_Yes", Tuple.Create(new KeybindParameters(KeyCode.F2), (KeybindParameters)null) },
		{ "Radio_No", Tuple.Create(new KeybindParameters(KeyCode.F3), (KeybindParameters)null) },
		{ "Radio_Attacking", Tuple.Create(new KeybindParameters(KeyCode.F4), (KeybindParameters)null) },
		{ "Radio_Cover", Tuple.Create(new KeybindParameters(KeyCode.F5), (KeybindParameters)null) },
		{ "Radio_Follow", Tuple.Create(new KeybindParameters(KeyCode.F6), (KeybindParameters)null) },
		{ "Radio_Help", Tuple.Create(new KeybindParameters(KeyCode.F7), (KeybindParameters)null) },
		{ "Radio_Backing", Tuple.Create(new KeybindParameters(KeyCode.F8), (KeybindParameters)null) },
		{ "team_list", Tuple.Create(new KeybindParameters(KeyCode.Tab), (KeybindParameters)null) },
		{ "chat_open", Tuple.Create(new KeybindParameters(KeyCode.Return), new KeybindParameters(KeyCode.KeypadEnter)) },
		{ "chat_switch", Tuple.Create(new KeybindParameters(KeyCode.Tab), (KeybindParameters)null) },
		{ "chat_send", Tuple.Create(new KeybindParameters(KeyCode.Return), new KeybindParameters(KeyCode.KeypadEnter)) },
		{ "menu_open", Tuple.Create(new KeybindParameters(KeyCode.Escape), (KeybindParameters)null) },
		{ "menu_f1help", Tuple.Create(new KeybindParameters(KeyCode.F1), (KeybindParameters)null) },
	};

	/// <summary>
	/// Default for a value bind: Key is used when IsAxis is false, otherwise Axis with its Positive
	/// direction; the two factors go to the KeybindValue constructor.
	/// </summary>
	class DefaultValueParams {
		public bool IsAxis = false;
		public string Axis = "#NONE#";
		public bool Positive = true;
		public KeyCode Key;
		public float KeyFactor = 1f;
		public float AxisFactor = 1f;
	}
	/// <summary>
	/// Both entries use keypad keys with KeyFactor 10 and AxisFactor 400, and only slot 0 gets a
	/// default here.
	/// </summary>
	readonly static Dictionary<string, DefaultValueParams> DefaultValuesBinds
		= new Dictionary<string, DefaultValueParams>()
	{
		{ "Zoom_Up", new DefaultValueParams() { IsAxis = false, Key = KeyCode.KeypadPlus, KeyFactor = 10f, AxisFactor = 400f } },
		{ "Zoom_Down", new DefaultValueParams() { IsAxis = false, Key = KeyCode.KeypadMinus, KeyFactor = 10f, AxisFactor = 400f } },
	};

	public void Load() {
		AllowKeyMultipleBinds = SettingsWorker.GetBool(AllowMultipleKeybindsPrefs, false);

		// Clearing first keeps a repeated Load from leaving duplicate tags, which GetKeybind would
		// resolve to the oldest entry.
		Keybinds.Clear();

		foreach (var pair in DefaultKeyBinds)
			LoadKeybind(pair.Key, pair.Value);

		foreach (var pair in DefaultValuesBinds)
			LoadKeybind(pair.Key, pair.Value);

		// Mouse and number binds come after the table entries and are built fresh, with no saved
		// settings read for them.
		LoadMouseBinds();
		LoadDefaultBinds();
	}

	/// <summary>
	/// Each mouse bind gets its button from AddMouseButton and then an empty KeybindParameters from
	/// AddKey.
	/// </summary>
	void LoadMouseBinds() {
		MouseLeft = new Keybind("MouseLeft");
		MouseLeft.AddMouseButton(0);
		MouseLeft.AddKey(new KeybindParameters());
		Keybinds.Add(MouseLeft);

		MouseRight = new Keybind("MouseRight");
		MouseRight.AddMouseButton(1);
		MouseRight.AddKey(new KeybindParameters());
		Keybinds.Add(MouseRight);

		MouseMiddle = new Keybind("MouseMiddle");
		MouseMiddle.AddMouseButton(2);
		MouseMiddle.AddKey(new KeybindParameters());
		Keybinds.Add(MouseMiddle);
	}

	void LoadDefaultBinds() {
		// Relies on Alpha0 to Alpha9 being consecutive KeyCode values: for i = 3 the code is
		// Alpha0 + 3, which is Alpha3, bound under the tag Num.3. Each number bind gets only this
		// one key.
		var index = (int)KeyCode.Alpha0;
		for (var i = 0; i <= 9; i++) {
			var bind = new Keybind("Num." + i);
			var code = (KeyCode)(index + i);
			bind.AddKey(new KeybindParameters(code));
			Keybinds.Add(bind);
		}
	}

	/// <summary>
	/// The defaults are wrapped in actions that run only for a slot with no saved string, so a
	/// saved bind always wins over the table. Example: for forward with nothing saved, slot 0 gets
	/// a new key set from W, and slot 1, whose Item2 is null, gets an empty KeybindParameters from
	/// ParseSavedKeybind.
	/// </summary>
	void LoadKeybind(string tag, Tuple<KeybindParameters, KeybindParameters> binds) {
		var kb = new Keybind(tag);

		Action index0 = null;
		// Each run adds a fresh KeybindParameters filled through Set, not the static table object
		// itself.
		if (binds.Item1 != null)
			index0 = delegate { var key = new KeybindParameters(); key.Set(binds.Item1); kb.AddKey(key); };

		Action index1 = null;
		if (binds.Item2 != null)
			index1 = delegate { var key = new KeybindParameters(); key.Set(binds.Item2); kb.AddKey(key); };

		LoadSavedKeybind(kb, index0, index1);
	}

	/// <summary>
	/// Value binds use KeybindValue so the key and axis factors travel with the bind; only slot 0
	/// has a default action, so an unsaved slot 1 gets an empty KeybindParameters.
	/// </summary>
	void LoadKeybind(string tag, DefaultValueParams parameters) {
		var kb = new KeybindValue(tag, parameters.KeyFactor, parameters.AxisFactor);
		LoadSavedKeybind(kb, delegate {
			if (parameters.IsAxis)
				kb.AddAxis(parameters.Axis, parameters.Positive);
			else
				kb.AddCode(parameters.Key);
		});
	}

	/// <summary>
	/// Saved strings are looked up under the bind's own GetTag for slot 0 and then slot 1, so keys
	/// are added in slot order; the bind joins the list only after both slots are handled.
	/// </summary>
	void LoadSavedKeybind(Keybind kb, Action onNoSavedKey, Action onNoSavedSecondKey = null) {
		string tag0 = kb.GetTag(0);
		string savedPrefs0 = SettingsWorker.GetString(tag0);
		ParseSavedKeybind(kb, savedPrefs0, onNoSavedKey);

		string tag1 = kb.GetTag(1);
		string savedPrefs1 = SettingsWorker.GetString(tag1);
		ParseSavedKeybind(kb, savedPrefs1, onNoSavedSecondKey);

		Keybinds.Add(kb);
	}

	void ParseSavedKeybind(Keybind kb, string savedPrefs, Action onNoSavedBind) {
		// An empty saved string falls back to the given default action, or to an empty
		// KeybindParameters when there is none.
		if (savedPrefs == "") {
			if (onNoSavedBind != null)
				onNoSavedBind();
			else
				kb.AddKey(new KeybindParameters());
			return;
		}

		// Any non-empty string goes to Deserialize as it is.
		KeybindParameters key = KeybindParameters.Deserialize(savedPrefs);
		kb.AddKey(key);
	}

	/// <summary>
	/// Needs Load to have run, since each tag is looked up through GetKeybind. Passing false to
	/// SetBind skips CheckRepeating, so shared defaults do not clear one another; mouse and Num
	/// binds are not touched.
	/// </summary>
	public void Restore() {
		foreach (var pair in DefaultKeyBinds) {
			var kb = GetKeybind(pair.Key);
			if (pair.Value.Item1 != null)
				SetBind(pair.Key, 0, pair.Value.Item1, false);
			else
				kb.ClearBind(0);

			if (pair.Value.Item2 != null)
				SetBind(pair.Key, 1, pair.Value.Item2, false);
			else
				kb.ClearBind(1);
		}

		// Value binds get slot 0 back from their key or axis default, and slot 1 is always
		// cleared.
		foreach (var pair in DefaultValuesBinds) {
			if (pair.Value.IsAxis)
				SetBind(pair.Key, 0, pair.Value.Axis, pair.Value.Positive, false);
			else
				SetBind(pair.Key, 0, pair.Value.Key, false);

			GetKeybind(pair.Key).ClearBind(1);
		}
	}

	/// <summary>
	/// All four overloads look the tag up with GetKeybind, which returns null for an unknown tag,
	/// so the tag must name a loaded bind. The clash check runs after the slot is set because it
	/// compares against the new value.
	/// </summary>
	public void SetBind(string tag, int index, KeybindParameters keyParameters, bool checkRepeating = true) {
		var kb = GetKeybind(tag);
		kb.SetBind(index, keyParameters);

		if (checkRepeating)
			CheckRepeating(kb, index);
	}

	public void SetBind(string tag, int index, KeyCode code, bool checkRepeating = true) {
		var kb = GetKeybind(tag);
		kb.SetBind(index, code);

		if (checkRepeating)
			CheckRepeating(kb, index);
	}

	public void SetBind(string tag, int index, string axis, bool positive, bool checkRepeating = true) {
		var kb = GetKeybind(tag);
		kb.SetBind(index, axis, positive);

		if (checkRepeating)
			CheckRepeating(kb, index);
	}

	public void SetBind(string tag, int index, int mouseButton, bool checkRepeating = true) {
		var kb = GetKeybind(tag);
		kb.SetBind(index, mouseButton);

		if (checkRepeating)
			CheckRepeating(kb, index);
	}

	/// <summary>
	/// Clears a slot without any clash check; CheckRepeating calls this for each slot it clears.
	/// </summary>
	public void ClearBind(string tag, int index) {
		var kb = GetKeybind(tag);
		kb.ClearBind(index);
	}

	/// <summary>
	/// When multiple binds are allowed, only the other slot of this same keybind is checked.
	/// Otherwise every keybind is scanned and each matching slot is cleared, except the slot that
	/// was just set and the slots of the fixed mouse and number binds.
	/// </summary>
	void CheckRepeating(Keybind kb, int keyIndex) {
		var keyParameter = kb.GetKeyParameter(keyIndex);
		foreach (var keybind in Keybinds) {
			// With multiple binds allowed, every other keybind is skipped, so only the other slots
			// of kb are compared.
			if (AllowKeyMultipleBinds)
				if (kb != keybind)
					continue;

			// The fixed mouse and number binds are not set again by Restore, so they are kept.
			if (kb != keybind && (keybind == MouseLeft || keybind == MouseRight || keybind == MouseMiddle || keybind.Tag.StartsWith("Num.")))
				continue;

			// Every slot of the scanned bind is compared with SameAs, and the bind being set is
			// scanned even if it is a mouse or number bind. Example: with multiple binds off,
			// setting forward slot 0 to S clears backward slot 0, whose default is S; with them
			// on, backward keeps S and only another forward slot holding S would be cleared.
			var parameters = keybind.CloneKeyParameters();
			for (var i = 0; i < parameters.Length; i++) {
				// Skips the slot just set, which would always match itself.
				if (kb == keybind && keyIndex == i)
					continue;

				if (parameters[i].SameAs(keyParameter)) {
					Debug.Log(string.Format("Keybind '{0}' with key '{1}' overrides another keybind '{2}', clearing it",
											kb.Tag, KeybindParameters.Serialize(keyParameter), keybind.Tag));
					ClearBind(keybind.Tag, i);
				}
			}
		}
	}

	/// <summary>
	/// Linear search by exact tag; returns null when no bind has it, including before Load has run.
	/// </summary>
	public static Keybind GetKeybind(string tag) {
		for (int i = 0; i < Instance.Keybinds.Count; i++) {
			Keybind keyBind = Instance.Keybinds[i];
			if (keyBind.Tag == tag)
				return keyBind;
		}

		return null;
	}

	/// <summary>
	/// The explicit cast throws InvalidCastException if the tag names a plain Keybind; in this code
	/// only Zoom_Up and Zoom_Down are built as KeybindValue.
	/// </summary>
	public static KeybindValue GetValueKeybind(string tag) {
		for (int i = 0; i < Instance.Keybinds.Count; i++) {
			Keybind keyBind = Instance.Keybinds[i];
			if (keyBind.Tag == tag)
				return (KeybindValue)keyBind;
		}

		return null;
	}

	/// <summary>
	/// Returns the text of the first slot whose type is not None, so a bind with slot 0 cleared
	/// shows its slot 1 key; a bind with every slot empty gives an empty string.
	/// </summary>
	public static string GetKeybindKey(Keybind kb) {
		foreach (var key in kb.GetKeyParameters()) {
			if (key.Type != KeybindParameters.KeyType.None)
				return key.ToString();
		}

		return "";
	}

	/// <summary>
	/// An unknown tag gives an empty string instead of throwing.
	/// </summary>
	public static string GetKeybindKey(string tag) {
		var kb = KeybindsManager.GetKeybind(tag);
		if (kb == null) return "";
		return GetKeybindKey(kb);
	}

	/// <summary>
	/// An unknown tag reads as not down; IsKey and IsKeyUp below follow the same rule.
	/// </summary>
	public static bool IsKeyDown(string tag) {
		var kb = KeybindsManager.GetKeybind(tag);
		if (kb == null) return false;
		return kb.IsDown;
	}

	public static bool IsKey(string tag) {
		var kb = KeybindsManager.GetKeybind(tag);
		if (kb == null) return false;
		return kb.IsPressed;
	}

	public static bool IsKeyUp(string tag) {
		var kb = KeybindsManager.GetKeybind(tag);
		if (kb == null) return false;
		return kb.IsUp;
	}

	/// <summary>
	/// Builds the list as soon as the component wakes so the static lookups can find binds.
	/// </summary>
	protected override void OnAwake() {
		Load();
	}

	void Update() {
		// Count is read once before the loop, and each bind is marked dirty once per frame.
		for (int i = 0, cnt = Keybinds.Count; i < cnt; i++) {
			Keybinds[i].SetDirty();
		}
	}
}
