/// <summary>
/// Read-only settings a weapon view exposes: a maximum rotate sector and four boolean display
/// flags.
/// </summary>
public interface ISpecialViewArmament
{
    float MaxRotateSector { get; }

    bool TurnFiltersIfNeeded { get; }
    bool ShowNoirShadows { get; }
    bool HideMetersHUDExceptCompass { get; }
    bool HideCompass { get; }
}
