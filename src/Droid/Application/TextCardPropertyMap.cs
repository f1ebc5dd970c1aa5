/*
 * Base helpers for card property maps that show text values. InflateTextDetailRow builds a new
 * read-only detail row: an upper-cased label, a "No …" hint, then the card's value, or a short
 * prompt in place of non-empty HTML, with the open button hidden. AddTextEditor prepares an editor
 * view the caller already has: it sets the length limit, numeric input, title, hint and current
 * value, then attaches the change watcher and sets the enabled state. Both log any exception and
 * rethrow it.
 */
using System;
using System.Collections.Generic;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Utility;

namespace JalvaLix.Droid.Application
{
	public abstract class TextCardPropertyMap : CardPropertyMap
	{
		protected TextCardPropertyMap(bool hasEditPermission, bool isTappable = true)
			: base(hasEditPermission, isTappable)
		{
		}

		/// <summary>
		/// The row is inflated with no parent, so the caller must attach it. For Title "Notes" the
		/// label reads "NOTES" and the hint reads "No Notes", which shows whenever the value is
		/// empty.
		/// </summary>
		protected View InflateTextDetailRow(CardDetailsProperty cardDetailsProperty, Card card)
		{
			try
			{
				var detailRow = LayoutInflater.Inflate(DetailsViewResourceId, null);

				// using 'ToUpper' here instead of allcaps in Android xml due to the fact a lot of places used the Title without ToUpper ... best to do this in one place
				var label = detailRow.FindViewById<TextView>(Resource.Id.cardDetailsLabel);
				label.Text = cardDetailsProperty.Title.ToUpper();

				var value = detailRow.FindViewById<TextView>(Resource.Id.cardDetailsContent);
				value.Hint = $"No {cardDetailsProperty.Title}";

				// Only text properties get the HTML check; any other property kind shows GetValue
				// as it is.
				var textDetailProperty = cardDetailsProperty as CardDetailsTextProperty;

				if (textDetailProperty != null)
				{
					var cardValue = textDetailProperty.GetValue(card);

					// Non-empty HTML is never rendered in the row. For Title "Description" the row
					// shows "View or edit description" instead.
					if (textDetailProperty.Type == CardDetailsTextProperty.DataType.Html && !String.IsNullOrWhiteSpace(cardValue))
					{
						value.Text = $"View or edit { textDetailProperty.Title.ToLower()}";
					}
					else
					{
						value.Text = cardValue;
					}
				}
				else
				{
					var cardValue = cardDetailsProperty.GetValue(card);
					value.Text = cardValue;
				}

				var openButton = detailRow.FindViewById<ImageView>(Resource.Id.cardDetailsOpenButton);
				// Plain text rows have no open action, so the button is removed from the layout.
				openButton.Visibility = ViewStates.Gone;

				return detailRow;
			}
			catch (Exception e)
			{
				// The exception is rethrown unchanged, so callers still see the failure after it
				// is logged.
				log.Error(e);
				throw;
			}
		}

		/// <summary>
		/// The title and editor are found through resource IDs held by the property, so the view
		/// must contain both. The same view is returned.
		/// </summary>
		protected View AddTextEditor(View view, Card card, CardDetailsTextProperty cardDetailsProperty, TextWatcher textWatcher, bool hasEditPermission)
		{
			try
			{
				var titleView = view.FindViewById<TextView>(cardDetailsProperty.TitleResourceId);
				var editTextView = view.FindViewById<EditText>(cardDetailsProperty.EditTextResourceId);

				var inputFilters = new List<IInputFilter>();

				// With no MaxLength the filter array stays empty, and SetFilters then clears any
				// filters the editor had before.
				if (cardDetailsProperty.CardPropertyValidator.MaxLength != null)
				{
					inputFilters.Add(new InputFilterLengthFilter(cardDetailsProperty.CardPropertyValidator.MaxLength.Value));
				}

				if (cardDetailsProperty.Type == CardDetailsTextProperty.DataType.Numeric)
				{
					editTextView.InputType = Android.Text.InputTypes.ClassNumber;
				}

				titleView.Text = cardDetailsProperty.EditorTitle(card).ToUpper();
				editTextView.Hint = String.IsNullOrWhiteSpace(cardDetailsProperty.Hint)
					? StringUtility.FormatSafely(HINT_TEXT_TEMPLATE, cardDetailsProperty.Title)
					: StringUtility.FormatSafely(HINT_TEXT_OVERRIDE_TEMPLATE, cardDetailsProperty.Hint);
				editTextView.ClearComposingText();
				editTextView.SetFilters(inputFilters.ToArray());

				// The watcher is attached only after this assignment, so the initial value is not
				// reported as a change.
				editTextView.Text = cardDetailsProperty.GetEditorValue(card);

				editTextView.AddTextChangedListener(textWatcher);

                // Without edit permission the editor stays visible but disabled.
                editTextView.Enabled = hasEditPermission;

				return view;
			}
			catch (Exception e)
			{
				log.Error(e);
				throw;
			}
		}
	}
}
