// Stand-in for the outside library System.Net.Http.Extensions.Compression (ICompressor); not the
// real library.
using System.IO;

namespace System.Net.Http.Extensions.Compression.Core.Interfaces
{
    /// <summary>
    /// One content coding, named by the token it has in Content-Encoding headers.
    /// </summary>
    public interface ICompressor
    {
        /// <summary>
        /// The Content-Encoding token, such as "gzip".
        /// </summary>
        string EncodingType { get; }

        /// <summary>
        /// Returns a stream that compresses what is written to it into output; disposing it
        /// leaves output open.
        /// </summary>
        Stream CreateCompressionStream(Stream output);

        /// <summary>
        /// Returns a stream that reads input decompressed; disposing it disposes input.
        /// </summary>
        Stream CreateDecompressionStream(Stream input);
    }
}
