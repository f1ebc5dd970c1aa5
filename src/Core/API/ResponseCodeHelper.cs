/*
 * Marks which response codes are user friendly. Exactly three codes return true, and any other
 * value falls through to false.
 */
namespace JalvaLix.Core.API
{
    public static class ResponseCodeHelper
    {
        public static bool IsUserFriendly(this ResponseCode responseCode)
        {
            switch (responseCode)
            {
                case ResponseCode.UserException:
                case ResponseCode.WipOverrideCommentRequired:
                case ResponseCode.UnauthorizedAccess:
                    return true;
                default:
                    return false;
            }
        }
    }
}
