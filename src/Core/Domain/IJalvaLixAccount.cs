/*
 * Account carrying a settable long user id.
 */
namespace JalvaLix.Core.Domain
{
    public interface IJalvaLixAccount
    {
        long UserId { get; set; }
    }
}
