using System;
using System.Collections.Generic;

namespace DomainModel.Core
{
    /// <summary>
    /// Defines an object which provides data for the EntityWarning event.
    /// </summary>
    [Serializable]
    public sealed class EntityWarningEventArgs : EventArgs
    {
        private WarningList m_warnings;

        /// <summary>
        /// Constructs a new EntityWarningEventArgs object with the specified list of warnings.
        /// </summary>
        public EntityWarningEventArgs( IEnumerable<Warning> warnings )
        {
            // Copies the warnings, so later changes to the source sequence do not reach handlers.
            // A null sequence throws. Handlers can still change this copy.
            m_warnings = new WarningList(warnings);
        }


        /// <summary>
        /// Gets the list of warnings being sent with notification.
        /// </summary>
        public WarningList Warnings
        {
            get { return m_warnings; }
        }
    }

}
