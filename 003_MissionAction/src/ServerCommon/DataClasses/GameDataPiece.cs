/*
 * Base class that gives data pieces a GameDataType string.
 */
namespace ServerCommon.DataClasses
{
    public class GameDataPiece
    {
        public string GameDataType;
    }

}
