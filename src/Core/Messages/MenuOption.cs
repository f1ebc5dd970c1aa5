/*
 * Menu choices: none, done, cancel, next or back.
 */
namespace JalvaLix.Core.Messages
{
    public enum MenuOption
    {
        None,
        Done,
        Cancel,
        Next,
        Back
    }
}
