using System;
using DomainModel.Core.Common;

namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Base class for Sort Field.
	/// </summary>
	public abstract class SortField : DBField
	{
		/// <summary>
		/// Indicates if this sort should be ascending or not.
		/// </summary>
		public readonly bool IsAscending;
		public readonly bool IncludeTableName;
        
        /// <summary>
		/// Returns true if this column is calculated (derived) and does not correspond
		/// to any DB column.
		/// </summary>
		public readonly bool IsCalculated;

		/// <summary>
		/// IsCalculated stays false unless the six-argument constructor is used.
		/// </summary>
		protected SortField(string tableName, string fieldName, string alias, bool isAsc, bool includeTableName)
			: base(tableName, fieldName, alias)
		{
			IsAscending = isAsc;
			IncludeTableName = includeTableName;
		}

		protected SortField(string tableName, string fieldName, bool isAsc, bool includeTableName)
			: this(tableName, fieldName, String.Empty, isAsc, includeTableName)
		{
			// no additional code required
		}


		protected SortField(string tableName, string fieldName)
			: this(tableName, fieldName, string.Empty, true, false)
		{
			// no additional code required
		}

		protected SortField(string tableName, string fieldName, string alias)
			: this(tableName, fieldName, alias, true, false)
		{
			// no additional code required
		}

		/// <summary>
		/// This overload derives the table from the field name, since it passes no table name.
		/// </summary>
		protected SortField(string fieldName, bool isAsc)
			: base(fieldName)
		{
			IsAscending = isAsc;
			IncludeTableName = false;
		}

		protected SortField(string tableName, string fieldName, string alias, bool isCalculated, bool isAsc, bool includeTableName)
			: this(tableName, fieldName, alias, isAsc, includeTableName)
		{
			IsCalculated = isCalculated;
		}

		/// <summary>
		/// Sort text to use based on this instance's ascending value.
		/// </summary>
		public string Sort
		{
			get { return CreateSort(IsAscending); }
		}

		/// <summary>
		/// Opposite sort order of what the Sort property would provide.
		/// </summary>
		public string ReverseSort
		{
			get { return CreateSort(!IsAscending); }
		}

        /// <summary>
        /// Specifies the name of the table that should be used to sort
        /// this tablename with. This is useful if SortField uses joins to limit
        /// the data returned. Typically SortTableName is the same as the TableName.
        /// </summary>
        public virtual string SortTableName
        {
            get { return TableName; }
        }

        public virtual bool MustIncludeInSelectList
        {
            get { return false; }
        }

		/// <summary>
		/// The alias takes precedence over the field name, so aliased fields sort by the alias from
		/// the select list. The table prefix is used only when IncludeTableName is set, and then
		/// TableName is used, not SortTableName.
		/// </summary>
		private string CreateSort(bool isAsc)
		{
			if (!String.IsNullOrEmpty(Alias))
			{
				return String.Format("{0} {1}", Alias, isAsc ? "ASC" : "DESC");
			}

			if (IncludeTableName)
			{
				return String.Format("{0}.{1} {2}", TableName, FieldName, isAsc ? "ASC" : "DESC");
			}

			return String.Format("{0} {1}", FieldName, isAsc ? "ASC" : "DESC");
		}
	}
}
