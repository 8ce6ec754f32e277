/*
 * Defines the example's customer model: an abstract Customer entity, its accessor and manager for
 * activation and row counts, a search spec and provider that page customers by name and active
 * flag, and a service whose methods create, toggle and search customers. The service reaches the
 * manager through its parent model and builds a new search provider on each search.
 * ExampleExecutionContext supplies a fixed identity and roles, a time zone, and one cached
 * DbManager per connection type. Every one of those DbManagers points at the database named by the
 * DOMAINMODEL_DB environment variable.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.Validation;
using DomainModel.Core;
using DomainModel.Core.Common;
using DomainModel.Core.Context;
using DomainModel.Core.DataAccess;
using DomainModel.Core.Exceptions;
using DomainModel.Core.Searching;
using MySqlConnector;

namespace Example
{
    /// <summary>A customer; its abstract members are filled in by the library's type accessor.</summary>
    [Manager(typeof(CustomerManager))]
    public abstract class Customer : DomainEntity, IActivatable
    {
        /// <summary>
        /// Reported as the update permission name below and granted by the parameterless
        /// ExampleExecutionContext; a context built without it leaves the example user without this
        /// role.
        /// </summary>
        public const string EditRole = "Customer.Edit";

        /// <summary>A customer made by mapping a row is stored; one made otherwise is new.</summary>
        protected Customer(InitContext ctx) : base(ctx) { IsNew = !ctx.IsDestination; }

        [MaxLength(50)]
        public abstract string Name { get; set; }

        public abstract bool IsActive { get; set; }

        public void Activate(bool isActive) { IsActive = isActive; }

        public static Customer Create(DomainModel.Core.DomainModel model, string name)
        {
            // The class is abstract, so the instance can only come from the type accessor; the
            // init context is built from the given model.
            var customer = (Customer)TypeAccessor.CreateInstanceEx(typeof(Customer), DomainModel.Core.DomainModel.CreateInitContext(model));
            customer.Name = name;
            customer.IsActive = true;
            return customer;
        }

        public override void Validate()
        {
            // A null or empty name fails here, before the base class's checks run; a name made
            // only of spaces passes this test.
            if (string.IsNullOrEmpty(Name))
                throw new RequiredDataMissingException("Name");
            base.Validate();
        }

        protected override string UpdatePermissionName { get { return EditRole; } }
    }

    public class CustomerAccessor : ActivatableDataAccessor<Customer, CustomerAccessor>
    {
        protected CustomerAccessor(InitContext ctx) : base(ctx) { }

        /// <summary>
        /// The condition template and the flag go to GetTableRowCount; CustomerManager.Count
        /// forwards here.
        /// </summary>
        public virtual int Count(bool isActive) { return GetTableRowCount("IsActive = {0}", isActive); }
    }

    public class CustomerManager : ActivatableDomainEntityManager<Customer, CustomerAccessor>
    {
        protected CustomerManager(InitContext ctx) : base(ctx) { }

        public int Count(bool isActive) { return Accessor.Count(isActive); }
    }

    public class CustomerSearch : PagedSearchSpecification<Customer>
    {
        public const string NameParameter = "Name", ActiveParameter = "IsActive";
        /// <summary>
        /// Sort options in menu order, and DefaultSort takes the first. The Name sort adds ID as a
        /// second field so customers with equal names keep one fixed order from page to page.
        /// </summary>
        private readonly List<Sort> m_sorts = new List<Sort>
        {
            new Sort("Name", new DBSortField("Customer", "Name", true, true), new DBSortField("Customer", "ID", true, true)),
            new Sort("Newest", new DBSortField("Customer", "ID", false, true))
        };

        public override IList<Sort> AvailableSorts { get { return m_sorts; } }

        protected override Sort DefaultSort { get { return m_sorts[0]; } }

        /// <summary>
        /// Looked up by the same key that CreateSearchParameters gives the parameter, so the two
        /// names must stay equal.
        /// </summary>
        public SearchParameter<string> Name { get { return GetParameter<string>(NameParameter); } }

        public ScalarSearchParameter<bool> Active { get { return GetScalarParameter<bool>(ActiveParameter); } }

        protected override IEnumerable<ISearchParameter> CreateSearchParameters()
        {
            yield return new SearchParameter<string>(NameParameter, Operator.Contains, new DBField("Customer", "Name"));
            yield return new IsActiveSearchParameter(ActiveParameter, new DBField("Customer", "IsActive"));
        }

        public override bool IsSatisfiedBy(Customer candidate)
        {
            // The in-memory form of the same filter: an unset parameter matches every customer.
            // Name matching uses string.Contains, which is case-sensitive, so with Name set to
            // "an", "Hannah" matches and "ANNA" does not.
            return (!Name.HasValue || candidate.Name.Contains(Name.Value)) && (!Active.HasValue || candidate.IsActive == Active.Value);
        }
    }

    public class CustomerSearchProvider : DomainEntityPagedSearchProvider<Customer>
    {
        public CustomerSearchProvider(DomainModel.Core.DomainModel model) : base(model) { }
    }

    public class ExampleDomainModel : DomainModel.Core.DomainModel { }

    public class ExampleServiceModel : ServiceModel
    {
        protected override DomainModel.Core.DomainModel CreateDefaultModel() { return new ExampleDomainModel(); }
    }

    /// <summary>The example's service: each [TransactionRequired] call writes all or nothing.</summary>
    public class CustomerService : ServiceBase
    {
        protected CustomerService(InitContext ctx) : base(ctx) { }

        private CustomerManager Manager { get { return ParentDomainModel.GetManager<CustomerManager>(); } }

        [TransactionRequired]
        public virtual IList<Customer> Add(params string[] names)
        {
            // Customers are created and saved one by one and returned in input order. No names
            // gives an empty list, and a repeated name gives two separate customers.
            var added = new List<Customer>();
            foreach (string name in names)
            {
                Customer customer = Customer.Create(ParentDomainModel, name);
                customer.Save();
                added.Add(customer);
            }
            return added;
        }

        [TransactionRequired]
        public virtual void SetActive(Key id, bool isActive)
        {
            Customer customer = (Customer)Manager[id];
            Manager.ToggleActivation(customer.ID, isActive);
        }

        public virtual DomainEntityPagedSearchResult<Customer> Search(CustomerSearch spec)
        {
            return new CustomerSearchProvider(ParentDomainModel).ExecuteSearch(spec);
        }
    }

    public class ExampleIdentity : ExecutionIdentity
    {
        private readonly string m_name;
        private readonly ICollection<string> m_roles;

        public ExampleIdentity(string name, ICollection<string> roles)
        {
            m_name = name;
            // The collection is kept, not copied, so later changes to it change what
            // CheckAuthorization answers.
            m_roles = roles;
        }

        public override string Name { get { return m_name; } }

        public override AuthorizationStatus CheckAuthorization(string role)
        {
            // A role is authorized only if the collection contains it; with the params string[]
            // from ExampleExecutionContext, that is an exact, case-sensitive match.
            return m_roles.Contains(role) ? AuthorizationStatus.Authorized : AuthorizationStatus.NotAuthorized;
        }
    }

    public class ExamplePrincipal : ExecutionPrincipal
    {
        private readonly ExecutionIdentity m_identity;

        public ExamplePrincipal(ExecutionIdentity identity) { m_identity = identity; }

        protected override ExecutionIdentity ExecutionIdentity { get { return m_identity; } }
    }

    /// <summary>
    /// Who runs the example, in which time zone, and on which database: the DOMAINMODEL_DB setting
    /// (scripts/db.env) points at this machine.
    /// </summary>
    public class ExampleExecutionContext : DomainModelExecutionContext
    {
        private readonly Dictionary<ConnectionType, DbManager> m_managers = new Dictionary<ConnectionType, DbManager>();
        private readonly TimeZoneInformation m_timeZone;

        public ExampleExecutionContext(TimeZoneInformation timeZone, params string[] roles)
        {
            m_timeZone = timeZone;
            ExecutionPrincipal = new ExamplePrincipal(new ExampleIdentity("example", roles));
        }

        public ExampleExecutionContext() : this(new TimeZoneInformation("UTC", TimeZoneInfo.Utc), Customer.EditRole) { }

        /// <summary>
        /// User, account and facility are all fixed at 1; CreateParameters sends AccountID with
        /// every search.
        /// </summary>
        public override Key UserID { get { return new Key(1); } }

        public override Key AccountID { get { return new Key(1); } }

        public override Key FacilityID { get { return new Key(1); } }

        public override ClientDevice ClientDevice { get { return new ClientDevice("localhost", DeviceType.Desktop, false); } }

        public override Database GetTargetDatabase(ConnectionType type)
        {
            // The connection type is ignored: every type reads the same environment variable, and
            // reads it anew on each call.
            return Database.Parse(Environment.GetEnvironmentVariable("DOMAINMODEL_DB"));
        }

        public override DbManager GetDbManager(ConnectionType type)
        {
            DbManager db;
            // Keeps one DbManager per connection type, created on first request and reused until
            // DisposeDbManager removes it.
            if (!m_managers.TryGetValue(type, out db))
                m_managers[type] = db = new DbManager(new MySqlConnection(GetTargetDatabase(type).CreateConnectionString()));
            return db;
        }

        public override void DisposeDbManager(ConnectionType type)
        {
            DbManager db;
            if (m_managers.TryGetValue(type, out db))
            {
                // The entry is removed before disposal, so the next GetDbManager for this type
                // opens a new connection; disposing a type never requested does nothing.
                m_managers.Remove(type);
                db.Dispose();
            }
        }

        protected override TimeZoneInformation GetTimeZone() { return m_timeZone; }
    }
}
