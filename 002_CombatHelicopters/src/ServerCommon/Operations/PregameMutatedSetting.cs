namespace ServerCommon.Operations
{
    /// <summary>
    /// Keys of a PregameAction operation: OperationCode holds the PregameOperationCode, the others
    /// its arguments.
    /// </summary>
    public enum PregameMutatedSetting : short
    {
        OperationCode = 0,
        PlayerId = 4,
        HelicoptersList = 5,
        WholeSettings = 6
    }
}
