/*
 * Builds the validators used when editing a card: per-field string validators that pair a
 * MaxLength with an IsValid check, plus whole-card, external-link pair and date-range checks. Each
 * string validator's IsValid runs the value through the validator's own TransformedValue and
 * measures that result, so the converted form, not the typed text, must fit the limit. The IsValid
 * lambdas capture the validator itself, so later changes to its TransformedValue also change what
 * IsValid checks. Only the external link URL validator uses the injected URL service.
 */
using System;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	public class CardValidationService : ICardValidationService
	{
		private readonly IUrlValidationService _urlValidationService;

		public CardValidationService (IUrlValidationService urlValidationService)
		{
			_urlValidationService = urlValidationService;
		}

		public ICardValidator CardValidator ()
		{
			return new CardValidator ();
		}

		/// <summary>
		/// Runs the start/due date check at once and returns the validator, whose Message and Field
		/// are empty and None when the dates pass.
		/// </summary>
		public ICardValidator ValidateRestDates (Card card)
		{
			var validator = new CardValidator ();
			validator.ValidateForSave (card);
			return validator;
		}

		public CardPropertyValidator<string> TitleValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 255,
				TransformedValue = (s) => s,
			};

			// Whitespace-only titles fail even when their length fits.
			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 255 && !string.IsNullOrWhiteSpace (newText);

			return validator;
		}

		public CardPropertyValidator<string> DescriptionValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 20000,
				TransformedValue = HtmlUtility.AsHtml,
			};

			// Length is measured after HtmlUtility.AsHtml, so text that fits before conversion can
			// still fail if conversion makes it longer.
			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 20000;

			return validator;
		}

		public CardPropertyValidator<string> SizeValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 9,
				TransformedValue = (s) => s,
			};

			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 9;

			return validator;
		}

		public CardPropertyValidator<string> TagsValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 2000,
				TransformedValue = (s) => s,
			};

			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 2000;

			return validator;
		}

		public CardPropertyValidator<string> BlockReasonValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 255,
				TransformedValue = (s) => s,
			};

			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 255;

			return validator;
		}

		public CardPropertyValidator<string> ExternalIdValidator (Board board)
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 50,
				TransformedValue = (s) => s,
			};

			Func<string, bool> isValidForHyperLink = (text) => {
				// An empty id skips the character check, leaving only the 50-character limit.
				if (string.IsNullOrEmpty (text)) {
					return true;
				}

				// Matches one or more characters drawn from letters, digits and the listed
				// punctuation, so a space anywhere in the id makes it fail.
				var doRexExLog = new System.Text.RegularExpressions.Regex (@"^[0-9a-zA-Z;/?:@&\.\-_!~*'()%]+?$");
				// Checks if valid only when Hyperlink is enabled.
				return (!board.IsHyperlinkEnabled || doRexExLog.IsMatch (text));
			};

			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 50 && isValidForHyperLink (newText);

			return validator;
		}

		public CardPropertyValidator<string> ExternalSystemNameValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 255,
				TransformedValue = (s) => s,
			};

			validator.IsValid = (newText) => validator.TransformedValue (newText).Length <= 255;

			return validator;
		}

		public CardPropertyValidator<string> ExternalLinkUrlValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 2000,
				TransformedValue = (s) => {
			        Uri absoluteUri;
			        // When the service yields no absolute URI the input is kept unchanged, and
			        // IsValid then judges that raw text.
			        if (_urlValidationService.TryGetAbsoluteUri(s, out absoluteUri)){
			            return absoluteUri.AbsoluteUri;
			        }
			        return s;},
			};

			validator.IsValid = (newText) => {
				var transformedValue = validator.TransformedValue (newText);

				// An empty result passes without calling UrlIsValid, so the link field may be left
				// blank.
				if (string.IsNullOrEmpty (transformedValue)) {
					return true;
				}

				return transformedValue.Length <= 2000 && _urlValidationService.UrlIsValid (transformedValue);
			};

			return validator;
		}

		public ExternalLinkValidator ExternalLinkValidator ()
		{
			return new ExternalLinkValidator ();
		}

		public CardPropertyValidator<string> CommentValidator ()
		{
			var validator = new CardPropertyValidator<string> {
				MaxLength = 4000,
				TransformedValue = HtmlUtility.AsHtml,
			};

			validator.IsValid = (newText) => {
				// MaxLength is read at call time, so changing it on the returned validator changes
				// the limit; a null limit makes every comment invalid, and an empty comment always
				// fails.
				var maxLength = validator.MaxLength;
				return maxLength != null && validator.TransformedValue (newText).Length <= maxLength && !string.IsNullOrEmpty (newText);
			};

			return validator;
		}

		public DateValidator DateValidator ()
		{
			return new DateValidator ();
		}
	}

	public class ExternalLinkValidator
	{
		public ExternalLinkValidator ()
		{
		}

		public bool IsValid (string systemName, string linkUrl)
		{
			// Both fields blank means no link and is valid; exactly one filled, such as a name
			// with no URL, fails.
			if (string.IsNullOrWhiteSpace (systemName) && string.IsNullOrWhiteSpace (linkUrl)) {
				return true;
			}

			return !string.IsNullOrWhiteSpace (systemName) && !string.IsNullOrWhiteSpace (linkUrl);
		}
	}

	public class DateValidator
	{
		public static readonly DateTime MinValue = new DateTime (1900, 1, 1);
		/// <summary>
		/// Both bounds are inclusive and MaxValue is midnight, so 2099-12-31 10:00 lies past it and
		/// fails, while 1900-01-01 00:00 passes.
		/// </summary>
		public static readonly DateTime MaxValue = new DateTime (2099, 12, 31);

		public DateValidator ()
		{
		}

		public bool IsValid (DateTime value)
		{
			return (value >= MinValue && value <= MaxValue);
		}
	}
}
