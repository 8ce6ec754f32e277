using System;
using System.Reflection;
using BLToolkit.DataAccess;

using DomainModel.Core;
using DomainModel.Core.Context;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This attribute specifies which database to target (either the Client or MasterLocator) for
    /// the method at runtime.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class DatabaseTargetAttribute : Attribute
    {
        #region Public Fields

        /// <summary>
        /// The database type  that this attribute targets at runtime (either Master or Client).
        /// </summary>
        public readonly ConnectionType TargetDatabaseType;

        #endregion

        #region Constructor

        /// <summary>
        /// This constructor simply sets the TargetDatabaseType field to the specified type.
        /// </summary>
        /// <param name="targetType">The database type to target.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public DatabaseTargetAttribute(ConnectionType targetType) : base()
        {
            // Passed through from attribute arguments without checks, so any ConnectionType value
            // is accepted.
            this.TargetDatabaseType = targetType;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method will get the connection type of a method (by first looking at the method attributes on the method
        /// and then checking the type itself).
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public static ConnectionType GetConnectionType(MethodInfo entryPoint)
        {
            // Client is the default when neither the method nor its declaring class carries the
            // attribute.
            ConnectionType connType = ConnectionType.Client;

            // Let the method connection type target win.
            object[] methodAttributes = entryPoint.GetCustomAttributes(typeof(DatabaseTargetAttribute), true);
            // With inherited attributes included, the first one returned is used if more than one
            // is found.
            if (methodAttributes.Length > 0)
            {
                // It should only be one anyway.
                connType = (methodAttributes[0] as DatabaseTargetAttribute).TargetDatabaseType;
            }
            else
            {
                // Check the type (class) the method is declared in.
                object[] typeAttributes = entryPoint.DeclaringType.GetCustomAttributes(typeof(DatabaseTargetAttribute), true);
                // Only the declaring class is checked; a subclass's attribute does not apply to an
                // inherited method.
                if (typeAttributes.Length > 0)
                {
                    connType = (typeAttributes[0] as DatabaseTargetAttribute).TargetDatabaseType;
                }
            }

            return connType;
        }

        #endregion
    }
}
