/*
 * Stores a usage session's identifiers, GPS start and end times, and per-quality second counters,
 * and turns them into a JSON object for reporting. The Seen flags are kept on the object but are
 * not written to the JSON.
 */
using System;
using Newtonsoft.Json.Linq;

namespace TMM
{
	class Session
	{
		public string DeviceId;
		public string AppID;
		public string TID;
		public string AntennaID;
		public string CatalystSubscriptionSKU;
		public long GPSStartTime;
		public long GPSEndTime;
		public long Counter_Seconds_Good;
		public long Counter_Seconds_Poor;
		public long Counter_Seconds_Bad;
		public bool SeenGoodPosition;
		public bool SeenPoorPosition;
		public bool SeenBadPosition;

		/// <summary>
		/// Adds the Closed argument plus ten fields. Any exception from building the object makes
		/// the method return null, so callers must check for null.
		/// </summary>
		public JObject ToJSON(bool Closed)
		{
			try
			{
				JObject json = new JObject();
				json.Add("Closed", Closed);
				json.Add("AppId", AppID);
				json.Add("TidUuid", TID);
				json.Add("DeviceId", DeviceId);
				json.Add("SKU", CatalystSubscriptionSKU);
				json.Add("AntennaId", AntennaID);
				json.Add("GpsStartTime", GPSStartTime);
				json.Add("GpsEndTime", GPSEndTime);
				json.Add("CounterSecondsGood", Counter_Seconds_Good);
				json.Add("CounterSecondsPoor", Counter_Seconds_Poor);
				json.Add("CounterSecondsBad", Counter_Seconds_Bad);
				return json;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public bool HasData()
		{
			// A GPS start time of zero means the session never started.
			return GPSStartTime != 0;
		}
	}
}
