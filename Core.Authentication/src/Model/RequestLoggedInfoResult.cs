/*
 * Shape of the logged-in info JSON. The user part is read into an Account, whose avatar, web
 * access and timezone are JsonIgnore, so those values arrive here instead.
 */
using Core.Utility;
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class RequestLoggedInfoResult
	{
		[JsonProperty("uuid")]
		public string UUID { get; set; }

		[JsonProperty("user")]
		public Account User { get; set; }

		[JsonProperty("platform_company")]
		public PlatformCompany PlatformCompany { get; set; }

		[JsonProperty("avatar")]
		public string Avatar { get; set; }

		[JsonProperty("web_access")]
		public bool WebAccess { get; set; }

		[JsonProperty("timezone")]
		public string Timezone { get; set; }
	}
}
