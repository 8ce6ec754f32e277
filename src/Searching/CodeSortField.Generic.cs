/*
 * Sort field that orders by the CodeEntry_Description column of the code table for T, where T's
 * lookup equivalent names that table. TableName is "CodeEntry_" plus that equivalent unless a
 * table name is passed, while SortTableName is always the bare equivalent.
 */
using DomainModel.Core.Common;

namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Summary description for CodeSortField.
	/// </summary>
	public sealed class CodeSortField<T> : SortField
		where T : struct
	{
		public CodeSortField()
			: this(true)
		{
			// no additional code required
		}
		
		public CodeSortField(bool isAsc)
			: base(GetTableName(), GetFieldName(), isAsc, false)
		{
			// no additional code required
		}

		/// <summary>
		/// The caller's table name replaces the CodeEntry_ prefixed one, but SortTableName still
		/// comes from T.
		/// </summary>
		public CodeSortField(string tableName, bool isAsc)
			: base(tableName, GetFieldName(), string.Empty, isAsc, false)
		{
			// no additional code required
		}

        public override string SortTableName
        {
            get { return LookupTableEquivalentAttribute.GetLookupEquivalent(typeof(T)); }
        }

        private static string GetFieldName()
        {
            return "CodeEntry_Description";
        }

		private static string GetTableName()
		{
			return "CodeEntry_" + LookupTableEquivalentAttribute.GetLookupEquivalent(typeof(T));
		}
	}
}
