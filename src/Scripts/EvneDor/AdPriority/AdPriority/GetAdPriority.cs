/*
 * Builds the ad-priority request that the client sends. The constructor takes the platform string.
 * SerialiseMembers writes Platform, DataVersion and UseVoidResponses after the base fields and
 * sets "$classname" to the full type name. Deserialise reads the same three keys and then passes
 * the dictionary to the base class.
 */
using System.Collections.Generic;
using EvneDor;

namespace EvneDor.AdPriority.AdPriority
{
	public class GetAdPriority : FuzzNetRequest
	{
		/// <summary>
		/// Starts at -1 unless a caller or Deserialise sets it, and it is sent as it stands.
		/// </summary>
		public int DataVersion = -1;

		/// <summary>
		/// Platform is used by optimization algorithms. Valid platforms: ios, amazon, android
		/// </summary>
		public string Platform;

		public int UseVoidResponses = 1;

		public GetAdPriority(string platform)
		{
			Platform = platform;
		}

		protected override void SerialiseMembers(Dictionary<string, object> json)
		{
			base.SerialiseMembers(json);
			json["$classname"] = "EvneDor.AdPriority.AdPriority.GetAdPriority";
			json["Platform"] = Platform;
			json["DataVersion"] = DataVersion;
			json["UseVoidResponses"] = UseVoidResponses;
		}

		public override void Deserialise(Dictionary<string, object> json)
		{
			Platform = json.GetValueOrDefault<string>("Platform");
			// Numbers are read as long and narrowed to int with an explicit cast.
			DataVersion = (int)json.GetValueOrDefault<long>("DataVersion");
			UseVoidResponses = (int)json.GetValueOrDefault<long>("UseVoidResponses");
			base.Deserialise(json);
		}
	}
}
