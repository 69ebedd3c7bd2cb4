/*
 * Response entry for a concrete mix. For PUSH status it fills its own fields from the entity
 * through VersusTool.CopyPrimitiveFields and records the status. The nullable method and
 * coefficient properties are omitted from the JSON when null.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Newtonsoft.Json;
using System.ComponentModel;

namespace Core.DAL.JsonModel 
{
	public class SyncResponseMix : SyncResponseEntityBase<ConcreteMix> 
	{
		[JsonProperty("method", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public string Method { get; set; }

		[JsonProperty("a", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public double? A { get; set; }

		[JsonProperty("b", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public double? B { get; set; }

		[JsonProperty("datum", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public double? Datum { get; set; }

		[JsonProperty("t", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public double? T { get; set; }

		[JsonProperty("q", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public double? Q { get; set; }

		[JsonProperty("sync_status")]
		public int Sync_status { get; private set; }

		/// <summary>
		/// The default is true, so is_active is omitted when true and written only when false.
		/// </summary>
		[JsonProperty("is_active", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(true)]
		public bool IsActive { get; set; }


		public SyncResponseMix(ConcreteMix entity) : base(entity, entity.SyncStatus)  {
			// The base fills name and timestamps for PUSH_ALL as well. Here, though, only PUSH
			// copies the mix fields and sets Sync_status; otherwise Sync_status keeps its default
			// of 0.
			if (entity.SyncStatus == SyncStatusType.PUSH)
			{
				VersusTool<ConcreteMix, SyncResponseMix>.CopyPrimitiveFields(entity, this);
				Sync_status = (int)entity.SyncStatus;
			}
		}	
					
	}
}
