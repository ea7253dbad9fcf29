/*
 * Declares protobuf-net message types for a battlefield snapshot (map name plus player copies) and
 * for a player id, alongside static Server and Client flags shared across the whole process.
 * PlayerCopy passes ToNetwork and FromNetwork on to its helidata.
 */
using UnityEngine;

namespace Helicopters
{
	[ProtoBuf.ProtoContract]
	public class BattlefieldInfo
	{
		[ProtoBuf.ProtoMember(1)]
		public string mapname;
		[ProtoBuf.ProtoMember(2)]
		public PlayerCopy[] heli;

		/// <summary>
		/// protobuf-net uses the parameterless constructor when it deserializes.
		/// </summary>
		public BattlefieldInfo(){}
		
		public BattlefieldInfo(string map, PlayerCopy[] heliarr)
		{
			mapname = map;
			heli = heliarr;
		}
	}

	[ProtoBuf.ProtoContract]
	public class PlayerCopy
	{
		/// <summary>
		/// Member numbers are the wire tags; changing them breaks compatibility with messages
		/// already encoded.
		/// </summary>
		[ProtoBuf.ProtoMember(1)]
		public int id;

		[ProtoBuf.ProtoMember(2)]
		public int side;

		[ProtoBuf.ProtoMember(3)]
		public string prefabName;

		[ProtoBuf.ProtoMember(4)]
		public HeliData helidata;

		public PlayerCopy(){}

		public void ToNetwork()
		{
			// Throws if helidata is null.
			helidata.ToNetwork();
		}

		public void FromNetwork()
		{
			helidata.FromNetwork();
		}
	}

	[ProtoBuf.ProtoContract]
	public class YourPlayerId
	{
		[ProtoBuf.ProtoMember(1)]
		public int id;
	}
	
	public abstract class BigData {
		protected BigData() { }
	}

	public abstract class SmallData {
		protected SmallData () {}
	}

	public static class Server {
		public static bool IsServer {get{return _server;}}
		
		/// <summary>
		/// This flag stays false until ThisIsServer is called.
		/// </summary>
		static bool _server = false;
		
		public static void ThisIsServer()
		{
			_server = true;
		}
		
		public static void ThisIsNotServer()
		{
			_server = false;
		}
	}

	public static class Client {
		static bool _local = true;
		/// <summary>
		/// This flag stays false until ThisIsClient is called.
		/// </summary>
		static bool _client = false;
		
		public static bool IsLocalPlayer {get{return _local;}}
		public static bool IsClient {get{return _client;}}
		
		public static void ThisIsClient()
		{
			_client = true;
		}
		
		public static void ThisIsNotClient()
		{
			_client = false;
		}
		
		public static void ThisIsLocalPlayer()
		{
			_local = true;
		}
	}
}
