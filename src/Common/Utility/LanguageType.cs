/*
 * Names the two source languages, CSharp and VB, that a value can select.
 */
using DomainModel.Core.DataAccess;

namespace DomainModel.Core.Common.Utility {
   public enum LanguageType {
    CSharp, VB
  }
}
