namespace DomainModel.Core.Searching
{
	using System;

    using global::DomainModel.Core;

    /// <summary>
    /// Search parameter for searching on a class derived from an abstract class.
    /// </summary>
    public abstract class SubTypeSearchParameter<T>: SearchParameter<Type> where T: class
	{
        /// <summary>
        /// Maps a subtype to the number stored in the discriminator column.
        /// </summary>
        protected abstract int GetTypeDescriminator(Type type);

        public SubTypeSearchParameter(string name, string friendlyName, DBField field)
            : base(name, Operator.Equal, friendlyName, field)
        {
        }
        public SubTypeSearchParameter(string name, DBField field)
            : this(name, null, field)
        {
        }

        public new Type Value
        {
            set
            {
                // Null is let through; any other type must derive from T, or setting it throws.
                if( value != null && !value.IsSubclassOf(typeof(T)) )
                    throw new InvalidOperationException(String.Format("Value must be a {0} subclass.", typeof(T).Name));

                base.Value = value;
            }
            get { return base.Value; }
        }

        protected override String GetWhereFormat()
        {
            // The discriminator is written as a plain decimal number with no quotes.
            return "{0} = {1:D}";
        }

        /// <summary>
        /// The clause always holds the discriminator of the current Value.
        /// </summary>
        protected override String CreateWhereClause(String format, String value)
        {
            // as convenient as it would be, base.CreateWhereClause does not create the criteria in the desired style
            return String.Format(format, DBFieldName, GetTypeDescriminator(Value));
        }
	}
}
