using Newtonsoft.Json;

public interface IDataSerializer
{
    T Deserialize<T>(string data);
}

/// <summary>
/// Reads relaxed JSON as well (unquoted keys, single quotes), as the native configs are written.
/// </summary>
public class JSONSerializer : IDataSerializer
{
    public T Deserialize<T>(string data)
    {
        return JsonConvert.DeserializeObject<T>(data);
    }

    public string Serialize(object data)
    {
        return JsonConvert.SerializeObject(data);
    }
}
