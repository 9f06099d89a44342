// Stand-in for the client's server (which commands client machines and is not rebuilt here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RENMETIX;

namespace C3ServerStandIn
{
    /// <summary>
    /// The Web API routes under api/ that the client's WebApiClient calls.
    /// </summary>
    public sealed partial class StandInServer
    {
        private readonly object _dataLock = new object();
        private readonly Dictionary<string, Tuple<long, long>> _heldFiles = new Dictionary<string, Tuple<long, long>>();

        private Reply HandleApi(HttpListenerRequest request, string route)
        {
            string clientId = request.Headers["ClientId"];
            string name = route.ToLowerInvariant();
            if (request.HttpMethod == "GET")
            {
                if (name == "updatecheck")
                {
                    Print($"[{clientId ?? "?"}] UpdateCheck -> {_updateVersion ?? "none"}");
                    return Json(_updateVersion == null
                        ? null
                        : new UpdateCheck { Version = _updateVersion, File = "UpdateFile/" + Uri.EscapeDataString(Path.GetFileName(_updateSetupFile ?? "")) });
                }
                if (name.StartsWith("updatefile/", StringComparison.Ordinal))
                {
                    bool offered = _updateSetupFile != null && route.Substring(11) == Path.GetFileName(_updateSetupFile) && File.Exists(_updateSetupFile);
                    Print($"[{clientId ?? "?"}] UpdateFile {route.Substring(11)}{(offered ? "" : " (not offered)")}");
                    return offered ? new Reply(200, "application/octet-stream", File.ReadAllBytes(_updateSetupFile)) : Status(404);
                }
                if (name.StartsWith("schemafile/", StringComparison.Ordinal) && int.TryParse(route.Substring(11), out int dbSourceId))
                {
                    string schema = GetSchema(dbSourceId);
                    Print($"[{clientId ?? "?"}] SchemaFile {dbSourceId}{(schema == null ? " (none)" : "")}");
                    return schema == null ? Status(404) : new Reply(200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(schema));
                }
                return null;
            }
            if (request.HttpMethod != "POST")
            {
                return null;
            }

            switch (name)
            {
                case "schemaexists":
                    int id = (int)JObject.Parse(BodyText(request))["DbSourceId"];
                    bool exists = GetSchema(id) != null;
                    Print($"[{clientId ?? "?"}] SchemaExists {id} -> {exists}");
                    return Json(exists);
                case "uploadschema":
                case "uploaddata":
                    return Upload(request, clientId, name == "uploadschema");
                case "refreshfiles":
                    int fileSourceId = IntHeader(request, "FileSourceId");
                    var files = JArray.Parse(BodyText(request));
                    Record("RefreshFiles", new JObject { ["FileSourceId"] = fileSourceId, ["Files"] = files }, clientId, $"file source {fileSourceId}: {files.Count} file(s)");
                    return Status(200);
                case "initfileuploadstatuses":
                    return InitFileUploadStatuses(request, clientId);
                case "uploadfile":
                    return UploadFile(request, clientId);
                case "uploadtraceevents":
                    var traces = JArray.Parse(BodyText(request));
                    Record("UploadTraceEvents", traces, clientId, $"{traces.Count} event(s)");
                    foreach (var trace in traces)
                    {
                        Print($"    {trace["EventType"]}: {trace["Message"]}");
                    }
                    return Status(200);
                case "uploaduploaddataevents":
                case "uploaduploadfileevents":
                    var events = JArray.Parse(BodyText(request));
                    Record(name == "uploaduploaddataevents" ? "UploadUploadDataEvents" : "UploadUploadFileEvents", events, clientId, Short(events));
                    return Status(200);
                default:
                    return null;
            }
        }

