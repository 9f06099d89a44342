// Stand-in for the outside library DatabaseSchemaReader (JsonConvertX); not the real library.
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace DatabaseSchemaReader.Utilities
{
    /// <summary>
    /// Json.NET on streams, as UTF-8. Null settings mean Json.NET's defaults; the stream is left
    /// open for its owner to dispose.
    /// </summary>
    public static class JsonConvertX
    {
        public static void SerializeObjectToStream(object value, Stream stream, JsonSerializerSettings settings)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                JsonSerializer.Create(settings).Serialize(writer, value);
            }
        }

        public static T DeserializeObjectFromStream<T>(Stream stream, JsonSerializerSettings settings)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return JsonSerializer.Create(settings).Deserialize<T>(jsonReader);
            }
        }
    }
}
