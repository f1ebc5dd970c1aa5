/*
 * Hands out validators for card fields: string validators for text properties, dedicated ones for
 * external links and dates, and whole-card validators. Only the external id validator depends on a
 * Board.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public interface ICardValidationService
    {
        CardPropertyValidator<string> TitleValidator ();
        CardPropertyValidator<string> DescriptionValidator ();
        CardPropertyValidator<string> SizeValidator ();
        CardPropertyValidator<string> TagsValidator ();
        CardPropertyValidator<string> BlockReasonValidator ();
        CardPropertyValidator<string> ExternalIdValidator (Board board);
        CardPropertyValidator<string> ExternalSystemNameValidator ();
        CardPropertyValidator<string> ExternalLinkUrlValidator ();
        CardPropertyValidator<string> CommentValidator ();
        ExternalLinkValidator ExternalLinkValidator ();
        DateValidator DateValidator ();
        /// <summary>
        /// CardValidator takes no card, while ValidateRestDates is given its card up front; both
        /// yield an ICardValidator.
        /// </summary>
        ICardValidator CardValidator ();
        /// <summary>
        /// Checks the card's start and due dates; the validator's Field is RestDates when they fail.
        /// </summary>
        ICardValidator ValidateRestDates (Card card);
    }
}
