// Stand-in for the outside library System.Net.Http.Extensions.Compression
// (ClientCompressionHandler); not the real library.
using System.Linq;
using System.Net.Http.Extensions.Compression.Core.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace System.Net.Http.Extensions.Compression.Client
{
    /// <summary>
    /// Compresses each request body with the first compressor and decompresses each response
    /// whose Content-Encoding names one of the compressors. It owns its inner HttpClientHandler, so
    /// it goes straight into new HttpClient(handler). Several HttpClients may share one instance:
    /// disposing it again, as each of them does, is harmless, but it cannot send once disposed.
    /// </summary>
    public class ClientCompressionHandler : DelegatingHandler
    {
        private readonly ICompressor[] _compressors;

        public ClientCompressionHandler(ICompressor[] compressors)
            : base(new HttpClientHandler())
        {
            _compressors = compressors;
        }

        /// <summary>
        /// A request body that already has a Content-Encoding is sent as it is. The original
        /// request content is left undisposed, so a caller may send it again.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Content != null && request.Content.Headers.ContentEncoding.Count == 0)
            {
                request.Content = new EncodedContent(request.Content, _compressors[0], false);
            }

            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            var content = response.Content;
            if (content != null)
            {
                var compressor = _compressors.FirstOrDefault(c =>
                    content.Headers.ContentEncoding.Contains(c.EncodingType, StringComparer.OrdinalIgnoreCase));
                if (compressor != null)
                {
                    response.Content = new EncodedContent(content, compressor, true);
                }
            }

            return response;
        }
    }
}
