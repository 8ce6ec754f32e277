/*
 * Defines base search rows that carry a key and a description and are tied to the domain model
 * passed as the first InitContext parameter. The late-bound variant loads the full entity for its
 * key through that domain model the first time it is asked for, and then caches it.
 */
namespace DomainModel.Core.Searching
{
    using System;
    using System.ComponentModel;

    using global::DomainModel.Core;

    using BLToolkit.EditableObjects;
    using BLToolkit.Mapping;
    using BLToolkit.Reflection;

    /// <summary>
    /// Represents a light weight domain entity suitable for searches.
    /// </summary>
    public abstract class LightWeightSearchEntity : DomainModelBoundEditableObject, ISupportsKey
	{
        [MemberMapper(typeof(KeyValueMemberMapper))]
        public abstract BLToolkit.EditableObjects.Key ID { get; }

        public abstract string Description{ get; }

        protected LightWeightSearchEntity(InitContext ctx)
            : base((ctx.Parameters != null && ctx.Parameters.Length > 0) ? ctx.Parameters[0] as DomainModel: null)
        {}

	}

    /// <summary>
    /// Represents a light weight domain entity that is repoulated on demand
    /// after construction from a domain entity that hydrates itself from 
    /// an iID.
    /// </summary>
    public abstract class LateBoundSearchEntity<D> : LightWeightSearchEntity, ISupportsKey
        where D : DomainEntity
    {
        private D m_entity;

        protected LateBoundSearchEntity(InitContext ctx)
            : base(ctx)
        { }


        public virtual D Entity
        {
            get
            {
                // The entity is loaded once per instance. If the lookup returns null, the field
                // stays null and the next access tries again.
                if (m_entity == null)
                {
                    Type type = GetManagerType();
                    // The interface is looked up by name. A type without an interface named
                    // IManager is used directly as an index into the domain model; any other type
                    // goes through GetManager.
                    if (type.GetInterface("IManager") == null)
                    {
                        m_entity = (D)this.ParentDomainModel[type][ID];
                    }
                    else
                    {
                        m_entity = (D)this.ParentDomainModel.GetManager(type)[ID];
                    }
                }

                return m_entity;
            }
        }

        protected virtual Type GetManagerType()
        {
            return typeof(D);
        }

        BLToolkit.EditableObjects.Key ISupportsKey.ID
        {
            get { return ID; }
        }
	}
}
