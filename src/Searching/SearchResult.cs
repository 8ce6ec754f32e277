namespace DomainModel.Core.Searching
{
    using System.Collections;
    using System.Collections.Generic;

    using global::DomainModel.Core;
    using global::DomainModel.Core.DTOs;

    using BLToolkit.EditableObjects;
	
    /// <summary>
    /// Wraps a query resultset, and optionally, additional information about the resules.
    /// </summary>
    public abstract class SearchResult
    {
        private SearchSpecification m_search;

        /// <summary>
        /// Holds the search that produced these results.
        /// </summary>
        protected SearchResult(SearchSpecification search)
        {
            m_search = search;
        }

        public virtual SearchSpecification Search
        {
            get { return m_search; }
        }

        public abstract IList Items { get; }

        /// <summary>
        /// Indicates if more results exist than were returned in the search resultset.
        /// For searches that are not paged, this will always be false.
        /// </summary>
        public virtual bool MoreResultsExist
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the total rows matching the search criteria in the query.
        /// For searches that are not paged, this value will be null.
        /// </summary>
        public virtual long? TotalRows
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the total pages matching the search criteria in the query.
        /// For searches that are not paged, this value will be null.
        /// </summary>
        public virtual int? TotalPages
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Supports additional information about query resultsets.
    /// </summary>
    public abstract class PagedSearchResult : SearchResult
    {
        /// <summary>
        /// Paged results keep the totals given at construction; they are not worked out from the
        /// items.
        /// </summary>
        private bool m_moreResultsExist;
        private long? m_totalRows;
        private int? m_totalPages;

        protected PagedSearchResult(SearchSpecification search, bool moreResultsExist, long? totalRows, int? totalPages)
            : base(search)
        {
            m_moreResultsExist = moreResultsExist;
            m_totalRows = totalRows;
            m_totalPages = totalPages;
        }

        public override bool MoreResultsExist
        {
            get { return m_moreResultsExist; }
        }

        public override long? TotalRows
        {
            get { return m_totalRows; }
        }

        public override int? TotalPages
        {
            get { return m_totalPages; }
        }
    }

    /// <summary>
    /// Same functionality as PagedSearchResult&lt;T&gt;, except that this version allows us to tag a custom paging implementation that will work with DTOs
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DTOPagedSearchResult<T> : PagedSearchResult, IPagedSearchResult
        where T : DTOBase
    {
        private IList<T> m_results;

        public DTOPagedSearchResult(IList<T> results, SearchSpecification search, bool moreResultsExist, long? totalRows, int? totalPages)
            : base(search, moreResultsExist, totalRows, totalPages)
        {
            m_results = results;
        }

        public new IList<T> Resultset { get { return m_results; } }

        /// <summary>
        /// Each call returns a new copy of the list, so changes to it do not reach the stored
        /// results.
        /// </summary>
        public override IList Items
        {
            // With a null results list this throws.
            get { return new List<T>(m_results); }
        }

        public new int Count
        {
            // The count is of the rows on this page, not TotalRows.
            get { return this.Resultset.Count; }
        }

        IList IPagedSearchResult.Items
        {
            get { return this.Items; }
        }

        int IPagedSearchResult.Count
        {
            get { return this.Count; }
        }
    }

    /// <summary>
    /// Same functionality as SearchResult&lt;T&gt;, except that this version allows us to
    /// return additional information about result sets for paged searches.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PagedSearchResult<T> : PagedSearchResult, IPagedSearchResult
        where T : EditableObject
    {
        private IList<T> m_results;

        public PagedSearchResult(IList<T> results, SearchSpecification search, bool moreResultsExist, long? totalRows, int? totalPages)
            : base(search, moreResultsExist, totalRows, totalPages)
        {
            m_results = results;
        }

        public new IList<T> Resultset { get { return m_results; } }

        /// <summary>
        /// Each call returns a new copy of the list, so changes to it do not reach the stored
        /// results.
        /// </summary>
        public override IList Items
        {
            get { return new List<T>(m_results); }
        }

        public new int Count
        {
            // The count is of the rows on this page, not TotalRows.
            get { return this.Resultset.Count; }
        }

        IList IPagedSearchResult.Items
        {
            get { return this.Items; }
        }

        int IPagedSearchResult.Count
        {
            get { return this.Count; }
        }
    }

    /// <summary>
    /// Paged results of domain entities that can be enumerated directly.
    /// </summary>
    public class DomainEntityPagedSearchResult<T> : PagedSearchResult, IPagedSearchResult, IEnumerable<T>
        where T : DomainEntity
    {
        private List<T> m_results;

        public DomainEntityPagedSearchResult(IEnumerable<T> results, SearchSpecification search, bool moreResultsExist, long? totalRows, int? totalPages)
            : base(search, moreResultsExist, totalRows, totalPages)
        {
            // The results are copied when the object is built, so later changes to the source
            // sequence are not seen.
            m_results = new List<T>(results);
        }

        /// <summary>
        /// Callers get a read-only view and cannot add or remove results.
        /// </summary>
        public new IList<T> Resultset { get { return m_results.AsReadOnly(); } }

        public override IList Items
        {
            get { return m_results.AsReadOnly(); }
        }

        public new int Count
        {
            get { return this.Resultset.Count; }
        }

        IList IPagedSearchResult.Items
        {
            get { return this.Items; }
        }
        int IPagedSearchResult.Count
        {
            get { return this.Count; }
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.Resultset.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Resultset.GetEnumerator();
        }
    }

    /// <summary>
    /// Same functionality as PagedSearchResult&lt;T&gt;, except that this version allows us to
    /// return light weight domain entities.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LightWeightPagedSearchResult<T> : PagedSearchResult, IPagedSearchResult, IEnumerable<T>
        where T : LightWeightSearchEntity
    {
        private List<T> m_results;

        public LightWeightPagedSearchResult(IList<T> results, SearchSpecification search, bool moreResultsExist, long? totalRows, int? totalPages)
            : base(search, moreResultsExist, totalRows, totalPages)
        {
            // The results are copied when the object is built, and every view given out is
            // read-only.
            m_results = new List<T>(results);
        }

        public new IList<T> Resultset { get { return m_results.AsReadOnly(); } }

        public override IList Items
        {
            get { return m_results.AsReadOnly(); }
        }

        public new int Count
        {
            // The count is of the rows on this page, not TotalRows.
            get { return this.Resultset.Count; }
        }

        IList IPagedSearchResult.Items
        {
            get { return this.Items; }
        }

        int IPagedSearchResult.Count
        {
            get { return this.Count; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.Resultset.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Resultset.GetEnumerator();
        }
    }
}
