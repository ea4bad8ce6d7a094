// Stand-in for JsonFx's JsonWriter (the copy in Pathfinding.Serialization.JsonFx): serialises objects to JSON with Newtonsoft.Json.
using System;
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public static class JsonWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            Converters = { new JSONNodeConverter() },
        };

        /// <summary>Public fields and properties, dictionaries, lists; JSONNode values as their JSON.</summary>
        public static string Serialize(object data)
        {
            return JsonConvert.SerializeObject(data, Settings);
        }

        private class JSONNodeConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(JSONNode).IsAssignableFrom(objectType);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                JSONNode node = (JSONNode)value;
                if (node == null) writer.WriteNull();
                else writer.WriteRawValue(node.ToString());
            }

            public override bool CanRead { get { return false; } }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
