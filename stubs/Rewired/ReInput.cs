// Stands in for Rewired's ReInput: one player, whose actions read the engine stand-in's Input; no controller is ever connected.
using System;

namespace Rewired
{
    public static class ReInput
    {
        public static PlayerList players { get; } = new PlayerList();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerPreDisconnectEvent;

        public sealed class PlayerList
        {
            private readonly Player _player = new Player();

            public Player GetPlayer(int playerId) => playerId == 0 ? _player : null;
        }
    }

    public sealed class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
    }
}
