// Stand-in for the JSONObject library: parsing is handed to System.Text.Json.
using System.Text.Json;

public class JSONObject
{
    readonly JsonElement _element;

    public JSONObject(string json) : this(JsonDocument.Parse(json).RootElement) { }
    JSONObject(JsonElement element) { _element = element; }

    public string str { get { return _element.ValueKind == JsonValueKind.String ? _element.GetString() : null; } }

    public JSONObject GetField(string name)
    {
        JsonElement field;
        return _element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(name, out field) ? new JSONObject(field) : null;
    }
}
