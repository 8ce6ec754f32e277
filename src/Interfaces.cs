using DomainModel.Core;
using DomainModel.Core.DataAccess;

using BLToolkit.EditableObjects;

namespace DomainModel.Core {
  //EntityReferences provide lazy-loading functionality for single references.
  //They are also pdated by the persistent manager when the reference object is
  //updated.  The interface is careful not to provide write access.
  public interface IEntityReference<D> : ISupportsKey
    where D : DomainEntity {
    //Provides access to the referenced entity, loading it if necessary.
    D Value { get; }
    //Returns true if there is a referenced entity.
    bool HasValue { get; }
    //Returns true if the cached value has been modified.
    bool IsDirty { get; }
    //Returns true if the cahced value has been loaded.
    bool IsLoaded { get; }
  }
  //ListProxies provide lazy-loading functionality for collections of objects.
  //They also allow navigation into the child objects of an entity without having
  //to materialize an actual collection. The interface is careful not to provide write access.
  public interface IListProxy<T> : System.Collections.Generic.IEnumerable<T> {
    /// <summary>
    /// The materialized list behind the proxy; reading it may force the lazy load that IsListLoaded
    /// reports.
    /// </summary>
    System.Collections.Generic.IList<T> List { get; }
    bool IsListLoaded { get; }
    //The list proxy allows indexing to access a specific object of the entity.  The
    //two indexers support both a numerical index as well as an Entity Key index.
    T this[int index] { get; }
    /// <summary>
    /// Looks an item up by its entity Key rather than by position, so callers need not know the
    /// list order.
    /// </summary>
    T this[Key id] { get; }
    //Returns the total number of items in the proxied collection.
    int Count { get; }
    //Returns true if there are uncommitted changes to the list proxy.
    bool IsDirty { get; }
    //Provides access to a sorted list.
    System.Collections.Generic.IList<T> GetSortedList();
    //Allows you to specify a custom comparer to be used when sorting the list.
    System.Collections.Generic.IList<T> GetSortedList(System.Collections.Generic.IComparer<T> comparer);
    //Items inserted into the proxy that have not yet been persisted.
    System.Collections.Generic.IList<T> NewItems { get; }
    //Items marked for deletion from the proxy.
    System.Collections.Generic.IList<T> DeletedItems { get; }
    //Existing items that have been modified.
    System.Collections.Generic.IList<T> ModifiedItems { get; }
    //Resets the list proxy to its original configuration.
    System.Collections.Generic.IList<T> Refresh();
  }
  /// <summary> 
  /// This interface will be implemented for each type of DomainObject
  /// in the system, where "DomainObject" means an object of a type derived from the
  /// DomainEntity base class.
  /// There are many methods that will be common to all objects that are derived from DomainEntity,
  /// and this Interface is a way of abstracting and labeling those common functions.
  /// </summary> 
  public interface IManager : System.IDisposable {
    /// <summary> 
    /// Return a list of all entities that can be managed by the manager.
    /// </summary>
    System.Collections.IList GetAll();
    //Returns a specific object instance given its key.
    DomainEntity this[Key id] { get; }
    //Returns a specific object instance given its key.  The parameter lazyLoad specifies
    //whether the returned object should be loaded completely or not.
    DomainEntity this[Key id, bool lazyLoad] { get; }
    //Persists the passed entity.
    void Update(DomainEntity obj);
  }
  /// <summary>
  /// Internal so only this assembly's managers can be asked to cache an entity.
  /// </summary>
  internal interface IManagerInternal {
    void EnsureCache(DomainEntity entity);
  }
  public interface ISaveable {
    //Saves the modified state of the entity.
    void Save();
  }
  public interface IServiceModelBoundObject {
    ServiceModel ParentServiceModel { get; }
    DomainModel ParentDomainModel { get; }
  }
  public interface IWarningSource {
    event EntityWarningHandler Warning;
  }
  /// <summary>
  /// Called by an entity proxy to produce the real entity it stands in for.
  /// </summary>
  public delegate T ResolveProxiedDomainEntityHandler<T>(DomainEntityProxyBase<T> proxy) where T : DomainEntity;
  /// <summary>
  /// Marked serializable so list proxies holding this resolver can be serialized with it.
  /// </summary>
  [System.Serializable]
  public delegate EditableList<T> ResolveProxiedListHandler<T>(EditableListProxy<T> proxy);
}
