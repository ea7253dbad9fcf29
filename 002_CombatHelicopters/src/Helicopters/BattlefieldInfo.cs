/*
 * Defines the protobuf message types that carry battlefield state and a player's id, plus two
 * static flag holders that record whether the running process acts as server, client or local
 * player. BattlefieldInfo pairs a map name with an array of PlayerCopy entries, and each
 * PlayerCopy passes its network conversion on to its HeliData.
 */
using CombatHelicopters.Common;
using ProtoBuf;
using System;
using UnityEngine;

namespace Helicopters
{
    [ProtoContract]
    public class BattlefieldInfo
    {
        /// <summary>
        /// The numbers in the ProtoMember attributes are the protobuf field tags on the wire, so
        /// changing them breaks data already encoded with the old tags.
        /// </summary>
        [ProtoMember(1)]
        public String mapname;

        [ProtoMember(2)]
        public PlayerCopy[] heli;

        /// <summary>
        /// protobuf-net uses this parameterless constructor to create instances while
        /// deserializing.
        /// </summary>
        public BattlefieldInfo() { }

        public BattlefieldInfo(String map, PlayerCopy[] heliarr) {
            mapname = map;
            heli  = heliarr;
        }
    }

    [ProtoContract]
    public class PlayerCopy
    {
        [ProtoMember(1)]
        public int id;

        [ProtoMember(2)]
        public int side;

        [ProtoMember(3)]
        public String prefabName;

        [ProtoMember(4)]
        public HeliData helidata;

        public PlayerCopy() { }


        /// <summary>
        /// Calls helidata directly, so a PlayerCopy whose helidata is null throws
        /// NullReferenceException here and in FromNetwork.
        /// </summary>
        public void ToNetwork() {
            helidata.ToNetwork();
        }

        public void FromNetwork()
        {
            helidata.FromNetwork();
        }
    }

    [ProtoContract]
    public class YourPlayerId
    {
        [ProtoMember(1)]
        public int id;

        public YourPlayerId() { }
    }

    public abstract class BigData
    {

        protected BigData() { }

    } // BigData

    public abstract class SmallData
    {

        protected SmallData() { }

    }

        public static class Server
    {
        /// <summary>
        /// Starts false, so IsServer reports false until ThisIsServer is called.
        /// </summary>
        static Boolean _server;

        public static Boolean IsServer
        {
            get
            {
                return _server;
            }
        }

        public static void ThisIsServer()
        {
            _server = true;
        }

        public static void ThisIsNotServer()
        {
            _server = false;
        }
    }

    public static class Client
    {
        static Boolean _client = false;
        /// <summary>
        /// Before any setter runs, the process counts as the local player but not as a client.
        /// </summary>
        static Boolean _local = true;

        public static Boolean IsLocalPlayer
        {
            get
            {
                return _local;
            }
        }

            public static Boolean IsClient
        {
            get
            {
                return _client;
            }
        }

        public static void ThisIsClient()
        {
            _client = true;
        }

        public static void ThisIsNotClient()
        {
            _client = false;
        }


        public static void ThisIsLocalPlayer() {
            _local = true;
        }
    }
}
