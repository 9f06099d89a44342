using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    /// <summary>
    /// A web API call answered with an error status.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }

        /// <summary>
        /// The message holds the status code, the reason and the response body.
        /// </summary>
        public static async Task<ApiException> FromHttpResponseMessage(HttpResponseMessage response)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));

            var body = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return new ApiException(response.StatusCode, $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
        }
    }
}
