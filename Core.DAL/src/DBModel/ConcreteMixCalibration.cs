/*
 * Realm entity holding an optional strength and maturity reading for a concrete mix, with the
 * identity, soft-delete and timestamp fields the repositories set.
 */
using Realms;

namespace Core.DAL.DBModel
{
	public class ConcreteMixCalibration : IEntity
	{
		public double? Strength { get; set; }

		public double? Maturity { get; set; }

		public ConcreteMix Mix { get; set; }

		/// <summary>
		/// Read through Mix, so Mix must be set before this is read or a NullReferenceException
		/// follows.
		/// </summary>
		public MethodType Method { 
			get {
				return Mix.MethodType;
			}
		}

		public string UUID { get; set; }

		public string Name { get; set; }

		public bool IsDeleted { get; set; }

		public long CreatedAt { get; set; }

		public long EditedAt { get; set; }

		public long DeletedAt { get; set; }
	}
}
