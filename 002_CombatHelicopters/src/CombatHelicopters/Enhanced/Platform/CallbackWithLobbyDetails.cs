/*
 * Callback signature that gets lobby details as three strings: server, state, battle.
 */
namespace CombatHelicopters.Enhanced.Platform
{
    public delegate void CallbackWithLobbyDetails(string server, string state, string battle);
}
