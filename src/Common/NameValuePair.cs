namespace DomainModel.Core.Common
{
    /// <summary>
    /// A simple collection of name/value pairs to represent a lookup list.
    /// </summary>
    public class NameValuePair
    {
        /// <summary>
        /// Both fields are set only in the constructor and have no setters, so a pair cannot be
        /// changed after it is built.
        /// </summary>
        private string m_name;
        private string m_value;

        /// <summary>
        /// Initializes a new instance of the <see cref="NameValuePair"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public NameValuePair(string name, string value)
        {
            // Null is accepted for either argument and passed through unchanged to Name and Value.
            m_name = name;
            m_value = value;
        }
        
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value
        {
            get { return m_value; }
        }

    }
}
