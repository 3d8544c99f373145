// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON of the serialized fields (public, or [SerializeField],
// of serializable types), no properties, object references as instance ids; hands on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// FromJsonOverwrite is not provided in this stub, unlike Unity, where it fills an existing
    /// object, including a MonoBehaviour or ScriptableObject.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }

        private sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var stops = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };
                var chain = new List<Type>();
                for (var t = objectType; t != null && !stops.Contains(t); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (var t in chain)
                {
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(SerializationRules.IsSerialized));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                var type = ((FieldInfo)member).FieldType;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    property.Converter = ObjectReferenceConverter.Instance;
                }
                else if (SerializationRules.ElementType(type) is Type element && typeof(Object).IsAssignableFrom(element))
                {
                    property.ItemConverter = ObjectReferenceConverter.Instance;
                }
                return property;
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var token = Newtonsoft.Json.Linq.JToken.Load(reader);
                int id = token["instanceID"]?.ToObject<int>() ?? 0;
                return id == 0 ? null : Engine.AllObjects(objectType).FirstOrDefault(o => o.GetInstanceID() == id);
            }
        }
    }

    internal static class SerializationRules
    {
        /// <summary>Whether Unity's serializer would write this field: public or [SerializeField], not static,
        /// const, readonly or [NonSerialized], of a type it can serialize.</summary>
        public static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsInitOnly || field.IsNotSerialized)
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true) && !field.IsDefined(typeof(SerializeReference), true))
            {
                return false;
            }
            return IsSerializableType(field.FieldType, true);
        }

        public static Type ElementType(Type type)
        {
            // A multidimensional array also passes this check and so counts as serializable here,
            // while Unity's serializer skips such fields.
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        private static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            var element = ElementType(type);
            if (element != null)
            {
                return allowCollection && IsSerializableType(element, false);
            }
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsPointer)
            {
                return false;
            }
            if (type.Assembly == typeof(SerializationRules).Assembly && (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false)))
            {
                return true;
            }
            if (type.IsGenericType && type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal))
            {
                return false;
            }
            return type.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
