using BLToolkit.Aspects;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using System.Collections.Generic;
using System.Text;
using BLToolkit.Reflection;
using BLToolkit.Mapping;
using System;
using System.Data;
using BLToolkit.Data;
using System.Diagnostics;
using DomainModel.Core.Context;
using DomainModel.Core.Exceptions;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// The interceptor runs around calls before, after, on catch and in finally. Members marked
    /// NoInterception are left out.
    /// </summary>
    [Interceptor(typeof(TransactionManagementInterceptor), InterceptType.BeforeCall | InterceptType.AfterCall | InterceptType.OnCatch | InterceptType.OnFinally)]
    public abstract class DataAccessorBase<T, A> : DataAccessor<T, A>
            where T : DomainEntity
            where A : DataAccessor<T, A>
    {
        private SqlQuery<T, A> m_query; 
        private SprocQuery<T, A> m_sprocQuery;
        private DomainModel m_model;

        /// <summary>
        /// Parameters[0] must be a DomainModel or the cast throws. With no parameters the model
        /// stays null and the query objects receive null. DomainModel.CreateInitContext builds the
        /// expected shape.
        /// </summary>
        protected DataAccessorBase(InitContext ctx) : base()
        {
            if ( ctx.Parameters != null && ctx.Parameters.Length > 0 )
                m_model = (DomainModel)ctx.Parameters[0];
        }

        /// <summary>
        /// A query object that does ad-hoc SQL Queries
        /// </summary>
        [NoInterception]
        protected virtual SqlQuery<T,A> Query
        {
            // Created on first use and then reused. Override CreateSqlQuery to supply another
            // type.
            get {
                if ( m_query == null )
                    m_query = this.CreateSqlQuery();
                return m_query;
            }
        }


        /// <summary>
        /// Creates a new instance of the default SqlQuery for this DataAccessor
        /// </summary>
        [NoInterception]
        protected virtual SqlQuery<T,A> CreateSqlQuery()
        {
            // The transactional query takes its DbManager from DataAccessContext.Current at each
            // call.
            return new TransactionalSqlQuery<T,A>(m_model);
        }

        /// <summary>
        /// A query object that executes Stored Procedures
        /// </summary>
        [NoInterception]
        protected virtual SprocQuery<T,A> SprocQuery
        {
            get {
                if ( m_sprocQuery == null )
                    m_sprocQuery = this.CreateSprocQuery();
                return m_sprocQuery;
            }
        }


        /// <summary>
        /// Creates a new instance of the default SprocQuery for this DataAccessor
        /// </summary>
        [NoInterception]
        protected virtual SprocQuery<T,A> CreateSprocQuery()
        {
            return new TransactionalSprocQuery<T, A>(m_model);
        }


        /// <summary>
        /// Returns the Model used to construct this data accessor or null if none was provided
        /// </summary>
        protected DomainModel ParentDomainModel
        {
            [DebuggerStepThrough]
            get { return m_model; }
        }

        /// <summary>
        /// Creates a new InitContext that has the parameters pre-set to
        /// allow instantiltion of objects from this Domain Model.
        /// </summary>
        protected InitContext CreateInitContext()
        {
            return DomainModel.CreateInitContext(this.ParentDomainModel);
        }

        [NoInterception]
        protected virtual bool UseAdHocSelect
        {
            get { return false; }
        }

        /// <summary>
        /// Reads until the reader is exhausted. Each row's type comes from GetEntityType, and
        /// ParentDomainModel is passed as the constructor argument.
        /// </summary>
        [NoInterception]
        protected virtual EditableList<T> ParseDataReader(IDataReader reader)
        {
            EditableList<T> retVal = new EditableList<T>();
            while ( reader.Read() )
            {
                T item = (T)Map.DataReaderToObject(
                                    reader,
                                    GetEntityType(new DataReaderMapper(reader)),
                                    new object[] { this.ParentDomainModel });
                retVal.Add(item,false);
            }
            return retVal;
        }

        [NoInterception]
        protected virtual EditableList<T> ParseDataTable(DataTable table)
        {
            EditableList<T> retVal = new EditableList<T>();
            // A null table yields an empty list rather than an exception.
            if ( table != null )
            {
                foreach ( DataRow row in table.Rows )
                {
                    T item = ParseDataRow(row);
                    retVal.Add(item,false);
                }
            }
            return retVal;
        }

        [NoInterception]
        protected virtual T ParseDataRow(DataRow row)
        {
           return (T)Map.DataRowToObject(
                                row,
                                GetEntityType(new DataRowMapper(row)),
                                new object[] { this.ParentDomainModel });
        }

        /// <summary>
        /// Override to map a row to a subclass of T. By default every row maps to T.
        /// </summary>
        [NoInterception]
        protected virtual Type GetEntityType(IMapDataSource source)
        {
            return typeof(T);
        }

        protected string GetSpName( string actionName )
        {
            return GetSpName( typeof(T), typeof(A), actionName );
        }

        protected int GetTableRowCount( string whereFormat, params object[] args )
        {
            return GetTableRowCount(GetTableName(typeof(T)), whereFormat, args);
        }
        protected int GetTableRowCount( string table, string whereFormat, params object[] args )
        {
            DbManager db = DataAccessContext.Current.DbManager;
            string where;
            IDbDataParameter[] parameters;
            // Without args string.Format is skipped, so braces stay literal. With args, any
            // literal braces must be doubled.
            if ( args == null || args.Length == 0 )
            {
                // DO NOT format if nothing is given
                where = whereFormat;
                parameters = new IDbDataParameter[0];
            }
            else
            {
                // Each argument is passed as a command parameter; its placeholder
                // (quoted or not) is replaced by the parameter name.
                string format = whereFormat;
                object[] names = new object[args.Length];
                parameters = new IDbDataParameter[args.Length];
                for ( int i = 0; i < args.Length; i++ )
                {
                    string name = "@p" + i;
                    // A parameter needs no quotes, so '{i}' is reduced to {i} before formatting.
                    format = format.Replace("'{" + i + "}'", "{" + i + "}");
                    names[i] = name;
                    parameters[i] = db.Parameter(name, args[i] ?? DBNull.Value);
                }
                where = string.Format(format, names);
            }

            StringBuilder builder = new StringBuilder("SELECT COUNT(*) FROM ");
            builder.Append(table);
            // An empty or null condition leaves out the WHERE clause, so all rows are counted.
            if ( !string.IsNullOrEmpty(where) )
                builder.AppendFormat(" WHERE {0}", where);
            return db.SetCommand(builder.ToString(), parameters).ExecuteScalar<int>();
        }

        /// <summary>
        /// Sends the given Entity to the database for storage.
        /// </summary>
        [NoInterception]
        protected virtual void InsertEntity(T entity)
        {
            // Both the BLToolkit and the System.Data DataException are handled. A non-null result
            // from HandleDataException replaces the error. Otherwise "throw;" rethrows the
            // original with its stack intact.
            try
            {
                this.SprocQuery.Insert(entity, this.StandardInsertParameters);
            }
            catch ( BLToolkit.Data.DataException x )
            {
                Exception ex = this.HandleDataException(x);
                if ( ex != null )
                    throw ex;
                throw;
            }
            catch ( System.Data.DataException x )
            {
                Exception ex = this.HandleDataException(x);
                if ( ex != null )
                    throw ex;
                throw;
            }
        }

        /// <summary>
        /// Processes an Exception that was thrown from the Database Engine, and possibly
        /// returns a DomainModel Exception.
        /// </summary>
        [NoInterception]
        protected virtual Exception HandleDataException(Exception ex)
        {
            // Example: "DUPLICATE Customer Code" becomes a NonUniqueDataException with "Customer
            // Code". The ten characters of "DUPLICATE " are skipped, and an empty char array makes
            // TrimStart trim whitespace. Any other message returns null.
            if ( ex.Message.ToUpper().StartsWith("DUPLICATE") )
                return new NonUniqueDataException(ex.Message.Substring(ex.Message.IndexOf("DUPLICATE")+10).TrimStart(new char[] {}));
            return null;
        }

        [NoInterception]
        protected virtual void SelectAllEntities(T entity)
        {
            this.SprocQuery.SelectAll();
        }

        [NoInterception]
        protected virtual IDictionary<string, object> StandardInsertParameters
        {
            // Builds a new dictionary on each read. If TimeZoneParameterName is overridden to
            // "@Account_ID" or "@Users_ID", Add throws.
            get
            {
                Dictionary<string, object> retVal = new Dictionary<string,object>();

                // All our procedures define @Account_ID
                retVal.Add("@Account_ID", DomainModelExecutionContext.Current.AccountID);
                // Many of our procedures have an @Users_ID parameter that is used for audit trails
                retVal.Add("@Users_ID", DomainModelExecutionContext.Current.UserID);
                
                // Many of our procedures are Time-Zone sensitive, so we may need to pass
                // a timezone parameter as well.
                if ( this.IsTimeZoneSensitive)
                    retVal.Add(this.TimeZoneParameterName, DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                return retVal;
            }
        }

        [NoInterception]
        protected virtual void UpdateEntity(T entity)
        {
            try
            {
                this.SprocQuery.Update(entity, this.StandardUpdateParameters);
            }
            catch ( BLToolkit.Data.DataException x )
            {
                Exception ex = this.HandleDataException(x);
                if ( ex != null )
                    throw ex;
                throw;
            }
            catch ( System.Data.DataException x )
            {
                Exception ex = this.HandleDataException(x);
                if ( ex != null )
                    throw ex;
                throw;
            }
        }

        [NoInterception]
        protected virtual IDictionary<string, object> StandardUpdateParameters
        {
            get
            {
                // Unlike insert, update sends no @Account_ID.
                Dictionary<string, object> retVal = new Dictionary<string,object>();

                // All our procedures have an @Users_ID parameter that is used for audit trails
                retVal.Add("@Users_ID", DomainModelExecutionContext.Current.UserID);
                
                // Many of our procedures are Time-Zone sensitive, so we may need to pass
                // a timezone parameter as well.
                if ( this.IsTimeZoneSensitive)
                    retVal.Add(this.TimeZoneParameterName, DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                return retVal;
            }
        }

        /// <summary>
        /// One switch for insert, update and select-by-key: all three add the time-zone code when
        /// true.
        /// </summary>
        [NoInterception]
        protected virtual bool IsTimeZoneSensitive
        {
            get
            {
                return false;
            }
        }
        [NoInterception]
        protected virtual string TimeZoneParameterName
        {
            get
            {
                return "@TimeZone";
            }
        }

        /// <summary>
        /// The values are positional: key first, then the time-zone code. The order must match the
        /// procedure or query parameters.
        /// </summary>
        [NoInterception]
        protected virtual List<object> GetSelectByKeyParameters( Key id )
        {
            List<object> retVal = new List<object>();
            retVal.Add( id );
            if ( this.IsTimeZoneSensitive)
                retVal.Add(DomainModelExecutionContext.Current.CurrentTimeZone.Code);
            return retVal;
        }

        protected internal virtual bool ValidateEntityID( Key id )
        {
            return Query.ValidateByKey(this.GetSelectByKeyParameters(id).ToArray() );
        }


        /// <summary>
        /// Selects the specified Entity or returns null if none matching the specified
        /// key is found.
        /// </summary>
        public virtual T SelectByKey(Key id)
        {
            // UseAdHocSelect chooses between the SQL query and the stored procedure. Both receive
            // the same argument list.
            if ( UseAdHocSelect )
                return Query.SelectByKey( GetSelectByKeyParameters(id).ToArray() );
            else
                return SprocQuery.SelectByKey( GetSelectByKeyParameters(id).ToArray() );
        }

        /// <summary>
        /// Selects all entities of this type.
        /// </summary>
        public virtual EditableList<T> SelectAll()
        {
            if ( UseAdHocSelect )
                return Query.SelectAll();
            else
                return SprocQuery.SelectAll();
        }

        public virtual EditableList<T> SelectAll(bool excludeInactive)
        {
            if (UseAdHocSelect)
            {
                // The ad-hoc query reads every row, so inactive entities are left out here.
                EditableList<T> all = Query.SelectAll();
                if (!excludeInactive)
                    return all;
                EditableList<T> active = new EditableList<T>();
                foreach (T item in all)
                    if (!(item is IActivatable) || ((IActivatable)item).IsActive)
                        active.Add(item, false);
                return active;
            }
            else
                return SprocQuery.SelectAll(excludeInactive);
        }

        /// <summary>
        /// Performs the necessary database-specific duties to Persist the
        /// given DomainEntity
        /// </summary>
        [TransactionRequired]
        public virtual void Update( T entity)
        {
            // IsNew alone decides between insert and update.
            if ( entity.IsNew )
                this.InsertEntity(entity);
            else
                this.UpdateEntity(entity);
        }
    }
}
