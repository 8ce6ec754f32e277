using System;

using BLToolkit;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace DomainModel.Core
{
    /// <summary>
    /// A Client with an empty or null Value may create an instance of this
    /// class.  They *must* set a valid DomainEntity beofre this object
    /// can be used.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification="Implements ISerializable")]
    public class DomainEntityProxy<T> : DomainEntityProxyBase<T> where T : DomainEntity
    {
        /// <summary>
        /// Handlers that check the ID before and after a change use IDChanging and IDChanged. Value
        /// has only ValueChanged.
        /// </summary>
        public event EventHandler ValueChanged;
        public event EventHandler IDChanged;
        public event EventHandler IDChanging;

        public DomainEntityProxy(): base() {}
        public DomainEntityProxy(InitContext ctx) : base(ctx) {}

        /// <summary>
        /// The ID of the value of this proxy
        /// </summary>
        [BLToolkit.Mapping.MemberMapper(typeof(KeyValueMemberMapper))]
        public new Key ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                // IDChanging fires before the base ID changes, so its handlers still read the old
                // key. IDChanged fires after the change.
                this.OnIDChanging();
                base.ID = value;
                this.OnIDChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DomainEntity that this proxy wraps
        /// </summary>
        /// <value>DomainEntity</value>
        public new T Value
        {
            get { return base.Value; }
            set {
                // A null entity is stored as Key.InvalidKey. The key and Entity are both assigned
                // before ValueChanged fires, so handlers see a matching pair.
                if ( value == null )
                    this.IDValue = Key.InvalidKey;
                else
                    this.IDValue = value.ID;

                this.Entity = value;
                this.OnValueChanged();
            }
        }


        protected void OnValueChanged()
        {
            // An event with no subscribers is null, and invoking it without this check would
            // throw.
            if ( this.ValueChanged != null )
                this.ValueChanged( this, EventArgs.Empty );
        }
        protected void OnIDChanged()
        {
            if ( this.IDChanged != null )
                this.IDChanged( this, EventArgs.Empty );
        }
        protected void OnIDChanging()
        {
            if ( this.IDChanging != null )
                this.IDChanging( this, EventArgs.Empty );
        }
    }
}
