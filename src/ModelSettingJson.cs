/*
 * Answers lookups into a parsed model settings object: the model, textures, pose, motion groups
 * and their entries, initial parameters, initial part visibility and layout. Every getter goes
 * through four private helpers: Item bounds-checks an array index, Field reads a key from an
 * object, Text turns a scalar into a string, and Number accepts a JSON number or invariant-culture
 * text. A missing key, a value of the wrong shape or an index out of range gives null, 0, -1 or
 * false instead of an exception.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>A Live2D Cubism 2 model settings file (".model.json"); paths come back as written.</summary>
public class ModelSettingJson
{
    /// <summary>
    /// The parsed root; JObject.Load fails unless the text's first token is an object, so after
    /// construction this is a JObject.
    /// </summary>
    private JObject json;

    /// <summary>Throws when the text is not a JSON object.</summary>
    public ModelSettingJson(string json)
    {
        // Dates stay text, so captions come back as written.
        using (JsonTextReader reader = new JsonTextReader(new StringReader(json.TrimStart('\uFEFF'))) { DateParseHandling = DateParseHandling.None })
        {
            // JObject.Load throws when the text does not start with an object, which is the
            // exception the constructor's summary refers to.
            this.json = JObject.Load(reader);
        }
    }

    public string GetModelFile()
    {
        return Text(json["model"]);
    }

    public int GetTextureNum()
    {
        // A missing "textures" key, or one that is not an array, counts as zero textures.
        return (json["textures"] as JArray)?.Count ?? 0;
    }

    public string GetTextureFile(int n)
    {
        // An index outside the array, or a missing array, gives null through Item rather than
        // throwing.
        return Text(Item(json["textures"] as JArray, n));
    }

    public string GetPoseFile()
    {
        return Text(json["pose"]);
    }

    /// <summary>The motion group names, or null when the file has none.</summary>
    public string[] GetMotionGroupNames()
    {
        // Returns null both when "motions" is missing or not an object and when it is an empty
        // object, so callers test for null, not for length 0.
        if (!(json["motions"] is JObject motions) || motions.Count == 0)
        {
            return null;
        }
        List<string> names = new List<string>();
        foreach (JProperty group in motions.Properties())
        {
            names.Add(group.Name);
        }
        return names.ToArray();
    }

    public int GetMotionNum_InGroupX(string group)
    {
        // An unknown group name, or a group that is not an array, gives 0.
        return ((json["motions"] as JObject)?[group] as JArray)?.Count ?? 0;
    }

    public string GetMotionFile(string group, int n)
    {
        return Text(Field(Motion(group, n), "file"));
    }

    public string GetMotionSound(string group, int n)
    {
        return Text(Field(Motion(group, n), "sound"));
    }

    public string GetMotionText(string group, int n)
    {
        return Text(Field(Motion(group, n), "text"));
    }

    /// <summary>Fade-in time in milliseconds, or -1 when the entry does not set it.</summary>
    public int GetMotionFadeIn(string group, int n)
    {
        // Number gives null for a missing or unparseable value, and -1f is cast to -1; "fade_in":
        // "500" gives 500, and 1.9 is truncated to 1.
        return (int)(Number(Field(Motion(group, n), "fade_in")) ?? -1f);
    }

    /// <summary>Fade-out time in milliseconds, or -1 when the entry does not set it.</summary>
    public int GetMotionFadeOut(string group, int n)
    {
        return (int)(Number(Field(Motion(group, n), "fade_out")) ?? -1f);
    }

    public int GetInitParamNum()
    {
        return (json["init_param"] as JArray)?.Count ?? 0;
    }

    public string GetInitParamID(int n)
    {
        return Text(Field(Item(json["init_param"] as JArray, n), "id"));
    }

    public float GetInitParamValue(int n)
    {
        // A missing or non-numeric value gives 0, the same as an explicit 0.
        return Number(Field(Item(json["init_param"] as JArray, n), "value")) ?? 0f;
    }

    public int GetInitPartsVisibleNum()
    {
        return (json["init_parts_visible"] as JArray)?.Count ?? 0;
    }

    public string GetInitPartsVisibleID(int n)
    {
        return Text(Field(Item(json["init_parts_visible"] as JArray, n), "id"));
    }

    public float GetInitPartsVisibleValue(int n)
    {
        return Number(Field(Item(json["init_parts_visible"] as JArray, n), "value")) ?? 0f;
    }

    /// <summary>Fills layout with the "layout" numbers; false when there is none.</summary>
    public bool GetLayout(Dictionary<string, float> layout)
    {
        if (!(json["layout"] is JObject obj))
        {
            return false;
        }
        foreach (JProperty item in obj.Properties())
        {
            float? value = Number(item.Value);
            if (value != null)
            {
                // Entries that are not numbers are skipped; keys already in layout are
                // overwritten, and other keys are left as they are.
                layout[item.Name] = value.Value;
            }
        }
        return true;
    }

    private JToken Motion(string group, int n)
    {
        return Item((json["motions"] as JObject)?[group] as JArray, n);
    }

    private static JToken Item(JArray list, int n)
    {
        // A negative n or an n at or past Count gives null.
        if (list == null || n < 0 || n >= list.Count)
        {
            return null;
        }
        return list[n];
    }

    private static JToken Field(JToken item, string key)
    {
        // An item that is not an object, such as a bare string, gives null for any key.
        return (item as JObject)?[key];
    }

    private static string Text(JToken token)
    {
        // JSON null, objects and arrays give null, so a nested value is never turned into text.
        if (token == null || token.Type == JTokenType.Null || token is JContainer)
        {
            return null;
        }
        return (string)token;
    }

    // Numbers may be written as JSON numbers or as text.
    private static float? Number(JToken token)
    {
        if (token == null)
        {
            return null;
        }
        if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
        {
            return (float)token;
        }
        // The invariant culture makes "0.5" parse the same under any system locale, and
        // NumberStyles.Float also accepts exponents such as "1e3".
        if (token.Type == JTokenType.String && float.TryParse((string)token, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out float f))
        {
            return f;
        }
        return null;
    }
}
