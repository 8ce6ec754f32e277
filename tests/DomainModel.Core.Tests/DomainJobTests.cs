using System.Linq;
using BLToolkit.EditableObjects;
using DomainModel.Core.Exceptions;
using Example;
using Xunit;

namespace DomainModel.Core.Tests
{
    public class DomainJobTests : DatabaseTest
    {
        [Fact]
        public void SaveInsertsANewCustomerAndLoadsItBackFromTheCache()
        {
            Customer customer = Service.Add("Alice").Single();

            Assert.False(customer.IsNew);
            Assert.False(customer.IsDirty);
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM Customer WHERE Name = 'Alice'"));
            Assert.Same(customer, Manager[customer.ID]);
            Assert.Throws<EntityDoesNotExistException>(() => Manager[new Key(-1)]);
        }
    }
}
