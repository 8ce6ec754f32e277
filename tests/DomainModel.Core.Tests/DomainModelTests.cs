/*
 * Checks domain model and service behaviour against the live Customer table. It covers model
 * nesting and Current, per-model managers and their disposal, and saving, validating, authorizing
 * and loading customers. It also covers accessors that use procedures or ad hoc SQL, commit and
 * rollback of service calls, and the data access context shared by nested calls. Each test works
 * through the DatabaseTest members and confirms results with raw Sql reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using BLToolkit.Validation;
using DomainModel.Core.Context;
using DomainModel.Core.DataAccess;
using DomainModel.Core.Exceptions;
using Example;
using Xunit;

namespace DomainModel.Core.Tests
{
    /// <summary>Models, saving, loading, services and accessor extras.</summary>
    public class DomainModelTests : DatabaseTest
    {
        [Fact]
        public void NestedModelsRestoreCurrentShareOneManagerPerTypeAndReachWorkerThreads()
        {
            using (var outer = new ExampleDomainModel())
            {
                // Creating a model makes it Current. Each model keeps its own manager per type,
                // and indexing by entity type returns the same instance as GetManager.
                using (var inner = new ExampleDomainModel())
                {
                    Assert.Same(inner, Core.DomainModel.Current);
                    Assert.Same(inner[typeof(Customer)], inner.GetManager<CustomerManager>());
                    Assert.NotSame(outer.GetManager<CustomerManager>(), inner.GetManager<CustomerManager>());

                    Core.DomainModel seen = null;
                    // CreateThread carries the creator's Current into the worker thread. Join
                    // makes sure seen is set before the assertion.
                    Core.DomainModel.CreateThread(state => seen = Core.DomainModel.Current).Join();
                    Assert.Same(inner, seen);
                }
                // Disposing the inner model restores the outer one as Current.
                Assert.Same(outer, Core.DomainModel.Current);
                // A type with no manager makes the indexer throw rather than return null.
                Assert.Throws<ArgumentOutOfRangeException>(() => outer[typeof(string)]);
            }
        }

        [Fact]
        public void ModelDisposesEachManagerOnceAndAServiceModelLeavesASharedModelAlone()
        {
            var shared = new ExampleDomainModel();
            // CreateDefaultModel returns null here, so the service model runs on the passed-in
            // model. Disposing the service model must not dispose that model or displace it as
            // Current.
            new SharedServiceModel(shared).Dispose();
            Assert.Same(shared, Core.DomainModel.Current);

            var counting = shared.GetManager<CountingManager>();
            shared.Dispose();
            // The model calls Dispose exactly once per manager it created.
            Assert.Equal(1, counting.Disposed);
        }

        [Fact]
        public void SaveInsertsANewEntityUpdatesAChangeAndSkipsACleanOne()
        {
            Customer customer = Customer.Create(Model, "Alice");
            // Save on a new entity inserts it, assigns its ID and clears IsNew and IsDirty.
            customer.Save();

            Assert.False(customer.IsNew);
            Assert.False(customer.IsDirty);
            Assert.Equal(customer.ID.Value, Sql("SELECT ID FROM Customer WHERE Name = 'Alice'"));

            customer.Name = "Alicia";
            Assert.True(customer.IsDirty);
            customer.Save();
            Assert.Equal("Alicia", Sql("SELECT Name FROM Customer"));

            // The change goes straight to the table. The entity stays clean, so the next Save
            // writes nothing and the outside value survives.
            Sql("UPDATE Customer SET Name = 'Changed elsewhere'");
            customer.Save();
            Assert.Equal("Changed elsewhere", Sql("SELECT Name FROM Customer"));
        }

        [Fact]
        public void SaveValidatesBeforeAnyWrite()
        {
            // A 51-character name fails validation.
            Customer customer = Customer.Create(Model, new string('x', 51));

            Assert.Throws<ValidationException>(() => customer.Save());
            // The row count stays 0 and IsNew stays true, which shows validation runs before
            // anything is written.
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Customer"));
            Assert.True(customer.IsNew);
        }

        [Fact]
        public void LoadMapsStoredValuesCachesTheEntityAndRefusesAnUnknownKey()
        {
            Sql("INSERT INTO Customer (Name, IsActive) VALUES ('Bob', 0), ('Carol', 1)");
            var id = new Key(Convert.ToInt32(Sql("SELECT ID FROM Customer WHERE Name = 'Bob'")));

            // Loading by key maps the stored columns and returns a clean, non-new entity.
            var bob = (Customer)Manager[id];
            Assert.Equal("Bob", bob.Name);
            Assert.False(bob.IsActive);
            Assert.False(bob.IsNew);
            Assert.False(bob.IsDirty);
            // A second lookup returns the cached instance, and GetAll includes that same object.
            Assert.Same(bob, Manager[id]);
            Assert.Contains(bob, Manager.GetAll().Cast<Customer>());
            Assert.Equal(new[] { "Bob", "Carol" }, Manager.GetAll().Cast<Customer>().Select(c => c.Name));

            // An unknown key throws instead of returning null. The message names the entity, the
            // key and its value.
            var missing = Assert.Throws<EntityDoesNotExistException>(() => Manager[new Key(-1)]);
            Assert.Equal("Customer ID '-1' does not exist.", missing.Message);
        }

        [Fact]
        public void AccessorSelectsThroughProceduresAndAdHocSql()
        {
            Sql("INSERT INTO Customer (Name, IsActive) VALUES ('Bob', 0), ('Carol', 1)");
            var id = new Key(Convert.ToInt32(Sql("SELECT ID FROM Customer WHERE Name = 'Carol'")));
            // Each accessor is built with an init context bound to Model.
            var procedures = (CustomerAccessor)TypeAccessor.CreateInstanceEx(typeof(CustomerAccessor), Core.DomainModel.CreateInitContext(Model));
            var adHoc = (AdHocCustomerAccessor)TypeAccessor.CreateInstanceEx(typeof(AdHocCustomerAccessor), Core.DomainModel.CreateInitContext(Model));

            // SelectAll(true) returns only active rows, which here is Carol alone.
            // SelectAll(false) returns both rows.
            Assert.Equal(new[] { "Carol" }, procedures.SelectAll(true).Select(c => c.Name));
            Assert.Equal(2, procedures.SelectAll(false).Count);
            Assert.Equal("Carol", adHoc.SelectByKey(id).Name);
            Assert.Equal(2, adHoc.SelectAll().Count);
            Assert.Equal(new[] { "Carol" }, adHoc.SelectAll(true).Select(c => c.Name));
            // Unlike the manager indexer, the accessor returns null for a missing key.
            Assert.Null(adHoc.SelectByKey(new Key(-1)));
        }

        [Fact]
        public void ServiceCallsCommitOnSuccessAndRollBackOnAnException()
        {
            // The repeated "Ann" raises NonUniqueDataException naming Name. The count of 0 shows
            // the whole call rolled back, so "Ann" and "Bea" were not kept either.
            var duplicate = Assert.Throws<NonUniqueDataException>(() => Service.Add("Ann", "Bea", "Ann"));
            Assert.Equal("Name", duplicate.NonUniqueData);
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Customer"));

            // Without a duplicate the same call commits both rows.
            Service.Add("Ann", "Bea");
            Assert.Equal(2L, Sql("SELECT COUNT(*) FROM Customer"));
        }

        [Fact]
        public void NestedCallsShareOneDataAccessContextAndDatabaseTargetSwitchesTheConnection()
        {
            var probe = Services.GetService<ProbeService>();

            var seen = probe.Outer();

            // Outer and Inner share one DbManager. OnAccountDatabase gets a different one, and
            // Outer's DbManager is current again after that call returns.
            Assert.Same(seen[0], seen[1]);
            Assert.NotSame(seen[0], seen[2]);
            Assert.Same(seen[0], seen[3]);
            // Once the outermost call ends, no data access context remains.
            Assert.Null(DataAccessContext.Current);
            Assert.IsType<Guid>(Services.ID.Value);

            var recursive = probe.Recurse(true);
            // Self-recursion keeps the caller's DbManager. The Account-targeted method still gets
            // its own, even when it recurses.
            Assert.NotSame(recursive[0], recursive[1]);
            Assert.Null(DataAccessContext.Current);
        }

        [Fact]
        public void ToggleActivationChangesTheTableAndCountsFollow()
        {
            // Add returns the new customers in argument order, so First is Ann.
            Customer customer = Service.Add("Ann", "Bea").First();

            Service.SetActive(customer.ID, false);

            Assert.Equal(false, Sql("SELECT IsActive FROM Customer WHERE Name = 'Ann'"));
            // The cached entity reflects the change made by the service.
            Assert.False(((Customer)Manager[customer.ID]).IsActive);
            Assert.Equal(1, Manager.Count(true));
            // With Ann inactive and Bea active, Count(true) and Count(false) are both 1.
            // Count(false) therefore counts inactive rows only, unlike SelectAll(false), which
            // returned every row.
            Assert.Equal(1, Manager.Count(false));
        }

        public class AdHocCustomerAccessor : CustomerAccessor
        {
            protected AdHocCustomerAccessor(InitContext ctx) : base(ctx) { }

            /// <summary>
            /// Turning this on makes the inherited select methods build SQL instead of calling
            /// stored procedures.
            /// </summary>
            protected override bool UseAdHocSelect { get { return true; } }
        }

        /// <summary>Records the DbManager each nested call runs on.</summary>
        public class ProbeService : ServiceBase
        {
            /// <summary>
            /// The constructor is protected; Services.GetService builds the instance.
            /// </summary>
            protected ProbeService(InitContext ctx) : base(ctx) { }

            [TransactionRequired]
            public virtual List<object> Outer()
            {
                // The list initializer reads Outer's DbManager before Inner runs.
                var seen = new List<object> { DataAccessContext.Current.DbManager, Inner() };
                seen.Add(OnAccountDatabase());
                seen.Add(DataAccessContext.Current.DbManager);
                return seen;
            }

            public virtual object Inner() { return DataAccessContext.Current.DbManager; }

            /// <summary>
            /// Switches this call to the Account connection.
            /// </summary>
            [DatabaseTarget(ConnectionType.Account)]
            public virtual object OnAccountDatabase() { return DataAccessContext.Current.DbManager; }

            /// <summary>Calls itself once, then reads the DbManager here and in a method that also calls itself.</summary>
            public virtual List<object> Recurse(bool again)
            {
                // The inner call completes before this level reads the current DbManager.
                if (again) Recurse(false);
                return new List<object> { DataAccessContext.Current.DbManager, OnAccountDatabaseRecursing(true) };
            }

            [DatabaseTarget(ConnectionType.Account)]
            public virtual object OnAccountDatabaseRecursing(bool again)
            {
                if (again) OnAccountDatabaseRecursing(false);
                return DataAccessContext.Current.DbManager;
            }
        }

        public class SharedServiceModel : ServiceModel
        {
            public SharedServiceModel(Core.DomainModel model) : base(model) { }

            protected override Core.DomainModel CreateDefaultModel() { return null; }
        }

        /// <summary>Counts how often the model disposes it.</summary>
        public class CountingManager : CustomerManager, IDisposable
        {
            public int Disposed;

            protected CountingManager(InitContext ctx) : base(ctx) { }

            /// <summary>
            /// Explicit implementation, so only disposal through IDisposable is counted.
            /// </summary>
            void IDisposable.Dispose() { Disposed++; }
        }
    }

    public class AuthorizationTests : DatabaseTest
    {
        /// <summary>
        /// An empty role list, so the caller lacks Customer.EditRole.
        /// </summary>
        public AuthorizationTests() : base(new string[0]) { }

        [Fact]
        public void SaveWithoutTheRoleThrowsSecurityExceptionAndWritesNothing()
        {
            Customer customer = Customer.Create(Model, "Alice");

            // The role check throws SecurityException before any insert, so the table stays empty.
            Assert.Throws<SecurityException>(() => customer.Save());
            Assert.Equal(0L, Sql("SELECT COUNT(*) FROM Customer"));
        }
    }
}
