/// <summary>
/// USSR is 0, so it is the default for unset fields.
/// </summary>
public enum Nation
{
    USSR,
    USA
}
