// Stand-in for the outside library System.Net.Http.Extensions.Compression (GZipCompressor and
// DeflateCompressor); not the real library.
using System.IO;
using System.IO.Compression;
using System.Net.Http.Extensions.Compression.Core.Interfaces;

namespace System.Net.Http.Extensions.Compression.Core.Compressors
{
    public class GZipCompressor : ICompressor
    {
        public string EncodingType => "gzip";

        public Stream CreateCompressionStream(Stream output) => new GZipStream(output, CompressionMode.Compress, true);

        public Stream CreateDecompressionStream(Stream input) => new GZipStream(input, CompressionMode.Decompress, false);
    }

    public class DeflateCompressor : ICompressor
    {
        public string EncodingType => "deflate";

        public Stream CreateCompressionStream(Stream output) => new DeflateStream(output, CompressionMode.Compress, true);

        public Stream CreateDecompressionStream(Stream input) => new DeflateStream(input, CompressionMode.Decompress, false);
    }
}
