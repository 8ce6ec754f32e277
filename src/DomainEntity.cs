using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Security;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Validation;
using DomainModel.Core.Context;
using DomainModel.Core.Diagnostics;
using Newtonsoft.Json;

namespace DomainModel.Core
{
    /// <summary>
    /// An object that can be persisted in the DomainModel.
    /// </summary>
    [Serializable]
    public abstract class DomainEntity : EditableObject, ISupportsKey, ISaveable, ICacheable
    {
        /// <summary>
        /// whether or not the object (and associated attributes) has been persisted.
        /// </summary>
        bool m_isNew;

        /// <summary>
        /// A reference back to the DomainModel where this entity came from.
        /// </summary>
        [NonSerialized]
        private DomainModel m_model;

        /// <summary>
        /// The unique ID of this <see cref="DomainEntity"/>.
        /// </summary>
        [PrimaryKey(0)]
        [MemberMapper(typeof(KeyValueMemberMapper))]
        public abstract Key ID { get; protected internal set; }

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEntity"/> class.
        /// </summary>
        /// <param name="ctx">The CTX.</param>
        protected DomainEntity(InitContext ctx)
        {
            // Entities built through this constructor start as persisted; IsNew must be set
            // explicitly for unsaved ones.
            m_isNew = false;
            // The model is taken only from the first parameter; without one, ParentDomainModel
            // stays null until set and no manager can be reached.
            if (ctx.Parameters != null && ctx.Parameters.Length > 0)
            {
                m_model = (DomainModel)ctx.Parameters[0];
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        [MapIgnore]
        public bool IsNew
        {
            get { return m_isNew; }
            protected internal set { m_isNew = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        [MapIgnore]
        public override bool IsDirty
        {
            // A new record always counts as dirty, so Save never skips one that has not yet been
            // stored.
            get { return this.IsNew || base.IsDirty; }
        }
        #endregion

        #region Virtuals

        /// <summary>
        /// Saves this instance.
        /// </summary>
        public virtual void Save()
        {
            // A clean record returns here without checking permission or validating.
            if (!this.IsDirty)
                return;

            // Permission is checked before validation, so a user without the role gets a
            // SecurityException even when the data is invalid.
            Authorize();
            Validate();

            //Save changes to the DB
            IManager im = this.GetManager<IManager>();
            im.Update(this);
        }

        /// <summary>
        /// Gets the parent <see cref="DomainModel"/> that this entity is a part of.
        /// </summary>
        public DomainModel ParentDomainModel
        {
            get { return m_model; }
            protected internal set { m_model = value; }
        }

        /// <summary>
        /// Removes any changes to the object and updates the safed copy of data to the current
        /// unchanged state of the object.
        /// </summary>
        public override void AcceptChanges()
        {
            // Only records that have been saved can accept changes; a new record throws here.
            if (this.IsNew)
                throw new InvalidOperationException("AcceptChanges can't be called if the object has not been saved.");

            base.AcceptChanges();
        }

        /// <summary>
        /// A callback used by the data mapper to signal that mapping is complete.
        /// </summary>
        public override void EndMapping(InitContext initContext)
        {
            base.EndMapping(initContext);

            // Only when the mapper has filled this object as its destination and an ID was read is
            // the entity registered in the cache.
            if (this.ID != null && initContext != null && initContext.IsDestination)
            {
                if (DomainModelTrace.TraceSwitch.TraceInfo)
                    DomainModelTrace.WriteLine("Ensuring DomainEntity {0}, ID='{1}' is in Cache.", DomainEntityType.Name, this.ID.ToString());

                this.GetManager<IManagerInternal>().EnsureCache(this);
            }
        }

        /// <summary>
        /// Gets the type of the domain entity.
        /// </summary>
        /// <return>The domain entity type.</return>
        [MapIgnore]
        public Type DomainEntityType
        {
            // Uses the parent of the runtime type, so the instance is expected to sit exactly one
            // level below the entity type; manager lookup, friendly names and equality all depend
            // on this.
            get { return this.GetType().BaseType; }
        }

        /// <summary>
        /// Gets the friendly name of this domain entity type.
        /// </summary>
        [MapIgnore]
        public virtual String FriendlyName
        {
            get
            {
                FriendlyNameAttribute attrib = TypeHelper.GetFirstAttribute(DomainEntityType, typeof(FriendlyNameAttribute)) as FriendlyNameAttribute;
                if (attrib == null)
                    return DomainEntityType.Name;

                return attrib.Name;
            }
        }

        /// <summary>
        /// Gets the friendly name of this domain entity type plural.
        /// </summary>
        [MapIgnore]
        public virtual String PluralFriendlyName
        {
            get
            {
                FriendlyNameAttribute attrib = TypeHelper.GetFirstAttribute(DomainEntityType, typeof(FriendlyNameAttribute)) as FriendlyNameAttribute;
                // Without the attribute the plural is the name plus "s", e.g. "Order" becomes
                // "Orders".
                if (attrib == null)
                    return FriendlyName + "s";

                return attrib.PluralName;
            }
        }

        /// <summary>
        /// Determines if two objects are equal.
        /// </summary>
        /// <param name="obj">The object to be compared.</param>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            DomainEntity otherEntity = obj as DomainEntity;
            if (object.ReferenceEquals(otherEntity, null))
                return false;

            // Entities of different types are unequal even when their keys match.
            if (otherEntity.DomainEntityType != this.DomainEntityType)
                return false;

            // Without an ID, equality falls back to the base class rather than comparing keys.
            if (this.ID == null)
                return base.Equals(obj);
            else
                return this.ID.Equals(otherEntity.ID);
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The hash follows the ID, so changing the ID of an entity held in a hashed collection
            // leaves it under its old hash.
            if (this.ID == null)
                return base.GetHashCode();

            return ID.ToString().GetHashCode();
        }

        /// <exception cref="ValidationException">Any or all individual properties in an object's graph
        /// may be invalid. 
        /// A ValidationException is thrown for the first invalid property found.</exception>
        /// <exception cref="Exception">Any exception thrown by an object's validation method.</exception>
        public override void Validate()
        {
            // Validates this object's properties.
            //
            base.Validate();

            // Off by default, so referenced objects are validated only when a subclass opts in.
            if (PerformDeepValidation)
            {
                // Validates any objects this object references.
                foreach (MemberMapper mm in Map.GetObjectMapper(this.GetType()))
                {
                    // Interfaces are matched by simple name, so any interface named IValidatable
                    // or IValidatableContents qualifies.
                    if (mm.MemberAccessor.Type.GetInterface("IValidatable") != null ||
                        mm.MemberAccessor.Type.GetInterface("IValidatableContents") != null)
                    {
                        // A member may implement both interfaces; both checks then run, and the
                        // first exception stops the whole validation.
                        IValidatable iv = mm.MemberAccessor.GetValue(this) as IValidatable;
                        if (iv != null)
                        {
                            // The reflection wrapper is removed so callers see the validation
                            // error itself.
                            try
                            { iv.Validate(); }
                            catch (System.Reflection.TargetInvocationException tie)
                            { throw tie.InnerException; }
                        }

                        IValidatableContents ivc = mm.MemberAccessor.GetValue(this) as IValidatableContents;
                        if (ivc != null)
                        {
                            try
                            { ivc.ValidateContents(); }
                            catch (System.Reflection.TargetInvocationException tie)
                            { throw tie.InnerException; }
                        }
                    }
                }
            }
        }
        #endregion


        #region Protecteds

        /// <summary>
        /// The key used to look up an object in an <see cref="ICache"/> implementation.
        /// </summary>
        [MapIgnore]
        [JsonIgnore]
        protected virtual object CacheKey
        {
            // Defaults to the ID; overriding this changes the key reported through ICacheable.
            get { return this.ID; }
        }

        /// <summary>
        /// Retrieve an associated manager from <see cref="ParentDomainModel"/>.
        /// </summary>
        protected T GetManager<T>() where T : class
        {
            // Returns null rather than throwing when the manager does not implement T.
            return ((object)this.ParentDomainModel[DomainEntityType]) as T;
        }

        /// <summary>
        /// A shortcut to obtain the manager for this DomainEntity from the ParentDomainModel.
        /// </summary>
        [MapIgnore]
        protected IManager Manager
        {
            get { return this.ParentDomainModel[DomainEntityType]; }
        }

        /// <summary>
        /// If set, then saving also causes any subordinate object (that is an implementation of
        /// <see cref="IValidatable"/> stored as a property) to be validated, as well.
        /// </summary>
        [MapIgnore]
        protected virtual bool PerformDeepValidation
        {
            get { return false; }
        }


        /// <summary>
        /// Called when the object is being saved to the DataStore. If the object is new, 
        /// the <see cref="AddPermissionName"/> is checked. Otherwise, the <see cref="UpdatePermissionName"/> is checked.
        /// </summary>
        protected virtual void Authorize()
        {
            // AddPermissionName defaults to UpdatePermissionName, so one role covers both cases
            // unless a subclass separates them.
            string perm = this.IsNew ? this.AddPermissionName : this.UpdatePermissionName;
            // A null permission name means no role check is made.
            if (perm != null)
            {
                if (!DomainModelExecutionContext.Current.ExecutionPrincipal.IsInRole(perm))
                    throw new System.Security.SecurityException(perm);
            }
        }

        protected virtual string AddPermissionName
        {
            get { return this.UpdatePermissionName; }
        }

        protected virtual string UpdatePermissionName
        {
            get { return null; }
        }

        protected InitContext CreateInitContext()
        {
            return DomainModel.CreateInitContext(this.ParentDomainModel);
        }
        #endregion

        #region Operators
        [MapIgnore]
        [JsonIgnore]
        object ICacheable.CacheKey
        {
            get { return this.CacheKey; }
        }
        #endregion
   
        /// <summary>
        /// Check the equality of two <see cref="DomainEntity"/>s.
        /// </summary>
        public static bool operator ==(DomainEntity lhs, DomainEntity rhs)
        {
            if (object.ReferenceEquals(lhs, null) && object.ReferenceEquals(rhs, null))
                return true;
            
            if (object.ReferenceEquals(lhs, null) && !object.ReferenceEquals(rhs, null))
                return false;

            // Here lhs is non-null; a null rhs makes Equals return false.
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Check the inequality of two <see cref="DomainEntity"/>s.
        /// </summary>
        public static bool operator !=(DomainEntity lhs, DomainEntity rhs)
        {
            return !(lhs == rhs);
        }
    }
}
