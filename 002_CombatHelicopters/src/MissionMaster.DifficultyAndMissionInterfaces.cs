/*
 * Declares the sandbox difficulty levels, numbered 0 to 3 from Easy to Expert, and two interfaces
 * that missions implement when they involve dropping soldiers off near a position or evacuating
 * through a landing zone.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using ExitGames.Client.Photon;
using Beebyte.Obfuscator;
using CombatHelicopters.Common;
using CombatHelicopters.HUD;
using UnityEngine;

public abstract partial class MissionMaster : MonoBehaviour {
    public enum SandboxMissionDifficulty {
        Easy = 0,
        Medium,
        Hard,
        Expert
    }

    public interface IMissionWithSoldierDrop {
        /// <summary>
        /// Callers pass the owning master, a centre and radius, and the team whose soldiers would
        /// be dropped.
        /// </summary>
        bool IsDropoffPossibleFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team);

        Vector3 GetDropoffLocationFor(MissionMaster master, Vector3 pos, float radius, EnhancedNationTeam team);
    }

    public interface IMissionWithLandingZoneEvac {
        bool IsEvacuationLocation(LandingZone lz);
    }
}
