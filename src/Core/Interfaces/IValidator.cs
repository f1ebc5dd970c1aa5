/*
 * Self-validation with no arguments and no return value.
 */
namespace JalvaLix.Core.Interfaces
{
    public interface IValidator
    {
        void Validate();
    }
}
