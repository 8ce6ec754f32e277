/*
 * Command-line front end for the customer example. It opens an execution context and a service
 * model, runs the command named by the first argument, and prints customers as tab-separated ID,
 * name and state. Exit codes are 0 on success, 1 when a business or validation error is caught,
 * and 2 for an unknown or missing command.
 */
using System;
using System.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Validation;
using DomainModel.Core.Exceptions;

namespace Example
{
    /// <summary>
    /// add NAME... | list | search TEXT [PAGE [SIZE]] | deactivate ID | activate ID | count
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The execution context is created before the service model and, by the nesting of the
            // using blocks, disposed after it.
            using (new ExampleExecutionContext())
            using (var services = new ExampleServiceModel())
            {
                CustomerService service = services.GetService<CustomerService>();
                CustomerManager manager = services.ParentDomainModel.GetManager<CustomerManager>();
                try
                {
                    // With no arguments FirstOrDefault gives null, which falls to the usage
                    // branch.
                    switch (args.FirstOrDefault())
                    {
                        case "add":
                            // "add" with no names saves nothing, prints nothing and still returns
                            // 0.
                            foreach (Customer customer in service.Add(args.Skip(1).ToArray()))
                                Print(customer);
                            return 0;
                        case "list":
                            foreach (Customer customer in manager.GetAll())
                                Print(customer);
                            return 0;
                        case "search":
                            var spec = new CustomerSearch();
                            // TEXT is required: without it args[1] throws
                            // IndexOutOfRangeException, which the catch below does not handle.
                            spec.Name.Value = args[1];
                            // Pages are counted from 1 here, so "search an 3 20" asks for page 3
                            // with 20 rows per page; an omitted SIZE keeps the spec's own page
                            // size.
                            spec.DesiredPage = args.Length > 2 ? int.Parse(args[2]) : 1;
                            spec.PageSize = args.Length > 3 ? int.Parse(args[3]) : spec.PageSize;
                            var result = service.Search(spec);
                            foreach (Customer customer in result)
                                Print(customer);
                            Console.WriteLine("page {0} of {1}, {2} rows, more pages: {3}", spec.DesiredPage, result.TotalPages, result.TotalRows, result.MoreResultsExist);
                            return 0;
                        case "activate":
                        case "deactivate":
                            var id = new Key(int.Parse(args[1]));
                            service.SetActive(id, args[0] == "activate");
                            // Reloaded through the manager so the printed state is the one after
                            // the change.
                            Print((Customer)manager[id]);
                            return 0;
                        case "count":
                            Console.WriteLine("{0} active, {1} inactive", manager.Count(true), manager.Count(false));
                            return 0;
                        default:
                            Console.Error.WriteLine("usage: add NAME... | list | search TEXT [PAGE [SIZE]] | deactivate ID | activate ID | count");
                            return 2;
                    }
                }
                catch (Exception e) when (e is BusinessLogicException || e is ValidationException)
                {
                    // Only business-logic and validation errors become exit code 1; any other
                    // exception propagates out of Main.
                    Console.Error.WriteLine("error: " + e.Message);
                    return 1;
                }
            }
        }

        private static void Print(Customer customer)
        {
            Console.WriteLine("{0}\t{1}\t{2}", customer.ID, customer.Name, customer.IsActive ? "active" : "inactive");
        }
    }
}
