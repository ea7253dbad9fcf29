/*
 * Defines a mission that is complete once the player's team holds a given landing zone. The first
 * constructor takes the zone directly, and the second rebuilds the mission from the hashtable that
 * PrepareForNetwork produces. Prepare has the master spawn infantry around the zone. Because
 * CheckCompletionRegulary is set, IsCompleted is polled; it compares the zone's team with the
 * master's PlayerTeam.
 */
using UnityEngine;
using ExitGames.Client.Photon;

public abstract partial class MissionMaster : MonoBehaviour
{
    public partial class MissionCaptureLZUnderFire : SandboxMission
    {
        public LandingZone landingZone;

        public MissionCaptureLZUnderFire(LandingZone lz)
        {
            MissionType = Type.MissionCaptureLZUnderFire;
            CheckCompletionRegulary = true;
            landingZone = lz;
        }

        public MissionCaptureLZUnderFire(Hashtable hash, MissionMaster master)
        {
            // The zone travels under the lz key as its name, so the receiving side looks it up
            // again through Battlefield.GetLandingZone.
            LandingZone lz = Battlefield.GetLandingZone((string) hash["lz"]);

            this.landingZone = lz;
            MissionType = Type.MissionCaptureLZUnderFire;
            CheckCompletionRegulary = true;
        }

        public override Hashtable PrepareForNetwork()
        {
            Hashtable hash = GetMissionHashtable("new");
            hash.Add("lz", landingZone.name);
            return hash;
        }

        public override void Prepare(MissionMaster master)
        {
            master.SpawnInfantryAroundLZ(landingZone);
        }

        public override bool IsCompleted(MissionMaster master)
        {
            return landingZone.team == master.PlayerTeam;
        }

        public override bool IsEqual(SandboxMission another)
        {
            return another is MissionCaptureLZUnderFire && ((MissionCaptureLZUnderFire)another).landingZone == this.landingZone;
        }

        public override string GetTaskString()
        {
            // The localized template receives the zone's Alias as its only argument.
            return string.Format(Localization.Get("Sandbox.Mission.MissionCaptureLZUnderFire"), landingZone.Alias);
        }
    }
}
