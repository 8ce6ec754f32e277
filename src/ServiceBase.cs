using System;

using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.Aspects;

using DomainModel.Core.DataAccess;

namespace DomainModel.Core
{
	/// <summary>
	/// Base class for services tied to service models (and domain models).
	/// </summary>
	[Interceptor(typeof(TransactionManagementInterceptor), InterceptType.All)]
	[Serializable]
	public abstract class ServiceBase : DomainModelServiceBase, IServiceModelBoundObject
	{
		/// <summary>
		/// Not serialized, so this is null after deserialization.
		/// </summary>
		[NonSerialized]
		private ServiceModel m_serviceModel;

		/// <summary>
		/// Initialize the service - do not make this public: all services of a type must 
		/// be created with the specified <see cref="ServiceModel"/>.
		/// </summary>
		/// <param name="ctx">Init context whose first parameter is the <see cref="ServiceModel"/> associated with this service.</param>
		protected ServiceBase(InitContext ctx) : base(ctx)
		{
			// This is null when the first init parameter is a DomainModel rather than a
			// ServiceModel.
			m_serviceModel = ctx.Parameters[0] as ServiceModel;
		}

		/// <summary>
		/// Gets the service model on which the current service depends.
		/// </summary>
		/// <value>
		/// Returns an instance of the <see cref="ServiceModel"/> class.
		/// </value>
		protected ServiceModel ParentServiceModel
		{
			get { return m_serviceModel; }
		}

		ServiceModel IServiceModelBoundObject.ParentServiceModel
		{
			get { return m_serviceModel; }
		}

		/// <summary>
		/// This needs a service model. A service built only from a DomainModel throws
		/// NullReferenceException here.
		/// </summary>
		DomainModel IServiceModelBoundObject.ParentDomainModel
		{
			get { return m_serviceModel.ParentDomainModel; }
		}
	}
}
