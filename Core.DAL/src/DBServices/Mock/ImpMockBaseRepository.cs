/*
 * In-memory repository implementing the same IRepository interface as the Realm repositories over
 * the shared list MockDB<T> gives for T. Transaction methods do nothing and report success, and
 * commit flags are ignored, so each change hits the list at once.
 */
using System;
using Core.DAL;
using Core.DAL.DBModel;
using System.Collections.Generic;
using Realms;
using System.Linq;
using System.Linq.Expressions;
using Core.Utility;
using Realms.Sync;

namespace Core.DAL.DBServices.Mock
{
	public abstract class ImpMockBaseRepository<T> : IRepository<T> where T : IEntity
	{
		
		List<T> MockDb;
		ImpLocalImageMockRepository _imageDB;
		/// <summary>
		/// Find the T by its uuid.
		/// </summary>
		/// <param name="uuid">UUID.</param>
		public abstract T FindByUUID(string uuid);

		public ImpMockBaseRepository () 
		{
			MockDb = MockDB<T>.Instance.db;
		}


		#region IRepository impl

		public IEnumerable<T> All {
			get {
				// Returns the shared list itself, so changes made through it alter the store.
				return MockDb;
			}
		}

		/// <summary>
		/// Only CreatedAt is stamped here; EditedAt is left as given.
		/// </summary>
		public bool Add(T entity,bool commit = true){
			try {
				long  timeStamp= DateTimeTool.GetUTCDateTimeStampInSecond ();
				entity.CreatedAt = timeStamp;
				MockDb.Add (entity);
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				return false;
			}
		}
		/// <summary>
		/// Unlike the Realm version, returns an empty list, never null, when nothing matches.
		/// </summary>
		public IEnumerable<T> Get (Expression<Func<T, bool>> filter = null, Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null){
			IEnumerable<T> entityToReturn = null;
			IQueryable<T> query = MockDb.AsQueryable<T> ();
			if (filter is object) {
				query = query.Where (filter);
			}
			if (orderBy is object) {
				entityToReturn = orderBy (query).ToList ();
			} else {
				entityToReturn = query.ToList ();
			}
			return entityToReturn;
		}

		public IQueryable<T> GetQueryResult(Expression<Func<T, bool>> filter = null,
			Func<IQueryable<T>, IOrderedQueryable<T>> orderBy = null){
			IQueryable<T> query = MockDb.AsQueryable<T> ();
			if (filter is object) {
				query = query.Where (filter);
			}
			if (orderBy is object) {
				return orderBy (query);
			}
			return query;
		}

		public void linkEntityToRealm(T entity,Realm realm, ref  Transaction currentTransaction){
			return;
		}


		public void CleanDB(){
			MockDb.Clear ();
		}

		/// <summary>
		/// Ignores the realm and transaction and just appends the entity to the list.
		/// </summary>
		public void LinkEntityToRealm(T entity,Realm realm, ref  Transaction currentTransaction){
			try{
				MockDb.Add(entity);
			} catch (Exception e) {
				Logger.Debug (e);
			}
		}

		public void CopyEntityToRealmEntity(T entity,T realmEntity)
		{
			try{
				VersusTool<T,T>.CopyPrimitiveFields (entity, realmEntity);
			} catch (Exception e) {
				Logger.Debug (e);
			}
		}

		/// <summary>
		/// List.Remove uses the entity's equality, by default reference identity, and returns false
		/// if it is absent.
		/// </summary>
		public bool Delete(T entity,bool commit = true){
			return MockDb.Remove (entity);
		}

		public bool Delete (Expression<Func<T, bool>> filter = null,bool commit = true){
			return true;
		}

		public bool Update(T entity,bool commit = true){
			try{
				// Matched by UUID; with no match the entity still gets EditedAt but is not added,
				// and true is returned.
				var index = MockDb.FindIndex (x => x.UUID == entity.UUID);
				entity.EditedAt = DateTimeTool.GetUTCDateTimeStampInSecond ();
				if (index >= 0) {
					MockDb [index] = entity;
				}
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				return false;
			}
		}

		public bool MarkDeleted(T entity,bool commit = true){
			try{
				var dbEntity = MockDb.Find (x => x.UUID == entity.UUID);
				// Find gives null when no UUID matches, so this throws and the catch returns
				// false.
				dbEntity.IsDeleted = true;
				return true;
			} catch (Exception e) {
				Logger.Debug (e);
				return false;
			}
		}
		#endregion

		public bool StartTransaction(ref Transaction currentTransaction){

			return true;
		}

		public bool CommitTransaction(){
			return true;
		}

		public bool CancelTransaction(){
			return true;
		}
	}
}
