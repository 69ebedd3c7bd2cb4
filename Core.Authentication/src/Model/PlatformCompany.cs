/*
 * Data holder for a company object read by Newtonsoft.Json, each property mapped to a lower-case
 * or snake_case field. Nothing converts or validates the values; Logo and Url stay plain strings,
 * and AccessApps is null when the field is absent.
 */
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class PlatformCompany
	{
		[JsonProperty("uuid")]
		public string UUID { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("url")]
		public string Url { get; set; }

		[JsonProperty("country")]
		public string Country { get; set; }

		[JsonProperty("state")]
		public string State { get; set; }

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("address")]
		public string Address { get; set; }

		[JsonProperty("phone")]
		public string PhoneNumber { get; set; }

		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("logo")]
		public string Logo { get; set; }

		[JsonProperty("access_apps")]
		public string[] AccessApps { get; set; }
	}
}
