/*
 * Shape of the sync reply. It holds the projects and thresholds returned under projects_diff and
 * thresholds_diff as full entities, plus the boolean read from the "more" key.
 */
using Core.DAL.DBModel;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.DAL.JsonModel
{
	public class SyncRequestResult
	{
        [JsonProperty("projects_diff")]
        public IList<Project> ProjectsDiff { get; set; }

        [JsonProperty("thresholds_diff")]
        public IList<ParameterThreshold> ThresholdsDiff { get; set; }

        [JsonProperty("more")]
        public bool HasMore { get; set; }

	}
}
