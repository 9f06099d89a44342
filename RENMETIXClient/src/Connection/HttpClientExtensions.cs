/*
 * Extension methods over HttpClient that send GET or JSON POST requests, then read the body as
 * typed content or save it to a file, turning a non-success status into the exception built by
 * ApiException.FromHttpResponseMessage. DownloadAsync, GetAsync<T> and the two-type
 * PostAsJsonAsync dispose the response once they are done and await with ConfigureAwait(false).
 * The typed POST goes through the System.Net.Http formatting extension, while the overload taking
 * headers serializes with Newtonsoft and returns the raw response, leaving the status check and
 * disposal to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace RENMETIX.Client.Connection
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// The target file is opened only after a success status, so a failed request never creates
        /// or truncates it; FileMode.Create overwrites an existing file and FileShare.None keeps
        /// other openers out during the copy.
        /// </summary>
        public static async Task DownloadAsync(this HttpClient httpClient, string requestUri, string filename, CancellationToken cancellationToken)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }

            if (httpClient == null)
            {
                throw new ArgumentNullException("httpClient");
            }

            // With the default completion option, GetAsync buffers the whole body in memory before
            // this returns, so the copy below reads from that buffer.
            using (var response = await httpClient
                .GetAsync(requestUri, cancellationToken)
                .ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw await ApiException.FromHttpResponseMessage(response).ConfigureAwait(false);
                }

                using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    // The copy uses an 81920-byte buffer, and the token is passed on to the copy
                    // as well as to the request.
                    await contentStream.CopyToAsync(fileStream, 81920, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Send a GET request to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<T> GetAsync<T>(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException("httpClient");
            }

            using (var response = await httpClient.GetAsync(requestUri, cancellationToken).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    // ReadAsAsync picks a media type formatter from the response's content type to
                    // deserialize into T.
                    return await response.Content.ReadAsAsync<T>(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }

                throw await ApiException.FromHttpResponseMessage(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Send a POST request with a JSON serialized content to the specified Uri as an asynchronous operation.
        /// </summary>
        public static async Task<TResult> PostAsJsonAsync<T, TResult>(this HttpClient httpClient, string requestUri, T value, CancellationToken cancellationToken)
        {
            // The full type name sends the call to the library's PostAsJsonAsync rather than to an
            // overload in this class.
            using (var response = await System.Net.Http.HttpClientExtensions.PostAsJsonAsync<T>(httpClient, requestUri, value, cancellationToken).ConfigureAwait(false))
            {
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsAsync<TResult>(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                }

                throw await ApiException.FromHttpResponseMessage(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The response is returned unchecked and undisposed, so the caller must test its status
        /// and dispose it.
        /// </summary>
        public static Task<HttpResponseMessage> PostAsJsonAsync<T>(this HttpClient httpClient, string requestUri, T value, Dictionary<string, string> headers, CancellationToken cancellationToken)
        {
            if (httpClient == null)
            {
                throw new ArgumentNullException("httpClient");
            }

            var jsonString = JsonConvert.SerializeObject(value);

            var jsonContent = new StringContent(jsonString);
            // This replaces StringContent's default text/plain type, so the body is sent as JSON
            // with no charset parameter.
            jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            if (headers != null)
            {
                foreach (var h in headers)
                {
                    // The headers go onto the content, so only content-level header names are
                    // accepted; a request-level name such as Authorization makes Add throw.
                    jsonContent.Headers.Add(h.Key, h.Value);
                }
            }

            return httpClient.PostAsync(requestUri, jsonContent, cancellationToken);
        }
    }
}
