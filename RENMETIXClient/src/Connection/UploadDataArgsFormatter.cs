using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// Writes UploadDataArgs straight to the request stream: one line of UTF-8 JSON ended by '\n'
    /// with the scalar fields (ClientId, DbSourceId, UploadRunId, TableName, SchemaOwner,
    /// DontTruncate, InvariantCulture, UnzippedSize), then the Data stream's bytes to the end of
    /// the body.
    /// </summary>
    public class UploadDataArgsFormatter : MediaTypeFormatter
    {
        public UploadDataArgsFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/octet-stream"));
        }

        public override bool CanReadType(Type type) => false;

        public override bool CanWriteType(Type type) => type == typeof(UploadDataArgs);

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var args = (UploadDataArgs)value;
            var header = JsonConvert.SerializeObject(new
            {
                args.ClientId,
                args.DbSourceId,
                args.UploadRunId,
                args.TableName,
                args.SchemaOwner,
                args.DontTruncate,
                args.InvariantCulture,
                args.UnzippedSize
            }) + "\n";
            var headerBytes = Encoding.UTF8.GetBytes(header);
            await writeStream.WriteAsync(headerBytes, 0, headerBytes.Length).ConfigureAwait(false);
            await args.Data.CopyToAsync(writeStream).ConfigureAwait(false);
        }
    }
}
