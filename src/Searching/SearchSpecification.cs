using System;
using System.Collections.Generic;
using BLToolkit.EditableObjects;
using DomainModel.Core.Common;
using DomainModel.Core.DataAccess;
using DomainModel.Core.Exceptions;

namespace DomainModel.Core.Searching
{
	/// <summary>
	/// Specifies a search criteria.
	/// </summary>
	public abstract class SearchSpecification : ISupportsKey
	{
		private Key m_id;
		private Sort m_sort;
		private bool m_reverseSort;
		private Dictionary<string, ISearchParameter> m_parameters;
		private Dictionary<string, IFrom> m_requiredJoins;


		public abstract IList<Sort> AvailableSorts { get; }
		protected abstract Sort DefaultSort { get; }

		/// <summary>
		/// The constructor calls the abstract and virtual members CreateSearchParameters,
		/// CreateRequiredJoins, DefaultSort and AvailableSorts before any derived constructor body
		/// has run, so overrides must not depend on fields that a derived constructor sets.
		/// </summary>
		protected SearchSpecification()
		{
			m_id = Guid.NewGuid();
			m_reverseSort = false;

			m_parameters = new Dictionary<string, ISearchParameter>();
			m_requiredJoins = new Dictionary<string, IFrom>();

			// initialize params
			foreach (ISearchParameter param in CreateSearchParameters())
			{
				// A duplicate parameter name throws ArgumentException from Dictionary.Add, so
				// names must be unique within one specification.
				m_parameters.Add(param.Name, param);
			}

			// build list of joins
			IEnumerable<IFrom> joins = CreateRequiredJoins();
			if (joins != null)
			{
				// Joins are keyed by FromName, and two joins with the same FromName throw here.
				foreach (IFrom from in joins) m_requiredJoins.Add(from.FromName, from);
			}

			// This goes through the setter, so DefaultSort must be one of AvailableSorts or
			// construction throws.
			Sort = DefaultSort;
		}

		/// <summary>
		/// Sort Field order to use with this specification.
		/// </summary>
		public Sort Sort
		{
			get { return m_sort; }
			set
			{
				// Contains uses Sort's reference equality because Sort does not override Equals,
				// so only an instance taken from AvailableSorts (for example through GetSort) is
				// accepted, not an equal copy.
				if (!AvailableSorts.Contains(value))
				{
					throw new InvalidOperationException("Unsupported Sort specified.");
				}

				m_sort = value;
			}
		}

		/// <summary>
		/// Indicates if the sort order should be reveresed or not.
		/// </summary>
		public bool ReverseSort
		{
			get { return m_reverseSort; }
			set { m_reverseSort = value; }
		}

		/// <summary>
		/// This returns the first sort whose Name matches, or null when none does.
		/// </summary>
		public virtual Sort GetSort(string sortName)
		{
			foreach (Sort sort in AvailableSorts)
			{
				if (sort.Name == sortName)
				{
					return sort;
				}
			}

			return null;
		}

		/// <summary>
		/// Specification parameters.
		/// </summary>
		public IList<ISearchParameter> Parameters
		{
			// Each call builds a new read-only snapshot, so the order follows the dictionary and
			// not any declared order.
			get { return new List<ISearchParameter>(m_parameters.Values).AsReadOnly(); }
		}

		/// <summary>
		/// Required joins
		/// </summary>
		public IList<IFrom> RequiredJoins
		{
			get { return new List<IFrom>(m_requiredJoins.Values).AsReadOnly(); }
		}

		/// <summary>
		/// Gets the specified parameter.
		/// </summary>
		/// <param name="paramName">Name of the parameter</param>
		public ISearchParameter GetParameter(string paramName)
		{
			if (!m_parameters.ContainsKey(paramName))
			{
				return null;
			}

			return m_parameters[paramName];
		}

		/// <summary>
		/// Gets the max number of fields used in this specification sorts.
		/// </summary>
		public int MaximumSortFieldCount
		{
			get
			{
				int maxCount = 0;

				foreach (Sort sort in AvailableSorts)
				{
					maxCount = Math.Max(maxCount, sort.Fields.Count);
				}

				return maxCount;
			}
		}

