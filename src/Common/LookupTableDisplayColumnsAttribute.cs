using System;

namespace DomainModel.Core.Common
{
    /// <summary>
    /// An Enum can use the <c>LookupTableDisplayColumns</c> attribute to indicate all columns in the database
    /// table to be traversed when a user is searching.  Otherwise, just the <c>Name</c> column will be selected. 
    /// Applies to LookupLists only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class LookupTableDisplayColumnsAttribute : Attribute
    {
        /// <summary>
        /// The name of the table column(s) to search on.
        /// </summary>
        public readonly string DisplayColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupTableDisplayColumnsAttribute"/> class.
        /// </summary>
        /// <param name="displayColumns">The name of the table column(s) to search on.</param>
        public LookupTableDisplayColumnsAttribute(string displayColumns)
        {
            // The string is stored as given; nothing here splits or checks the column names it
            // lists.
            DisplayColumns = displayColumns;
        }
    }
}
