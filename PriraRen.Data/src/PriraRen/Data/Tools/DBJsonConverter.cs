/*
 * Serializes values to JSON text and reads them back, returning a default-constructed T instead of
 * null when the input or the parsed result is null.
 */
using Newtonsoft.Json;

namespace PriraRen.Data.Tools;

public static class DBJsonConverter
{
    public static string Serialize(object v)
    {
        if (v == null) return null!;
        return JsonConvert.SerializeObject(v);
    }

    public static T Deserialize<T>(string v)
    {
        if (v == null) return Activator.CreateInstance<T>();
        T result = JsonConvert.DeserializeObject<T>(v)!;
        if (result == null) return Activator.CreateInstance<T>();
        return result;
    }
}