		/// <summary>
		/// Resets the specification.
		/// </summary>
		public void Reset()
		{
			// Reset clears every parameter and restores the default sort, but it leaves
			// ReverseSort unchanged.
			foreach (ISearchParameter param in Parameters)
			{
				param.Clear();
			}

			Sort = DefaultSort;
		}

		#region ISupportsKey Members

		/// <summary>
		/// ID of the Search Specification.
		/// </summary>
		public Key ID
		{
			get { return m_id; }
		}

		#endregion

		protected abstract IEnumerable<ISearchParameter> CreateSearchParameters();

		/// <summary>
		/// Performs internal validation so that only valid parameters are used in the search.
		/// </summary>
		public virtual void Validate()
		{
			// no validation required
		}

		/// <summary>
		/// Specifies what joins are required by this search.
		/// </summary>
		protected virtual IEnumerable<IFrom> CreateRequiredJoins()
		{
			return null;
		}

		/// <summary>
		/// Gets the specified parameter.
		/// </summary>
		protected SearchParameter<T> GetParameter<T>(string paramName)
			where T : class
		{
			if (!m_parameters.ContainsKey(paramName))
			{
				return null;
			}

			// This returns null both when the name is unknown and when the parameter is of another
			// type.
			return m_parameters[paramName] as SearchParameter<T>;
		}

		/// <summary>
		/// Returns a scalar value-type parameter.
		/// </summary>
		protected ScalarSearchParameter<T> GetScalarParameter<T>(string paramName)
			where T : struct
		{
			if (!m_parameters.ContainsKey(paramName))
			{
				return null;
			}

			return m_parameters[paramName] as ScalarSearchParameter<T>;
		}

		/// <summary>
		/// Gets a multi value search parameter.
		/// </summary>
		protected MultiValueSearchParameter<T> GetMultiValueParameter<T>(string paramName)
		{
			if (!m_parameters.ContainsKey(paramName))
			{
				return null;
			}

			return m_parameters[paramName] as MultiValueSearchParameter<T>;
		}
	}


	/// <summary>
	/// DesiredPage is 1-based. The default page size comes from a virtual property read in the
	/// constructor, so an override sees an object that is not fully constructed.
	/// </summary>
	public abstract class PagedSearchSpecification : SearchSpecification
	{
		private int m_desiredPage;
		private int m_pageSize;
		private bool m_accurateRowCountNeeded;


		protected PagedSearchSpecification()
		{
			m_desiredPage = 1;
			m_pageSize = DefaultPageSize;
			m_accurateRowCountNeeded = false;
		}


		public int DesiredPage
		{
			get { return m_desiredPage; }
			set
			{
				// Zero and negatives are rejected, while PageSize takes any value without a check.
				if (value < 1)
				{
					throw new ArgumentOutOfRangeException("value", value, "DesiredPage must be 1 or higher.");
				}

				m_desiredPage = value;
			}
		}

		public int PageSize
		{
			get { return m_pageSize; }
			set { m_pageSize = value; }
		}

		/// <summary>
		/// Specifies if this search needs an accurate row count or
		/// is okay with using a database estimation. This could yield slightly
		/// faster results.
		/// </summary>
		/// <remarks>
		/// Any query that performs bookmark lookups can have it's rowcount
		/// determined by index statistics.
		/// 
		/// Generally, the rowcount discrepancy can be around 15%. If accurate counting
		/// is not important, minor performance gains can be realized.
		/// </remarks>
		public bool IsAccurateRowCountRequired
		{
			get { return m_accurateRowCountNeeded; }
			set { m_accurateRowCountNeeded = value; }
		}

		protected virtual int DefaultPageSize
		{
			get { return 40; }
		}
	}

	public abstract class PagedSearchSpecification<T> : PagedSearchSpecification, ISpecification<T>
		where T : DomainEntity
	{
		#region ISpecification<T> Members

		/// <summary>
		/// Specification predicate to evaluate an object to see if the meets the
		/// specification.
		/// </summary>
		/// <param name="candidate"></param>
		public abstract bool IsSatisfiedBy(T candidate);

		#endregion
	}

	[Serializable]
	public sealed class InvalidSearchSpecificationException : BusinessLogicException
	{
		public InvalidSearchSpecificationException(string message)
			: base(message)
		{
		}
	}
}
