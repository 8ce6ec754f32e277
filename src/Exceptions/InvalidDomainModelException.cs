/*
 * Sealed system exception for a domain model mismatch, whose parameterless constructor supplies a
 * default message through the string constructor.
 */
using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public sealed class InvalidDomainModelException : BusinessSystemException
   {
      public InvalidDomainModelException()
         : this("Domain Model mismatch.") { }

      public InvalidDomainModelException(string message)
         : base(message) { }

      private InvalidDomainModelException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }
   }
}
