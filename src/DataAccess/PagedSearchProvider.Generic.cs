/*
 * Runs paged searches through a stored procedure and maps the returned rows back to objects.
 * ExecuteSearch validates the spec, and CreateParameters turns it into text parameters: a column
 * list, a FROM-and-WHERE clause, a sort clause, paging values, an optional CTE preamble and three
 * output parameters. The FROM clause is assembled in a FromClause from T's root table plus joins
 * from the spec, its set parameters, its sort fields and the where-predicate providers. Each join
 * kind renders its own SQL. After the call, result sets are mapped, totals are read from the
 * outputs, and a subclass wraps the list in its result type.
 */
namespace DomainModel.Core.DataAccess
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Dynamic;
    using System.Linq;
    using System.Text;

    using BLToolkit.Aspects;
    using BLToolkit.Data;
    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.Reflection;

    using global::DomainModel.Core;
    using global::DomainModel.Core.Context;
    using global::DomainModel.Core.Diagnostics;
    using global::DomainModel.Core.Searching;

    /// <summary>
    /// Base for typed search providers: subclasses pick the result object through
    /// CreateSearchResult and can override any step that builds the SQL text.
    /// </summary>
    public abstract class PagedSearchProvider<T>
        : PagedSearchProvider
          where T : EditableObject
    {
        #region Constructors
        public PagedSearchProvider(DomainModel model)
            : base(model)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Order matters here. All parameters are built before the procedure runs, which builds the
        /// FROM clause twice, once for the FROM text and once for the preamble. Output parameters
        /// can only be read after ExecuteResultSet returns.
        /// </summary>
        public virtual PagedSearchResult ExecuteSearch(PagedSearchSpecification spec)
        {
            #region Preconditions
            if (spec == null)
            {
                throw new ArgumentNullException("spec", "SearchSpecification cannot be null.");
            }

            // The spec is validated before any database work, so an invalid spec never reaches the
            // procedure.
            spec.Validate();
            #endregion

            // The connection comes from the ambient data-access context, not from the model.
            DbManager db = DataAccessContext.Current.DbManager;

            List<MapResultSet> sets = CreateMapResultSets();
            this.InitializeMapResultSets(sets);

            
            var results = db.SetCommand(CommandType.StoredProcedure, 
                                        GetSearchProcedureName(spec),
                                        CreateParameters(db, spec)).ExecuteResultSet(sets.ToArray());

            // Unlike the totals below, this flag is read with no presence or null check, so the
            // procedure has to set it.
            bool morePages = (bool)((SqlParameter)db.Command.Parameters["@MorePagesExist"]).Value;

            long? totalRows = null;
            // CreateParameters always adds @TotalRows and @TotalPages, so these checks matter only
            // for overrides that leave them out. Each total stays null when absent or when the
            // procedure returns NULL, and values are parsed from their text form.
            if (db.Command.Parameters.Contains("@TotalRows"))
            {
                var totalRowsObject = ((SqlParameter)db.Command.Parameters["@TotalRows"]).Value;
                if (totalRowsObject != DBNull.Value && totalRowsObject != null)
                {
                    totalRows = long.Parse(totalRowsObject.ToString());
                }
            }

            int? totalPages = null;
            if (db.Command.Parameters.Contains("@TotalPages"))
            {
                var totalPagesObject = ((SqlParameter)db.Command.Parameters["@TotalPages"]).Value;
                if (totalPagesObject != DBNull.Value && totalPagesObject != null)
                {
                    totalPages = int.Parse(totalPagesObject.ToString());
                }
            }


            // The first set holds the found entities; every later set goes to
            // ProcessSecondaryResultset with its index, starting at 1.
            IList<T> searchResults = ProcessPrimaryResultset(results[0]);
            if (results.Length > 1)
            {
                for (int s = 1; s < results.Length; s++)
                {
                    ProcessSecondaryResultset(searchResults, results[s], s);
                }
            }

            // Remove the last element if it exists.
            if (spec.PageSize != 0 && !spec.IsAccurateRowCountRequired && searchResults.Count > spec.PageSize)
            {
                // At most one row is dropped, and only when paging is on and no exact count was
                // requested. For a PageSize of 10, 11 rows become 10, while 12 would become 11.
                searchResults.RemoveAt(searchResults.Count - 1);
            }

            return CreateSearchResult(searchResults, spec, morePages, totalRows, totalPages);
        }

        /// <summary>
        /// Builds the returned result; the typed ExecuteSearch methods in the subclasses cast to
        /// whatever type their override creates here.
        /// </summary>
        protected abstract PagedSearchResult CreateSearchResult(IList<T> results, PagedSearchSpecification spec, bool morePages, long? totalRows, int? totalPages);

        protected virtual bool UsesMultipleResultsets
        {
            get { return false; }
        }

        /// <summary>
        /// Has three modes. With multiple result sets, the columns are the spec's ID as a quoted
        /// SearchID literal plus T's key as ID. Otherwise, by default, there is one entry per sort
        /// field, each ending with ", ". If neither applies, it returns an empty string.
        /// </summary>
        protected virtual string CreateColumnList(DbManager db, PagedSearchSpecification spec)
        {
            if (UsesMultipleResultsets)
            {
                return string.Format("'{0}' as SearchID, {1}", spec.ID.ToString(), GetIDField(db));
            }

            if (ShouldAddSortFieldsToColumnList)
            {
                StringBuilder columns = new StringBuilder();
                Sort sort = spec.Sort;
                foreach (var field in sort.Fields)
                {
                    AddSortFieldToColumnList(columns, field);
                }

                return columns.ToString();
            }

            return string.Empty;
        }

        protected virtual bool ShouldAddSortFieldsToColumnList
        {
            get { return true; }
        }

        /// <summary>
        /// Adds a sort field to the list of fields to be propagated with the result set.
        /// </summary>
        /// <param name="columns">A StringBuilder to which to add to the column list.</param>
        /// <param name="field">The SortField to add.</param>
        protected virtual void AddSortFieldToColumnList(StringBuilder columns, SortField field)
        {
            // Fields that must be selected and lie on another table are written by their bare
            // FieldName; on T's own table they are qualified by SortTableName. Either way, an
            // alias, when set, is added with AS.
            if (field.MustIncludeInSelectList)
            {
                if (field.TableName != GetTableName(typeof(T)))
                {
                    if (!string.IsNullOrEmpty(field.Alias))
                    {
                        columns.AppendFormat("{0} AS {1}, ", field.FieldName, field.Alias);
                    }
                    else
                    {
                        columns.AppendFormat("{0}, ", field.FieldName);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(field.Alias))
                    {
                        columns.AppendFormat("{0}.{1} AS {2}, ", field.SortTableName, field.FieldName, field.Alias);
                    }
                    else
                    {
                        columns.AppendFormat("{0}.{1}, ", field.SortTableName, field.FieldName);
                    }
                }
            }
            else
            {
                // Other fields are added in three cases: a calculated field as its expression AS
                // its alias, an aliased field qualified by SortTableName, or a field on another
                // named table. An unaliased, non-calculated field on T's own table adds nothing.
                if (field.IsCalculated)
                {
                    columns.AppendFormat("{0} AS {1}, ", field.FieldName, field.Alias);
                }
                else if (!string.IsNullOrEmpty(field.Alias))
                {
                    columns.AppendFormat("{0}.{1} AS {2}, ", field.SortTableName, field.FieldName, field.Alias);
                }
                else if (field.HasTableName && field.TableName != GetTableName(typeof(T)))
                {
                    columns.AppendFormat("{0}.{1}, ", field.SortTableName, field.FieldName);
                }
            }
        }

        protected virtual string CreateFromWhereClause(DbManager db, PagedSearchSpecification spec)
        {
            StringBuilder where = new StringBuilder();
            where.Append(CreateFromClause(db, spec));
            // The FROM text comes first, then WHERE from the spec's parameters and the predicate
            // providers, with no table-name mapping.
            AddWhereClause(where, spec);
            return where.ToString();
        }

        /// <summary>
        /// Called for each preamble before its SQL is generated. Does nothing by default;
        /// override this to add any input mappings a given preamble needs.
        /// </summary>
        protected virtual void EnsurePreamble(DbManager db, PagedSearchSpecification spec, IPreamble preamble)
        {
        }

        protected virtual string CreatePreambleClause(DbManager db, PagedSearchSpecification spec)
        {
            StringBuilder preamble = new StringBuilder();
            // A fresh FromClause is built from the same spec as the FROM text, so both passes pick
            // the same joins and every CTE used as a join is also defined here.
            FromClause fromClause = BuildFromClause(db, spec);
            
            IList<IPreamble> preambles = fromClause.GetPreambles();
            for (int i = 0; i < preambles.Count; i++)
            {
                // Each preamble gets its position and the total, so CommonTableExpression can open
                // one WITH list at index 0 and join the rest with commas.
                EnsurePreamble(db, spec, preambles[i]);
                preamble.Append(preambles[i].GetSQL(i, preambles.Count));
            }

            return preamble.ToString();
        }

        protected virtual string GetIDField(DbManager db)
        {
            // Only the first key member is used; if GetTableName gives Customer and that member is
            // ID, the result is "Customer.ID as ID".
            MemberMapper[] members = GetKeyFieldList(db, typeof(T));
            return string.Format("{0}.{1} as ID", GetTableName(typeof(T)), members[0].Name);
        }

        /// <summary>
        /// Appends the where clause for the specified spec onto the
        /// specified sql statement.
        /// </summary>
        /// <param name="sql">The StringBuilder containing the GENSQL for the search.</param>
        /// <param name="spec">The PagedSearchSpecification containing the parameters and their values.</param>
        protected virtual void AddWhereClause(StringBuilder sql, IEnumerable<ISearchParameter> parameters, MapTableNameDelegate tableNameMapper)
        {
            bool anyParams = false;
            foreach (ISearchParameter param in parameters)
            {
                if (param.HasValue)
                {
                    // A parameter that has a value but whose ToString() is null is skipped. The
                    // first clause written opens WHERE and every later one is joined with AND,
                    // giving for example " WHERE a AND b".
                    string clause = param.ToString();
                    if (clause != null)
                    {
                        if (!anyParams)
                        {
                            sql.Append(" WHERE ");
                            anyParams = true;
                        }
                        else
                        {
                            sql.Append(" AND ");
                        }
                        if (tableNameMapper != null)
                        {
                            // The mapper rewrites only the clause text, after the keyword has
                            // already been appended.
                            clause = tableNameMapper(clause);
                        }
                        sql.Append(clause);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the where clause for the specified spec onto the
        /// specified sql statement.
        /// </summary>
        /// <param name="sql">The StringBuilder containing the GENSQL for the search.</param>
        /// <param name="spec">The PagedSearchSpecification containing the parameters and their values.</param>
        protected virtual void AddWhereClause(StringBuilder sql, PagedSearchSpecification spec)
        {
            AddWhereClause(sql, spec, null);
        }

        /// <summary>
        /// Appends the where clause for the specified spec onto the
        /// specified sql statement.
        /// </summary>
        /// <param name="sql">The StringBuilder containing the GENSQL for the search.</param>
        /// <param name="spec">The PagedSearchSpecification containing the parameters and their values.</param>
        protected virtual void AddWhereClause(StringBuilder sql, PagedSearchSpecification spec, MapTableNameDelegate tableNameMapper)
        {
            AddWhereClause(sql, spec.Parameters, tableNameMapper);
            // Predicates come after the parameter clauses so they continue the same WHERE with
            // AND.
            AddWherePredicates(sql, spec, tableNameMapper);
        }

        /// <summary>
        /// Calls ToString on every set parameter a second time, so a parameter must return the same
        /// clause both times for the WHERE-or-AND choice to be right.
        /// </summary>
        protected void AddWherePredicates(StringBuilder sql, PagedSearchSpecification spec, MapTableNameDelegate tableNameMapper)
        {
            // AddWhereClause wrote WHERE only if a parameter gave a clause; a WHERE inside the FROM
            // clause, as in a derived table, does not count.
            bool anyPredicates = spec.Parameters.Any(param => param.HasValue && param.ToString() != null);
            foreach (IWherePredicateProvider provider in this.WherePredicateProviders)
            {
                // Applicability is also checked in EnsureWherePredicateProviders. A provider whose
                // clause is null or empty adds nothing here but may still have added joins there.
                if (provider.IsApplicable(this.ParentDomainModel, spec))
                {
                    string clause = provider.CreateWhereClause(this.ParentDomainModel, spec);
                    if (!string.IsNullOrEmpty(clause))
                    {
                        if (!anyPredicates)
                        {
                            sql.Append(" WHERE ");
                            anyPredicates = true;
                        }
                        else
                        {
                            sql.Append(" AND ");
                        }
                        if (tableNameMapper != null)
                        {
                            clause = tableNameMapper(clause);
                        }
                        sql.Append(clause);
                    }
                }
            }
        }

        protected virtual string CreateFromClause(DbManager db, PagedSearchSpecification spec)
        {
            return this.BuildFromClause(db, spec).ToString();
        }

        protected FromClause BuildFromClause(DbManager db, PagedSearchSpecification spec)
        {
            // Sources are added in this order: base table, the spec's required joins, tables of
            // set parameters, sort-field tables, then predicate providers' joins. AddFrom keeps
            // the first IFrom given a name, so an earlier source wins when two supply the same
            // name.
            FromClause fromClause = this.GetBaseFromClause(spec);
            this.EnsureRequiredJoins(fromClause, spec);
            foreach (ISearchParameter param in spec.Parameters)
            {
                // Parameters without a value add no join.
                if (param.HasValue)
                {
                    this.EnsureFrom(fromClause, param);
                }
            }
            this.EnsureSortFields(fromClause, spec);
            this.EnsureWherePredicateProviders(fromClause, spec);
            return fromClause;
        }

        protected virtual FromClause GetBaseFromClause(PagedSearchSpecification spec)
        {
            return new FromClause(GetTableName(typeof(T)));
        }

        protected virtual void EnsureSortFields(FromClause fromClause, PagedSearchSpecification spec)
        {
            foreach (SortField sortField in spec.Sort.Fields)
            {
                // Calculated sort fields and those without a table name add no join.
                if (sortField.HasTableName && !sortField.IsCalculated)
                {
                    this.EnsureFrom(fromClause, sortField);
                }
            }
        }

        private void EnsureFrom(FromClause fromClause, IFrom from)
        {
            // A name already present, ignoring case, or equal to the root table is not added
            // again.
            if (!fromClause.ContainsFrom(from.FromName))
            {
                fromClause.AddFrom(from);
            }
        }

        private void EnsureFrom(FromClause fromClause, ISearchParameter param)
        {
            // A parameter with no field or no table name needs no join.
            if (param.Field != DBField.NoField && param.Field.HasTableName)
            {
                this.EnsureFrom(fromClause, param.Field);
            }
        }

        private void EnsureFrom(FromClause fromClause, DBField field)
        {
            if (field.TableName != null)
            {
                // Only the table name is passed on, so the virtual string overload below decides
                // which IFrom joins that table.
                this.EnsureFrom(fromClause, field.TableName);
            }
        }

        protected virtual void EnsureRequiredJoins(FromClause fromClause, PagedSearchSpecification spec)
        {
            // RequiredJoins may be null, meaning none.
            if (spec.RequiredJoins != null)
            {
                foreach (IFrom from in spec.RequiredJoins)
                {
                    this.EnsureFrom(fromClause, from);
                }
            }
        }

        protected virtual void EnsureWherePredicateProviders(FromClause fromClause, PagedSearchSpecification spec)
        {
            foreach (IWherePredicateProvider provider in this.WherePredicateProviders)
            {
                if (provider.IsApplicable(this.ParentDomainModel, spec))
                {
                    IFrom[] requiredJoins = provider.GetRequiredJoins(this.ParentDomainModel, spec);
                    // A provider may return null for no joins.
                    if (requiredJoins != null)
                    {
                        foreach (var requiredJoin in requiredJoins)
                        {
                            this.EnsureFrom(fromClause, requiredJoin);
                        }
                    }
                }
            }
        }

        protected virtual IFrom[] GetJoinTables(string table)
        {
            // By default no table brings extra joins; overrides can return several joins for one
            // table name.
            return null;
        }

        protected virtual IFrom GetJoinTable(string table)
        {
            // Reached for any table still missing after GetJoinTables, so a subclass whose
            // searches use tables beyond T's own must override this or list the table in
            // GetJoinTables.
            throw new NotImplementedException(string.Format("GetJoinTable not implemented. (Looking for table: {0}", table));
        }

        protected virtual void EnsureFrom(FromClause fromClause, string fromName)
        {
            // Test if fromClause already has a from()
            if (!fromClause.ContainsFrom(fromName))
            {
                // check for join tables            
                IFrom[] joinTables = GetJoinTables(fromName);
                // For example, given "Address", GetJoinTables may return joins for "Person" and
                // "Address"; both are added, the check below finds Address, and GetJoinTable is
                // not called. Had it returned only "Person", GetJoinTable("Address") would still
                // be asked for the last join.
                if (joinTables != null)
                {
                    foreach (var tableName in joinTables)
                    {
                        if (!fromClause.ContainsFrom(tableName.FromName))
                        {
                            fromClause.AddFrom(tableName);
                        }
                    }
                }

                {
                    if (!fromClause.ContainsFrom(fromName))
                    {
                        IFrom joinTable = GetJoinTable(fromName);
                        // A null from GetJoinTable adds nothing and raises no error.
                        if (joinTable != null)
                        {
                            fromClause.AddFrom(joinTable);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates Parameters for the call to the SearchStoredProcedure. All searches go
        /// through a stored procedure. Therefore the search procedure is like:
        /// 
        /// sp_&lt;T&gt;_Search
        /// 
        /// All SearchProviders have a ParentDomainModel, so child classes have
        /// access to the Repository under which they are working.
        /// </summary>
        /// <param name="db"></param>
        /// <param name="spec"></param>
        /// <returns></returns>
        protected virtual IDbDataParameter[] CreateParameters(DbManager db, PagedSearchSpecification spec)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            parameters.Add(db.InputParameter("SearchID", spec.ID.Value));
            // AccountID is sent as NULL when the context's account key is invalid or null.
            parameters.Add(Key.IsInvalidOrNull(DomainModelExecutionContext.Current.AccountID) ? 
                    db.InputParameter("AccountID", null) : 
                    db.InputParameter("AccountID", DomainModelExecutionContext.Current.AccountID.Value));
            parameters.Add(db.InputParameter("TimeZone", DomainModelExecutionContext.Current.CurrentTimeZone.Code));
            parameters.Add(db.InputParameter("Columns", this.CreateColumnList(db, spec)));
            parameters.Add(db.InputParameter("FromWhereClause", this.CreateFromWhereClause(db, spec)));
            parameters.Add(db.InputParameter("SortClause", this.CreateSortClauseParameter(db, spec)));
            // A PageSize of 0 sends PageLength as NULL, and ExecuteSearch then skips its trimming
            // of the extra row.
            if (spec.PageSize == 0)
            {
                parameters.Add(db.InputParameter("PageLength", null));
            }
            else
            {
                parameters.Add(db.InputParameter("PageLength", spec.PageSize));
            }
            // DesiredPage is 1-based in the spec and 0-based for the procedure: page 1 is sent as
            // 0 and page 3 as 2.
            parameters.Add(db.InputParameter("DesiredPage", spec.DesiredPage - 1));
            parameters.Add(db.InputParameter("AccurateRowCountNeeded", spec.IsAccurateRowCountRequired));

            string preambleClause = this.CreatePreambleClause(db, spec);
            // Preamble is sent only when at least one join in the FROM clause is also a preamble.
            if (!string.IsNullOrEmpty(preambleClause))
            {
                parameters.Add(db.InputParameter("Preamble", preambleClause));
            }

            // The output names carry the @ prefix because ExecuteSearch reads them back by exactly
            // these names.
            parameters.Add(db.OutputParameter("@MorePagesExist", DbType.Boolean));
            parameters.Add(db.OutputParameter("@TotalRows", DbType.Int64));
            parameters.Add(db.OutputParameter("@TotalPages", DbType.Int32));

            return parameters.ToArray();
        }

        protected virtual string CreateSortClauseParameter(DbManager db, PagedSearchSpecification spec)
        {
            // ReverseSort selects the Sort's reversed clause text instead of its normal one.
            if (spec.ReverseSort)
            {
                return spec.Sort.ReverseSortClause;
            }
            else
            {
                return spec.Sort.SortClause;
            }
        }

        /// <summary>
        /// Generates a list of MapResultSets that represent the structure and mapping of
        /// the data contained in the results of the stored procedure. 
        /// </summary>
        /// <returns></returns>
        protected virtual List<MapResultSet> CreateMapResultSets()
        {
            List<MapResultSet> sets = new List<MapResultSet>();
            // A polymorphic set has no fixed type or list; otherwise rows are mapped to T into a
            // fresh List<T>.
            if (this.IsPolymorphicSearch)
            {
                sets.Add(new MapResultSet());
            }
            else
            {
                sets.Add(new MapResultSet(typeof(T), new List<T>()));
            }
            return sets;
        }

        /// <summary>
        /// If this returns true, the deriving class is a polymorphic search
        /// provider. Override this method to specify that.
        /// </summary>
        protected virtual bool IsPolymorphicSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Passes the ParentDomainModel as the construction parameter of every result set.
        /// </summary>
        /// <param name="sets"></param>
        protected virtual void InitializeMapResultSets(List<MapResultSet> sets)
        {
            sets.ForEach(set => set.Parameters = new object[] { this.ParentDomainModel });
        }

        /// <summary>
        /// Creates a list of the results from the first "set" of results.
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        protected virtual IList<T> ProcessPrimaryResultset(MapResultSet set)
        {
            // The as cast gives null instead of throwing when the set's list is not an IList<T>,
            // as can happen with a polymorphic set.
            return set.List as IList<T>;
        }

        /// <summary>
        /// Override this method to manipulate the results of subsequent result sets.
        /// </summary>
        /// <param name="results"></param>
        /// <param name="set"></param>
        /// <param name="index"></param>
        protected virtual void ProcessSecondaryResultset(IList<T> results, MapResultSet set, int index)
        {
        }

        protected virtual string GetSearchProcedureName(PagedSearchSpecification spec)
        {
            // The name comes from GetSpName with T, the concrete provider type and the "Search"
            // suffix.
            return GetSpName(typeof(T), this.GetType(), "Search");
        }
        #endregion
    }

    public abstract class DomainEntityPagedSearchProvider<T>
        : PagedSearchProvider<T>
          where T : DomainEntity
    {
        public DomainEntityPagedSearchProvider(DomainModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Hides the base method with a typed result; the cast holds because CreateSearchResult
        /// below always builds a DomainEntityPagedSearchResult&lt;T&gt;.
        /// </summary>
        public virtual DomainEntityPagedSearchResult<T> ExecuteSearch(PagedSearchSpecification spec)
        {
            return (DomainEntityPagedSearchResult<T>)base.ExecuteSearch(spec);
        }

        protected override PagedSearchResult CreateSearchResult(IList<T> results, PagedSearchSpecification spec, bool morePages, long? totalRows, int? totalPages)
        {
            return new DomainEntityPagedSearchResult<T>(results, spec, morePages, totalRows, totalPages);
        }
    }

    /// <summary>
    /// Adds a data accessor, stored as given, for subclasses to use alongside the search.
    /// </summary>
    public abstract class DomainEntityPagedSearchProvider<T, A>
        : DomainEntityPagedSearchProvider<T>
          where T : DomainEntity
          where A : DataAccessorBase<T, A>
    {
        private A m_accessor;

        public DomainEntityPagedSearchProvider(A accessor, DomainModel model)
            : base(model)
        {
            this.m_accessor = accessor;
        }

        protected A Accessor
        {
            get { return this.m_accessor; }
        }
    }

    /// <summary>
    /// Searches that return LightWeightSearchEntity rows, wrapped in a
    /// LightWeightPagedSearchResult&lt;T&gt;.
    /// </summary>
    public abstract class LightWeightSearchResultSearchProvider<T, D>
        : PagedSearchProvider<T>
          where T : LightWeightSearchEntity
          where D : DomainEntity
    {
        public LightWeightSearchResultSearchProvider(DomainModel model)
            : base(model)
        {
        }

        public virtual LightWeightPagedSearchResult<T> ExecuteSearch(PagedSearchSpecification spec)
        {
            return (LightWeightPagedSearchResult<T>)base.ExecuteSearch(spec);
        }

        protected override PagedSearchResult CreateSearchResult(
            IList<T> results, 
            PagedSearchSpecification spec, 
            bool morePages, 
            long? totalRows, 
            int? totalPages)
        {
            return new LightWeightPagedSearchResult<T>(results, spec, morePages, totalRows, totalPages);
        }
    }

    /// <summary>
    /// Same behaviour as the two-argument form, without the second type argument.
    /// </summary>
    public abstract class LightWeightSearchResultSearchProvider<T> 
        : PagedSearchProvider<T>
          where T : LightWeightSearchEntity
    {
        public LightWeightSearchResultSearchProvider(DomainModel model)
            : base(model)
        {
        }

        public virtual LightWeightPagedSearchResult<T> ExecuteSearch(PagedSearchSpecification spec)
        {
            return (LightWeightPagedSearchResult<T>)base.ExecuteSearch(spec);
        }

        protected override PagedSearchResult CreateSearchResult(
            IList<T> results, 
            PagedSearchSpecification spec, 
            bool morePages, 
            long? totalRows, 
            int? totalPages)
        {
            return new LightWeightPagedSearchResult<T>(results, spec, morePages, totalRows, totalPages);
        }
    }

    /// <summary>
    /// A custom <see cref="IEqualityComparer"/> used to perform from clause property
    /// comparisons during the search process.
    /// </summary>
    public class FromClause : IEqualityComparer<string>
    {
        #region Fields
        /// <summary>
        /// The root table is always present and is rendered first, outside m_froms.
        /// </summary>
        string m_rootTable;
        /// <summary>
        /// Joins are keyed by FromName, and the FromClause itself is the comparer, so two keys
        /// count as different only if they differ beyond case.
        /// </summary>
        Dictionary<string, IFrom> m_froms;
        #endregion

        #region Constructors

        public FromClause(string rootTable)
        {
            m_rootTable = rootTable;
            m_froms = new Dictionary<string, IFrom>(this);
        }
        #endregion

        #region Methods

        public bool ContainsFrom(string from)
        {
            // The root table matches only with exact case, while joined names match ignoring case.
            if (from == m_rootTable)
            {
                return true;
            }
            return m_froms.ContainsKey(from);
        }
        public void AddFrom(IFrom from)
        {
            // The first IFrom for a name is kept; a later one with the same name, in any case, is
            // ignored.
            if (!m_froms.ContainsKey(from.FromName))
            {
                m_froms.Add(from.FromName, from);
            }
        }

        public IList<IPreamble> GetPreambles()
        {
            List<IPreamble> commonTableExpressions = new List<IPreamble>();

            foreach (var from in m_froms.Values)
            {
                // Only joins that are also preambles, that is common table expressions, are
                // returned, as a read-only list.
                if (from is IPreamble)
                {
                    commonTableExpressions.Add((IPreamble)from);
                }
            }

            return commonTableExpressions.AsReadOnly();
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            // The root table comes first with a NOLOCK hint. Each join's text starts with a space,
            // so the pieces append directly, as in "Customer WITH (NOLOCK)  INNER JOIN ...".
            result.AppendFormat("{0} WITH (NOLOCK) ", m_rootTable);
            foreach (var from in m_froms.Values)
            {
                result.Append(from.ToString());
            }
            return result.ToString();
        }
        #endregion

        #region IEqualityComparer<string> Members

        bool IEqualityComparer<string>.Equals(string x, string y)
        {
            // Case-insensitive comparison; GetHashCode lower-cases before hashing so names equal
            // here land in the same bucket.
            return String.Compare(x, y, true) == 0;
        }

        int IEqualityComparer<string>.GetHashCode(string obj)
        {
            return obj.ToLower().GetHashCode();
        }
        #endregion
    }
    
    /// <summary>
    /// Represents a table join in a search from clause.
    /// </summary>
    public class FromTable : IFrom
    {
        protected string m_tableName;

        /// <summary>
        /// Provides the joining clause. That is, the conditions required in order to join
        /// to the table specified.
        /// </summary>
        public readonly string JoinClause;
        /// <summary>
        /// Provides the <see cref="JoinType"/>; inner, Left, or Right.
        /// </summary>
        public readonly JoinType Join;

        /// <summary>
        /// Provides the table alias. This is often required to keep SQL Server happy,
        /// as searches can contain the same table twice.
        /// </summary>
        public readonly string Alias;

        #region Constructors

        public FromTable(string table, JoinType joinType, string joinClause)
        {
            m_tableName = table;
            JoinClause = joinClause;
            Join = joinType;
        }

        public FromTable(string table, string tableAlias, JoinType joinType, string joinClause)
            : this(table, joinType, joinClause)
        {
            Alias = tableAlias;
        }

        #endregion

        #region Properties
        /// <summary>
        /// With an alias, the alias is the name, so one table can be joined twice under different
        /// aliases.
        /// </summary>
        public string TableName
        {
            get
            {
                if (String.IsNullOrEmpty(Alias))
                {
                    return m_tableName;
                }
                return Alias;
            }
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            string result;
            switch (Join)
            {
                case JoinType.Inner:
                    result = "INNER JOIN";
                    break;
                case JoinType.LeftOuter:
                    result = "LEFT OUTER JOIN";
                    break;
                case JoinType.RightOuter:
                    result = "RIGHT OUTER JOIN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected Join Type");
            }
            // For example, FromTable("Address", "a", JoinType.LeftOuter, "a.CustomerID =
            // Customer.ID") renders " LEFT OUTER JOIN Address a WITH (NOLOCK) ON a.CustomerID =
            // Customer.ID"; the apply join types throw.
            return String.Format(" {0} {1}{2} WITH (NOLOCK) ON {3}", result, m_tableName, (!string.IsNullOrEmpty(Alias) ? " " + Alias : string.Empty), JoinClause);
        }
        #endregion

        #region IFrom Members

        string IFrom.FromName
        {
            get { return TableName; }
        }

        string IFrom.JoinClause
        {
            get { return JoinClause; }
        }

        JoinType IFrom.Join
        {
            get { return Join; }
        }

        string IFrom.Alias
        {
            get { return Alias; }
        }

        #endregion
    }

    /// <summary>
    /// An OUTER or CROSS APPLY of an expression. It has no ON clause, and its alias is its name in
    /// the FromClause.
    /// </summary>
    public class ApplyFunction : IFrom
    {
        private string m_function;

        /// <summary>
        /// Provides the <see cref="JoinType"/>; inner, Left, or Right.
        /// </summary>
        public readonly JoinType Apply;

        /// <summary>
        /// Provides the table alias. This is often required to keep SQL Server happy,
        /// as searches can contain the same table twice.
        /// </summary>
        public readonly string Alias;

        #region Constructors

        public ApplyFunction(string function, string alias, JoinType applyType)
        {
            this.Function = function;
            this.Alias = alias;
            this.Apply = applyType;
        }
        

        #endregion

        #region Properties

        public string Function
        {
            get { return m_function; }
            set { m_function = value; }
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            string result;
            switch (Apply)
            {
                case JoinType.OuterApply:
                    result = "OUTER APPLY";
                    break;
                case JoinType.CrossApply:
                    result = "CROSS APPLY";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected ApplyType Type");
            }
            // For example, a CrossApply of "f(x)" with alias "t" renders " CROSS APPLY f(x) AS t";
            // the ordinary join types throw.
            return String.Format(" {0} {1}{2}", result, Function, (!string.IsNullOrEmpty(Alias) ? " AS " + Alias : string.Empty));
        }
        #endregion

        #region IFrom Members

        string IFrom.FromName
        {
            // Without an alias the name is null, and the FromClause dictionary rejects a null key.
            get { return Alias; }
        }

        string IFrom.JoinClause
        {
            // An apply has no join condition, so asking for one throws.
            get { throw new NotSupportedException(); }
        }

        JoinType IFrom.Join
        {
            get { return Apply; }
        }

        string IFrom.Alias
        {
            get { return Alias; }
        }

        #endregion

    }

    /// <summary>
    /// Represents a derived table join in a search from clause.
    /// </summary>
    public class FromDerivedTable : IFrom
    {
        #region Fields

        /// <summary>
        /// Provides the joining clause. That is, the conditions required in order to join
        /// to the table specified by the given <see cref="Select"/> statement.
        /// </summary>
        public readonly string JoinClause;
        
        /// <summary>
        /// Provides the <see cref="JoinType"/>; inner, Left, or Right.
        /// </summary>
        public readonly JoinType Join;

        /// <summary>
        /// Provides the table alias. This is often required to keep SQL Server happy,
        /// as searches can contain the same table twice.
        /// </summary>
        public readonly string Alias;

        public readonly string Select;

        #endregion

        #region Constructors

        public FromDerivedTable(string select, string alias, JoinType joinType, string joinClause)
        {
            Select = select;
            Alias = alias;
            JoinClause = joinClause;
            Join = joinType;
        }

        #endregion

        #region Methods
        public override string ToString()
        {
            string result;
            switch (Join)
            {
                case JoinType.Inner:
                    result = "INNER JOIN";
                    break;
                case JoinType.LeftOuter:
                    result = "LEFT OUTER JOIN";
                    break;
                case JoinType.RightOuter:
                    result = "RIGHT OUTER JOIN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected Join Type");
            }
            // The select is wrapped in parentheses and given its alias; unlike the other joins, no
            // NOLOCK hint is added.
            return String.Format(" {0} ({1}) AS {2} ON {3}", result, Select, Alias, JoinClause);
        }
        #endregion

        #region IFrom Members

        string IFrom.FromName
        {
            get { return Alias; }
        }

        string IFrom.JoinClause
        {
            get { return JoinClause; }
        }

        JoinType IFrom.Join
        {
            get { return Join; }
        }

        string IFrom.Alias
        {
            get { return Alias; }
        }
        #endregion
    }

    #region Preambles (CTEs)

    /// <summary>
    /// A CTE that is both a join, named by its alias, and a preamble whose definition goes before
    /// the query.
    /// </summary>
    public abstract class CommonTableExpression : IPreamble, IFrom
    {
        #region Fields

        private JoinType m_join;
        private string m_joinClause;
        private string m_alias;

        #endregion

        #region Properties

        public abstract string Expression
        {
            get;
        }

        #endregion

        #region Constructors

        protected CommonTableExpression(string alias, JoinType joinType, string joinClause)
        {
            this.Alias = alias;
            this.Join = joinType;
            this.JoinClause = joinClause;
        }

        #endregion

        #region IFrom Implementation

        public virtual JoinType Join
        {
            get { return m_join; }
            protected set { m_join = value; }
        }

        public virtual string Alias
        {
            get { return m_alias; }
            protected set { m_alias = value; }
        }

        public virtual string JoinClause
        {
            get { return m_joinClause; }
            protected set { m_joinClause = value; }
        }

        public override string ToString()
        {
            string joinClause;
            switch (this.Join)
            {
                case JoinType.Inner:
                    joinClause = "INNER JOIN";
                    break;
                case JoinType.LeftOuter:
                    joinClause = "LEFT OUTER JOIN";
                    break;
                case JoinType.RightOuter:
                    joinClause = "RIGHT OUTER JOIN";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected Join Type");
            }
            // Joined by its alias like a table, with the same NOLOCK hint that FromTable uses.
            return String.Format(" {0} {1} WITH (NOLOCK) ON {2}", joinClause, this.Alias, this.JoinClause);
        }

        string IFrom.FromName
        {
            get { return this.Alias; }
        }

        string IFrom.JoinClause
        {
            get { return m_joinClause; }
        }

        JoinType IFrom.Join
        {
            get { return this.Join; }
        }

        string IFrom.Alias
        {
            get { return this.Alias; }
        }

        #endregion

        #region IPreamble Implementation

        string IPreamble.GetSQL(int index, int total)
        {
            return this.GetSQL(index, total);
        }

        /// <summary>
        /// Builds one entry of a WITH list, with the expression on its own lines. A single CTE
        /// gives ";WITH A AS (expr)". With three, index 0 gives ";WITH A AS (...)," index 1 gives
        /// "B AS (...)," and index 2 gives "C AS (...)" with no comma, so the pieces concatenate
        /// into one list. The leading semicolon ends any statement before the WITH.
        /// </summary>
        protected virtual string GetSQL(int index, int total)
        {
            if (total == 1)
            {
                return string.Format(";WITH {0} AS ({1}{2}{1}){1}", this.Alias, Environment.NewLine, this.Expression);
            }

            var preamble = new StringBuilder();

            if (index == 0)
            {
                preamble.Append(";WITH ");
            }

            preamble.AppendFormat("{0} AS ({1}{2}{1}){1}", this.Alias, Environment.NewLine, this.Expression);
            
            if (index != total - 1)
            {
                preamble.AppendFormat(",{0}", Environment.NewLine);
            }

            return preamble.ToString();
        }

        #endregion
    }

    /// <summary>
    /// A CTE whose expression text is fixed at construction.
    /// </summary>
    sealed public class StaticCommonTableExpression : CommonTableExpression
    {
        string m_expression;

        public StaticCommonTableExpression(string expression, string alias, JoinType joinType, string joinClause)
            : base(alias, joinType, joinClause)
        {
            this.m_expression = expression;
        }

        public override string Expression
        {
            get {
                return this.m_expression;
            }
        }
    }
    #endregion
}
