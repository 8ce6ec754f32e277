using System;

using BLToolkit.Aspects;
using BLToolkit.Reflection;

using DomainModel.Core.DataAccess;

namespace DomainModel.Core
{
	/// <summary>
	/// Provides a base class for services that are independant from services models.
	/// </summary>
	[Serializable]
	[Interceptor(typeof(TransactionManagementInterceptor), InterceptType.All)]
	public abstract class DomainModelServiceBase
	{
		/// <summary>
		/// Not serialized, so a deserialized service has no domain model until a constructor sets
		/// one again.
		/// </summary>
		[NonSerialized]
		private DomainModel m_model;

		/// <summary>
		/// Initialize with the init context which must have only one parameter of type <see cref="DomainModel"/> or <see cref="ServiceModel"/>.
		/// </summary>
		/// <param name="ctx">init context</param>
		protected DomainModelServiceBase(InitContext ctx)
		{
			// ... or take the parent service model's domain model
			if(ctx.Parameters[0] is DomainModel)
			{
				// Only the first init parameter is read, so an empty parameter array throws here.
				m_model = (DomainModel)ctx.Parameters[0];
			}
			else if(ctx.Parameters[0] is ServiceModel)
			{
				// Any other first parameter type leaves the model null.
				m_model = ((ServiceModel)ctx.Parameters[0]).ParentDomainModel;
			}
		}

		/// <summary>
		/// Initializes the service with specific model
		/// </summary>
		/// <param name="model">Domain model</param>
		protected DomainModelServiceBase(DomainModel model)
		{
			m_model = model;
		}

		/// <summary>
		/// Gets parent domain model instance
		/// </summary>
		protected DomainModel ParentDomainModel
		{
			get { return m_model; }
		}
	}
}
