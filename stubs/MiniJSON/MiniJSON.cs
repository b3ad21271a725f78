// Stand-in for the global MiniJSON class (the Procurios-style JsonEncode/JsonDecode): decoding hands the text to
// Newtonsoft.Json and gives the shapes its callers cast to (Hashtable for objects, ArrayList for arrays, double for
// numbers, string, bool, null); null when the text is not JSON. Encoding hands the object graph to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    public static object JsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return ToObject(JToken.ReadFrom(reader));
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string JsonEncode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    private static object ToObject(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var property in (JObject)token) table[property.Key] = ToObject(property.Value);
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (var item in (JArray)token) list.Add(ToObject(item));
                return list;
            case JTokenType.Integer:
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.Null:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }
}
