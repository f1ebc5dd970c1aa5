/*
 * Values a page receives: None or one of four exception or failure kinds.
 */
namespace JalvaLix.Core.Enums
{
    public enum IncomingPageMessage
    {
        None,
        AppsAndDevicesTokenExpiredException,
        AppsAndDevicesException,
		TokenFailedToAuthenticate,
        LoginFailed
    }
}
