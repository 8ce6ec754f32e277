using System;
using System.Runtime.Serialization;

namespace DomainModel.Core.Exceptions
{
   [Serializable]
   public class BusinessLogicException : ApplicationException
   {
      /// <summary>
      /// Root of the business-rule exceptions, as BusinessSystemException is of the system ones.
      /// </summary>
      public BusinessLogicException(string message)
         : base(message) { }

      public BusinessLogicException(string message, Exception inner)
         : base(message, inner) { }

      protected BusinessLogicException(SerializationInfo info, StreamingContext ctx)
         : base(info, ctx) { }

      /// <summary>
      /// A number that tells callers which rule was broken; 0 unless a subclass gives its own.
      /// </summary>
      public virtual int Code
      {
         get { return 0; }
      }
   }
}
