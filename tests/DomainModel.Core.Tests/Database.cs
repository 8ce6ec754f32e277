/*
 * Base for database tests. The constructor empties the Customer table over a raw connection. It
 * then builds a UTC execution context with the given roles and a service model whose parent domain
 * model supplies managers and services. Dispose releases both. Test parallelization is disabled
 * for the assembly because every test shares the one table.
 */
using System;
using DomainModel.Core;
using DomainModel.Core.Context;
using Example;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DomainModel.Core.Tests
{
    /// <summary>
    /// The example's execution context and models on an emptied Customer table of the local
    /// MariaDB (the DOMAINMODEL_DB setting).
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly ExampleExecutionContext Context;
        protected readonly ExampleServiceModel Services;

        /// <summary>
        /// By default the tests run with Customer.EditRole. AuthorizationTests passes no roles at
        /// all.
        /// </summary>
        protected DatabaseTest() : this(Customer.EditRole) { }

        protected DatabaseTest(params string[] roles)
        {
            // xUnit builds a new instance for each test, so every test starts with zero rows.
            Sql("DELETE FROM Customer");
            Context = new ExampleExecutionContext(new Common.TimeZoneInformation("UTC", TimeZoneInfo.Utc), roles);
            Services = new ExampleServiceModel();
        }

        protected Core.DomainModel Model { get { return Services.ParentDomainModel; } }

        protected CustomerService Service { get { return Services.GetService<CustomerService>(); } }

        protected CustomerManager Manager { get { return Model.GetManager<CustomerManager>(); } }

        /// <summary>Runs the call inside an intercepted service call, as a service method would.</summary>
        protected T InService<T>(Func<T> call) { return Services.GetService<RunService>().Run(call); }

        protected static object Sql(string sql)
        {
            // Each statement opens its own connection, built from the DOMAINMODEL_DB environment
            // variable. The statement runs outside any transaction the model holds.
            using (var connection = new MySqlConnection(global::DomainModel.Core.Context.Database.Parse(Environment.GetEnvironmentVariable("DOMAINMODEL_DB")).CreateConnectionString()))
            {
                connection.Open();
                // ExecuteScalar returns the first column of the first row. COUNT(*) arrives as a
                // long, which is why the tests compare against 0L and 2L.
                return new MySqlCommand(sql, connection).ExecuteScalar();
            }
        }

        public class RunService : ServiceBase
        {
            protected RunService(BLToolkit.Reflection.InitContext ctx) : base(ctx) { }

            /// <summary>
            /// Virtual, so the service interception can wrap the call the way it wraps a real
            /// service method.
            /// </summary>
            public virtual T Run<T>(Func<T> call) { return call(); }
        }

        public void Dispose()
        {
            // The services are released before the context they ran in.
            Services.Dispose();
            Context.Dispose();
        }
    }
}
