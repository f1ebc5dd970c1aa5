using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    /// <summary>
    /// Validates a whole card; when it is invalid, validationMessage explains why.
    /// </summary>
    public interface ICardValidator
    {
        bool IsValid (Card card, out string validationMessage);
        /// <summary>
        /// Validates the card for saving and returns the failure text, empty when valid; Field,
        /// Message and Card then describe the result.
        /// </summary>
        string ValidateForSave (Card card);
        CardProperty Field { get; }
        string Message { get; }
        Card Card { get; }
    }
}
