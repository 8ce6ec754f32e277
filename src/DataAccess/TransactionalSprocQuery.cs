/*
 * A stored-procedure query whose GetDbManager returns the DbManager held by
 * DataAccessContext.Current at the time of each call.
 */
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Data;

namespace DomainModel.Core.DataAccess
{
    public class TransactionalSprocQuery<T,A> : DomainModelSprocQuery<T,A>
    {
        public TransactionalSprocQuery(DomainModel model)
            : base(model)
        {
        }

        public override DbManager GetDbManager()
        {
            return DataAccessContext.Current.DbManager;
        }
    }
}
