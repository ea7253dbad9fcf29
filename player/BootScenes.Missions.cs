using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>A mission's own objects of a map scene: a fifth landing zone, off the front lines, for troops to take.</summary>
    public static partial class BootScenes
    {
        static partial void AddMapMissionParts(GameObject map)
        {
            // With one zone a side drawn among the neutral ones, one of three stays free for a landing party.
            var zone = At(Node("LZ_5", map.transform), new Vector3(300, 0, -300));
            zone.AddComponent<LandingZone>();
            At(Node("CapturePoint", zone.transform), zone.transform.position).AddComponent<CapturePoint>();
        }
    }
}
