// Stand-in for the outside library System.Net.Http.Extensions.Compression; not the real library.
using System.IO;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Threading.Tasks;

namespace System.Net.Http.Extensions.Compression.Client
{
    /// <summary>
    /// Content read through a compressor: compressed on the way out, decompressed on the way in.
    /// It carries the wrapped content's headers (such as Content-Type and custom ones) except
    /// Content-Length, which changes, and Content-Encoding, which it sets or drops.
    /// </summary>
    internal sealed class EncodedContent : HttpContent
    {
        private readonly HttpContent _content;
        private readonly ICompressor _compressor;
        private readonly bool _decompress;

        public EncodedContent(HttpContent content, ICompressor compressor, bool decompress)
        {
            _content = content;
            _compressor = compressor;
            _decompress = decompress;

            foreach (var header in content.Headers)
            {
                if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(header.Key, "Content-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            if (!decompress)
            {
                Headers.ContentEncoding.Add(compressor.EncodingType);
            }
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            if (_decompress)
            {
                using (var source = await CreateContentReadStreamAsync().ConfigureAwait(false))
                {
                    await source.CopyToAsync(stream).ConfigureAwait(false);
                }
            }
            else
            {
                using (var target = _compressor.CreateCompressionStream(stream))
                {
                    await _content.CopyToAsync(target).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Decompressed content is streamed rather than buffered, so a large download is not held
        /// in memory.
        /// </summary>
        protected override async Task<Stream> CreateContentReadStreamAsync()
        {
            if (!_decompress)
            {
                return await base.CreateContentReadStreamAsync().ConfigureAwait(false);
            }

            return _compressor.CreateDecompressionStream(await _content.ReadAsStreamAsync().ConfigureAwait(false));
        }

        protected override bool TryComputeLength(out long length)
        {
            length = -1;
            return false;
        }

        /// <summary>
        /// A response's original content belongs to this one and is disposed with it; a request's
        /// stays with its caller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _decompress)
            {
                _content.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
