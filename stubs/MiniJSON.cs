// Stand-in for the MiniJSON library, handing on to System.Text.Json: objects become
// Dictionary<string, object>, arrays List<object>, numbers long or double.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try { using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
			catch (JsonException) { return null; }
		}

		/// <summary>
		/// Any other object is written here by its public properties; MiniJSON writes its
		/// ToString() as a JSON string.
		/// </summary>
		public static string Serialize(object obj)
		{
			return JsonSerializer.Serialize(obj);
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
				case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
