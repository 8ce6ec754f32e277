/*
 * Business-logic exception that names the fields whose values are invalid together, keeping those
 * names in a public array beside the message.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class InvalidDataCombinationException : BusinessLogicException
   {
      public readonly string[] InvalidDataFields;

      /// <summary>
      /// Calling with no arguments passes an empty array, so the list in the message is blank; only
      /// an explicit null gives &lt;Unspecified&gt;.
      /// </summary>
      public InvalidDataCombinationException(params string[] invalidDataFields)
         : base(string.Format("The combination of data in fields {0} is not valid.",
                              invalidDataFields == null ? "<Unspecified>" : string.Join(",", invalidDataFields)))
      {
         InvalidDataFields = invalidDataFields;
      }

      public InvalidDataCombinationException(string message, string[] invalidDataFields)
         : base(message) { InvalidDataFields = invalidDataFields; }

      private InvalidDataCombinationException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }
   }
}
