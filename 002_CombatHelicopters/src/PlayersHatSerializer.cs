/*
 * Writes a PlayersHat to JSON as a flat object holding its side ID and, for each item slot that is
 * set, that item's name instead of the item itself. Side is always written, while null slots are
 * left out altogether.
 */
using System;
using Newtonsoft.Json;

public class PlayersHatSerializer : JsonConverter
{
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
        // If value is not a PlayersHat, hat is null and reading SideID throws.
        PlayersHat hat = value as PlayersHat;

        writer.WriteStartObject();

        writer.WritePropertyName("Side");
        serializer.Serialize(writer, hat.SideID);

        // Each slot is checked separately, so a hat with only Model set writes just the Side and
        // Model properties.
        if (hat.Model  != null)
        {
            writer.WritePropertyName("Model");
            serializer.Serialize(writer, hat.Model.name);
        }
        if (hat.Paint  != null)
        {
            writer.WritePropertyName("Paint");
            serializer.Serialize(writer, hat.Paint.name);
        }
        if (hat.Sticker != null)
        {
            writer.WritePropertyName("Sticker");
            serializer.Serialize(writer, hat.Sticker.name);
        }
        if (hat.Flag != null)
        {
            writer.WritePropertyName("Flag");
            serializer.Serialize(writer, hat.Flag.name);
        }

        writer.WriteEndObject();
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		throw new NotImplementedException("Unnecessary because CanRead is false. The type will skip the converter.");
	}

	public override bool CanConvert(Type objectType)
	{
		return typeof(PlayersHat).IsAssignableFrom(objectType);
	}
}
