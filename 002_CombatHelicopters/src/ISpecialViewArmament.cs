/// <summary>
/// Settings a special-view armament reports: its rotate sector and its HUD and visual toggles.
/// </summary>
public interface ISpecialViewArmament
{
    float MaxRotateSector { get; }
    bool TurnFiltersIfNeeded { get; }
    bool ShowNoirShadows { get; }
    bool HideMetersHUDExceptCompass { get; }
    bool HideCompass { get; }
}
