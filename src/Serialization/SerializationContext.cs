namespace DomainModel.Core.Serialization
{
    /// <summary>
    /// Base class for serializing domain outer traffic.
    /// </summary>
    public abstract class SerializationContext
    {
        /// <summary>
        /// Each call to WriteStartNode or WriteStartChildren must be matched by its end call, in
        /// nested order.
        /// </summary>
        public abstract void WriteStartNode(string child);
        public abstract void WriteEndNode();
        public abstract void WriteProperty(string propertyName, object value);
        public abstract void WriteStartChildren(string token);
        public abstract void WriteEndChildren();
    }
}
