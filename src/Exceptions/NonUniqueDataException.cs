/*
 * Business-logic exception for a value that must be unique, recording what was duplicated in a
 * public field.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class NonUniqueDataException : BusinessLogicException
   {
      public readonly string NonUniqueData;

      /// <summary>
      /// The name "Email" gives the message "Email must be unique."; the second constructor uses
      /// the caller's text as the message instead.
      /// </summary>
      public NonUniqueDataException(string nonUniqueData)
         : base(string.Format("{0} must be unique.", nonUniqueData)) { NonUniqueData = nonUniqueData; }

      public NonUniqueDataException(string nonUniqueData, string friendlyErrorText)
         : base(friendlyErrorText) { NonUniqueData = nonUniqueData; }

      private NonUniqueDataException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }
   }
}
