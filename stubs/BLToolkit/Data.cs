// Stand-in for BLToolkit.Data (BLToolkit is not served). DbManager keeps SqlClient's SqlCommand and
// SqlParameter, as the project's code reads them, and runs each command through a command of the
// provider of the connection it was made with.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;

namespace BLToolkit.Data
{
    [Serializable]
    public class DataException : System.Data.DataException
    {
        public DataException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class DbManager : IDisposable
    {
        private static readonly ConcurrentDictionary<string, IDataParameter[]> s_procedureParameters = new ConcurrentDictionary<string, IDataParameter[]>();
        private readonly IDbConnection m_connection;
        private SqlCommand m_command = new SqlCommand();

        public DbManager(IDbConnection connection) { m_connection = connection; }

        /// <summary>
        /// BLToolkit types this property as IDbCommand, but this stub returns a SqlCommand that
        /// only holds the text, type and parameters; Execute copies them into a command made from
        /// the connection, so this one is never run.
        /// </summary>
        public SqlCommand Command { get { return m_command; } }

        public DbManager SetCommand(string commandText) { return SetCommand(CommandType.Text, commandText); }

        public DbManager SetCommand(string commandText, params IDbDataParameter[] parameters)
        {
            return SetCommand(CommandType.Text, commandText, parameters);
        }

        public DbManager SetCommand(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            m_command = new SqlCommand(commandText) { CommandType = commandType };
            foreach (IDbDataParameter parameter in parameters ?? new IDbDataParameter[0])
                m_command.Parameters.Add(parameter);
            return this;
        }

        /// <summary>Values go to the procedure's parameters in order; those without a value go as NULL.</summary>
        public DbManager SetSpCommand(string spName, params object[] parameterValues)
        {
            IDataParameter[] derived = GetProcedureParameters(spName);
            var parameters = derived.Select((p, i) => new SqlParameter
            {
                ParameterName = p.ParameterName,
                Direction = p.Direction,
                Value = parameterValues != null && i < parameterValues.Length ? ToDbValue(parameterValues[i]) : DBNull.Value
            });
            return SetCommand(CommandType.StoredProcedure, spName, parameters.ToArray());
        }

        public IDbDataParameter Parameter(string parameterName, object value)
        {
            return new SqlParameter { ParameterName = parameterName, Value = ToDbValue(value) };
        }

        public IDbDataParameter InputParameter(string parameterName, object value) { return Parameter(parameterName, value); }

        public IDbDataParameter OutputParameter(string parameterName, DbType dbType)
        {
            return new SqlParameter { ParameterName = parameterName, DbType = dbType, Direction = ParameterDirection.Output };
        }

        public int ExecuteNonQuery() { return Execute(command => command.ExecuteNonQuery()); }

        public T ExecuteScalar<T>() { return (T)MemberMapper.ConvertTo(Execute(command => command.ExecuteScalar()), typeof(T)); }

        /// <summary>Maps each result set into its set's List, with the set's Parameters.</summary>
        public MapResultSet[] ExecuteResultSet(params MapResultSet[] resultSets)
        {
            Execute(command =>
            {
                using (IDataReader reader = command.ExecuteReader())
                {
                    int index = 0;
                    do
                    {
                        MapResultSet set = index < resultSets.Length ? resultSets[index] : null;
                        while (reader.Read())
                            if (set != null && set.ObjectType != null)
                                set.List.Add(Map.DataReaderToObject(reader, set.ObjectType, set.Parameters));
                        index++;
                    } while (reader.NextResult());
                }
                return 0;
            });
            return resultSets;
        }

        internal List<T> ExecuteList<T>(Func<IDataReader, T> read)
        {
            var list = new List<T>();
            Execute(command =>
            {
                using (IDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        list.Add(read(reader));
                return 0;
            });
            return list;
        }

        internal IDataParameter[] GetProcedureParameters(string spName)
        {
            return s_procedureParameters.GetOrAdd(spName, name => Execute(command =>
            {
                command.CommandType = CommandType.StoredProcedure;
                command.CommandText = name;
                DbCommandBuilder builder = DbProviderFactories.GetFactory((DbConnection)m_connection).CreateCommandBuilder();
                builder.GetType().GetMethod("DeriveParameters", BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { command });
                return command.Parameters.Cast<IDataParameter>().Where(p => p.Direction != ParameterDirection.ReturnValue).ToArray();
            }, false));
        }

        private T Execute<T>(Func<IDbCommand, T> action, bool copyParameters = true)
        {
            try
            {
                if (m_connection.State != ConnectionState.Open)
                    m_connection.Open();
                using (IDbCommand command = m_connection.CreateCommand())
                {
                    if (!copyParameters)
                        return action(command);
                    command.CommandText = m_command.CommandText;
                    command.CommandType = m_command.CommandType;
                    var pairs = m_command.Parameters.Cast<SqlParameter>().Select(p => new { Source = p, Target = ToProviderParameter(command, p) }).ToList();
                    pairs.ForEach(pair => command.Parameters.Add(pair.Target));
                    if (command.CommandType == CommandType.StoredProcedure)
                        foreach (IDataParameter missing in GetProcedureParameters(command.CommandText).Where(d => !pairs.Any(pair => SameName(pair.Source.ParameterName, d.ParameterName))))
                        {
                            IDbDataParameter parameter = command.CreateParameter();
                            parameter.ParameterName = missing.ParameterName;
                            parameter.Direction = missing.Direction;
                            parameter.Value = DBNull.Value;
                            command.Parameters.Add(parameter);
                        }
                    T result = action(command);
                    foreach (var pair in pairs.Where(pair => pair.Source.Direction != ParameterDirection.Input))
                        pair.Source.Value = ConvertOutput(pair.Target.Value, pair.Source.DbType);
                    return result;
                }
            }
            catch (DbException e)
            {
                throw new DataException(e.Message, e);
            }
        }

        private static IDbDataParameter ToProviderParameter(IDbCommand command, SqlParameter source)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = source.ParameterName;
            parameter.Direction = source.Direction;
            if (source.Direction == ParameterDirection.Input)
                parameter.Value = ToDbValue(source.Value);
            else
                parameter.DbType = source.DbType;
            return parameter;
        }

        private static object ConvertOutput(object value, DbType dbType)
        {
            if (value == null || value is DBNull)
                return value;
            switch (dbType)
            {
                case DbType.Boolean: return Convert.ToBoolean(value);
                case DbType.Int32: return Convert.ToInt32(value);
                case DbType.Int64: return Convert.ToInt64(value);
                case DbType.String: return Convert.ToString(value);
                default: return value;
            }
        }

        internal static bool SameName(string a, string b)
        {
            return string.Equals(a.TrimStart('@', '?'), b.TrimStart('@', '?'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A Key goes as its Value, an enum as its number, null as DBNull.</summary>
        internal static object ToDbValue(object value)
        {
            if (value is Key)
                value = ((Key)value).Value;
            if (value != null && value.GetType().IsEnum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            return value ?? DBNull.Value;
        }

        public void Dispose() { m_connection.Dispose(); }
    }
}
