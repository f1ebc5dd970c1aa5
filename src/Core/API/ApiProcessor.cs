/*
 * Sends REST calls (delete, get, post, put, multipart upload and file download) to an account's
 * web API and leaves turning responses into typed results to subclasses through GetResponse. Each
 * public verb resolves apiUrl against the account URL, builds an HttpRequestMessage and hands it
 * to Process. Process makes a fresh HttpClient via GetHttpClient, sends the request, runs
 * ValidateResponse and then GetResponse, and disposes the client. Cancellation arrives as messages
 * on the shared messenger hub; a handler is subscribed for each call and unsubscribed in a finally
 * block. Download calls the client directly instead of Process, so only its own cancel message
 * applies and no GetResponse runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;

using TinyMessenger;

namespace JalvaLix.Core.API
{
    /// <summary>
    /// This class is responsible for the HTTP processing required to 
    /// perform REST operations against the JalvaLix Web API endpoints.
    /// </summary>
    public abstract class ApiProcessor
    {
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly ITinyMessengerHub _messengerHub;
        private readonly ILocalFileUtility _localFileUtility;
        private readonly IApplicationSettings _applicationSettings;
        protected readonly ILog log;
        /// <summary>
        /// Default per-request timeout in seconds, copied into HttpClient.Timeout; only the
        /// AccountAuthorization overloads of Post and Put let callers change it, and every other
        /// call uses this value.
        /// </summary>
        private const int HTTP_CLIENT_TIMEOUT_IN_SECONDS = 30;

        protected ApiProcessor(ISystemInfoProvider systemInfoProvider,
                               ITinyMessengerHub messengerHub,
                               ILocalFileUtility localFileUtility,
                               IApplicationSettings applicationSettings)
        {
            _systemInfoProvider = systemInfoProvider;
            _messengerHub = messengerHub;
            _localFileUtility = localFileUtility;
            _applicationSettings = applicationSettings;
            // The logger is keyed by the runtime subclass type, so log entries name the concrete
            // processor rather than ApiProcessor.
            log = LogManager.GetLogger(GetType());
        }

        public async Task Delete(AccountAuthorization accountAuthorization, string apiUrl)
        {
            var uri = new Uri(new Uri(accountAuthorization.Url), apiUrl);
            var request = new HttpRequestMessage {
                                                     Method = HttpMethod.Delete,
                                                     RequestUri = uri
                                                 };

            // No token source is passed, so no cancel message can stop this call; a timeout
            // surfaces from Process as TimeoutException.
            await Process<object>(accountAuthorization, request, null, HTTP_CLIENT_TIMEOUT_IN_SECONDS);
        }

        /// <summary>
        /// The ActionContext overloads only convert the context to an AccountAuthorization and
        /// delegate.
        /// </summary>
        public async Task Delete(ActionContext actionContext, string apiUrl)
        {
            await Delete(actionContext.ToAccountAuthorization(), apiUrl);
        }

        public async Task<T> Get<T>(ActionContext actionContext, string apiUrl) where T : new()
        {
            var uri = new Uri(new Uri(actionContext.ToAccountAuthorization().Url), apiUrl);
            // The GET carries an empty string body with an application/json content type, so a
            // Content-Type header goes out with it.
            var request = new HttpRequestMessage {
                                                     Method = HttpMethod.Get,
                                                     RequestUri = uri,
                                                     Content = new StringContent(string.Empty, null, "application/json")
                                                 };

            return await Process<T>(actionContext.ToAccountAuthorization(), request, null, HTTP_CLIENT_TIMEOUT_IN_SECONDS);
        }

        public async Task<T> Post<T>(AccountAuthorization accountAuthorization, string apiUrl, object body, int timeout = HTTP_CLIENT_TIMEOUT_IN_SECONDS) where T : new()
        {
            // CreateHttpRequestMessage serializes body to JSON and resolves apiUrl the same way as
            // Delete.
            var request = CreateHttpRequestMessage(HttpMethod.Post, accountAuthorization, apiUrl, body);

            return await Process<T>(accountAuthorization, request, null, timeout);
        }

        public async Task<T> Post<T>(ActionContext actionContext, string apiUrl, object body) where T : new()
        {
            // This overload cannot pass a timeout, so the 30 second default applies.
            return await Post<T>(actionContext.ToAccountAuthorization(), apiUrl, body);
        }

        public async Task<T> Put<T>(AccountAuthorization accountAuthorization, string apiUrl, object body, int timeout = HTTP_CLIENT_TIMEOUT_IN_SECONDS) where T : new()
        {
            var request = CreateHttpRequestMessage(HttpMethod.Put, accountAuthorization, apiUrl, body);

            return await Process<T>(accountAuthorization, request, null, timeout);
        }

        public async Task<T> Put<T>(ActionContext actionContext, string apiUrl, object body) where T : new()
        {
            return await Put<T>(actionContext.ToAccountAuthorization(), apiUrl, body);
        }

        public async Task<DownloadResult> Download(ActionContext actionContext, string url)
        {
            var uri = new Uri(new Uri(actionContext.ToAccountAuthorization().Url), url);
            var request = new HttpRequestMessage {
                                                     Method = HttpMethod.Get,
                                                     RequestUri = uri
                                                 };

            var accountAuthorization = actionContext.ToAccountAuthorization();
            var httpClient = GetHttpClient(accountAuthorization);

            // Only a CancelFileTransferMessage cancels this token source; unlike Process, Download
            // does not listen for CancelBackgroundTaskMessage.
            var fileTransferCancellationTokenSource = new CancellationTokenSource();
            Action<CancelFileTransferMessage> handler = message => {
                log.Debug("CancelFileTransferMessage received.");

                if (fileTransferCancellationTokenSource == null) {
                    log.Debug("File Transfer Token source was null");
                    return;
                }

                fileTransferCancellationTokenSource.Cancel();
            };
            var token = _messengerHub.Subscribe<CancelFileTransferMessage>(handler);

            try {
                // ResponseHeadersRead lets SendAsync return once headers arrive, so the body is
                // read afterwards as a stream instead of being buffered first.
                var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, fileTransferCancellationTokenSource.Token);

                // Host mismatch and 401 responses throw from ValidateResponse before the success
                // check, so a 401 reports UnauthorizedAccess rather than UnableToDownloadFile.
                await ValidateResponse(response, accountAuthorization);

                if (!response.IsSuccessStatusCode) {
                    // Combines the reason phrase with any Warning headers, e.g. "Not Found: "
                    // followed by an empty string when no warnings were sent.
                    var detailedErrorMessage = string.Format("{0}: {1}", response.ReasonPhrase, response.Headers.Warning.ToString());
                    log.Error($"Unable to download file from: {url}.  Message: {detailedErrorMessage}");

                    throw new JalvaLixAPIException(detailedErrorMessage, ResponseCode.UnableToDownloadFile);
                } else {
                    using (var stream = await response.Content.ReadAsStreamAsync()) {
                        // The file name is the last path segment of the request URI, e.g.
                        // ".../files/report.pdf" gives "report.pdf"; a missing Content-Length is
                        // reported as 0.
                        return new DownloadResult(Path.GetFileName(uri.LocalPath), stream, response.Content.Headers.ContentType.MediaType, response.Content.Headers.ContentLength ?? 0);
                    }
                }
            } catch (Exception ex) {
                // A cancelled token and an HttpClient timeout both raise TaskCanceledException,
                // and either is rethrown here as OperationCanceledException with localized text.
                if (ex is TaskCanceledException) {
                    log.Info("Request for download was cancelled.");
                    throw new OperationCanceledException(StringResources.LocalizedString("FILE_DOWNLOAD_CANCELLED"));
                }

                log.Error($"A problem occurred while trying to download the file: {url}.", ex);
                throw;
            } finally {
                // Unsubscribing in finally stops later cancel messages from reaching this finished
                // transfer, whether it succeeded or threw.
                _messengerHub.Unsubscribe<CancelFileTransferMessage>(token);

                httpClient.Dispose();
                httpClient = null;
            }
        }

        public async Task<T> Upload<T>(ActionContext actionContext, string apiUrl, object body, string fileName, string filePath, bool cancellable, IProgress<ProgressReporterBytes> progressReporter = null) where T : new()
        {
            var uri = new Uri(new Uri(actionContext.ToAccountAuthorization().Url), apiUrl);
            // The serialized body travels as a multipart form field named "json", not as the
            // request body itself.
            var json = ObjectSerializer.ToJsonOrEmptyString(body);
            // The boundary is a GUID behind a run of dashes, so it is unlikely to occur inside the
            // JSON or the file bytes.
            var boundary = $"--------{Guid.NewGuid().ToString()}";
            var formData = new Dictionary<string, string> {
                {"json", json}
            };
            var multipartContent = new MultipartFormDataContent(boundary);

            foreach (var key in formData.Keys) {
                var content = new StringContent(formData[key]);
                content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") {
                                                                                                        Name = "\"" + key + "\""
                                                                                                    };
                // Clearing the type removes the text/plain header StringContent adds by default,
                // leaving the json part with only its Content-Disposition.
                content.Headers.ContentType = null;
                multipartContent.Add(content);
            }

            // The using block encloses the awaited Process call, so the file stays open until the
            // whole request, including GetResponse, has finished.
            using (var fileStream = _localFileUtility.CreateFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 0, true)) {
                // The file stream is wrapped with the progress reporter, which is null unless the
                // caller supplies one.
                var fileContent = new StreamContent(new ProgressStreamHelper(fileStream, progressReporter));

                fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") {
                                                                                                            Name = "\"file\"",
                                                                                                            FileName = "\"" + fileName + "\""
                                                                                                        };

                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                multipartContent.Add(fileContent);

                var request = new HttpRequestMessage {
                                                         Method = HttpMethod.Post,
                                                         RequestUri = uri,
                                                         Content = multipartContent
                                                     };
                
                // This source is also passed to Process, so a CancelBackgroundTaskMessage cancels
                // the upload even when cancellable is false; that flag only gates
                // CancelFileTransferMessage.
                var fileTransferCancellationTokenSource = new CancellationTokenSource();
                Action<CancelFileTransferMessage> handler = message => {
                    log.Debug("CancelFileTransferMessage received.");

                    if (!cancellable) {
                        log.Debug("Current upload is not a cancellable request.");
                        return;
                    }

                    if (fileTransferCancellationTokenSource == null) {
                        log.Debug("File Transfer Token source was null");
                        return;
                    }

                    fileTransferCancellationTokenSource.Cancel();
                };
                var token = _messengerHub.Subscribe<CancelFileTransferMessage>(handler);

                try {
                    // Because a token source is supplied, a TaskCanceledException inside Process
                    // becomes OperationCanceledException, even when the 30 second timeout is what
                    // fired.
                    return await Process<T>(actionContext.ToAccountAuthorization(), request, fileTransferCancellationTokenSource);
                } finally {
                    _messengerHub.Unsubscribe<CancelFileTransferMessage>(token);
                }
            }
        }

        /// <summary>
        /// Builds diagnostic text for subclasses; a null Hostname yields "Hostname: Unknown, ", and
        /// the result ends with a trailing comma and space.
        /// </summary>
        protected static string FormatApiRequestInfo(AccountAuthorization accountAuthorization, HttpRequestMessage request)
        {
            var sb = new StringBuilder();
            sb.Append("Attempted Authentication Information: ");
            sb.Append("Hostname: ");
            sb.Append(accountAuthorization.Hostname != null ? accountAuthorization.Hostname + ", " : "Unknown, ");
            sb.Append("RequestUri: ");
            sb.Append(request.RequestUri != null ? request.RequestUri + ", " : "Unknown, ");

            return sb.ToString();
        }

        /// <summary>
        /// Interface for REST processing of all  requests to the web API.  This interface is implemented
        /// by the different processor classes that must determine and interpret the REST operation
        /// to the API endpoints. 
        /// </summary>
        /// <typeparam name="T">The type that is the expected result of the processing</typeparam>
        /// <param name="response">The actual response from the web api call</param>
        /// <param name="accountAuthorization"></param>
        /// <param name="request"></param>
        /// <returns>The interpreted response from the Web API request based on the return type</returns>
        protected abstract Task<T> GetResponse<T>(HttpResponseMessage response, AccountAuthorization accountAuthorization, HttpRequestMessage request) where T : new();

        /// <summary>
        /// Checks run in order: null response, host mismatch, then 401. Any other status, including
        /// other failures, passes here and is left to GetResponse or Download's own check.
        /// Subclasses may override to add checks.
        /// </summary>
        protected virtual Task ValidateResponse(HttpResponseMessage response, AccountAuthorization accountAuthorization)
        {
            // The account URL is parsed first, so a malformed Url throws UriFormatException before
            // the null-response check is reached.
            var accountUri = new Uri(accountAuthorization.Url);

            if (response == null)
                throw new JalvaLixAPIException("A failure occurred retrieving the response from the API.", ResponseCode.None);

            // Compares the host the request was actually sent to with the account host; scheme and
            // port are not compared, so only a different host name is rejected.
            if (response.RequestMessage.RequestUri == null || response.RequestMessage.RequestUri.Host != accountUri.Host)
                throw new JalvaLixAPIException("The specified API resource is not valid.  Please check the provide HostName and overriding URL.", ResponseCode.None);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new JalvaLixAPIException(response.ReasonPhrase, ResponseCode.UnauthorizedAccess);

            return Task.FromResult(0);
        }

        private HttpRequestMessage CreateHttpRequestMessage(HttpMethod method, AccountAuthorization accountAuthorization, string apiUrl, object body)
        {
            // Shared by Post and Put, so both send the JSON body with an application/json content
            // type.
            var uri = new Uri(new Uri(accountAuthorization.Url), apiUrl);
            var request = new HttpRequestMessage {
                                                     Method = method,
                                                     RequestUri = uri,
                                                     Content = new StringContent(ObjectSerializer.ToJsonOrEmptyString(body), null, "application/json")
                                                 };
            return request;
        }

        /// <summary>
        /// Performs a Web API call to the specified URI with the provided HttpRequestMessage instance.  This is the main work horse
        /// method that does a couple of things to make using the HttpClient easier to work with.
        /// First, a new HttpClient is created for every single request.  This is required with the mono implementation of the HttpClient.
        /// Also, each HttpClient will be disposed at the end of each request since each instance of HttpClient is handling different types
        /// of requests and resources and will be working with multiple domains.
        /// </summary>
        /// <typeparam name="T">The expected return type</typeparam>
        /// <param name="accountAuthorization"></param>
        /// <param name="request">The HttpRequestMessage used to execute the web request</param>
        /// <param name="cancellationTokenSource"></param>
        /// <param name="timeout">The number of seconds to wait for request to complete before timing out. By default it is 30 seconds</param>
        /// <returns>The result of the processed REST operation against the JalvaLix Web API</returns>
        private async Task<T> Process<T>(AccountAuthorization accountAuthorization, HttpRequestMessage request, CancellationTokenSource cancellationTokenSource = null, int timeout = HTTP_CLIENT_TIMEOUT_IN_SECONDS) where T : new()
        {
            // Each call gets its own client with the timeout applied, and the finally block
            // disposes it.
            var httpClient = GetHttpClient(accountAuthorization, timeout);

            // The handler captures the caller's token source; calls without one only log the
            // message.
            Action<CancelBackgroundTaskMessage> handler = message => {
                log.Debug("CancelBackgroundTaskMessage received.");

                if (cancellationTokenSource == null) {
                    log.Debug("Http Request Token source was null");
                    return;
                }

                cancellationTokenSource.Cancel();
            };
            // Every in-flight Process call subscribes, so one CancelBackgroundTaskMessage cancels
            // all concurrent requests that were given a token source.
            var token = _messengerHub.Subscribe<CancelBackgroundTaskMessage>(handler);

            try {
                HttpResponseMessage response;
                // With a token source the call returns at headers; without one SendAsync uses its
                // default and buffers the whole content before returning.
                if (cancellationTokenSource != null) {
                    response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token);
                } else {
                    response = await httpClient.SendAsync(request);
                }

                if (response == null)
                    throw new JalvaLixAPIException("No response from API call.");

                await ValidateResponse(response, accountAuthorization);

                return await GetResponse<T>(response, accountAuthorization, request);
            } catch (Exception ex) {
                // Cancellation and timeout are told apart only by whether a token source was
                // supplied, not by which one actually fired.
                if (ex is TaskCanceledException) {
                    log.Info("Server request was cancelled.");
                    log.Info($"{request.Method}: {request.RequestUri}");

                    if (cancellationTokenSource != null) {
                        throw new OperationCanceledException(StringResources.LocalizedString("REQUEST_CANCELLED"));
                    }

                    throw new TimeoutException(StringResources.LocalizedString("SERVER_REQUEST_TIMED_OUT"));
                }

                // Connection and protocol failures are logged with the method and URI, then
                // replaced by a localized message for display; other exceptions, including
                // JalvaLixAPIException from validation, are rethrown unchanged.
                if (ex is HttpRequestException) {
                    log.Error("Call to the web API failed", ex);
                    log.Error($"{request.Method}: {request.RequestUri}");
                    throw new JalvaLixAPIException(StringResources.LocalizedString("OPERATION_FAILURE"));
                }

                // Other exceptions, including any thrown by GetResponse, propagate with their
                // original stack.
                throw;
            } finally {
                _messengerHub.Unsubscribe<CancelBackgroundTaskMessage>(token);

                // The client is disposed only after GetResponse has completed, so GetResponse must
                // read everything it needs from the response before returning.
                httpClient.Dispose();
                httpClient = null;
            }
        }

        private HttpClient GetHttpClient(AccountAuthorization accountAuthorization, int timeout = HTTP_CLIENT_TIMEOUT_IN_SECONDS)
        {
            // Proxy is set only when UseWebProxy is on and an address is given, while UseProxy
            // follows the address alone; e.g. UseWebProxy off with an address configured gives
            // Proxy null and UseProxy true.
            var httpClientHandler = new HttpClientHandler {
                                                              Proxy = _applicationSettings.UseWebProxy && !string.IsNullOrWhiteSpace(_applicationSettings.WebProxy)
                                                                          ? new WebProxy(_applicationSettings.WebProxy)
                                                                          : null,
                                                              UseProxy = !string.IsNullOrWhiteSpace(_applicationSettings.WebProxy),
                                                              AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                                                          };
            // BaseAddress is the account URL, though each request already carries an absolute URI
            // built from the same URL.
            var httpClient = new HttpClient(httpClientHandler) {
                                                                   BaseAddress = new Uri(accountAuthorization.Url)
                                                               };

            // Produces e.g. "AppName/1.2 (OS info) Mobile"; TryAddWithoutValidation sends the
            // value without the header parser checking its format.
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", string.Format("{0}/{1} ({2}) Mobile", _applicationSettings.AppName, _systemInfoProvider.GetApplicationVersion(), _systemInfoProvider.GetOperatingSystemInfo()));

            // Every request made through this client carries the account's authorization header.
            httpClient.DefaultRequestHeaders.Authorization = accountAuthorization.GetAuthenticationHeaderValue();
            httpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
            // These Accept-Encoding values match the handler's AutomaticDecompression, so
            // compressed responses are decoded before GetResponse reads them.
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

            httpClient.Timeout = TimeSpan.FromSeconds(timeout);

            return httpClient;
        }
    }
}
