/*
 * Gives the display name of whoever last changed an attachment.
 */
using JalvaLix.Core.ViewModels;

namespace JalvaLix.Core.Converters
{
    public static class AttachmentConverter
    {
        /// <summary>
        /// Returns empty for a null view model or attachment, and falls back to the creator's name
        /// when the last modifier's name is null or whitespace.
        /// </summary>
        public static string ModifiedBy(AttachmentViewModel viewModel)
        {
            if (!IsValidAttachment(viewModel)) return string.Empty;
            return string.IsNullOrWhiteSpace(viewModel.Attachment.LastModifiedByFullName)
                ? viewModel.Attachment.CreatedByFullName
                : viewModel.Attachment.LastModifiedByFullName;
        }

        static bool IsValidAttachment(AttachmentViewModel viewModel)
        {
            return viewModel != null && viewModel.Attachment != null;
        }
    }
}
