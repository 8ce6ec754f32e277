using DomainModel.Core.DataAccess;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace DomainModel.Core.DataAccess
{
	/// <summary>
	/// Provides a DataAccess layer for DomainModel that allows for SQL helper
	/// queries to be created. It maps the parameters to DomainModel's datamodel to easily
	/// access application parameters.
	/// </summary>
	/// <typeparam name="T">The return type of this query.</typeparam>
	/// <typeparam name="A">The return type of the associated mapper.</typeparam>
	public class DomainModelSqlQuery<T, A> : SqlQuery<T, A> 
	{
		/// <summary>
		/// Looks at mapping this DomainModel's parameters to maintain binding constraints.
		/// </summary>
		private DomainModel m_model;

		/// <summary>
		/// Constructs a new Query-type object out of the type arguments.
		/// </summary>
		/// <param name="model">The model that was used to create this query.</param>
		public DomainModelSqlQuery(DomainModel model)
		{
			m_model = model;
		}

		/// <summary>
		/// Gets the parameter objects that should be mapped to this query.
		/// </summary>
		/// <value>The map parameters.</value>
		protected override object[] MapParameters
		{
			get
			{
				// The model is the single mapping source, so parameters bind from its members.
				return new object[] { m_model };
			}
		}
	}
}
