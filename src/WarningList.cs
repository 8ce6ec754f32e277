/*
 * A list of warnings that can also be indexed by source text.
 */
using System;
using System.Collections.Generic;

namespace DomainModel.Core
{
    /// <summary>
    /// A List of Warning objects.
    /// </summary>
    [Serializable]
    public sealed class WarningList : List<Warning>
    {
        public WarningList(IEnumerable<Warning> warnings ) : base( warnings )
        {
        }

        public WarningList()
        {
        }

        public Warning this[ string source]
        {
            get {
                // Find returns the first warning whose Source equals the text, or the default
                // value when none matches. With duplicate sources only the earliest is returned.
                return this.Find( delegate( Warning item ) {
                    return item.Source == source; } );
            }
        }
    }
}
