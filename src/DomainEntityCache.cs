using System;
using System.Collections.Generic;

using DomainModel.Core.Diagnostics;

namespace DomainModel.Core
{
    /// <summary>
    /// This is a basic cache for holding DomainEntities of the same type.  This EntityCache
    /// will do nothing with the entities (will not sync them up or weigh different items).
    /// </summary>
    internal class DomainEntityCache<T> : IDisposable where T : DomainEntity
    {
        #region Nested classes

        /// <summary>
        /// This class allows us to encapsulate an entity and store extra
        /// information about it (such as the last time it was accessed) to
        /// help allow the cache to determine which item to call Unload() on.
        /// </summary>
        private class CachedEntity<D> where D : DomainEntity
        {
            #region Private Fields

            /// <summary>
            /// The time this entity was cached.
            /// </summary>
            private DateTime m_cachedTime;

            #endregion

            #region Public Fields

            /// <summary>
            /// The entity in our cache.
            /// </summary>
            public readonly D Entity;

            #endregion

            #region Constructor

            /// <summary>
            /// Default constructor sets the entity.  The cachedTime is set
            /// to the current time.
            /// </summary>
            public CachedEntity(D entity)
            {
                this.Entity = entity;
                // The same field serves as both cache time and last access, so it starts at
                // creation.
                this.m_cachedTime = DateTime.Now;
            }

            #endregion

            #region Public Methods

            /// <summary>
            /// This method will update the last accessed time to the current time.
            /// </summary>
            public void UpdateLastAccessed()
            {
                this.m_cachedTime = DateTime.Now;
            }

            #endregion

            #region Public Properties

            /// <summary>
            /// This is a Read-Only Property that the cache will use to determine
            /// which Entity to release when it is full.
            /// </summary>
            public DateTime LastAccessedTime
            {
                get { return this.m_cachedTime; }
            }

            #endregion
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// The cache.   
        /// </summary>
        private Dictionary<object, CachedEntity<T>> m_cache;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.  Will default some members.
        /// </summary>
        public DomainEntityCache()
        {
            // Keyed by each entity's CacheKey, not by entity reference.
            m_cache = new Dictionary<object, CachedEntity<T>>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Will add a new entity to the cache (if it doesn't already exist).
        /// </summary>
        public void Add(T entity)
        {
            ICacheable cacheableEntity = entity;

            // A duplicate key only refreshes the access time; the stored entity is not replaced by
            // the new instance.
            if (this.m_cache.ContainsKey(cacheableEntity.CacheKey))
            {
                if (DomainModelTrace.TraceSwitch.TraceVerbose)
                {
                    DomainModelTrace.WriteLine("Entity type {0}, ID='{1}' is already cached.  Updating Last Accessed",
                        typeof(T).Name, entity.ID.ToString());
                }

                this.m_cache[cacheableEntity.CacheKey].UpdateLastAccessed();
                return;
            }

            if (DomainModelTrace.TraceSwitch.TraceVerbose)
            {
                DomainModelTrace.WriteLine("Adding Entity type {0}, ID='{1}' to cache.", typeof(T).Name, entity.ID.ToString());
            }

            // Reached only after the key check above, so Add here cannot throw for a duplicate
            // key.
            m_cache.Add(cacheableEntity.CacheKey, new CachedEntity<T>(entity));
        }

        /// <summary>
        /// This indexer allows us to pass in an id as the key and get back
        /// the correct Entity.  Returns NULL if the id isn't in the cache.
        /// </summary>
        public T this[object id]
        {
            get
            {
                // Unknown ids return null rather than throwing; a null id throws from the
                // dictionary.
                if (m_cache.ContainsKey(id))
                {
                    return m_cache[id].Entity;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Removes an item from the cache.
        /// </summary>
        public void Remove(T entity)
        {
            ICacheable cacheableEntity = entity;
            this.Remove(cacheableEntity.CacheKey);
        }

        /// <summary>
        /// Removes an item from the cache.
        /// </summary>
        public void Remove(object id)
        {
            // Removing an absent key is a no-op, but the trace line is written anyway.
            m_cache.Remove(id);
            if (DomainModelTrace.TraceSwitch.TraceVerbose)
            {
                DomainModelTrace.WriteLine("Removed Entity type {0}, ID='{1}' from cache.", typeof(T).Name, id.ToString());
            }
        }

        /// <summary>
        /// Determines if the entity is contained already.  This checks by ID.
        /// The ID must also be set in the entity.  If not, you will get an Exception.
        /// </summary>
        public bool Contains(T entity)
        {
            object key = ((ICacheable)entity).CacheKey;

            CachedEntity<T> cacheEntity;
            // Entries are never stored as null by Add, so a found key normally returns true.
            if (!this.m_cache.TryGetValue(key, out cacheEntity))
            {
                return false;
            }
            else
            {
                return cacheEntity != null;
            }
        }

        /// <summary>
        /// Determines if the key is contained already.  This checks by CacheKey.
        /// </summary>
        public bool ContainsKey(object key)
        {
            return this.m_cache.ContainsKey(key);
        }

        /// <summary>
        /// This method is just a shell over List<T>.Find(,).  
        /// </summary>
        public T Find(Predicate<T> predicate)
        {
            // An empty cache returns null without building the list.
            if (m_cache.Count == 0)
            {
                return null;
            }

            // Values are copied into a list first, so the result is the first match in dictionary
            // order, which is not guaranteed.
            List<T> finder = new List<T>();
            foreach (CachedEntity<T> ce in m_cache.Values)
            {
                finder.Add(ce.Entity);
            }

            return finder.Find(predicate);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// This will clear the internal cache.
        /// </summary>
        public void Dispose()
        {
            // Only the references are dropped; cached entities are not disposed.
            this.m_cache.Clear();
        }

        #endregion
    }
}
