namespace Core.DAL.DBServices
{
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Linq;
    using System;
    using Realms;

    /// <summary>
    /// Define basic IRepository class.
    /// </summary>
    /// <remarks>
    /// 1. The class provide basic crud operation to service calling.<br />
    /// 2. Parameter "commit" is used for decide whether data should take effort immediately.
    /// </remarks>
    /// <typeparam name="T">Data type of data model. Should only be <code>IEntity</code> or implement <code>IEntity</code></typeparam>
    public interface IRepository<T>
    {
        #region Retrive operation
        IEnumerable<T> All { get; }
        IEnumerable<T> Get(Expression<Func<T, bool>> filter = null,
                        Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null);
        T FindByUUID(string uuid);
        IQueryable<T> GetQueryResult(Expression<Func<T, bool>> filter = null,
                        Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null);
        #endregion

        #region Crud operation

        bool Add(T entity, bool commit = true);
        bool Update(T entity, bool commit = true);
        bool MarkDeleted(T entity, bool commit = true);

        bool Delete(T entity, bool commit = true);
        bool Delete(Expression<Func<T, bool>> filter = null, bool commit = true);

        #endregion

        #region Transaction
        bool StartTransaction(ref Transaction currentTransaction);
        bool CommitTransaction();
        bool CancelTransaction();
        #endregion
    }
}
