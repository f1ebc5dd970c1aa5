/*
 * Binds one date-valued card property to two Android views: a read-only text row and an editor
 * with a date picker and a "no date" checkbox. The constructor assigns three delegates that share
 * the captured card and property. InflateRow builds the row. InflateEditor builds the editor,
 * tracks whether the edit differs from the stored value, and publishes a Done or Cancel menu
 * message on each change. SaveCardProperty reads the same editor view back and writes the card as
 * a string in the card's DateFormat.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using Android.Views;
using Android.Widget;
using Android.OS;
using JalvaLix.Core;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using Object = System.Object;

namespace JalvaLix.Droid.Application
{
	public class DatePropertyMap : CardPropertyMap
	{
		readonly LayoutInflater _layoutInflator;

		readonly Card _card;

		readonly ICardValidationService _cardValidationService;

		/// <summary>
		/// Wraps a managed callback so it can be handed to DatePicker.Init, which expects a Java
		/// listener object.
		/// </summary>
		private class OnDateChangedListener : Java.Lang.Object, DatePicker.IOnDateChangedListener
		{
			readonly Action<DatePicker, int, int, int> _callback;

			public OnDateChangedListener (Action<DatePicker, int, int, int> callback)
			{
				_callback = callback;
			}

			public void OnDateChanged (DatePicker view, int year, int monthOfYear, int dayOfMonth)
			{
				_callback (view, year, monthOfYear, dayOfMonth);
			}
		}

		public DatePropertyMap (
			LayoutInflater layoutInflator, 
			Card card, 
			User user, 
			CardDetailsProperty cardDetailsProperty, 
			bool hasEditPermission)
			: base(hasEditPermission, true)
		{
			// The validation service is resolved once per map, and its date validator is created
			// each time an editor is inflated.
			_cardValidationService = TinyIoC.TinyIoCContainer.Current.Resolve<ICardValidationService> ();
			
			_layoutInflator = layoutInflator;
			_card = card;

			Title = cardDetailsProperty.Title;
			LayoutInflater = _layoutInflator;
			
			InflateRow = () => {
				try {
					// The image cell is hidden because this row shows only text, and the hint "No
					// {Title}" appears when GetValue returns an empty string.
					View view = LayoutInflater.Inflate (DetailsViewResourceId, null);
					TextView header = view.FindViewById<TextView> (Resource.Id.Cellheader);
					header.Text = cardDetailsProperty.Title.ToUpper ();

					TextView text = view.FindViewById<TextView> (Resource.Id.CellText);
					text.Hint = String.Format ("No {0}", cardDetailsProperty.Title);
					text.Text = cardDetailsProperty.GetValue (_card);

					ImageView imageView = view.FindViewById<ImageView> (Resource.Id.Cellimage);
					imageView.Visibility = ViewStates.Gone;

					return view;
				} catch (Exception ex) {
					log.Error(ex);
					throw;
				}
			};
			
			InflateEditor = (container, savedInstanceState) => {
				try {
					// DateFormat must be present up front because an existing value is parsed
					// through CardHelper with the card.
					Throw.IfNull (() => _card);
					Throw.IfNullOrEmpty (() => _card.DateFormat);

					if (EditorViewResourceId <= 0) {
						throw new NullReferenceException ("An EditorViewResourceId must be defined in order to inflate the editor.");
					}

					View view = LayoutInflater.Inflate (EditorViewResourceId, container, false);
					
					var header = view.FindViewById<TextView> (Resource.Id.HeaderText);
					header.Text = cardDetailsProperty.Title.ToUpper ();
					
					var checkboxText = view.FindViewById<TextView> (Resource.Id.NoDueDateText);
					checkboxText.Text = String.Format ("No {0} Date", cardDetailsProperty.Title);
					
					var checkbox = view.FindViewById<CheckBox> (Resource.Id.NoDueDateCheckBox);

					var layoutDateTextContainer = view.FindViewById<LinearLayout> (Resource.Id.DueDateTextContainer);
					var dateText = view.FindViewById<TextView> (Resource.Id.DueDateText);

					var picker = view.FindViewById<DatePicker> (Resource.Id.ContentDatePicker);
					var layoutCheckboxContainer = view.FindViewById<LinearLayout> (Resource.Id.NoDueDateCheckBoxContainer);
					
					// A null, empty or whitespace value counts as no date, so the editor opens on
					// today's date with "no date" checked and the picker disabled.
					var dateIsSet = !string.IsNullOrWhiteSpace (cardDetailsProperty.GetValue (_card));
					DateTime date;
					
					// This stays false until the picker reports a change, so toggling the checkbox
					// alone cannot mark an unchanged date as dirty.
					var dateChanged = false;
					// Tapping either container clears the "no date" box if it is checked, which
					// re-enables the picker through CheckedChange.
					EventHandler onClickEvent = (sender, args) => {
						if (checkbox.Checked) {
							checkbox.Checked = false;
						}
					};

					var validator = _cardValidationService.DateValidator ();

					// Set the DateBoundaries
					var epochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
					// MaxDate takes milliseconds since the Unix epoch, and MinDate 0 is
					// 1970-01-01, so dates before the epoch cannot be picked.
					long maxValue = (long)(DateValidator.MaxValue - epochDateTime).TotalMilliseconds; 
					picker.MaxDate = maxValue;
					picker.MinDate = 0;

					if (!dateIsSet) {
						date = DateTime.Now;
						checkbox.Checked = true;
						picker.Enabled = false;
						dateText.Enabled = false;
					} else {
						date = CardHelper.ParseDate (_card, cardDetailsProperty.GetValue (_card));
						// With a date present, the "no date" label starts disabled, since its
						// enabled state follows the checkbox being checked.
						checkboxText.Enabled = false;

					}
					
					dateText.Text = date.ToString ("MMMM dd, yyyy", CultureInfo.InvariantCulture);

					layoutDateTextContainer.Click += onClickEvent;
					layoutCheckboxContainer.Click += onClickEvent;

					checkbox.CheckedChange += (sender, args) => {
						picker.Enabled = HasEditPermission && !args.IsChecked;
						dateText.Enabled = HasEditPermission && !args.IsChecked;
						checkboxText.Enabled = HasEditPermission && args.IsChecked;
						// The edit is dirty if a new valid date is shown with the box unchecked,
						// or if the box state reverses the stored state. For example, if a date
						// was stored and the box is now checked, IsChecked true equals dateIsSet
						// true, so the result is dirty and Done is offered.
						IsDirty = (dateChanged && !args.IsChecked && validator.IsValid(picker.DateTime)) || (args.IsChecked == dateIsSet);
						_messageService.Publish (new EditCardPropertyMenuMessage ( this, IsDirty ? MenuOption.Done : MenuOption.Cancel));
					};

					// DatePicker months are zero-based, so March (3) is passed as 2 here and 1 is
					// added back in the callback.
					picker.Init (date.Year, date.Month - 1, date.Day, new OnDateChangedListener ((DatePicker datePicker, int year, int month, int day) => {
						try {
							var newDate = new DateTime(year, month + 1, day);
							dateText.Text = newDate.ToString("MMMM dd, yyyy", CultureInfo.InvariantCulture);
							// Not dirty while a previously empty property still has "no date"
							// checked, or when the picked date equals the loaded one; otherwise
							// dirty.
							if (!dateIsSet && checkbox.Checked || (dateIsSet && newDate == date)) {
								IsDirty = false;
								dateChanged = true;
							} else {
								IsDirty = true;
								dateChanged = true;
							}

							_messageService.Publish (new EditCardPropertyMenuMessage ( this, IsDirty ? MenuOption.Done : MenuOption.Cancel));
						} catch (Exception ex) {
							log.Error(ex);
							throw;
						}
					}));
						
					// This runs after all handlers are attached, so without permission every
					// control ends up disabled whatever state the branches above set.
					if (!HasEditPermission) {
						picker.Enabled = checkbox.Enabled = checkboxText.Enabled = dateText.Enabled = layoutDateTextContainer.Enabled = layoutCheckboxContainer.Enabled = HasEditPermission;
					}

					return view;
				} catch (Exception ex) {
					log.Error(ex);
					throw;
				}
			};
			
			SaveCardProperty = (view, viewModel) => {
				if (EditorViewResourceId <= 0) {
					throw new NullReferenceException ("An EditorViewResourceId must be defined in order to inflate the editor.");
				}

				// SaveCardProperty expects the view returned by InflateEditor, because it looks up
				// the same picker and checkbox IDs.
				Throw.IfAnyNull (() => viewModel, () => viewModel.Card);
				Throw.IfNullOrEmpty (() => viewModel.Card.DateFormat);

				var picker = view.FindViewById<DatePicker> (Resource.Id.ContentDatePicker);
				if (picker == null) {
					throw new NullReferenceException ("The Date Picker view is necessary to Save.");
				}

				var checkbox = view.FindViewById<CheckBox> (Resource.Id.NoDueDateCheckBox);

				// A checked box stores an empty string, which the editor later reads back as no
				// date.
				if (checkbox.Checked) {
					cardDetailsProperty.SetValue (viewModel.Card, string.Empty);
				} else {
					var format = viewModel.Card.DateFormat;
					var date = picker.DateTime;
					// The invariant culture keeps month names and separators in the stored string
					// the same whatever the device locale is.
					cardDetailsProperty.SetValue (viewModel.Card, date.ToString(format, CultureInfo.InvariantCulture));
				}

				// The view model is flagged dirty on every save, even when the value written
				// matches the old one.
				viewModel.IsDirty = true;
			};
		}

		public override int DetailsViewResourceId {
			get {
				return Resource.Layout.NormalCardTextCell;
			}
		}

		public override int EditorViewResourceId {
			get {
				return Resource.Layout.CardDetailsDate;
			}
		}
	}
}
