/*
 * Hands out string validators for an attachment's description and file name.
 */
namespace JalvaLix.Core.ApplicationServices
{
    public interface IAttachmentValidationService
    {
        CardPropertyValidator<string> DescriptionValidator ();
        CardPropertyValidator<string> FileNameValidator ();
    }
}
