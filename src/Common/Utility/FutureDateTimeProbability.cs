/*
 * Orders four certainty levels, from DefinitelyNo through Indeterminate and Likely to
 * DefinitelyYes.
 */
namespace DomainModel.Core.Common.Utility {
  public enum FutureDateTimeProbability { DefinitelyNo, Indeterminate, Likely, DefinitelyYes }
}
