/*
 * Builds the outgoing sync request body. Each project and threshold is wrapped in its request
 * type, which carries identifiers, timestamps and hashes rather than full entity data. Projects
 * expand through SyncRequestProject into sections and sensors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using Core.DAL.DBModel;

namespace Core.DAL.JsonModel
{
    public class SyncRequest
    {
        [JsonProperty("thresholds")]
        public IList<SyncRequestThreshold> Thresholds { get; set; } = new List<SyncRequestThreshold>();

        [JsonProperty("projects")]
        public IList<SyncRequestProject> Projects { get; set; } = new List<SyncRequestProject>();

        /// <summary>
        /// Input order is kept. A null or empty list leaves the matching property as its
        /// initialized empty list, so it serializes as [] rather than null.
        /// </summary>
        public SyncRequest(IList<Project> requestProjects, IList<ParameterThreshold> requestThresholds)
        {
            if (requestProjects != null && requestProjects.Count > 0)
            {
                foreach (var project in requestProjects)
                {
                    var syncRequestProject = new SyncRequestProject(project);
                    Projects.Add(syncRequestProject);
                }
            }

            if (requestThresholds != null && requestThresholds.Count > 0)
            {
                foreach (var threshold in requestThresholds)
                {
                    Thresholds.Add(new SyncRequestThreshold(threshold));
                }
            }
        }

    }
}
