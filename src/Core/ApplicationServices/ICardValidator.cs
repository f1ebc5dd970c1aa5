using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    /// <summary>
    /// Validates a whole card; when it is invalid, validationMessage explains why.
    /// </summary>
    public interface ICardValidator
    {
        bool IsValid (Card card, out string validationMessage);
    }
}
