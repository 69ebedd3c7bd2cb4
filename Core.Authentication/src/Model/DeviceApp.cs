/*
 * The device update's body: this device's number and its login time.
 */
using System;
using Newtonsoft.Json;

namespace Core.Authentication.Model
{
	public class DeviceApp
	{
		[JsonProperty("device_uuid")]
		public string DeviceUUID { get; set; }

		[JsonProperty("login_time")]
		public DateTime LoginTime { get; set; }
	}
}
