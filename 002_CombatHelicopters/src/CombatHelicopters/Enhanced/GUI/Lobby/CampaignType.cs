/*
 * Campaign choices; Unknown is 0, before the two named campaigns.
 */
namespace CombatHelicopters.Enhanced.GUI.Lobby
{
    public enum CampaignType
    {
        Unknown,
        Nguyen,
        Khost
    }
}
