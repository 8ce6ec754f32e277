using System;

namespace DomainModel.Core.Exceptions
{
    [Serializable]
    public class AuthorizationException : BusinessLogicException
    {
        /// <summary>
        /// Authorization Exceoption
        /// </summary>
        public const int UNAUTHORIZED_ERROR_CODE = 4;

        public readonly string RequestedPermission;

        /// <summary>
        /// Example: "Edit" gives "Access to Edit Permission is denied".
        /// </summary>
        public AuthorizationException( string requestedPermission ) : base(string.Format("Access to {0} Permission is denied", requestedPermission ))
        {
            this.RequestedPermission = requestedPermission;
        }

        /// <summary>
        /// Our Numeric error code which flags the result of this exception.
        /// </summary>
        public override int Code
        {
            get { return AuthorizationException.UNAUTHORIZED_ERROR_CODE; }
        }
    }
}
