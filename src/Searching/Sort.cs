using System;
using System.Collections.Generic;
using System.Text;

namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Summary description for Sort.
	/// </summary>
	public class Sort
	{
		private string m_name;
		private List<SortField> m_fields;
		private bool m_reverseFirstOnly;

		public Sort(string name, params SortField[] fields)
			: this(name, false, fields)
		{
			// no additional code required
		}

		public Sort(string name, bool reverseFirstOnly, params SortField[] fields)
			: this(name, reverseFirstOnly, (IEnumerable<SortField>)fields)
		{
			// no additional code required
		}

		public Sort(string name, IEnumerable<SortField> fields)
			: this(name, false, fields)
		{
			// no additional code required
		}

		/// <summary>
		/// The fields are copied, so later changes to the caller's collection do not affect this
		/// sort.
		/// </summary>
		public Sort(string name, bool reverseFirstOnly, IEnumerable<SortField> fields)
		{
			m_name = name;
			m_fields = new List<SortField>(fields);
			m_reverseFirstOnly = reverseFirstOnly;
		}


		/// <summary>
		/// SQL portion of the sort string that can be appended to an ORDER BY clause.
		/// </summary>
		public string SortClause
		{
			get { return CreateSortClause(false); }
		}

		public string ReverseSortClause
		{
			get { return CreateSortClause(true); }
		}

		public IList<SortField> Fields
		{
			get { return m_fields.AsReadOnly(); }
		}

		/// <summary>
		/// With reverse and reverseFirstOnly, only the first field flips. For fields A ASC and B
		/// ASC this gives "A DESC,B ASC", and without reverseFirstOnly it gives "A DESC,B DESC". An
		/// empty field list gives an empty string.
		/// </summary>
		public string CreateSortClause(bool reverse)
		{
			StringBuilder sb = new StringBuilder(m_fields.Count * 20);

			int i = 0;
			m_fields.ForEach(delegate(SortField field)
			{
				if (reverse)
				{
					if (i == 0 || !m_reverseFirstOnly)
					{
						sb.Append(field.ReverseSort);
					}
					else
					{
                        sb.Append(field.Sort);
					}

				}
				else
				{
					sb.Append(field.Sort);
				}

				// The post-increment compares the index before the increment, so the comma goes
				// after every field but the last.
				if (i++ < m_fields.Count - 1)
				{
					sb.Append(",");
				}
			});

			return sb.ToString();
		}

		/// <summary>
		/// Identifier of this sort definition.
		/// </summary>
		public string Name
		{
			get { return m_name; }
		}
	}
}
