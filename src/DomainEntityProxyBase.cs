using System;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using DomainModel.Core;
using DomainModel.Core.Diagnostics;

namespace DomainModel.Core
{
	/// <summary>
	/// Proxy of a single DomainEntity reference, resolved on demand.
	/// Can be (defined as a Public propert in a Business Object) and exposed to client code.
	/// </summary>
	/// <typeparam name="T">DomainEntity derived type of the proxied entity</typeparam>
	[Serializable()]
	public abstract class DomainEntityProxyBase<T> : EditableObject, IEntityReference<T>, ISupportsKey
						where T : DomainEntity
	{
		/// <summary>
		/// The model is not serialized, so it is null on a deserialized proxy unless it is assigned
		/// again.
		/// </summary>
		[NonSerialized]
		DomainModel m_model;

		EditableValue<Key> m_id;
		EditableValue<T> m_entity;
		protected ResolveProxiedDomainEntityHandler<T> m_handler;

		protected DomainEntityProxyBase()
		{
			m_model = DomainModel.Current;
			m_id = new EditableValue<Key>(Key.InvalidKey);
		}

		/// <summary>
		/// The model comes from the first init parameter when it is a DomainModel, otherwise from
		/// DomainModel.Current.
		/// </summary>
		protected DomainEntityProxyBase(InitContext ctx)
		{
			if (ctx != null
					&& ctx.Parameters != null
					&& ctx.Parameters.Length > 0
					&& ctx.Parameters[0] is DomainModel
			   )
			{
				m_model = (DomainModel)ctx.Parameters[0];
			}

			if (m_model == null)
			{
				m_model = DomainModel.Current;
			}

			m_id = new EditableValue<Key>(Key.InvalidKey);
		}

		[MemberMapper(typeof(KeyValueMemberMapper))]
		public Key ID
		{
			// A loaded entity's ID takes precedence over the stored key, so it tracks changes to
			// the entity.
			get
			{
				if (Entity != null)
				{
					return Entity.ID;
				}

				return IDValue;
			}
			protected set
			{
				// A null key is stored as Key.InvalidKey, so IDValue never holds null; changing
				// the key drops the cached entity so it is loaded again.
				if (value == null)
				{
					Entity = null;
					IDValue = Key.InvalidKey;
				}
				else if (value != IDValue)
				{
					Entity = null;
					IDValue = value;
				}
			}
		}

		public T Value
		{
			get
			{
				if (Entity != null)
				{
					return Entity;
				}

				// Nothing is loaded only when there is neither a key value nor a handler; a
				// handler is called even without a key.
				if (IDValue.Value == null && m_handler == null)
				{
					return null;
				}

				if (Entity == null)
				{
					Entity = LoadEntity();
				}

				return Entity;
			}
		}

		/// <summary>
		/// Gets the specified proxied entity without modifying the state of the current DomainModel
		/// or Business Object collection containing the ProxiedEntity.
		/// </summary>
		public T Peek()
		{
			if (Entity != null)
			{
				return Entity;
			}

			if (IDValue.Value == null)
			{
				return null;
			}

			IManager manager = m_model[typeof(T)];

			if (DomainModelTrace.TraceSwitch.TraceInfo)
			{
				DomainModelTrace.WriteLine("Peeking DomainEntityProxy<{0}>, ID='{1}' using Manager Type {2}",
												typeof(T).Name, IDValue.ToString(), manager.GetType().Name);
			}

			// The false argument is the non-modifying lookup the summary above describes, unlike
			// the manager call in LoadEntity.
			return (T)manager[IDValue, false];
		}

		public bool IsLoaded
		{
			// True only with both a key value and a cached entity.
			get { return IDValue.Value != null && Entity != null; }
		}

		public override void AcceptChanges()
		{
			// The key's own change state, and the entity loaded for it, are kept apart from the base
			// object and must be accepted or rejected together with it.
			m_id.AcceptChanges();
			m_entity.AcceptChanges();
			base.AcceptChanges();
		}

		public override void RejectChanges()
		{
			m_id.RejectChanges();
			m_entity.RejectChanges();
			base.RejectChanges();
		}

		public override bool IsDirty
		{
			get { return m_id.IsDirty || base.IsDirty; }
		}

		public bool HasValue
		{
			get { return !Key.IsInvalidOrNull(ID); }
		}

		public void RegisterHandler(ResolveProxiedDomainEntityHandler<T> handler)
		{
			m_handler = handler;
		}

		public Key OriginalID
		{
			get
			{
				object id = null;

				// Reads the key as it was before the last AcceptChanges.
				m_id.GetOriginalMemberValue(null, null, ref id);

				return (Key)id;
			}
		}

		public T OriginalValue
		{
			// Resolves the original key through the manager, which may load that entity.
			get { return (T)m_model[typeof(T)][OriginalID]; }
		}

		protected T Entity
		{
			get { return m_entity.Value; }
			set { m_entity.Value = value; }
		}

		protected Key IDValue
		{
			get { return m_id.Value; }
			set { m_id.Value = value; }
		}

		protected DomainModel ParentDomainModel
		{
			get { return m_model; }
		}

		protected virtual T LoadEntity()
		{
			if (m_handler != null)
			{
				if (DomainModelTrace.TraceSwitch.TraceInfo)
				{
					DomainModelTrace.WriteLine("Dereferencing DomainEntityProxy<{0}>, ID='{1}' using Delegate",
																typeof(T).Name, IDValue.ToString());
				}

				// The handler takes priority over the model's manager; the result is cached in
				// Entity.
				return (Entity = m_handler(this));
			}
			else
			{
				IManager manager = m_model[typeof(T)];

				if (DomainModelTrace.TraceSwitch.TraceInfo)
				{
					DomainModelTrace.WriteLine("Dereferencing DomainEntityProxy<{0}>, ID='{1}' using Manager Type {2}",
																typeof(T).Name, IDValue.ToString(), manager.GetType().Name);
				}

				return (Entity = (T)manager[IDValue]);
			}
		}

		#region IEntityReference<T> Members

		T IEntityReference<T>.Value
		{
			get { return Value; }
		}

		#endregion
	}
}
