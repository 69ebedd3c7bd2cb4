/*
 * Generic Realm-backed repository: reads run Realm queries, and writes go through a write
 * transaction kept in _transaction. Each write calls StartTransaction, changes the realm, and when
 * commit is true stamps timestamps and calls CommitTransaction. With commit false the transaction
 * stays open, so several writes can be committed together by a later call. Failures are caught and
 * reported as false, cancelling the transaction only when this call would have committed it.
 */
using System;
using Core.DAL.DBModel;
using System.Collections.Generic;
using System.Linq;
using Realms;
using Core.Utility;
using Core.Authentication.Model;
using System.Linq.Expressions;
using Core.DAL.DBServices.Mock;
using Realms.Sync;

namespace Core.DAL.DBServices
{
	public abstract class ImpRepositoryBase<T> : IRepository<T> where T : RealmObject,IEntity
	{
		/// <summary>
		/// Null makes reads return null and StartTransaction fail.
		/// </summary>
		protected  Realm _realm;
		/// <summary>
		/// Write transaction opened for this repository, kept between calls when commit is false
		/// and cleared by CommitTransaction or CancelTransaction.
		/// </summary>
		protected  Transaction _transaction;

		/// <summary>
		/// Find the T by its uuid.
		/// </summary>
		/// <param name="uuid">UUID.</param>
		public abstract T FindByUUID(string uuid);

		public ImpRepositoryBase (Realm realm)
		{
			_realm = realm;
		}

		#region IRepository impl

		public IEnumerable<T> All {
			get {
				return _realm.All<T> ();
			}
		}

		/// <summary>
		/// Copies the filtered, ordered result into a list, so later realm changes do not show in
		/// it. Returns null, not an empty sequence, when there is no realm or nothing matches.
		/// </summary>
		public IEnumerable<T> Get (Expression<Func<T, bool>> filter = null, Func<IQueryable<T>,
			IOrderedQueryable<T>> orderBy = null){
			if (_realm is null)
			{
				return null;
			}
			IQueryable<T> query = _realm.All<T> ();
			IEnumerable<T> entityToReturn = null;
			if (filter is object) {
				query = query.Where (filter);
			}
			if (orderBy is object) {
				entityToReturn = orderBy (query).ToList ();
			} else {
				entityToReturn = query.ToList ();
			}
			if (entityToReturn.Count () == 0) {
				return null;
			}
			return entityToReturn;
		}

		/// <summary>
		/// Find with the specified filter.
		/// </summary>
		/// <param name="filter">Filter.</param>
		public IQueryable<T> GetQueryResult (Expression<Func<T, bool>> filter = null,
			Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null){
			// Unlike Get, the query is returned unevaluated, so no match gives an empty query
			// rather than null; only a missing realm yields null.
			if (_realm is null)
			{
				return null;
			}
			IQueryable<T> query = _realm.All<T> ();
			if (filter is object) {
				query = query.Where (filter);
			}
			if (orderBy is object) {
				return orderBy (query);
			}
			return query;
		}
		/// <summary>
		/// Add the specified entity to the DB .
		/// </summary>
		/// <param name="entity">Entity.</param>
		public bool Add (T entity,bool commit = true){
			if (StartTransaction(ref _transaction) is false) {
				return false;
			}
			try {
				_realm.Add (entity);
				// Timestamps are only set when this call commits; with commit false CreatedAt and
				// EditedAt stay as the caller left them.
				if (commit) {
					long timeStamp = DateTimeTool.GetUTCDateTimeStampInSecond ();
					entity.EditedAt = timeStamp;
					entity.CreatedAt = timeStamp;
					return CommitTransaction ();
				}
				return true;
			} catch {
				if (commit) {
					CancelTransaction ();
				}
			}
			return false;
		}

