// Stand-in of the Unity engine (UnityEngine): JsonUtility through Newtonsoft.Json, with the fields
// Unity's serializer takes (public and [SerializeField] fields of serializable types, no properties).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                // Fields whose type is a UnityEngine.Object are left out of the JSON in this stub,
                // whereas Unity's JsonUtility writes such a reference as an instance ID.
                return Serializer.SerializedFields(type)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType))
                    .Select(f =>
                    {
                        var p = CreateProperty(f, memberSerialization);
                        p.PropertyName = f.Name;
                        p.Readable = p.Writable = true;
                        p.Ignored = false;
                        p.Converter = null;
                        // Unity writes a null array or list as an empty one.
                        if (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                            p.ValueProvider = new EmptyWhenNull(p.ValueProvider, f.FieldType);
                        return p;
                    }).ToList();
            }
        }

        sealed class EmptyWhenNull : IValueProvider
        {
            readonly IValueProvider field;
            readonly Type type;
            public EmptyWhenNull(IValueProvider field, Type type) { this.field = field; this.type = type; }
            public object GetValue(object target) => field.GetValue(target) ?? (type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : Activator.CreateInstance(type));
            public void SetValue(object target, object value) => field.SetValue(target, value);
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            try { return JsonConvert.DeserializeObject(json, type, settings); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var serializer = JsonSerializer.Create(settings);
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                serializer.Serialize(writer, obj);
            return text.ToString();
        }
    }
}
