namespace DomainModel.Core.Searching
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using BLToolkit.EditableObjects;

	/// <summary>
	/// An item of search criteria whose ToString() is its WHERE clause text.
	/// </summary>
	public abstract class SearchParameterBase : ISearchParameter
	{
		/// <summary>
		/// {0} is the field and {1} the value, written as it is.
		/// </summary>
		protected const string UNQUOTED_WHERE_FORMAT = "{0} = {1}";

		private string m_name;
		private string m_friendlyName;
		private DBField m_field;
		private Operator m_operator;

		protected SearchParameterBase(string name, Operator op, DBField field)
			: this(name, op, null, field)
		{
		}

		protected SearchParameterBase(string name, Operator op, string friendlyName, DBField field)
		{
			if (!IsValidOperator(op))
				throw new ArgumentException(String.Format("Operator {0} is not valid for {1}.", op, name), "op");
			m_name = name;
			m_friendlyName = friendlyName;
			m_field = field;
			m_operator = op;
		}

		public string Name
		{
			get { return m_name; }
		}

		/// <summary>
		/// The name when no friendly name was given.
		/// </summary>
		public string FriendlyName
		{
			get { return m_friendlyName ?? m_name; }
		}

		public DBField Field
		{
			get { return m_field; }
		}

		public Operator Operator
		{
			get { return m_operator; }
		}

		public object Value
		{
			get { return ValueObject; }
		}

		public virtual bool HasValue
		{
			get { return ValueObject != null; }
		}

		public virtual void Clear()
		{
		}

		/// <summary>
		/// Restores the value the parameter was made with.
		/// </summary>
		public virtual void Reset()
		{
			Clear();
		}

		/// <summary>
		/// The WHERE clause text of this parameter.
		/// </summary>
		public override string ToString()
		{
			return CreateWhereClause(GetWhereFormat(), GetWhereValue());
		}

		protected virtual object ValueObject
		{
			get { return null; }
		}

		protected virtual bool IsValidOperator(Operator op)
		{
			return true;
		}

		protected string DBFieldName
		{
			get { return Field.HasTableName ? String.Format("{0}.{1}", Field.TableName, Field.FieldName) : Field.FieldName; }
		}

		protected virtual Type ParameterType
		{
			get { return typeof(object); }
		}

		/// <summary>
		/// The value as SQL text, without quotes.
		/// </summary>
		protected virtual string GetWhereValue()
		{
			return FormatValue(ValueObject);
		}

		/// <summary>
		/// {0} is the field and {1} the value, quoted where the value (a Key's own value) is text, a date,
		/// a Guid or a char.
		/// </summary>
		protected virtual string GetWhereFormat()
		{
			string q = IsQuoted ? "'" : "";
			switch (Operator)
			{
				case Operator.NotEqual: return "{0} <> " + q + "{1}" + q;
				case Operator.StartsWith: return "{0} LIKE '{1}%'";
				case Operator.Contains: return "{0} LIKE '%{1}%'";
				case Operator.GreaterThan: return "{0} > " + q + "{1}" + q;
				case Operator.GreaterThanOrEqual: return "{0} >= " + q + "{1}" + q;
				case Operator.LessThan: return "{0} < " + q + "{1}" + q;
				case Operator.LessThanOrEqual: return "{0} <= " + q + "{1}" + q;
				case Operator.In: return "{0} IN (" + q + "{1}" + q + ")";
				case Operator.NotIn: return "{0} NOT IN (" + q + "{1}" + q + ")";
				case Operator.IsNullOrEqual: return "({0} IS NULL OR {0} = " + q + "{1}" + q + ")";
				case Operator.SoundsLike: return "SOUNDEX({0}) = SOUNDEX(" + q + "{1}" + q + ")";
				case Operator.IsNull: return "{0} IS NULL";
				case Operator.IsNotNull: return "{0} IS NOT NULL";
				case Operator.IsEmpty: return "({0} IS NULL OR {0} = '')";
				case Operator.IsNotEmpty: return "({0} IS NOT NULL AND {0} <> '')";
				default: return IsQuoted ? "{0} = '{1}'" : UNQUOTED_WHERE_FORMAT;
			}
		}

		protected virtual string CreateWhereClause(string format, string value)
		{
			return String.Format(format, DBFieldName, value);
		}

		protected bool IsQuoted
		{
			get
			{
				Type type = ParameterType;
				if (type == typeof(Key))
				{
					Key key = ValueObject as Key ?? (ValueObject as IEnumerable<Key> ?? new Key[0]).FirstOrDefault();
					if (key != null && key.Value != null)
						type = key.Value.GetType();
				}
				return type == typeof(string) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(char);
			}
		}

		/// <summary>
		/// A string with each ' doubled, a date as MM/dd/yyyy hh:mm:ss tt, a bool as 1 or 0, an enum as
		/// its number, a Key as its value.
		/// </summary>
		protected static string FormatValue(object value)
		{
			if (value is Key)
				value = ((Key)value).Value;
			if (value is DateTime)
				return ((DateTime)value).ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is Enum)
				return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''");
		}
	}

	/// <summary>
	/// A parameter holding one value of a reference type.
	/// </summary>
	public class SearchParameter<T> : SearchParameterBase where T : class
	{
		private T m_value;
		private T m_initialValue;

		public SearchParameter(string name, Operator op, DBField field)
			: this(name, op, null, field)
		{
		}

		public SearchParameter(string name, Operator op, string friendlyName, DBField field)
			: this(name, op, friendlyName, field, null)
		{
		}

		public SearchParameter(string name, Operator op, string friendlyName, DBField field, T initialValue)
			: base(name, op, friendlyName, field)
		{
			m_value = m_initialValue = initialValue;
		}

		public new T Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		/// <summary>
		/// A string counts only when it is not empty.
		/// </summary>
		public override bool HasValue
		{
			get { return m_value != null && !"".Equals(m_value); }
		}

		public override void Clear()
		{
			m_value = null;
		}

		public override void Reset()
		{
			m_value = m_initialValue;
		}

		protected override object ValueObject
		{
			get { return m_value; }
		}

		protected override Type ParameterType
		{
			get { return typeof(T); }
		}
	}

	/// <summary>
	/// A parameter holding one value of a value type.
	/// </summary>
	public class ScalarSearchParameter<T> : SearchParameterBase where T : struct
	{
		private T? m_value;
		private T? m_initialValue;

		public ScalarSearchParameter(string name, Operator op, DBField field)
			: this(name, op, null, field, null)
		{
		}

		public ScalarSearchParameter(string name, Operator op, string friendlyName, DBField field, T? initialValue)
			: base(name, op, friendlyName, field)
		{
			m_value = m_initialValue = initialValue;
		}

		public new T Value
		{
			get { return m_value.GetValueOrDefault(); }
			set { m_value = value; }
		}

		public override void Clear()
		{
			m_value = null;
		}

		public override void Reset()
		{
			m_value = m_initialValue;
		}

		protected override object ValueObject
		{
			get { return m_value; }
		}

		protected override Type ParameterType
		{
			get { return typeof(T); }
		}
	}

	/// <summary>
	/// A parameter holding a list of values, matched with In or NotIn.
	/// </summary>
	public class MultiValueSearchParameter<T> : SearchParameterBase
	{
		private List<T> m_values = new List<T>();

		public MultiValueSearchParameter(string name, Operator op, DBField field)
			: this(name, op, null, field)
		{
		}

		public MultiValueSearchParameter(string name, Operator op, string friendlyName, DBField field)
			: base(name, op, friendlyName, field)
		{
		}

		public IList<T> Values
		{
			get { return m_values; }
		}

		public override void Clear()
		{
			m_values.Clear();
		}

		protected override object ValueObject
		{
			get { return m_values.Count > 0 ? m_values : null; }
		}

		protected override Type ParameterType
		{
			get { return typeof(T); }
		}

		protected override bool IsValidOperator(Operator op)
		{
			return op == Operator.In || op == Operator.NotIn;
		}

		/// <summary>
		/// The values joined by commas; the format quotes the first and the last.
		/// </summary>
		protected override string GetWhereValue()
		{
			string q = IsQuoted ? "'" : "";
			return String.Join(q + ", " + q, m_values.Select(value => FormatValue(value)).ToArray());
		}
	}
}
