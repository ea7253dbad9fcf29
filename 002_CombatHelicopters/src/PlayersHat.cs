using Newtonsoft.Json;

/// <summary>
/// Player's helicopter ware selection.
/// </summary>
[JsonConverter(typeof(PlayersHatSerializer))]
[System.Serializable]
public class PlayersHat
{
    /// <summary>
    /// Side consumer.
    /// </summary>
    public string        SideID     = string.Empty;
    /// <summary>
    /// Helicopter model.
    /// </summary>
    public HatModelItem  Model      = null;
    /// <summary>
    /// Paint for the helicopter body.
    /// </summary>
    public HatPaintItem  Paint      = null;
    /// <summary>
    /// Sticker for the helicopter body.
    /// </summary>
    public HatStickerItem Sticker   = null;
    /// <summary>
    /// Custom flag for the helicopter body.
    /// </summary>
    public HatStickerItem Flag      = null;
}
