using System;
using System.Collections;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using DomainModel.Core.DataAccess;
using DomainModel.Core.Exceptions;

namespace DomainModel.Core
{
    /// <summary>
    /// Manages the entities of type T for one DomainModel: reads them through the data accessor A,
    /// keeps the ones read in a cache, and persists them.
    /// </summary>
    public class DomainEntityManager<T, A> : IManager, IManagerInternal
            where T : DomainEntity
            where A : DataAccessorBase<T, A>
    {
        private DomainModel m_model;
        private A m_accessor;
        private DomainEntityCache<T> m_cache;

        /// <summary>
        /// DomainModel.GetManager passes the model as Parameters[0]; the accessor is made through
        /// TypeAccessor so its calls are intercepted.
        /// </summary>
        protected DomainEntityManager(InitContext ctx)
        {
            m_model = (DomainModel)ctx.Parameters[0];
            m_accessor = (A)TypeAccessor.CreateInstanceEx(typeof(A), DomainModel.CreateInitContext(m_model));
            m_cache = new DomainEntityCache<T>();
        }

        protected DomainModel ParentDomainModel
        {
            get { return m_model; }
        }

        protected A Accessor
        {
            get { return m_accessor; }
        }

        internal DomainEntityCache<T> Cache
        {
            get { return m_cache; }
        }

        public IList GetAll()
        {
            return m_accessor.SelectAll();
        }

        /// <summary>
        /// The cached entity, else the one the accessor selects; an unknown key throws
        /// EntityDoesNotExistException.
        /// </summary>
        public DomainEntity this[Key id]
        {
            get
            {
                T entity = m_cache[id] ?? m_accessor.SelectByKey(id);
                if (entity == null)
                    throw new EntityDoesNotExistException(id, typeof(T));
                return entity;
            }
        }

        public DomainEntity this[Key id, bool lazyLoad]
        {
            get { return this[id]; }
        }

        /// <summary>
        /// Stores the entity; afterwards it is no longer new, has no changes and is cached.
        /// </summary>
        public void Update(DomainEntity obj)
        {
            T entity = (T)obj;
            m_accessor.Update(entity);
            entity.IsNew = false;
            entity.AcceptChanges();
            m_cache.Add(entity);
        }

        void IManagerInternal.EnsureCache(DomainEntity entity)
        {
            m_cache.Add((T)entity);
        }

        public void Dispose()
        {
            m_cache.Dispose();
        }
    }

    /// <summary>
    /// A manager whose entities can be switched active or inactive.
    /// </summary>
    public class ActivatableDomainEntityManager<T, A> : DomainEntityManager<T, A>, IActivatableManager
            where T : DomainEntity
            where A : ActivatableDataAccessor<T, A>
    {
        protected ActivatableDomainEntityManager(InitContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Drops the cached entity, so the next read is fresh.
        /// </summary>
        public void ToggleActivation(Key id, bool isActive)
        {
            Accessor.ToggleActivation(id, isActive);
            Cache.Remove(id);
        }
    }
}
