/*
 * Serializable exception derived from ApplicationException whose constructors pass every argument
 * straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class BusinessSystemException : ApplicationException
   {
      public BusinessSystemException(string message)
         : base(message) { }

      public BusinessSystemException(string message, Exception inner)
         : base(message, inner) { }

      /// <summary>
      /// The runtime calls this when deserializing, and the sealed InvalidDomainModelException
      /// chains its own serialization constructor here.
      /// </summary>
      protected BusinessSystemException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }
   }
}
