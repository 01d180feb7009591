// Stand-in for JsonFx's JsonWriter: Serialize writes an object's public fields and properties (and dictionaries) as JSON through Newtonsoft.Json.
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			return JsonConvert.SerializeObject(value, Formatting.None);
		}
	}
}
