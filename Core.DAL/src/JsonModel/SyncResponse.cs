/*
 * Builds the push payload for a sync, stamped with the selected producer UUID. Projects are
 * filtered twice: first on the entity's status, then on the status SyncResponseProject computes,
 * because that constructor can turn a project with nothing to send into ALREADY_SYNC_ALL.
 * Thresholds are filtered only once.
 */
using Core.DAL.DBModel;
using Core.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Core.DAL.JsonModel 
{
    public class SyncResponse 
	{
		[JsonProperty("producer_uuid")]
		public string ProducerUUID { get; set; }

        [JsonProperty("thresholds")]
		public IList<SyncResponseThreshold> Thresholds { get; set; } = new List<SyncResponseThreshold>();

		[JsonProperty("projects")]
		public IList<SyncResponseProject> Projects { get; set; } = new List<SyncResponseProject>();

		public SyncResponse(IList<Project> responseProjects, IList<ParameterThreshold> responseThresholds)
		{         
			// This is read from global state at construction, so the producer must already be
			// selected.
			ProducerUUID = GlobleValues.SelectedProducerUUID;

			responseProjects = responseProjects?.Where(project => project.SyncStatus != SyncStatusType.ALREADY_SYNC_ALL).ToList();
			if (responseProjects != null && responseProjects.Any())
			{
				foreach (var pro in responseProjects)
				{
					var sformpro = new SyncResponseProject(pro);
					// A built project reports ALREADY_SYNC_ALL when it is neither PUSH nor
					// PUSH_ALL and has no sections left. Such projects are dropped here.
					if (sformpro.Sync_status != (int)SyncStatusType.ALREADY_SYNC_ALL)
                        Projects.Add(sformpro);
				}
			}
 
			// Unlike projects, thresholds are sent only with PUSH status. PUSH_ALL and every other
			// status are left out.
			responseThresholds = responseThresholds?.Where(threshold => threshold.SyncStatus == SyncStatusType.PUSH).ToList();
			if (responseThresholds != null && responseThresholds.Any())
			{
				foreach (var t in responseThresholds)
				{
					Thresholds.Add(new SyncResponseThreshold(t));
				}
			}
		}
	}
}
