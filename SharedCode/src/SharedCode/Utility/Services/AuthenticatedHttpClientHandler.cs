/*
 * Authenticated requests pass through this handler. If a request already has an Authorization
 * header, SetAuthorizationHeader fills it with a token from getToken.
 * SendAsync also adds a device Uid header and gzips the body once into a memory buffer. It then
 * sends in a loop: after a 401 to a request that carries a token, it calls removeToken, fetches a
 * token again and resends the same compressed bytes, once.
 */
using Core.Authentication;
using Core.Authentication.Model;
using Core.Utility;
using Core.Utility.Exceptions;
using Core.Utility.Services;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SharedCode.Utility.Services
{


    public class AuthenticatedHttpClientHandler : HttpClientHandler
    {
        private readonly Func<Task<Token>> getToken;
        private readonly Func<Task> removeToken;

        /// <summary>
        /// Both delegates are required; null for either throws at construction rather than at the
        /// first request.
        /// </summary>
        public AuthenticatedHttpClientHandler(Func<Task<Token>> getToken, Func<Task> removeToken)
        {
            this.getToken = getToken ?? throw new ArgumentNullException(nameof(getToken));
            this.removeToken = removeToken ?? throw new ArgumentNullException(nameof(removeToken));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // See if the request has an authorize header
            await SetAuthorizationHeader(request);
            // Added once before the loop, so every retry carries the same Uid header.
            request.Headers.Add("Uid", ServiceLocator.GetService<IDeviceInformation>().DeviceUUID);

            // The compressed body lives here for the whole call, so each attempt can resend it
            // without reading the original content again.
            MemoryStream ms = new MemoryStream();
            if (request.Content != null)
            {
            // leaveOpen is true, so disposing the GZipStream writes the final gzip block while the
            // MemoryStream stays usable.
            using(var gzip = new GZipStream(ms, CompressionMode.Compress, true))
            {
                await request.Content.CopyToAsync(gzip);
                
                await gzip.FlushAsync();
            }
            }

            HttpResponseMessage response;
            bool retried = false;
            while (true)
            {
                if (request.Content != null)
                {
                    // Rewinds the buffer so every attempt, first or retried, sends the whole
                    // compressed body from its start.
                    ms.Position = 0;
                    var content = new StreamContent(ms);
                    // The body is now gzip bytes, so the server is told to decompress it.
                    content.Headers.Add("Content-Encoding", "gzip");
                    // On a retry, request.Content is the StreamContent from the previous attempt,
                    // which already carries the copied type, so the original content type survives
                    // every pass.
                    content.Headers.ContentType = request.Content.Headers.ContentType;
                    request.Content = content;
                }

                // And send the request
                response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

                // success
                if (response.StatusCode != HttpStatusCode.Unauthorized || request.Headers.Authorization?.Parameter == null || retried)
                    break;

                response.Dispose();
                retried = true;

                // Drops the stored token through the caller's delegate before
                // SetAuthorizationHeader asks getToken again for the next attempt.
                await removeToken();

                await SetAuthorizationHeader(request);
            }

            return response;
        }

        /// <summary>
        /// Acts only when the request already has an Authorization header; its scheme is kept and
        /// only the parameter is replaced. A null token from getToken throws InvalidTokenException
        /// instead of sending.
        /// </summary>
        private async Task SetAuthorizationHeader(HttpRequestMessage request)
        {
            AuthenticationHeaderValue auth = request.Headers.Authorization;

            // Check if the outgoing request has an authorization header
            // Populate it with the JwtToken when applicable
            if (auth != null)
            {
                var token = await getToken().ConfigureAwait(false);
                if (token == null)
                    throw new InvalidTokenException();

                // Update the authorization header
                request.Headers.Authorization =
                    new AuthenticationHeaderValue(auth.Scheme, token.AccessToken);
            }
        }
    }
}
