/*
 * Paged customer search against five seeded customers. Service.Search filters by name substring
 * and active flag, pages the rows and can reverse the sort. A subclassed provider records the
 * FromWhereClause and Preamble parameters it sends. That shows custom joins, common table
 * expressions and where predicates reaching the SQL. Lightweight rows are mapped from search
 * results and load their full Customer through the manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using DomainModel.Core.DataAccess;
using DomainModel.Core.Searching;
using Example;
using Xunit;

namespace DomainModel.Core.Tests
{
    /// <summary>Paged search on sp_Customer_Search and lightweight search entities.</summary>
    public class PagedSearchTests : DatabaseTest
    {
        public PagedSearchTests()
        {
            // Three names contain "nn": Anna, Hannah and Joanna. Only Joanna is inactive.
            Sql("INSERT INTO Customer (Name, IsActive) VALUES ('Anna', 1), ('Hannah', 1), ('Bob', 1), ('Joanna', 0), ('Nan', 1)");
        }

        [Fact]
        public void SearchReturnsThePageOfRowsMatchingTheFilter()
        {
            // The filter matches 3 rows. With 2 rows per page, page 2 holds only the third match,
            // Joanna, and there are 2 pages in total.
            var spec = new CustomerSearch { PageSize = 2, DesiredPage = 2 };
            spec.Name.Value = "nn";

            DomainEntityPagedSearchResult<Customer> page = Service.Search(spec);

            Assert.Equal(new[] { "Joanna" }, page.Select(c => c.Name));
            Assert.Equal(3L, page.TotalRows);
            Assert.Equal(2, page.TotalPages);
            Assert.False(page.MoreResultsExist);

            spec.DesiredPage = 1;
            // Active-only excludes Joanna, so page 1 holds Anna and Hannah and nothing follows.
            spec.Active.Value = true;
            page = Service.Search(spec);
            Assert.Equal(new[] { "Anna", "Hannah" }, page.Select(c => c.Name));
            Assert.False(page.MoreResultsExist);
            // Search results are the manager's cached instances.
            Assert.Same(Manager[page.First().ID], page.First());
        }

        [Fact]
        public void SearchSendsReversedSortsAndReportsMorePages()
        {
            var spec = new CustomerSearch { PageSize = 2, ReverseSort = true };

            DomainEntityPagedSearchResult<Customer> page = Service.Search(spec);

            // Without a filter all 5 rows match. Reversed, the first page holds Nan and Joanna,
            // and more pages follow since 5 exceeds the page size of 2.
            Assert.Equal(new[] { "Nan", "Joanna" }, page.Select(c => c.Name));
            Assert.True(page.MoreResultsExist);
            Assert.Equal(5L, page.TotalRows);
        }

        [Fact]
        public void JoinsPreamblesAndWherePredicatesReachTheSqlSent()
        {
            var spec = new JoinedSearch();
            var sent = new List<string>();

            // The provider runs inside an intercepted service call, as Service.Search would.
            var page = InService(() => new JoinedSearchProvider(Model, sent).ExecuteSearch(spec));

            // The Doubled join keeps only "nn" names, and the ActiveOnly predicate drops Joanna.
            Assert.Equal(new[] { "Anna", "Hannah" }, page.Select(c => c.Name));
            // sent[0] is FromWhereClause and sent[1] is Preamble, matching the capture order
            // below.
            Assert.Contains("INNER JOIN Doubled WITH (NOLOCK) ON Doubled.DoubledID = Customer.ID", sent[0]);
            Assert.Contains("WHERE Customer.IsActive = 1", sent[0]);
            Assert.StartsWith(";WITH Doubled AS (", sent[1]);
        }

        [Fact]
        public void LightWeightEntitiesAreMappedFromRowsAndLoadTheirEntity()
        {
            var spec = new CustomerSearch();
            // "Bo" matches only Bob.
            spec.Name.Value = "Bo";

            LightWeightPagedSearchResult<CustomerRow> rows = InService(() => new CustomerRowProvider(Model).ExecuteSearch(spec));

            CustomerRow row = rows.Single();
            Assert.Equal("Bob", row.Description);
            // Entity loads through the manager by the row's ID and returns the cached instance.
            Assert.Equal(row.ID, row.Entity.ID);
            Assert.Same(Manager[row.ID], row.Entity);
        }

        public class JoinedSearch : CustomerSearch
        {
            protected override IEnumerable<IFrom> CreateRequiredJoins()
            {
                // The table expression appears in the Preamble, and its join appears in the FROM
                // clause.
                yield return new StaticCommonTableExpression("SELECT ID AS DoubledID FROM Customer WHERE Name LIKE '%nn%'", "Doubled", JoinType.Inner, "Doubled.DoubledID = Customer.ID");
                yield return new FromDerivedTable("SELECT ID AS NamedID FROM Customer WHERE Name <> ''", "Named", JoinType.Inner, "Named.NamedID = Customer.ID");
            }
        }

        private class ActiveOnly : IWherePredicateProvider
        {
            public bool IsApplicable(Core.DomainModel dm, SearchSpecification spec) { return true; }

            public string CreateWhereClause(Core.DomainModel dm, SearchSpecification spec) { return "Customer.IsActive = 1"; }

            /// <summary>
            /// Null means the predicate needs no extra joins.
            /// </summary>
            public IFrom[] GetRequiredJoins(Core.DomainModel dm, SearchSpecification spec) { return null; }
        }

        public class JoinedSearchProvider : CustomerSearchProvider
        {
            private readonly List<string> m_sent;

            public JoinedSearchProvider(Core.DomainModel model, List<string> sent) : base(model)
            {
                m_sent = sent;
                // IsApplicable always returns true, so every search through this provider adds the
                // predicate.
                RegisterWherePredicateProvider(new ActiveOnly());
            }

            protected override IDbDataParameter[] CreateParameters(DbManager db, PagedSearchSpecification spec)
            {
                IDbDataParameter[] parameters = base.CreateParameters(db, spec);
                // Records FromWhereClause and then Preamble. Single throws if either parameter is
                // missing.
                m_sent.AddRange(new[] { "FromWhereClause", "Preamble" }.Select(name => (string)parameters.Single(p => p.ParameterName == name).Value));
                return parameters;
            }
        }

        public abstract class CustomerRow : LateBoundSearchEntity<Customer>
        {
            protected CustomerRow(InitContext ctx) : base(ctx) { }

            public abstract string Name { get; }

            /// <summary>
            /// Description follows Name, which is filled from the mapped row.
            /// </summary>
            public override string Description { get { return Name; } }
        }

        public class CustomerRowProvider : LightWeightSearchResultSearchProvider<CustomerRow>
        {
            public CustomerRowProvider(Core.DomainModel model) : base(model) { }

            /// <summary>
            /// Rows are mapped from the Customer table whatever the row type.
            /// </summary>
            protected override string GetTableName(Type type) { return "Customer"; }
        }
    }
}
