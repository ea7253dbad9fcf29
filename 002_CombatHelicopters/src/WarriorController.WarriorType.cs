public partial class WarriorController
{
    /// <summary>
    /// Soldier kinds as squads and seat counts number them: regular soldiers, the turret crews
    /// counted as snipers, and the type that takes regular seats when picked up.
    /// </summary>
    public enum WarriorType
    {
        WARRIOR_TYPE_REGULAR_SOLDIER = WARRIOR_REGULAR,
        WARRIOR_TYPE_SNIPER = 3,
        WARRIOR_TYPE_CONFU = 4
    }
}
