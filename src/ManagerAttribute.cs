using System;

namespace DomainModel.Core
{
    /// <summary>
    /// An Attribute that defines the manager associated with a given
    /// DomainEntity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class,AllowMultiple=false, Inherited=true)]
    public sealed class ManagerAttribute : Attribute
    {
        /// <summary>
        /// The type of the IManager for this DomainEntity.
        /// </summary>
        public readonly Type ManagerType;

        /// <summary>
        /// Inherited is true, so a subclass without its own attribute uses its base entity's
        /// manager.
        /// </summary>
        public ManagerAttribute( Type managerType )
        {
            this.ManagerType = managerType;
        }
    }
}
