/*
 * Defines the contracts for building SQL. Sources name a table with its join kind and alias, and
 * preambles emit SQL by position. Providers decide whether they apply, build a WHERE clause and
 * list the joins they need.
 */
using BLToolkit.EditableObjects;

using DomainModel.Core.Searching;

namespace DomainModel.Core.DataAccess {
  public interface IFrom {
    string FromName { get; }
    string JoinClause { get; }
    JoinType Join { get; }
    string Alias { get; }
    string ToString();
  }
  public interface IPreamble : IFrom {
    /// <summary>
    /// The index and total let an implementation vary its output by its place among all preambles.
    /// </summary>
    string GetSQL(int index, int total);
  }
  public interface IWherePredicateProvider {
    bool IsApplicable(DomainModel dm, SearchSpecification spec);
    string CreateWhereClause(DomainModel dm, SearchSpecification spec);
    IFrom[] GetRequiredJoins(DomainModel dm, SearchSpecification spec);
  }
  public enum JoinType { Inner, LeftOuter, RightOuter, OuterApply, CrossApply }

  /// <summary>
  /// Takes a where clause and returns rewritten text.
  /// </summary>
  public delegate string MapTableNameDelegate(string whereClause);
}
