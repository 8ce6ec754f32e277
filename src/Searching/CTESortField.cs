/*
 * Defines a sort field whose constructors all forward their arguments to SortField, and which
 * reports MustIncludeInSelectList as true no matter how it was built.
 */
namespace DomainModel.Core.Searching
{
	public sealed class CTESortField : SortField
	{
		public CTESortField(string tableName, string fieldName) :
			base(tableName, fieldName) { }

		public CTESortField(string tableName, string fieldName, string alias) :
			base(tableName, fieldName, alias) { }

		/// <summary>
		/// Chains with a null alias, where DBSortField fills the same slot with string.Empty.
		/// </summary>
		public CTESortField(string tableName, string fieldName, bool isAsc)
			:this(tableName, fieldName, null, isAsc)
		{ }

		public CTESortField(string tableName, string fieldName, string alias, bool isAsc)
			: base(tableName, fieldName, alias, isAsc, false)
		{ }

		public override bool MustIncludeInSelectList
		{
			get { return true; }
		}
	}
}
