/*
 * Wraps a string-keyed dictionary that MiniJSON deserialized from the top-level JSON object. Parse
 * builds it, and GetValue reads a key through TryGetValue, giving null when the key is absent.
 * GetString and GetObject cast that value with as, so a value of another type also comes back as
 * null.
 */
using System.Collections.Generic;

using Facebook.MiniJSON;

namespace Zillink.JSON
{
	public class JSONObject
	{
		private Dictionary<string, object> values;

		private JSONObject(Dictionary<string, object> values)
		{
			this.values = values;
		}

		public static JSONObject Parse(string json)
		{
			return new JSONObject(Json.Deserialize(json) as Dictionary<string, object>);
		}

		//the raw value: string, long, double, bool, or null when missing
		public object GetValue(string key)
		{
			object value = null;
			values.TryGetValue(key, out value);
			return value;
		}

		public string GetString(string key)
		{
			return GetValue(key) as string;
		}

		public JSONObject GetObject(string key)
		{
			return new JSONObject(GetValue(key) as Dictionary<string, object>);
		}
	}
}
