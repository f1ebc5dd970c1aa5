/*
 * Checks that a card's start date is not later than its due date by parsing both strings with the
 * card's own DateFormat. ValidateForSave records the outcome on the validator, so callers can read
 * Card, Message and Field after it returns.
 */
using System;
using System.Globalization;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.ApplicationServices
{
	public class CardValidator : ICardValidator
	{
		public CardValidator ()
		{
		}

		public CardProperty Field { get; private set; }

		public string Message { get; private set; }

		public Card Card { get; private set; }

		/// <summary>
		/// Only the start and due dates are checked, so a failure is always on RestDates.
		/// </summary>
		public string ValidateForSave (Card card)
		{
			string message;
			Card = card;
			// A passing card gets an empty Message, which the next line maps to CardProperty.None.
			Message = IsValid (card, out message) ? string.Empty : message;
			Field = string.IsNullOrEmpty (Message) ? CardProperty.None : CardProperty.RestDates;
			return Message;
		}

		public bool IsValid (Card card, out string validationMessage)
		{
			Throw.IfNull (() => card);

		    var isValid = true;
		    validationMessage = null;

            // Dates are compared only when both are present, so a card with one or neither date is
            // valid; equal start and due dates also pass, since only start later than due fails.
            if (!string.IsNullOrEmpty(card.StartDate) && !string.IsNullOrEmpty(card.DueDate))
            {
                Throw.IfNullOrEmpty(() => card.DateFormat);

                // ParseExact uses the invariant culture and throws if either date string does not
                // match DateFormat, instead of returning false.
                var start = DateTime.ParseExact(card.StartDate, card.DateFormat, CultureInfo.InvariantCulture);
                var due = DateTime.ParseExact(card.DueDate, card.DateFormat, CultureInfo.InvariantCulture);

                if (start > due)
                {
                    isValid = false;
                    validationMessage = string.Format("Card {0} must be before {1}", Strings.CardStartDateText, Strings.CardFinishDateText);
                }
            }

            return isValid;
        }
	}
}
