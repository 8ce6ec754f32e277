using System;

using BLToolkit;
using BLToolkit.EditableObjects;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace DomainModel.Core
{
    /// <summary>
    /// A Client with an empty or null Value may create an instance of this
    /// class.  They *must* set a valid DomainEntity beofre this object
    /// can be used.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public class DescribedDomainEntityProxy<T> : DomainEntityProxy<T>, IDescriptionSource, IDescribedEntityReference<T>, IEntityReference<T>, ISupportsKey
        where T : DomainEntity, IDescriptionSource
    {
        /// <summary>
        /// Holds the description only while the entity is not loaded.
        /// </summary>
        private string m_description;
        public DescribedDomainEntityProxy(): base() {}

        /// <summary>
        /// The description is basically a cache.  It is never stored to the database,
        /// it is set as a side effect of a database read operation or set when the
        /// value for the proxy is assigned.
        /// </summary>
        public string Description
        {
            get {
                // Once the entity is loaded, its own Description is returned and m_description is
                // ignored. A value given to the setter is only visible while the proxy is
                // unloaded.
                if ( this.IsLoaded )
                    return this.Entity.Description;
                else
                    return m_description;
            }
            set { m_description = value; }
        }
        #region IEntityReference<T> Members

        /// <summary>
        /// Forwards to the public Value, so interface callers go through the same getter.
        /// </summary>
        T IEntityReference<T>.Value
        {
            get { return this.Value; }
        }

        #endregion

        #region ISupportsKey Members

        /// <summary>
        /// Makes this reference compatible with KeyList binding.
        /// </summary>
        Key BLToolkit.EditableObjects.ISupportsKey.ID
        {
            // Returns the ID declared with new in DomainEntityProxy, the one that raises the ID
            // events when set.
            get { return this.ID; }
        }

        #endregion
    }
}
