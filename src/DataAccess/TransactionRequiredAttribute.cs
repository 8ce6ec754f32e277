using System;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This attribute denotes that the method needs a explicit transaction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TransactionRequiredAttribute : Attribute
    {
        #region Constructor

        /// <summary>
        /// A marker attribute with no data; its presence on the method is what matters.
        /// </summary>
        public TransactionRequiredAttribute()
            : base()
        {
        }

        #endregion
    }
}
