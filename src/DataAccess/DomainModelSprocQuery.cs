using System;
using DomainModel.Core.DataAccess;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using System.Data;
using DomainModel.Core.Context;

namespace DomainModel.Core.DataAccess
{
	/// <summary>
	/// Provides a DataAccess layer for DomainModel that allows for stored procedure helper
	/// queries to be created. It maps the parameters to DomainModel's datamodel to easily
	/// access application parameters.
	/// </summary>
	/// <typeparam name="T">The return type of this query.</typeparam>
	/// <typeparam name="A">The return type of the associated mapper.</typeparam>
	public class DomainModelSprocQuery<T, A> : SprocQuery<T, A> 
	{
		/// <summary>
		/// Looks at mapping this DomainModel's parameters to maintain binding constraints.
		/// </summary>
		private DomainModel m_model;

		/// <summary>
		/// Constructs a new Query-type object out of the type arguments.
		/// </summary>
		/// <param name="model">The model that was used to create this query.</param>
		public DomainModelSprocQuery(DomainModel model)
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

		/// <summary>
		/// Processes any standard parameters - for example @Account_id, setting 
		/// the values of those parameters correctly if they're null.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		/// <returns>IDataParameter array</returns>
		protected override IDbDataParameter[] ProcessStandardParameters(IDbDataParameter[] parameters) 
		{
            if (parameters != null)
            {
                foreach (IDbDataParameter param in parameters)
                {
                    // Matching is case-insensitive and accepts both the underscored and plain
                    // forms of each name.
                    if ((string.Compare("@Account_ID", param.ParameterName, true) == 0)
                        || (string.Compare("@AccountID", param.ParameterName, true) == 0))
                    {
                        // Only null values are filled; DBNull or any value given by the caller is
                        // left as passed.
                        if (param.Value == null)
                        {
                            param.Value = DomainModelExecutionContext.Current.AccountID;
                        }
                    }
                    else if ((string.Compare("@User_ID", param.ParameterName, true) == 0)
                        || (string.Compare("@UserID", param.ParameterName, true) == 0))
                    {
                        if (param.Value == null)
                        {
                            param.Value = DomainModelExecutionContext.Current.UserID;
                        }
                    }
                    else if (string.Compare("@TimeZone", param.ParameterName, true) == 0)
                    {
                        if (param.Value == null)
                        {
                            // Sends the time zone code of the context's cached time zone, not the
                            // time zone object.
                            param.Value = DomainModelExecutionContext.Current.CurrentTimeZone.Code;
                        }
                    }
                }
            }

			// Defaults are filled before the base processing so it sees the completed values.
			return base.ProcessStandardParameters(parameters);
		}
	}
}
