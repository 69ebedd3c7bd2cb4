/*
 * Shared base for the response entries. UUID is always set. Name, timestamps and the deletion flag
 * are filled only for PUSH or PUSH_ALL, and the null and default handling on each property keeps
 * unfilled values out of the JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using Core.DAL.DBModel;

namespace Core.DAL.JsonModel 
{
	public class SyncResponseEntityBase<T> where T : IEntity
	{
		[JsonProperty("uuid")]
		public string UUID { get; set; }

		[JsonProperty("edited_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public long? editedAt { get; set; }

		[JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public string Name { get; private set; }

		/// <summary>
		/// Its default is false, so is_deleted is written only when true.
		/// </summary>
		[JsonProperty("is_deleted", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[DefaultValue(false)]
		public bool IsDeleted { get; private set; }

		[JsonProperty("created_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public long? CreatedAt { get; private set; }

		[JsonProperty("deleted_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
		[DefaultValue(null)]
		public long? DeletedAt { get; private set; }

		public SyncResponseEntityBase(T entity, SyncStatusType syncStatus)
		{
			UUID = entity.UUID;
			// For any other status only the UUID is set, so the entry serializes as a bare
			// reference.
			if (syncStatus == SyncStatusType.PUSH || syncStatus == SyncStatusType.PUSH_ALL)
			{
                Name = entity.Name;
				editedAt = entity.EditedAt;
				IsDeleted = entity.IsDeleted;
				CreatedAt = entity.CreatedAt;
				DeletedAt = entity.DeletedAt;
			}
		}
	}
}
