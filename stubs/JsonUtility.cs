// Stand-in for the Unity engine (UnityEngine): not part of the project's own code.
// JSON with Unity's serializer rules, handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            Converters = { new ObjectReference() },
        };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);

        /// <summary>
        /// Serialized fields only, never properties; objects are made with their parameterless
        /// constructor where they have one, else without running a constructor.
        /// </summary>
        class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.CreatorParameters.Clear();
                contract.OverrideCreator = _ => Engine.New(objectType);
                return contract;
            }
        }

        /// <summary>
        /// An object reference is written as its instance id and read back as the live object.
        /// </summary>
        class ObjectReference : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                new JObject { ["instanceID"] = value is Object o && o ? o.GetInstanceID() : 0 }.WriteTo(writer);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null) return null;
                Object found = Object.FindById((int?)JObject.Load(reader)["instanceID"] ?? 0);
                return objectType.IsInstanceOfType(found) ? found : null;
            }
        }
    }
}
