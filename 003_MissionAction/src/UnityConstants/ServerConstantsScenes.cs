/*
 * Layer, sorting layer and scene index constants. Layers holds each layer index and a matching
 * Mask equal to 1 shifted left by that index, for bit-mask use. Indices 3, 6, 7, 18 and 19 have no
 * entry. Scenes and ScenesEnabled hold the same two indices.
 */
using System;
using UnityEngine;

namespace UnityConstants
{
	public static class SortingLayers
	{
		public const Int32 Default = 0;
		public const Int32 AboveCamera = -1808075731;
	}

	public static class Layers
	{
		public const Int32 Default = 0x0;
		public const Int32 TransparentFX = 0x1;
		public const Int32 Ignore_Raycast = 0x2;
		public const Int32 Water = 0x4;
		public const Int32 UI = 0x5;
		public const Int32 Ground = 0x8;
		public const Int32 NonDestructable = 0x9;
		public const Int32 Destructable = 0xA;
		public const Int32 GroundForces = 0xB;
		public const Int32 Helicopters = 0xC;
		public const Int32 DeadHelicopter = 0xD;
		public const Int32 Airborne = 0xE;
		public const Int32 _15 = 0xF;
		public const Int32 Ammo = 0x10;
		public const Int32 Boats = 0x11;
		public const Int32 OnlyHelicopters = 0x14;
		public const Int32 OnlyVehicleObstacle = 0x15;
		public const Int32 Helmet = 0x16;
		/// <summary>
		/// Example: Ground is 8, so GroundMask is 1 &lt;&lt; 8 = 0x100; Helmet is 0x16 = 22, giving
		/// 0x400000. Combine masks with | to cover several layers.
		/// </summary>
		public const Int32 DefaultMask = 0x1;
		public const Int32 TransparentFXMask = 0x2;
		public const Int32 Ignore_RaycastMask = 0x4;
		public const Int32 WaterMask = 0x10;
		public const Int32 UIMask = 0x20;
		public const Int32 GroundMask = 0x100;
		public const Int32 NonDestructableMask = 0x200;
		public const Int32 DestructableMask = 0x400;
		public const Int32 GroundForcesMask = 0x800;
		public const Int32 HelicoptersMask = 0x1000;
		public const Int32 DeadHelicopterMask = 0x2000;
		public const Int32 AirborneMask = 0x4000;
		public const Int32 _15Mask = 0x8000;
		public const Int32 AmmoMask = 0x10000;
		public const Int32 BoatsMask = 0x20000;
		public const Int32 OnlyHelicoptersMask = 0x100000;
		public const Int32 OnlyVehicleObstacleMask = 0x200000;
		public const Int32 HelmetMask = 0x400000;
	}

	public static class Scenes
	{
		public const Int32 Lobby = 0;
		public const Int32 Aerodrome = 1;
	}

	public static class ScenesEnabled
	{
		public const Int32 Lobby = 0;
		public const Int32 Aerodrome = 1;
	}
}
