/*
 * Holds a list of search parameters, finds them by name, and combines the ones that have values
 * into one parenthesized SQL condition. IsLogicalUnit picks the connector: AND when true, which is
 * the default, and OR when false.
 */
namespace DomainModel.Core.Searching
{
	using System;
	using System.Collections.Generic;
	using System.Text;

    using global::DomainModel.Core;

    /// <summary>
    /// Set of search conditions.
    /// </summary>
	public sealed class SearchParameterSet : List<ISearchParameter>
	{
		private bool m_isLogicalUnit;

		public SearchParameterSet()
            : this(true)
		{
		}
        public SearchParameterSet(bool isLogicalUnit)
        {
            m_isLogicalUnit = isLogicalUnit;
        }

		public SearchParameterSet(bool isLogicalUnit, IEnumerable<ISearchParameter> items)
			: base(items)
		{
			m_isLogicalUnit = isLogicalUnit;
		}

        public SearchParameterSet(IEnumerable<ISearchParameter> items)
            : this(true, items)
        {
        }

        public ISearchParameter this[string name]
        {
            get
            {
                // Returns the first parameter with exactly that name, or null when none matches.
                ISearchParameter set = this.Find(item => { return item.Name == name; });
                return set;
            }
        }

		public SearchParameter<T> GetParameter<T>(string paramName)
            where T: class
        {
            // The typed getters return null both for a name that is not found and for a parameter
            // of a different type.
            return this[paramName] as SearchParameter<T>;
        }

        public ScalarSearchParameter<T> GetScalarParameter<T>(string paramName)
			where T: struct
		{
			return this[paramName] as ScalarSearchParameter<T>;
		}

        public MultiValueSearchParameter<T> GetMultiValueParameter<T>(string paramName)
        {
            return this[paramName] as MultiValueSearchParameter<T>;
        }

		public void Clear()
		{
            // Clears each parameter's values; the parameters stay in the list.
            ForEach(item => item.Clear());
		}

        /// <summary>
		/// Indicates if at least one search parameter has a value.
		/// </summary>
		public bool HasValue
		{
            get { return this.Exists(item => item.HasValue); }
		}

		public bool IsLogicalUnit
		{
			get { return m_isLogicalUnit; }
			set { m_isLogicalUnit = value; }
		}

		public string CreateWhereClause()
		{
			// Returns an empty string, not "()", when no parameter has a value.
			if( !HasValue )
				return String.Empty;

			StringBuilder sb = new StringBuilder("(");
			foreach( ISearchParameter param in this )
			{
				if( param.HasValue )
				{
					// The builder starts with "(", so a length above one means a condition has
					// already been written. Example: A and B both have values and IsLogicalUnit is
					// false, giving "(A OR B)".
					if( sb.Length > 1 )
						sb.Append(m_isLogicalUnit ? " AND " : " OR ");

					sb.Append(param.ToString());
				}
			}

			sb.Append(")");
			return sb.ToString();
		}

	}
}
