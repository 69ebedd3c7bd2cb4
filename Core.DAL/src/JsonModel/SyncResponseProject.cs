/*
 * Builds a project's response entry together with its section list. A PUSH or PUSH_ALL project
 * copies its own fields. PUSH_ALL is also forced onto each section that was not already
 * ALREADY_SYNC_ALL. Sections whose built entry reports ALREADY_SYNC_ALL are dropped. A project
 * that is not pushed and ends with no sections reports ALREADY_SYNC_ALL, which SyncResponse uses
 * to leave it out.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Core.DAL.JsonModel
{
    public class SyncResponseProject : SyncResponseEntityBase<Project>
    {
        [JsonProperty("position_latitude", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public float? PositionLat { get; private set; }

        [JsonProperty("position_longitude", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public float? PositionLong { get; private set; }

        [JsonProperty("location_address", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public string LocationAddress { get; private set; }

        [JsonProperty("is_readonly", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(false)]
        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// This property and IsDemo start true to match their DefaultValue, so they are omitted
        /// unless they become false.
        /// </summary>
        [JsonProperty("is_archived", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        public bool IsArchived { get; private set; } = true;

        [JsonProperty("is_demo", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [DefaultValue(true)]
        public bool IsDemo { get; private set; } = true;

        [JsonProperty("archive_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? ArchivedAt { get; private set; }

        [JsonProperty("data_updated_at_timestamp", NullValueHandling = NullValueHandling.Ignore)]
        [DefaultValue(null)]
        public long? DataUpdatedAt { get; private set; }

        [JsonProperty("sync_status")]
        public int Sync_status { get; private set; }

        [JsonProperty("sections")]
        public IList<SyncResponseSection> Sections { get; set; } = new List<SyncResponseSection>();

        public SyncResponseProject(Project entity) : base(entity, entity.SyncStatus)
        {
            var syncStatusType = entity.SyncStatus;
			if (syncStatusType == SyncStatusType.PUSH || syncStatusType == SyncStatusType.PUSH_ALL)
            {
                VersusTool<Project, SyncResponseProject>.CopyPrimitiveFields(entity, this);
            }

            // Sync_status is set for every status, unlike in SyncResponseMix, and may be changed
            // to ALREADY_SYNC_ALL below.
            Sync_status = (int)syncStatusType;

            // The filter uses the sections' stored status before any forcing, so sections already
            // fully synced stay out even under PUSH_ALL.
            var sectionList = entity.Sections?.Where(section => section.SyncStatus != SyncStatusType.ALREADY_SYNC_ALL).ToList();
            foreach (var section in sectionList)
			{
				// This writes to the Section entity itself, so the forced status stays on the
				// caller's object after building.
				if (syncStatusType == SyncStatusType.PUSH_ALL)
                    section.SyncStatus = SyncStatusType.PUSH_ALL;

				if (section.SyncStatus == SyncStatusType.ALREADY_SYNC_ALL) continue;

                var s = new SyncResponseSection(section);
                // SyncResponseSection reports ALREADY_SYNC_ALL when it has no sensors to send and
                // is not itself pushed.
                if (s.Sync_status != (int)SyncStatusType.ALREADY_SYNC_ALL)
                    Sections.Add(s);
            }

            // Example: a project that is neither PUSH nor PUSH_ALL, whose two sections both report
            // ALREADY_SYNC_ALL, ends with no sections and reports ALREADY_SYNC_ALL. A PUSH project
            // with no sections keeps PUSH.
            if (Sections.Count() == 0)
            {
                if (syncStatusType != SyncStatusType.PUSH && syncStatusType != SyncStatusType.PUSH_ALL)
                    Sync_status = (int)SyncStatusType.ALREADY_SYNC_ALL;
            }
			
		}

    }
}