        /// <summary>
        /// UploadSchema and UploadData: one JSON line with the scalar fields, then the gzip of the
        /// content to the end of the body.
        /// </summary>
        private Reply Upload(HttpListenerRequest request, string clientId, bool isSchema)
        {
            byte[] body = ReadBody(request);
            int newline = Array.IndexOf(body, (byte)'\n');
            if (newline < 0)
            {
                return Status(400);
            }
            var header = JObject.Parse(Encoding.UTF8.GetString(body, 0, newline).TrimStart('\uFEFF'));
            string text;
            using (var zipped = new GZipStream(new MemoryStream(body, newline + 1, body.Length - newline - 1), CompressionMode.Decompress))
            using (var reader = new StreamReader(zipped, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            clientId = clientId ?? (string)header["ClientId"];
            int dbSourceId = (int)header["DbSourceId"];

            if (isSchema)
            {
                lock (_dataLock)
                {
                    File.WriteAllText(SchemaPath(dbSourceId), text);
                }
                Record("UploadSchema", new JObject { ["DbSourceId"] = dbSourceId }, clientId, $"source {dbSourceId}: {text.Length} chars");
                return Status(200);
            }

            int lines = text.Split('\n').Count(line => line.TrimEnd('\r').Length > 0);
            Record("UploadData", new JObject { ["Header"] = header, ["Lines"] = lines }, clientId, $"{header["SchemaOwner"]}.{header["TableName"]} (source {dbSourceId}, run {header["UploadRunId"]}): {lines} line(s)");
            return Json(lines);
        }

        private Reply InitFileUploadStatuses(HttpListenerRequest request, string clientId)
        {
            int fileSourceId = IntHeader(request, "FileSourceId");
            int commandRunId = IntHeader(request, "CommandRunId");
            bool onlySelected = bool.Parse(request.Headers["UploadOnlySelectedFiles"] ?? "false");
            var files = JsonConvert.DeserializeObject<FileSourceFileInfo[]>(BodyText(request)) ?? new FileSourceFileInfo[0];
            string[] missing;
            lock (_dataLock)
            {
                missing = files
                    .Where(f => !_heldFiles.TryGetValue(FileKey(fileSourceId, f.Path), out var held) || held.Item1 != f.Size || held.Item2 != UtcTicks(f.LastWriteTime))
                    .Select(f => f.Path)
                    .ToArray();
            }
            Record("InitFileUploadStatuses",
                new JObject { ["FileSourceId"] = fileSourceId, ["CommandRunId"] = commandRunId, ["UploadOnlySelectedFiles"] = onlySelected, ["Missing"] = new JArray(missing) },
                clientId, $"file source {fileSourceId}, run {commandRunId}: {missing.Length} of {files.Length} file(s) missing");
            return Json(missing);
        }

        /// <summary>
        /// Stores the one part of the multipart body under uploadFolder/FileSourceId/SubFolder.
        /// </summary>
        private Reply UploadFile(HttpListenerRequest request, string clientId)
        {
            int fileSourceId = IntHeader(request, "FileSourceId");
            int uploadRunId = IntHeader(request, "UploadRunId");
            string path = request.Headers["Path"];
            string subFolder = request.Headers["SubFolder"] ?? "";
            DateTime lastWriteTime = ParseDate(request.Headers["LastWriteTime"]);
            byte[] content = FirstPart(ReadBody(request), request.ContentType);
            if (path == null || content == null)
            {
                return Status(400);
            }

            var folderParts = new[] { _uploadFolder, fileSourceId.ToString(CultureInfo.InvariantCulture) }
                .Concat(subFolder.Split('/', '\\').Where(p => p.Length > 0 && p != "." && p != ".."));
            string folder = Path.Combine(folderParts.ToArray());
            Directory.CreateDirectory(folder);
            string storedAt = Path.Combine(folder, path.Split('/', '\\').Last());
            File.WriteAllBytes(storedAt, content);
            lock (_dataLock)
            {
                _heldFiles[FileKey(fileSourceId, path)] = Tuple.Create((long)content.Length, UtcTicks(lastWriteTime));
            }
            Record("UploadFile",
                new JObject { ["FileSourceId"] = fileSourceId, ["UploadRunId"] = uploadRunId, ["Path"] = path, ["SubFolder"] = subFolder, ["StoredAt"] = storedAt, ["ClientId"] = clientId },
                clientId, $"{path} ({content.Length} bytes) -> {storedAt}");
            return Status(200);
        }

        private string GetSchema(int dbSourceId)
        {
            lock (_dataLock)
            {
                return File.Exists(SchemaPath(dbSourceId)) ? File.ReadAllText(SchemaPath(dbSourceId)) : null;
            }
        }

        private string SchemaPath(int dbSourceId)
        {
            return Path.Combine(_uploadFolder, $"schema_{dbSourceId}.json");
        }

        private static string FileKey(int fileSourceId, string path)
        {
            return fileSourceId.ToString(CultureInfo.InvariantCulture) + "|" + path;
        }

        private static long UtcTicks(DateTime value)
        {
            return (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).Ticks;
        }

        /// <summary>
        /// Reads a date sent as a JSON string (with its quotes) or as plain text.
        /// </summary>
        private static DateTime ParseDate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return DateTime.MinValue;
            }
            return value.StartsWith("\"", StringComparison.Ordinal)
                ? JsonConvert.DeserializeObject<DateTime>(value)
                : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static int IntHeader(HttpListenerRequest request, string name)
        {
            return int.Parse(request.Headers[name] ?? throw new ArgumentException("missing header " + name), CultureInfo.InvariantCulture);
        }

        private static string BodyText(HttpListenerRequest request)
        {
            return Encoding.UTF8.GetString(ReadBody(request)).TrimStart('\uFEFF');
        }

        /// <summary>
        /// The content of the first part of a multipart body, or null when there is none.
        /// </summary>
        private static byte[] FirstPart(byte[] body, string contentType)
        {
            string boundary = (contentType ?? "").Split(';')
                .Select(p => p.Trim())
                .Where(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                .Select(p => p.Substring(9).Trim('"'))
                .FirstOrDefault();
            if (boundary == null)
            {
                return null;
            }

            int start = IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary), 0);
            int headersEnd = start < 0 ? -1 : IndexOf(body, new byte[] { 13, 10, 13, 10 }, start);
            int end = headersEnd < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), headersEnd + 4);
            if (end < 0)
            {
                return null;
            }
            var part = new byte[end - headersEnd - 4];
            Buffer.BlockCopy(body, headersEnd + 4, part, 0, part.Length);
            return part;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
