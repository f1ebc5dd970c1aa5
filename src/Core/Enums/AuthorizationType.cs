/*
 * Authorization scheme: Basic, the ILoginService.Login default, or Token.
 */
namespace JalvaLix.Core.Enums
{
    public enum AuthorizationType
    {
        Basic,
        Token
    }
}
