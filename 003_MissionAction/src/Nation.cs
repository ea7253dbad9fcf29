/// <summary>
/// USSR is 0, so it is the default for unset fields.
/// </summary>
public enum Nation
{
    USSR,
    USA,
    RU = USSR,
    /// <summary>
    /// No nation chosen; -1 is what SquadConstructor.SetInitialNation takes for that.
    /// </summary>
    Undefined = -1
}
