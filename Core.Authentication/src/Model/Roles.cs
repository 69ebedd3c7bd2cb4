/*
 * Maps the roles object's EvraVel, SmartRock and LanviNo keys to one Role each.
 */
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class Roles
	{
		[JsonProperty("EvraVel")]
		public Role EvraVelRole { get; set; }

		[JsonProperty("SmartRock")]
		public Role SmartRockRole { get; set; }

		[JsonProperty("LanviNo")]
		public Role LanviNoRole { get; set; }
	}
}
