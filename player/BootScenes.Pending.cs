// TEMPORARY (development only, deleted before the end): the missions whose scene is not built yet.
namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        private static void KhostFour(MagistralFourScript mission) { }

        private static void KhostFive(MagistralFiveScript mission) { }
    }
}
