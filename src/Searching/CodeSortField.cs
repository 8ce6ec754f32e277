/*
 * Sorts on CodeEntry_Description in table "CodeEntry_" plus the given code type, while
 * SortTableName reports the bare code type kept in m_codeType.
 */
namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Summary description for CodeSortField.
	/// </summary>
	public sealed class CodeSortField : SortField
	{
		private string m_codeType;

		public CodeSortField(string codeType)
			: this(codeType, true) { }

		public CodeSortField(string codeType, bool isAsc)
			: base("CodeEntry_" + codeType, GetFieldName(), isAsc, false)
		{
			m_codeType = codeType;
		}

		public override string SortTableName
		{
			get { return m_codeType; }
		}

		private static string GetFieldName()
		{
			return "CodeEntry_Description";
		}
	}
}
