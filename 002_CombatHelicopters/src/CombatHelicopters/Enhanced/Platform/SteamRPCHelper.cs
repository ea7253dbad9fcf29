/*
 * Encodes and decodes the connect secret used for rich-presence joins. Server, state and optional
 * battle are joined with colons and wrapped in Base64 of their UTF-8 bytes. Decoding reverses this
 * and accepts only two or three parts.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Platform
{
	public static class SteamRPCHelper
	{
		[NotNull]
		public static string Base64Encode([NotNull] in string plainText)
		{
			if (plainText == null)
				throw new ArgumentNullException(nameof(plainText));
			var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
			return Convert.ToBase64String(plainTextBytes);
		}

		[NotNull]
		public static string Base64Decode([NotNull] in string base64EncodedData)
		{
			if (base64EncodedData == null) 
				throw new ArgumentNullException(nameof(base64EncodedData));
			var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
			return Encoding.UTF8.GetString(base64EncodedBytes);
		}

		/// <summary>
		/// Example: "eu", "lobby" and an empty battle compose "eu:lobby" before Base64. With battle
		/// "b1" the text is "eu:lobby:b1". An empty server or state returns false with an empty
		/// result.
		/// </summary>
		public static bool BuildConnectString(in string masterName, in string state, in string battleName, out string result)
		{
			//format for this implementation - masterName + ":" + stateName + divider if needed and battle if needed
			if (String.IsNullOrEmpty(masterName) || String.IsNullOrEmpty(state))
			{
				result = String.Empty;
				return false;
			}

			var lastComposed = String.IsNullOrEmpty(battleName) 
				? $"{masterName}:{state}" 
				: $"{masterName}:{state}:{battleName}";
			
			result = Base64Encode(lastComposed);
			
			return true;
		}

		public static bool DecodeConnectSecret([NotNull] in string connectString, out string masterName, out string state, out string battleName)
		{
			if (connectString == null) 
				throw new ArgumentNullException(nameof(connectString));
			string clearConnect = "";
			
			try
			{
				// Invalid Base64 is logged and leaves clearConnect empty, which falls through to
				// the false result below.
				clearConnect = Base64Decode(connectString);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				Debug.LogError($"DecodeConnectSecret caught: {ex.Message}");
			}

			if (String.IsNullOrEmpty(clearConnect))
			{
				Debug.Log($"clearConnect == '{clearConnect}'");
				masterName = "";
				state = "";
				battleName = "";
				return false;
			}
			
			// A name that contains a colon yields more than three parts and is rejected, as is a
			// single part.
			var args = clearConnect.Split(':');
			if (args.Length >= 2)
			{
				switch (args.Length)
				{
					case 2:
						masterName = args[0];
						state = args[1];
						battleName = "";
						return true;
					case 3:
						masterName = args[0];
						state = args[1];
						battleName = args[2];
						return true;
				}
			}
			
			Debug.Log($"cant parse clearConnect == '{clearConnect}'");
			masterName = "";
			state = "";
			battleName = "";
			return false;
		}
	}
}
