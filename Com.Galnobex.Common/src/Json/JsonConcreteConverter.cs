using System.Text.Json;
using System.Text.Json.Serialization;

namespace Com.Galnobex.Common.Json;

/// <summary>
/// Reads and writes JSON for an interface type through its concrete class, so interface-typed
/// members and results can be deserialized.
/// </summary>
/// <typeparam name="TInterface">The type the caller asks for.</typeparam>
/// <typeparam name="TConcrete">The class that is actually created.</typeparam>
public class JsonConcreteConverter<TInterface, TConcrete> : JsonConverter<TInterface>
    where TConcrete : class, TInterface
{
    /// <inheritdoc />
    public override TInterface? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => JsonSerializer.Deserialize<TConcrete>(ref reader, options);

    /// <inheritdoc />
    public override void Write(Utf8JsonWriter writer, TInterface value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, (TConcrete)value!, options);
}
