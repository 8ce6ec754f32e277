// Stand-in for BLToolkit.Mapping (BLToolkit is not served): member mappers and the mapping of data
// readers and rows onto objects created through TypeAccessor.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Reflection;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MapIgnoreAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemberMapperAttribute : Attribute
    {
        public MemberMapperAttribute(Type memberMapperType) { MemberMapperType = memberMapperType; }

        public Type MemberMapperType { get; private set; }
    }

    public class MemberMapper
    {
        public string Name { get; private set; }

        public MemberAccessor MemberAccessor { get; private set; }

        internal PropertyInfo Property { get; private set; }

        internal void Init(PropertyInfo property)
        {
            Name = property.Name;
            Property = property;
            MemberAccessor = new MemberAccessor(property);
        }

        /// <summary>Sets the member from a database value, converted to the member's type.</summary>
        public virtual void SetValue(object o, object value)
        {
            MemberAccessor.SetValue(o, ConvertTo(value, MemberAccessor.Type));
        }

        public virtual object GetValue(object o) { return MemberAccessor.GetValue(o); }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || value is DBNull)
                return TypeAccessor.GetDefaultValue(type);
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, value);
            if (type == typeof(Guid))
                return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            return Convert.ChangeType(value, type);
        }
    }

    /// <summary>The columns of a data source, as Map reads them.</summary>
    public interface IMapDataSource
    {
        int Count { get; }
        string GetName(int index);
        object GetValue(int index);
    }

    public class DataReaderMapper : IMapDataSource
    {
        private readonly IDataReader m_reader;

        public DataReaderMapper(IDataReader reader) { m_reader = reader; }

        public int Count { get { return m_reader.FieldCount; } }

        public string GetName(int index) { return m_reader.GetName(index); }

        public object GetValue(int index) { return m_reader.IsDBNull(index) ? null : m_reader.GetValue(index); }
    }

    public class DataRowMapper : IMapDataSource
    {
        private readonly DataRow m_row;

        public DataRowMapper(DataRow row) { m_row = row; }

        public int Count { get { return m_row.Table.Columns.Count; } }

        public string GetName(int index) { return m_row.Table.Columns[index].ColumnName; }

        public object GetValue(int index) { return m_row.IsNull(index) ? null : m_row[index]; }
    }

    public class MapResultSet
    {
        public MapResultSet() { }

        public MapResultSet(Type objectType, IList list)
        {
            ObjectType = objectType;
            List = list;
        }

        public Type ObjectType { get; private set; }

        public IList List { get; private set; }

        public object[] Parameters { get; set; }
    }

    public static class Map
    {
        private static readonly ConcurrentDictionary<Type, MemberMapper[]> s_mappers = new ConcurrentDictionary<Type, MemberMapper[]>();

        /// <summary>The member mappers of the public properties not marked [MapIgnore].</summary>
        public static MemberMapper[] GetObjectMapper(Type type)
        {
            return s_mappers.GetOrAdd(TypeAccessor.GetUnderlyingType(type), t => t
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.GetIndexParameters().Length == 0 && !Attribute.IsDefined(p, typeof(MapIgnoreAttribute), true))
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First())
                .Select(CreateMapper)
                .ToArray());
        }

        private static int Depth(Type type) { return type == null ? 0 : 1 + Depth(type.BaseType); }

        private static MemberMapper CreateMapper(PropertyInfo property)
        {
            var attribute = (MemberMapperAttribute)Attribute.GetCustomAttribute(property, typeof(MemberMapperAttribute), true);
            var mapper = attribute == null ? new MemberMapper() : (MemberMapper)Activator.CreateInstance(attribute.MemberMapperType);
            mapper.Init(property);
            return mapper;
        }

        public static object DataReaderToObject(IDataReader reader, Type type, params object[] parameters)
        {
            return SourceToObject(new DataReaderMapper(reader), type, parameters);
        }

        public static object DataRowToObject(DataRow row, Type type, params object[] parameters)
        {
            return SourceToObject(new DataRowMapper(row), type, parameters);
        }

        internal static object SourceToObject(IMapDataSource source, Type type, object[] parameters)
        {
            var context = new InitContext { Parameters = parameters, IsDestination = true };
            object obj = TypeAccessor.CreateInstanceEx(type, context);
            var editable = obj as EditableObject;
            if (editable != null)
                editable.BeginMapping();
            SourceToExistingObject(source, obj);
            if (editable != null)
                editable.EndMapping(context);
            return obj;
        }

        /// <summary>Sets each member that has a column of the same name.</summary>
        internal static void SourceToExistingObject(IMapDataSource source, object obj)
        {
            MemberMapper[] mappers = GetObjectMapper(obj.GetType());
            for (int i = 0; i < source.Count; i++)
            {
                // Columns are matched only to the property name, ignoring case, so in this stub a
                // [MapField] alias on a member is never used to pick its column, unlike BLToolkit,
                // where MapField can tie a member to a column with a different name; a column with
                // no same-named property is skipped.
                MemberMapper mapper = mappers.FirstOrDefault(m => string.Equals(m.Name, source.GetName(i), StringComparison.OrdinalIgnoreCase));
                if (mapper != null)
                    mapper.SetValue(obj, source.GetValue(i));
            }
        }
    }
}
