// Stand-in for MiniJSON: JSON text to and from Dictionary<string, object> trees, and the JsonObject typed wrapper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			// A null string throws here, because JsonDocument.Parse rejects null and only
			// JsonException is caught. MiniJSON's Deserialize returns null for null input.
			try { return Parse(json); } catch (JsonException) { return null; }
		}

		public static string Serialize(object obj) { return JsonSerializer.Serialize(obj); }

		internal static object Parse(string json)
		{
			using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement);
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}

	public class JsonObject
	{
		public Dictionary<string, object> dictionary { get; private set; }

		public JsonObject(Dictionary<string, object> dictionary) { this.dictionary = dictionary; }

		public static JsonObject FromJSON(string json) { return new JsonObject((Dictionary<string, object>)Json.Parse(json)); }

		object Get(string key)
		{
			object v = null;
			if (dictionary != null) dictionary.TryGetValue(key, out v);
			return v;
		}

		public bool Contains(string key) { return dictionary != null && dictionary.ContainsKey(key); }

		public string GetString(string key, string defaultValue)
		{
			object v = Get(key);
			return v == null ? defaultValue : v as string ?? System.Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public bool GetBool(string key, bool defaultValue)
		{
			switch (Get(key)) {
				case bool b: return b;
				case IConvertible n: return n.ToDouble(CultureInfo.InvariantCulture) != 0;
				default: return defaultValue;
			}
		}

		public JsonObject GetObject(string key) { return new JsonObject(Get(key) as Dictionary<string, object>); }
		public List<object> GetList(string key) { return Get(key) as List<object>; }
		public void SetString(string key, string value) { dictionary[key] = value; }
		public void SetBool(string key, bool value) { dictionary[key] = value; }
		public void SetIntBool(string key, bool value) { dictionary[key] = value ? 1 : 0; }
		public void SetObject(string key, JsonObject value) { dictionary[key] = value == null ? null : value.dictionary; }
	}
}