		/// <summary>
		/// Update the specified entity in the DB.
		/// </summary>
		/// <param name="entity">Entity.</param>
		public bool Update(T entity,bool commit = true){
			if (StartTransaction(ref _transaction) is false) {
				return false;
			}
			try {
				// The true flag makes Realm update the stored object with the same primary key
				// instead of adding a second one.
				_realm.Add (entity,true);
				if (commit) {
					entity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond();
					return CommitTransaction ();
				}
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				if (commit) {
					CancelTransaction ();
				}
			}
			return false;
		}

		/// <summary>
		/// Marks the specified entity as deleted in the DB.
		/// </summary>
		/// <param name="entity">Entity.</param>
		public bool MarkDeleted(T entity,bool commit = true){
			if (StartTransaction(ref _transaction) is false) {
				return false;
			}
			try {
				_realm.Add (entity,true);
				entity.IsDeleted = true;
				if (commit) {
					// Anonymous accounts get IsDeleted set but no EditedAt or DeletedAt stamp.
					if (Account.Current.IsAnonymous is false) {
						long timeStamp = DateTimeTool.GetUTCDateTimeStampInSecond ();
						entity.EditedAt = timeStamp;
						entity.DeletedAt = timeStamp;
					}
					return CommitTransaction ();
				}
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				if (commit) {
					CancelTransaction ();
				}
			}
			return false;
		}
		/// <summary>
		/// Delete the specified entity in the DB.
		/// </summary>
		/// <param name="entity">Entity.</param>
		public bool Delete(T entity,bool commit = true){
			if (StartTransaction(ref _transaction) is false) {
				return false;
			}
			try {
				_realm.Remove (entity);
				if (commit) {
					return CommitTransaction ();
				}
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				if (commit) {
					CancelTransaction ();
				}
			}
			return false;
		}
		/// <summary>
		/// Delete the specified entities which meet the filter conditions.
		/// </summary>
		/// <param name="filter">Filter.</param>
		public bool Delete (Expression<Func<T, bool>> filter = null,bool commit = true){
			if (_realm is null)
			{
				// With no realm there is nothing to delete, so this counts as success, unlike the
				// other writes.
				return true;
			}
			IQueryable<T> query = _realm.All<T> ();
			if (filter is object) {
				query = query.Where (filter);
			}
			// No matches returns true without opening a transaction.
			if (query.Count () == 0) {
				return true;
			}
			if (StartTransaction(ref _transaction) is false) {
				return false;
			}
			try {
				foreach (var item in query) {
					_realm.Remove (item);
				}
				if (commit) {
					return CommitTransaction ();
				}
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				if (commit) {
					CancelTransaction ();
				}
			}
			return false;
		}

		#endregion



		/// <summary>
		/// Callers pass ref _transaction, so the parameter and the field are usually one variable.
		/// Outside a write a new one begins; inside one, the passed or else the stored transaction
		/// is adopted; if neither exists, false. Example: Add(a, false) begins a write, then Add(b)
		/// finds the realm in a write with _transaction set, reuses it, and commits a and b
		/// together.
		/// </summary>
		public bool StartTransaction(ref Transaction currentTransaction){
			if (_realm is null)
			{
				return false;
			}
			if (_realm.IsInTransaction is false) {
				currentTransaction = _realm.BeginWrite ();
				this._transaction = currentTransaction;
			}else if (currentTransaction is object){
				this._transaction = currentTransaction;
			}else if (this._transaction is object){
				currentTransaction = this._transaction;
			}
			return currentTransaction is object;
		}

		/// <summary>
		/// Returns true whenever a transaction was held, even if the realm had closed or left the
		/// write and nothing was committed; false means none was held.
		/// </summary>
		public bool CommitTransaction(){
			if (_transaction is object) {
				if (_realm.IsInTransaction && _realm.IsClosed is false) {
					_transaction.Commit ();
				}
				_transaction = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always returns true, whether or not a transaction was held.
		/// </summary>
		public bool CancelTransaction(){
			if (_transaction is object) {
				if (_realm.IsInTransaction) {
					// Disposing an uncommitted Realm transaction rolls back its changes.
					_transaction.Dispose ();
				}
				this._transaction = null;
			}
			return true;
		}
	}
}
