/*
 * Realm repository for local images: UUID lookup, plus resolving images handed over from another
 * thread.
 */
using System;
using System.Linq;
using Core.DAL.DBModel;
using Core.Utility;
using Realms;
using Realms.Sync;

namespace Core.DAL.DBServices
{
	public class ImpLocalImageRepository : ImpRepositoryBase<LocalImage>
	{
		public ImpLocalImageRepository (Realm realm) : base (realm)
		{
		}

		public override LocalImage FindByUUID (string uuid)
		{
			var result = Get (entity => entity.UUID == uuid);
			if (result is null) {
				return null;
			}
			return result.FirstOrDefault ();
		}

		/// <summary>
		/// Turns a thread-safe reference made on another thread into a LocalImage bound to this
		/// repository's realm, so it can be used on that realm's thread.
		/// </summary>
		public LocalImage ResolveReference(ThreadSafeReference.Object<LocalImage> imageReference)
		{
			return _realm.ResolveReference (imageReference);
		}

	}
}
