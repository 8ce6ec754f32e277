// Stand-in for BLToolkit.DataAccess (BLToolkit is not served): table and procedure names, key
// fields, ad hoc SQL queries and stored procedure queries, with values as parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using BLToolkit.Data;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;

namespace BLToolkit.DataAccess
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(int order) { Order = order; }

        public int Order { get; private set; }
    }

    public static class TransactionOptionsManagement
    {
        public static TransactionOptions TransactionOptions
        {
            get { return new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TransactionManager.DefaultTimeout }; }
        }
    }

    public abstract class DataAccessBase
    {
        /// <summary>The table of an entity type: the type's name.</summary>
        protected virtual string GetTableName(Type type)
        {
            // Only the type's name is used here, whereas BLToolkit first consults a [TableName]
            // attribute or its mapping metadata and falls back to the name only when none is set.
            return Reflection.TypeAccessor.GetUnderlyingType(type).Name;
        }

        /// <summary>sp_{table}_{action}.</summary>
        protected virtual string GetSpName(Type type, Type accessorType, string actionName)
        {
            return string.Format("sp_{0}_{1}", GetTableName(type), actionName);
        }

        /// <summary>The [PrimaryKey] member mappers, in key order.</summary>
        protected virtual MemberMapper[] GetKeyFieldList(DbManager db, Type type)
        {
            return Map.GetObjectMapper(type)
                .Select(m => new { Mapper = m, Key = (PrimaryKeyAttribute)Attribute.GetCustomAttribute(m.Property, typeof(PrimaryKeyAttribute), true) })
                .Where(k => k.Key != null)
                .OrderBy(k => k.Key.Order)
                .Select(k => k.Mapper)
                .ToArray();
        }
    }

    public abstract class DataAccessor<T, A> : DataAccessBase where A : DataAccessor<T, A> { }

    /// <summary>The queries of one entity type; derived classes give the DbManager to run them on.</summary>
    public abstract class QueryBase<T, A> : DataAccessBase
    {
        protected virtual object[] MapParameters { get { return new object[0]; } }

        public virtual DbManager GetDbManager()
        {
            // This stub always throws unless a derived class overrides it, whereas BLToolkit's
            // base creates a DbManager on the default configured connection.
            throw new NotSupportedException("Override GetDbManager to give the DbManager this query runs on.");
        }

        protected List<T> ReadList(DbManager db)
        {
            return db.ExecuteList(reader => (T)Map.DataReaderToObject(reader, typeof(T), MapParameters));
        }

        protected static EditableList<T> ToEditableList(IEnumerable<T> items)
        {
            var list = new EditableList<T>();
            foreach (T item in items)
                list.Add(item, false);
            return list;
        }
    }

    public class SqlQuery<T, A> : QueryBase<T, A>
    {
        public T SelectByKey(params object[] keys)
        {
            return ReadList(SetKeyCommand("SELECT * FROM {0} WHERE {1}", keys)).FirstOrDefault();
        }

        public EditableList<T> SelectAll()
        {
            DbManager db = GetDbManager();
            return ToEditableList(ReadList(db.SetCommand(string.Format("SELECT * FROM {0}", GetTableName(typeof(T))))));
        }

        /// <summary>Whether a row with the key exists.</summary>
        public bool ValidateByKey(params object[] keys)
        {
            return SetKeyCommand("SELECT COUNT(*) FROM {0} WHERE {1}", keys).ExecuteScalar<int>() > 0;
        }

        private DbManager SetKeyCommand(string format, object[] keys)
        {
            DbManager db = GetDbManager();
            MemberMapper[] fields = GetKeyFieldList(db, typeof(T));
            string where = string.Join(" AND ", fields.Select((f, i) => string.Format("{0} = @p{1}", f.Name, i)));
            return db.SetCommand(string.Format(format, GetTableName(typeof(T)), where),
                fields.Select((f, i) => db.Parameter("@p" + i, keys[i])).ToArray());
        }
    }

    public class SprocQuery<T, A> : QueryBase<T, A>
    {
        public T SelectByKey(params object[] keys)
        {
            DbManager db = GetDbManager();
            return ReadList(db.SetSpCommand(GetSpName(typeof(T), typeof(A), "SelectByKey"), keys)).FirstOrDefault();
        }

        public EditableList<T> SelectAll()
        {
            DbManager db = GetDbManager();
            return ToEditableList(ReadList(db.SetSpCommand(GetSpName(typeof(T), typeof(A), "SelectAll"))));
        }

        public EditableList<T> SelectAll(bool excludeInactive)
        {
            DbManager db = GetDbManager();
            return ToEditableList(ReadList(db.SetSpCommand(GetSpName(typeof(T), typeof(A), "SelectAll"), excludeInactive)));
        }

        public void Insert(T entity, IDictionary<string, object> parameters) { Execute("Insert", entity, parameters); }

        public void Update(T entity, IDictionary<string, object> parameters) { Execute("Update", entity, parameters); }

        protected virtual IDbDataParameter[] ProcessStandardParameters(IDbDataParameter[] parameters) { return parameters; }

        /// <summary>
        /// Each procedure parameter gets the entity member or dictionary entry of its name; a row
        /// the procedure returns is mapped back onto the entity.
        /// </summary>
        private void Execute(string action, T entity, IDictionary<string, object> values)
        {
            DbManager db = GetDbManager();
            string spName = GetSpName(typeof(T), typeof(A), action);
            MemberMapper[] members = Map.GetObjectMapper(entity.GetType());
            IDbDataParameter[] parameters = db.GetProcedureParameters(spName).Select(p =>
            {
                var parameter = db.Parameter(p.ParameterName, null);
                parameter.Direction = p.Direction;
                MemberMapper member = members.FirstOrDefault(m => DbManager.SameName(m.Name, p.ParameterName));
                string key = values == null ? null : values.Keys.FirstOrDefault(k => DbManager.SameName(k, p.ParameterName));
                parameter.Value = key != null ? values[key] : member != null ? member.GetValue(entity) : null;
                return parameter;
            }).ToArray();
            db.SetCommand(CommandType.StoredProcedure, spName, ProcessStandardParameters(parameters));
            db.ExecuteList(reader => { Map.SourceToExistingObject(new DataReaderMapper(reader), entity); return entity; });
        }
    }
}
