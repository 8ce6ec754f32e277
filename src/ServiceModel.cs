using System;
using System.Diagnostics;

using BLToolkit.EditableObjects;
using BLToolkit.Reflection;

namespace DomainModel.Core
{
	/// <summary>
	/// Base for a domain service model
	/// </summary>
	/// <remarks><para>
	/// A <see cref="ServiceModel"/> is the basis for operating in memory over a set/tree of <see cref="DomainEntity"/> 
	/// root entity objects.  All access to the domain's data and business rules must go
	/// through a class derived from <see cref="ServiceModel"/>.  A distinct <see cref="ServiceModel"/> includes a root entity
	/// and all of the entities reachable (via parent/child and reference relationships) from that root entity either 
	/// now or during the lifetime of that root -- any entities reachable from one root are not reachable from any
	/// other root entities owned by another <see cref="ServiceModel"/>.
	/// </para>
	/// <para>
	/// An instance can carry over existing entities from another
	/// context (by using an <see cref="DomainEntity.EntityGraphReference"/>), but only if that other context is still alive
	/// and if the carried object is still considered to be fruitfully related to the root of the new context. 
	/// Otherwise the carried over entity and all of its fruitfully related 
	/// entities are disowned by the parent context and re-homed in the new context.
	/// </para></remarks>
	public abstract class ServiceModel : IDisposable, ISupportsKey
	{
		/// <summary>
		/// This is assigned a fresh Guid per instance and returned by ID.
		/// </summary>
		private Key m_id;
		private DomainModel m_model;
		private bool m_disposeModel;

		/// <summary>
		/// Must be overriden to provide the default dependency injection scope hierarchy.
		/// </summary>
		/// <returns>A new instance of a <see cref="DomainModel"/> reference.</returns>
		protected abstract DomainModel CreateDefaultModel();

		/// <summary>
		/// Initializes the context using the provided <see cref="DomainModel"/>.
		/// If the model reference is <b>null</b>, then the default domain model is lazy-instantiated if or when needed.
		/// </summary>	
		/// <param name="dm">Shared <see cref="DomainModel"/> object</param>
		protected ServiceModel(DomainModel dm)
		{
			m_id = new Key(Guid.NewGuid());
			m_model = dm;
			// A supplied model is shared and left to its owner; only a default model created here
			// is disposed along with this service model.
			m_disposeModel = dm == null;
		}

		/// <summary>
		/// Initializes a new service model without a domain model initiated.
		/// </summary>
		protected ServiceModel() : this(null) { }

		/// <summary>
		/// Returns a reference to a service to use within the domain model's scope.
		/// </summary>
		/// <remarks>
		/// This can be thought of as a warmer equivalent to instantiating a new object with the <b>new</b> keyword, as it is
		/// potentially dependency injected inside the domain model, as well as being referenceable by <see cref="IServiceModelBoundObject.ParentServiceModel"/>.
		/// Any <see cref="ServiceBase"/>-derived class can navigate to it's calling service.
		/// </remarks>
		/// <typeparam name="T">Registered service type</typeparam>
		/// <returns>A new instance of an object that can service requests.</returns>
		[DebuggerStepThrough]
		public T GetService<T>() where T : ServiceBase { return (T)this.GetService(typeof(T)); }

		/// <summary>
		/// Returns a reference to a service to use within the domain model's scope.
		/// </summary>
		/// <remarks>
		/// This can be thought of as a warmer equivalent to instantiating a new object with the <b>new</b> keyword, as it is
		/// potentially dependency injected inside the domain model, as well as being referenceable by <see cref="IServiceModelBoundObject.ParentServiceModel"/>.
		/// Any <see cref="ServiceBase"/>-derived class can navigate to it's calling service.
		/// </remarks>
		/// <param name="serviceType">Registered service type, or sub-class thereof</param>
		/// <returns>A new instance of an object that can service requests.</returns>
		public ServiceBase GetService(Type serviceType)
		{
			// The service model passes itself as the only init parameter, so ServiceBase
			// constructors can resolve both the service model and its domain model from it.
			InitContext ctx = new InitContext { Parameters = new object[] { this } };
			// This returns null when the created type does not derive from ServiceBase.
			return TypeAccessor.CreateInstanceEx(serviceType, ctx) as ServiceBase;
		}

		/// <summary>
		/// Gets the domain model instance
		/// </summary>
		public DomainModel ParentDomainModel
		{
			get
			{
				// The unlocked check skips the lock once a model exists.
				if(m_model == null)
				{
					lock(this)
					{
						// This is checked again because another thread may have created the model
						// while this one waited for the lock.
						if(m_model == null)
						{
							m_model = this.CreateDefaultModel();
							// A lazily created default model is always owned, so Dispose releases
							// it.
							m_disposeModel = true;
						}
					}
				}
				return m_model;
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			// A lazy model that was never requested is not created just to be disposed.
			if(m_disposeModel && m_model != null) m_model.Dispose();
		}

		#region ISupportsKey Members

		/// <inheritdoc />
		public Key ID { get { return m_id; } }

		#endregion
	}
}
