using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Beebyte.Obfuscator;
using CombatHelicopters.EnhancedSettings;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Used for serializing and deserializing complex objects to the <see cref="PlayerPrefs" />.
/// </summary>
[Skip]
public static class PlayerPrefsSerializer {
	static readonly BinaryFormatter Formatter = new BinaryFormatter { Binder = new SavedTypesBinder() };

	/// <summary>
	/// Admits only the types the game saves to PlayerPrefs (squads, the current squad's name, model cooldowns) and refuses any other type a stored value names.
	/// </summary>
	sealed class SavedTypesBinder : SerializationBinder {
		static readonly Type[] SavedTypes = {
			typeof(List<SquadData>), typeof(SquadData), typeof(List<int>), typeof(List<SquadData.HelicopterData>), typeof(SquadData.HelicopterData),
			typeof(List<SquadData.SoldierData>), typeof(SquadData.SoldierData),
			typeof(Dictionary<string, PlayerData.BattleCooldown>), typeof(KeyValuePair<string, PlayerData.BattleCooldown>), typeof(PlayerData.BattleCooldown),
			typeof(Dictionary<string, DateTime>), typeof(KeyValuePair<string, DateTime>), Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[[System.String]]")
		};

		public override Type BindToType(string assemblyName, string typeName) {
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			if (type == null || Array.IndexOf(SavedTypes, type) < 0) throw new SerializationException($"Type {typeName} is not saved to PlayerPrefs.");
			return type;
		}
	}

	/// <summary>
	/// Saved the serializable object to PlayerPrefs.
	/// </summary>
	/// <param name="prefKey">PlayerPrefs key associated with the value being saved.</param>
	/// <param name="serializableObject">The object to save. It must be marked by SerializableAttribute.</param>
	public static void Save([NotNull] string prefKey, [NotNull] object serializableObject) {
		if (prefKey == null) throw new ArgumentNullException("prefKey");
		if (serializableObject == null) throw new ArgumentNullException("serializableObject");

		MemoryStream stream = new MemoryStream();
		Formatter.Serialize(stream, serializableObject);
		string value = Convert.ToBase64String(stream.ToArray());
		SettingsWorker.SetString(prefKey, value);
	}

	/// <summary>
	/// If the PlayerPrefs has the serialized object with the specified key, this method will deserialize it and return the deserialized object. Otherwise it will return null.
	/// </summary>
	/// <param name="prefKey">PlayerPrefs key associated with the value being loaded.</param>
	[CanBeNull]
	public static object Load([NotNull] string prefKey) {
		if (prefKey == null) throw new ArgumentNullException("prefKey");

		string value = SettingsWorker.GetString(prefKey, string.Empty);

		if (value == string.Empty) return null;

		try {
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(value));
			return Formatter.Deserialize(stream);
		} catch (Exception ex) {
			Debug.LogException(ex);
			Debug.LogWarning($"We failed to load data from PlayerPrefs at key={prefKey}. Default value will be returned instead.");
			return null;
		}

	}
}
