using System;

namespace DomainModel.Core.Common
{
    /// <summary>
    /// An Enum can use the <c>LookupTableNoSortAttribute</c> attribute to indicate that the database results
    /// should *NOT* be sorted by name in the output. Useful if a database table has a sort order specified.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public sealed class LookupTableNoSortAttribute : Attribute
    {
    }
}
