// Stand-in for JSONObject (the JSON class shipped with SocketIO for Unity, global namespace): built from a
// Dictionary<string,string> (values become JSON strings) or from a received JSON value; GetField, str, list, ToString.
// Strings have `str`; numbers, booleans and null keep their JSON text and have no `str`.
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	static readonly JsonSerializerOptions Opts = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public string str;
	public List<JSONObject> list; // an object's values (names in keys) or an array's items
	List<string> keys;
	string literal;

	JSONObject() { }

	public JSONObject(Dictionary<string, string> fields)
	{
		keys = fields.Keys.ToList();
		list = fields.Values.Select(v => new JSONObject { str = v }).ToList();
	}

	public JSONObject GetField(string name)
	{
		int i = keys == null ? -1 : keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	public override string ToString()
	{
		if (str != null) return JsonSerializer.Serialize(str, Opts);
		if (keys != null) return "{" + string.Join(",", keys.Select((k, i) => JsonSerializer.Serialize(k, Opts) + ":" + list[i])) + "}";
		if (list != null) return "[" + string.Join(",", list) + "]";
		return literal;
	}

	internal static JSONObject From(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var props = e.EnumerateObject().ToList();
				return new JSONObject { keys = props.Select(p => p.Name).ToList(), list = props.Select(p => From(p.Value)).ToList() };
			case JsonValueKind.Array: return new JSONObject { list = e.EnumerateArray().Select(From).ToList() };
			case JsonValueKind.String: return new JSONObject { str = e.GetString() };
			default: return new JSONObject { literal = e.GetRawText() };
		}
	}
}
