using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using JalvaLix.Core.API.DTO;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Exceptions;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Utility;

using ServiceStack.Text;

using TinyMessenger;

namespace JalvaLix.Core.API
{
    /// <summary>
    /// Serves the /node and /io routes, whose 2xx replies are the bare JSON payload. A 404 becomes
    /// NotFound; a 422 becomes WipOverrideCommentRequired for WIP refusals, else UnprocessableEntity.
    /// </summary>
    public class RestApiProcessor : ApiProcessor
    {
        public RestApiProcessor(ISystemInfoProvider systemInfoProvider, ITinyMessengerHub messengerHub, ILocalFileUtility localFileUtility, IApplicationSettings applicationSettings)
            : base(systemInfoProvider, messengerHub, localFileUtility, applicationSettings)
        {
        }

        protected override async Task<T> GetResponse<T>(HttpResponseMessage response, AccountAuthorization accountAuthorization, HttpRequestMessage request)
        {
            var body = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
                return string.IsNullOrWhiteSpace(body) ? new T() : JsonSerializer.DeserializeFromString<T>(body);

            var error = body.TrimStart().StartsWith('{') ? JsonSerializer.DeserializeFromString<UnprocessableEntityResponse>(body) : null;

            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new JalvaLixAPIException(error?.message ?? Strings.ApiErrorMessage.FormatSafely((int)response.StatusCode), ResponseCode.NotFound);

            if ((int)response.StatusCode == (int)ResponseCode.UnprocessableEntity) {
                if (error?.type == UnprocessableEntityResponse.WIP_LANE)
                    throw new JalvaLixAPIException(Strings.MoveCardWipOverrideAlertText.FormatSafely(string.Join(", ", error.data.ConvertTo<WipLaneData>().lanes.Select(l => l.laneTitle))), ResponseCode.WipOverrideCommentRequired);

                if (error?.type == UnprocessableEntityResponse.WIP_USER)
                    throw new JalvaLixAPIException(Strings.AssignUserWipOverrideAlertText.FormatSafely(string.Join(", ", error.data.ConvertTo<WipUserData>().users.Select(u => u.username))), ResponseCode.WipOverrideCommentRequired);

                throw new JalvaLixAPIException(error?.message, ResponseCode.UnprocessableEntity);
            }

            throw new JalvaLixAPIException(Strings.ApiErrorMessage.FormatSafely((int)response.StatusCode), ResponseCode.SystemException);
        }
    }
}
