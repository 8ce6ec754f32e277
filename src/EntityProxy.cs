/*
 * Lazy references to a domain entity by key, bound to a domain model. The base checks the key at
 * construction. On the first read of Value it asks the model's manager for T, indexed by that key,
 * and caches the result. EntityProxy adds nothing to the base. DescribedEntityProxy also exposes
 * the referenced entity's description, loading the entity if needed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using BLToolkit.EditableObjects;

namespace DomainModel.Core
{
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public abstract class EntityProxyBase<T> : DomainModelBoundObject, IEntityReference<T>, ISupportsKey
            where T : DomainEntity
    {
        private Key m_id;
        private T m_entity;

        protected EntityProxyBase(DomainModel dm, Key id) : base(dm)
        {
            // An invalid or null key is refused here, which is why HasValue can answer true
            // without checking.
            if ( Key.IsInvalidOrNull(id) )
                throw new ArgumentException("Key must be valid");
            m_id = id;
        }

        #region EntityReference<T> Members
        T IEntityReference<T>.Value { get {
                // The entity is fetched once. A null result is not cached, so a later read asks
                // the manager again.
                if ( m_entity == null )
                        m_entity = (T)this.ParentDomainModel[typeof(T)][m_id];
                return m_entity;
            } }

        bool IEntityReference<T>.HasValue { get { return true; } }
        bool IEntityReference<T>.IsDirty { get { throw new NotSupportedException(); } }
        bool IEntityReference<T>.IsLoaded { get { return m_entity != null; } }
        #endregion // EntityReference Members

        #region ISupportsID


        public Key ID { get { return m_id; } }

        #endregion ISupportsID
    }

    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public sealed class EntityProxy<T> : EntityProxyBase<T>
            where T : DomainEntity
    {
        internal EntityProxy( DomainModel dm, Key id ) : base(dm, id) {}
    }

    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public sealed class DescribedEntityProxy<T> : EntityProxyBase<T>, IDescribedEntityReference<T>
            where T : DomainEntity
    {
        internal DescribedEntityProxy( DomainModel dm, Key id ) : base(dm, id)
        {
            // The interface is checked by name at run time because T is not constrained to
            // IDescriptionSource.
            if ( typeof(T).GetInterface("IDescriptionSource") == null )
                throw new ArgumentException("Type must support IDescriptionSource");
        }

        #region IDescribedEntityReference<T> Members
        string IDescribedEntityReference<T>.Description { get { return ((IDescriptionSource)((IEntityReference<T>)this).Value).Description; } }
        #endregion
    }
}
