using System;

using BLToolkit;
using BLToolkit.EditableObjects;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace DomainModel.Core
{
    /// <summary>
    /// A ReadOnlyDomainEntityProxy is intended for cases where not only can the referenced
    /// entity not be changed, but it could not be checked in anyway.
    /// 
    /// This class is automatically used in place of a DomainEntityProxy when there is no
    /// active Transaction.  When Reading DomainEntityProxies, a DomainEntityProxy is normally
    /// created.  through this proxy, it is possible to edit the referenced entity.  However,
    /// in the event of LazyLoading, if there is no active transction, the referenced
    /// entity could not be checked in anyway, creating a false sense that when a transaction
    /// is active, the entity could be checked in by this proxy.
    /// 
    /// WARNING: this is done primarily for robustness reasons, but also to protect against
    /// the situation where multiple DataAccessors are called within a single
    /// transaction.  In this case, each DataAccessor would call Database.Require( true ) before
    /// accessing the database.  This would result in the transaction stack having a zero
    /// depth after the first DataAccess in the lazyload, therefore the Default Transaction
    /// Context would be used for all subsequent DataAccesses in the method, potentially
    /// breaking the transaction completely.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public class ReadOnlyDomainEntityProxy<T> : DomainEntityProxyBase<T> where T : DomainEntity
    {
        /// <summary>
        /// Declares only a parameterless constructor. It does not have the ID and Value members,
        /// the change events or the InitContext constructor that DomainEntityProxy adds on the same
        /// base. A reference read through this type therefore exposes only what
        /// DomainEntityProxyBase offers.
        /// </summary>
        public ReadOnlyDomainEntityProxy(): base() {}
    }
}
