/*
 * Names the aerodrome cameras: lobby, squad, squad edit, play, default.
 */
namespace CombatHelicopters.Enhanced.Aerodrome
{
    public enum AerodromeCameraName
    {
        CameraLobby,
        CameraSquad,
        CameraSquadEdit,
        CameraPlay,
        CameraDefault
    }
}
