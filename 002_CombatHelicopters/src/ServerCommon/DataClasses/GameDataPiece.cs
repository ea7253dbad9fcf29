/*
 * Base type that tags a game data object with a type string.
 */
namespace ServerCommon.DataClasses
{
    public class GameDataPiece
    {
        public string GameDataType;
    }
}
