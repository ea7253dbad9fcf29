// TEMPORARY (development only, deleted before the end): the missions whose scene is not built yet.
namespace CombatHelicopters.Player
{
    public static partial class BootScenes
    {
        private static void NguyenTwo(MissionTwoScript mission) { }

        private static void NguyenThree(TetThreeScript mission) { }

        private static void NguyenFour(TetFourScript mission) { }

        private static void NguyenFive(TetFiveScript mission) { }

        private static void KhostOne(MagistralOneScript mission) { }

        private static void KhostTwo(MagistralTwoScript mission) { }
    }
}
