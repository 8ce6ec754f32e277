using System;
using System.Diagnostics.CodeAnalysis;

using BLToolkit.EditableObjects;

namespace DomainModel.Core
{
    /// <summary>
    /// A Special IEntityReference which represents a NULL Entity
    /// It is a singleton for each DomainEntity type, and has
    /// HasValue = false.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public sealed class NullProxy<T> : IEntityReference<T>, ISupportsKey where T : DomainEntity
    {
        /// <summary>
        /// A static field of a generic class exists once per closed type, so each T has its own
        /// single instance.
        /// </summary>
        private static readonly NullProxy<T> s_instance;

        static NullProxy()
        {
            s_instance = new NullProxy<T>();
        }
        /// <summary>
        /// Private, so Instance is the only way to get one.
        /// </summary>
        private NullProxy() {}

        T IEntityReference<T>.Value {
            get { return null; }
        }

        bool IEntityReference<T>.HasValue {
            get { return false; }
        }

        bool IEntityReference<T>.IsDirty {
            get { return false; }
        }

        /// <summary>
        /// Reports loaded because there is nothing to fetch. Value is always null.
        /// </summary>
        bool IEntityReference<T>.IsLoaded {
            get { return true; }
        }

        /// <summary>
        /// Makes this reference compatible with KeyList binding.
        /// </summary>
        Key BLToolkit.EditableObjects.ISupportsKey.ID {
            // Makes the null reference carry Key.InvalidKey in key lists.
            get { return Key.InvalidKey; }
        }

        /// <summary>
        /// Gets an instance of the NullProxy for the specified type.
        /// </summary>
        public static NullProxy<T> Instance {
            get { return s_instance; }
        }
    }
}
