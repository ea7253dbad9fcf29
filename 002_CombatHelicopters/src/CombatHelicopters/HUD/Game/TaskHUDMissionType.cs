namespace CombatHelicopters.HUD.Game
{
    public partial class TaskHUD
    {
        /// <summary>
        /// The mission type codes that campaign scripts compare their objectives' MissionType with.
        /// </summary>
        public static class TaskHUDMissionType
        {
            public static class Task_Types
            {
                public const int DestroyInfantry = MissionMaster.SandboxMission.MISSION_SEARCH_AND_DESTROY_INFANTRY;
                public const int DestroyCombatVehicle = MissionMaster.SandboxMission.MISSION_DESTROY_VEHICLES;
            }
        }
    }
}
