namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This is an implementation of the base InterceptionStrategy.  Since there
    /// is no code needed here for a non-transactional (and no EntryPoint specific
    /// handling), this implementation is empty.
    /// </summary>
    internal sealed class NonTransactionInterceptionStrategy : InterceptionStrategy
    {
    }
}
