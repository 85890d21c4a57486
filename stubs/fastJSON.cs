// Stand-in for the fastJSON library (not served here): only the members the game's code calls,
// handing the work to System.Text.Json with public fields included.
using System.Text.Json;

namespace fastJSON
{
    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        private readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public JSONParameters Parameters = new JSONParameters();

        public string ToJSON(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), this._options);
        }

        public T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, this._options);
        }
    }

    public class JSONParameters
    {
        // System.Text.Json writes no type names, as fastJSON does with anonymous types enabled.
        public bool EnableAnonymousTypes;
    }
}
