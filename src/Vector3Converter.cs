/*
 * Converts Unity Vector3 values to and from JSON objects that have "x", "y" and "z" number
 * properties. CanConvert limits it to Vector3. ReadJson needs all three properties, and WriteJson
 * writes exactly those three.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Vector3Converter : JsonConverter
{
    public override bool CanConvert(System.Type objectType)
    {
        return (objectType == typeof(Vector3));
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;

        JObject jsonObject = JObject.Load(reader);
        // For example, {"x":1,"y":2.5,"z":0} becomes (1, 2.5, 0). Other properties are ignored,
        // and a missing one makes its float cast throw.
        float x = (float)jsonObject["x"];
        float y = (float)jsonObject["y"];
        float z = (float)jsonObject["z"];

        return new Vector3(x, y, z);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        Vector3 vector3 = (Vector3)value;
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(vector3.x);
        writer.WritePropertyName("y");
        writer.WriteValue(vector3.y);
        writer.WritePropertyName("z");
        writer.WriteValue(vector3.z);
        writer.WriteEndObject();
    }
}
