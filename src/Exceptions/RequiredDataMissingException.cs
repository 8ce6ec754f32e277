/*
 * Business-logic exception for a required field that was not given, storing the field name in a
 * public field next to the message.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class RequiredDataMissingException : BusinessLogicException
   {
      public readonly string RequiredData;

      /// <summary>
      /// For "Name" the message reads "Required field Name has not been specified."
      /// </summary>
      public RequiredDataMissingException(string requiredData)
         : base(string.Format("Required field {0} has not been specified.", requiredData))
      {
         RequiredData = requiredData;
      }

      private RequiredDataMissingException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }

      public RequiredDataMissingException(string message, string requiredData)
         : base(message)
      {
         RequiredData = requiredData;
      }
   }
}
