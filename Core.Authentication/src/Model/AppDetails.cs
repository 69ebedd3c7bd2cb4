/*
 * The latest version of the app on the platform, and whether updating to it is forced.
 */
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class AppDetails
	{
		[JsonProperty("app_version")]
		public string AppVersion { get; set; }

		[JsonProperty("force_update")]
		public bool ForceUpdate { get; set; }
	}
}
