/*
 * Defines a sort field that adds no members or overrides of its own; each constructor only
 * forwards arguments to SortField. Shorter overloads fill gaps with fixed defaults: string.Empty
 * for alias, false for includeTableName, and true for isAsc when only a field name is given.
 */
namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Summary description for DBSortField.
	/// </summary>
	public sealed class DBSortField : SortField
	{
		public DBSortField(string tableName, string fieldName, string alias, bool isAsc, bool includeTableName)
			: base(tableName, fieldName, alias, isAsc, includeTableName) {}

		public DBSortField(string tableName, string fieldName, bool isAsc, bool includeTableName)
			: base(tableName, fieldName, string.Empty, isAsc, includeTableName) {}

		/// <summary>
		/// Goes through the five-argument overload, so includeTableName is false.
		/// </summary>
		public DBSortField(string tableName, string fieldName, bool isAsc)
			: this(tableName, fieldName, string.Empty, isAsc, false) {}

		public DBSortField(string tableName, string fieldName)
			:base(tableName, fieldName) {}

		public DBSortField(string tableName, string fieldName, string alias)
			:base(tableName, fieldName, alias) {}

		public DBSortField(string fieldName)
			: this(fieldName, true) {}

		public DBSortField(string fieldName, bool isAsc)
			: base(fieldName, isAsc) {}

		/// <summary>
		/// The only overload taking isCalculated; it comes before isAsc, so two adjacent booleans
		/// must not be swapped.
		/// </summary>
		public DBSortField(string tableName, string fieldName, string alias, bool isCalculated, bool isAsc, bool includeTableName)
			: base(tableName, fieldName, alias, isCalculated, isAsc, includeTableName) { }
	}
}
