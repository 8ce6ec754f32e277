using DomainModel.Core.Context;

namespace DomainModel.Core.DataAccess {
}
