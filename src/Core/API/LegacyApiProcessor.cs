using System;
using System.Net.Http;
using System.Threading.Tasks;

using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;

using ServiceStack.Text;

using TinyMessenger;

namespace JalvaLix.Core.API
{
    /// <summary>
    /// Serves the /API, /kanban, /Registrations and /Account routes, whose replies are the envelope
    /// {ReplyCode, ReplyText, ReplyData}. Codes 200 to 203 yield ReplyData; any other code is thrown
    /// as a JalvaLixAPIException carrying that code and ReplyText as given.
    /// </summary>
    public class LegacyApiProcessor : ApiProcessor
    {
        public LegacyApiProcessor(ISystemInfoProvider systemInfoProvider, ITinyMessengerHub messengerHub, ILocalFileUtility localFileUtility, IApplicationSettings applicationSettings)
            : base(systemInfoProvider, messengerHub, localFileUtility, applicationSettings)
        {
        }

        protected override async Task<T> GetResponse<T>(HttpResponseMessage response, AccountAuthorization accountAuthorization, HttpRequestMessage request)
        {
            var body = await response.Content.ReadAsStringAsync();
            var envelope = body.TrimStart().StartsWith('{') ? JsonObject.Parse(body) : null;

            if (envelope == null || !envelope.ContainsKey("ReplyCode")) {
                if (response.IsSuccessStatusCode)
                    return default(T);
                throw new JalvaLixAPIException(Strings.ApiErrorMessage.FormatSafely((int)response.StatusCode), ResponseCode.SystemException);
            }

            var replyCode = envelope.Get<int>("ReplyCode");
            if (replyCode >= (int)ResponseCode.DataRetrievalSuccess && replyCode <= (int)ResponseCode.DataDeleteSuccess) {
                var data = envelope.Child("ReplyData");
                return string.IsNullOrEmpty(data) ? default(T) : JsonSerializer.DeserializeFromString<T>(data);
            }

            var responseCode = Enum.IsDefined(typeof(ResponseCode), replyCode) ? (ResponseCode)replyCode : ResponseCode.SystemException;
            throw new JalvaLixAPIException(envelope.Get("ReplyText"), responseCode);
        }
    }
}
