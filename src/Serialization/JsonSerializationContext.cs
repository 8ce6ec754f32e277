/*
 * Turns the serialization calls into JSON through the supplied JsonWriter. Nodes become objects,
 * properties become name/value pairs, and child lists become named arrays, so callers must pair
 * each start call with its end call.
 */
using Newtonsoft.Json;

namespace DomainModel.Core.Serialization
{
    public sealed class JsonSerializationContext : SerializationContext
    {
        private JsonWriter m_jsonWriter;

        public JsonSerializationContext(JsonWriter writer)
        {
            m_jsonWriter = writer;
        }

        public JsonWriter Writer
        {
            get { return m_jsonWriter; }
        }

        /// <summary>
        /// Writes the start of a node.
        /// </summary>
        /// <param name="child">Json</param>
        public override void WriteStartNode(string child)
        {
            // The node name is not written, since JSON objects are unnamed; inside a children
            // array each item becomes an element.
            Writer.WriteStartObject();
        }

        public override void WriteEndNode()
        {
            Writer.WriteEndObject();
        }

        public override void WriteProperty(string propertyName, object value)
        {
            Writer.WritePropertyName(propertyName);
            Writer.WriteValue(value);
        }

        public override void WriteStartChildren(string token)
        {
            // The token becomes the property name that holds the array.
            Writer.WritePropertyName(token);
            Writer.WriteStartArray();
        }

        public override void WriteEndChildren()
        {
            Writer.WriteEndArray();
        }
    }
}
