/*
 * Reports a value rejected as a named kind of data, keeping both as fields.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class InvalidDataException : BusinessLogicException
   {
      public readonly string DataName;
      public readonly object Value;

      /// <summary>
      /// For dataName "age" and value -1 the message reads '-1' is not a valid age.
      /// </summary>
      public InvalidDataException(string dataName, object value)
         : base(string.Format("'{0}' is not a valid {1}.", value, dataName))
      {
         DataName = dataName;
         Value = value;
      }

      private InvalidDataException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }
   }
}
