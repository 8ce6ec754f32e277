using System;

namespace DomainModel.Core.Searching
{
	/// <summary>
	/// A database field, optionally qualified by a table name and an alias.
	/// </summary>
	public class DBField
	{
		private string m_fieldName;
		private string m_tableName;
		private string m_alias;

		public DBField(string fieldName)
			: this(null, fieldName)
		{
			// no additional code required
		}

		public DBField(string tableName, string fieldName)
		{
			m_fieldName = fieldName;
			m_tableName = tableName;
		}

		public DBField(string tableName, string fieldName, string alias)
			: this(tableName, fieldName)
		{
			m_alias = alias;
		}

		/// <summary>
		/// Name of the field.
		/// </summary>
		public virtual string FieldName
		{
			get { return m_fieldName; }
		}

		/// <summary>
		/// Alias of the field.
		/// </summary>
		public string Alias
		{
			get { return m_alias; }
		}

		/// <summary>
		/// Name of the table. If none was given, it is taken from the part
		/// of the field name before the first underscore.
		/// </summary>
		public virtual string TableName
		{
			get
			{
				// An explicit table name, even an empty one, takes precedence over the one derived
				// from the field name.
				if (m_tableName != null)
				{
					return m_tableName;
				}

				// For "Order_Date" this gives "Order". With no underscore, or with one at index 0,
				// the whole field name is returned, and a null field name throws.
				int index = m_fieldName.IndexOf("_");
				if (index > 0)
				{
					return m_fieldName.Substring(0, index);
				}

				return m_fieldName;
			}
		}

		/// <summary>
		/// Indicates if the field can be qualified by a table name.
		/// </summary>
		public bool HasTableName
		{
			get
			{
				// This is false only when no table was given and the name has no usable underscore
				// prefix, so "Order_Date" still counts as qualified.
				if (FieldName == TableName && m_tableName == null)
				{
					return false;
				}

				return true;
			}
		}

		public override string ToString()
		{
			if (!String.IsNullOrEmpty(Alias))
			{
				// When an alias is present, the output is always table-qualified, even where
				// HasTableName is false.
				return String.Format("{0}.{1} AS {2}", TableName, FieldName, Alias);
			}

			if (HasTableName)
			{
				return String.Format("{0}.{1}", TableName, FieldName);
			}

			return FieldName;
		}

		public static readonly DBField NoField = new DBField(String.Empty);
	}
}
