using BLToolkit.EditableObjects;

using DomainModel.Core.DataAccess;

namespace DomainModel.Core.Searching {
  /// <summary>
  /// Count is the total number of matches, which can exceed the number of Items on the page
  /// returned.
  /// </summary>
  public interface IPagedSearchResult {
    System.Collections.IList Items { get; }
    int Count { get; }
  }
  public interface ISearchEngine {
    //Returns a new SearchSpecification instance with default values for the passed DomainModel.
    SearchSpecification GetNewSearchSpecification();
    //Performs the search specified by a SearchSpecification instance and returns all results.
    SearchResult Search(SearchSpecification spec);
  }
  //ISearchParameter represents an item of search criteria.
  public interface ISearchParameter {
    /// <summary>
    /// Name identifies the parameter; FriendlyName is the text to show users.
    /// </summary>
    string Name { get; }
    string FriendlyName { get; }
    DBField Field { get; }
    object Value { get; }
    Operator Operator { get; }
    void Clear();
    /// <summary>
    /// False after Clear, in which case the parameter adds no criteria to the search.
    /// </summary>
    bool HasValue { get; }
  }
  public interface ISearchParameterValue {
    string Value { get; }
  }
  public interface ISortAliasProvider {
    string UnderlyingValue { get; }
    string SortValue { get; }
  }
  /// <summary>
  /// Comparison applied between a parameter's field and its value. IsNull, IsNotNull, IsEmpty and
  /// IsNotEmpty take no value.
  /// </summary>
  public enum Operator {
    Equal, NotEqual, StartsWith, Contains, IsNull, In, IsNullOrEqual, IsEmpty, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, SoundsLike, NotIn, IsNotNull, IsNotEmpty
  }
  /// <summary>
  /// Exposes a parameter that restricts a search to entity keys.
  /// </summary>
  public interface ISupportsKeySearchParameter {
    SearchParameter<Key> IDParameter { get; }
  }
  public interface ISupportsUserSpecificSearch {
    void SetUserSpecificSearch();
  }
}
