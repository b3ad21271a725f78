// Stand-in for LitJSON's JsonMapper (LitJson): writes an object's public fields and properties as JSON, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace LitJson
{
    public class JsonMapper
    {
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
