/*
 * Concrete sealed warning with no extra behaviour, built from a message and an optional source.
 */
using System;

namespace DomainModel.Core
{
   [Serializable]
   public sealed class GenericWarning : Warning
   {
      public GenericWarning(string message)
         : base(message, null)
      { }

      public GenericWarning(string message, string source)
         : base(message, source)
      { }
   }
}
