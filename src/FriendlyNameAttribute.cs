using System;

namespace DomainModel.Core
{
    /// <summary>
    /// The name, and plural name, a DomainEntity type shows to people.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public readonly string Name;

        public readonly string PluralName;

        /// <summary>
        /// Without a plural name, the plural is the name plus "s".
        /// </summary>
        public FriendlyNameAttribute( string name ) : this( name, name + "s" ) { }

        public FriendlyNameAttribute( string name, string pluralName )
        {
            this.Name = name;
            this.PluralName = pluralName;
        }
    }
}
