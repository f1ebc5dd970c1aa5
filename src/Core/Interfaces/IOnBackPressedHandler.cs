/*
 * Back-press handler returning a bool for the caller to act on.
 */
namespace JalvaLix.Core.Interfaces
{
    public interface IOnBackPressedHandler
    {
        bool OnBackPressed ();
    }
}
