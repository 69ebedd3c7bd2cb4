/*
 * A user's role in one app: its name and the permissions it grants.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class Role
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("permissions")]
		public IList<PermissionType> Permissions { get; set; }
	}
}
