/*
 * Builds string validators for attachment descriptions and file names; each IsValid closure reads
 * its own validator's MaxLength and TransformedValue at call time.
 */
namespace JalvaLix.Core.ApplicationServices
{
	public class AttachmentValidationService : IAttachmentValidationService
	{
		public AttachmentValidationService ()
		{
		}

		public CardPropertyValidator<string> DescriptionValidator ()
		{
			var validator = new CardPropertyValidator<string> ();
			validator.MaxLength = 4000;
			validator.TransformedValue = (s) => s;
			validator.IsValid = (newText) => {
				var max = validator.MaxLength;
				var cleaned = newText;
				var clean = validator.TransformedValue(cleaned);
				// Clearing MaxLength makes every input invalid; a 4000-character text passes, 4001
				// fails.
				return max.HasValue && clean.Length <= max.Value;
			};
			return validator;
		}

		public CardPropertyValidator<string> FileNameValidator ()
		{
			var validator = new CardPropertyValidator<string> ();
			validator.MaxLength = 1000;
			validator.TransformedValue = (s) => s;
			validator.IsValid = (newText) => {
				var max = validator.MaxLength;
				var cleaned = newText;
				var clean = validator.TransformedValue(cleaned);
				// Unlike descriptions, an empty file name is rejected even though it fits within
				// 1000.
				return max.HasValue && clean.Length <= max.Value && !string.IsNullOrEmpty(newText);
			};
			return validator;
		}
	}
}
