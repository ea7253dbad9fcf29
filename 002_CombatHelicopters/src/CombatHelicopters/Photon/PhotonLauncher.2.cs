namespace CombatHelicopters.Photon
{
    public sealed partial class PhotonLauncher
    {
        /// <summary>
        /// Weapon codes under the names shot handling uses; the values are Constants' WEAPON_ codes.
        /// </summary>
        public const int WEAPON_NONE = Constants.WEAPON_NONE;
        public const int WEAPON_ATGM_LAUNCHER = Constants.WEAPON_MISSILE;
        public const int WEAPON_HEATSEEKER = Constants.WEAPON_IR_MISSILE;
        public const int WEAPON_MORTAR = Constants.WEAPON_MORTAR;
        public const int WEAPON_DOOR_GUNNERS = Constants.WEAPON_GUNNERS;
    }
}
