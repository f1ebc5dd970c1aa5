/*
 * Checks card validation through a CardValidationService built over a UrlValidationService. The
 * tests cover the order of the rest dates, the title a card needs before it can be posted, the
 * limits of the per-property validators, and how an external link's name and URL pair up. Each
 * test calls the service or a Card directly and asserts the field, message or boolean that comes
 * back.
 */
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using Xunit;

namespace JalvaLix.Tests
{
	public class CardValidationTests
	{
		readonly CardValidationService _service = new CardValidationService(new UrlValidationService());

		/// <summary>
		/// Builds a card that already has a title and the MM/dd/yyyy format, so only the start and
		/// due dates differ between cases.
		/// </summary>
		static Card Dated(string start, string due)
		{
			return new Card { Title = "Fix", StartDate = start, DueDate = due, DateFormat = "MM/dd/yyyy" };
		}

		[Fact]
		public void StartMustNotFollowFinish()
		{
			// Start 03/02 after due 03/01 reports the RestDates field with the ordering message.
			var late = _service.ValidateRestDates(Dated("03/02/2025", "03/01/2025"));
			Assert.Equal(CardProperty.RestDates, late.Field);
			Assert.Equal("Card Planned Start must be before Planned Finish", late.Message);

			// Equal start and due dates pass, so the rule only rejects a start that is strictly
			// later.
			Assert.Equal(CardProperty.None, _service.ValidateRestDates(Dated("03/01/2025", "03/01/2025")).Field);
			// With no start date there is nothing to compare, and the message stays empty.
			Assert.Equal(string.Empty, _service.ValidateRestDates(Dated(null, "03/01/2025")).Message);
		}

		[Fact]
		public void ATitleIsNeededToPost()
		{
			string text;
			Assert.False(new Card { Title = " " }.IsValidToPost(out text, true));
			Assert.Equal("Card title is a required field.", text);
			// The boolean argument decides whether dates count. With true, the reversed dates
			// block posting; with false, the same card posts.
			Assert.False(Dated("03/02/2025", "03/01/2025").IsValidToPost(out text, true));
			Assert.True(Dated("03/02/2025", "03/01/2025").IsValidToPost(out text, false));
		}

		[Fact]
		public void PropertyValidatorsKeepTheirLimits()
		{
			var title = _service.TitleValidator();
			// A title of 255 characters passes and one of 256 fails, so 255 is the largest length
			// allowed. A title of only spaces counts as missing.
			Assert.True(title.IsValid(new string('t', 255)));
			Assert.False(title.IsValid(new string('t', 256)));
			Assert.False(title.IsValid("   "));

			Assert.False(_service.SizeValidator().IsValid("1234567890"));
			Assert.False(_service.CommentValidator().IsValid(""));
			Assert.True(_service.ExternalLinkUrlValidator().IsValid(""));
			// The external id refuses a space only when the board has hyperlinks enabled. On a
			// default Board the same text passes.
			Assert.False(_service.ExternalIdValidator(new Board { IsHyperlinkEnabled = true }).IsValid("a b"));
			Assert.True(_service.ExternalIdValidator(new Board()).IsValid("a b"));
		}

		[Theory]
		[InlineData("", "", true)]
		[InlineData("Tracker", "https://tracker.example/1", true)]
		[InlineData("Tracker", "", false)]
		[InlineData("", "https://tracker.example/1", false)]
		public void ALinkNeedsBothNameAndUrl(string name, string url, bool valid)
		{
			// Name and URL must be both empty or both given. Either one alone fails.
			Assert.Equal(valid, _service.ExternalLinkValidator().IsValid(name, url));
		}
	}
}
