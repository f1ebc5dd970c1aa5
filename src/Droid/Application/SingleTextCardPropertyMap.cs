/*
 * Maps one text property of a card to a detail row and a single-line editor. The constructor wires
 * several delegates. InflateRow uses the base's text detail row. InflateEditor inflates the editor
 * into the view field and attaches a watcher that computes IsDirty. ShowKeyboard focuses the
 * EditText inside that stored view. SaveCardProperty copies the text to the view model's card.
 * ShowKeyboard depends on the field set by InflateEditor, so it must run after the editor is
 * inflated.
 */
using System;
using Android.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using Android.OS;


namespace JalvaLix.Droid.Application
{
    public class SingleTextCardPropertyMap : TextCardPropertyMap
    {
        /// <summary>
        /// Holds the latest inflated editor, which ShowKeyboard reads.
        /// </summary>
        protected View view;

        public SingleTextCardPropertyMap(LayoutInflater layoutInflator, Card card,
                                         CardDetailsTextProperty cardDetailsProperty, bool hasEditPermission, bool isTappable = true) 
            : base(hasEditPermission, isTappable)
        {
            // Captured once for the watcher.
            var validator = cardDetailsProperty.CardPropertyValidator;
            Title = cardDetailsProperty.Title;
            LayoutInflater = layoutInflator;
            InflateRow = () => InflateTextDetailRow(cardDetailsProperty, card);

            InflateEditor = (container, savedInstanceState) =>
            {
                try
                {
                    if (LayoutInflater == null)
                    {
                        throw new NullReferenceException("Inflator must be specified before inflating editor.");
                    }
                    if (EditorViewResourceId <= 0)
                    {
                        throw new NullReferenceException(
                            "An EditorViewResourceId must be defined in order to inflate the editor.");
                    }
                    
                    view = LayoutInflater.Inflate(EditorViewResourceId, container, false);
                    var watcher = new TextWatcher(newText =>
                    {
                        // The transformed text is used both for the comparison and for validation.
                        var trimmed = validator.TransformedValue(newText.ToString());
                        // The edit is dirty only when the value differs from the card's and is
                        // valid. The new text is wrapped in a Java string for AreDifferent.
                        IsDirty = CardPropertyMapService.AreDifferent(cardDetailsProperty.GetValue(card), new Java.Lang.String(trimmed)) && validator.IsValid(trimmed);
                        // Shows the Done option while the edit is dirty and hides it otherwise.
                        _messageService.Publish(new EditCardPropertyMenuMessage(this, IsDirty ? MenuOption.Done : MenuOption.None));
                    });
                    return AddTextEditor(view, card, cardDetailsProperty, watcher, HasEditPermission);
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    throw;
                }
            };

            ShowKeyboard = () =>
            {
                // Uses the view field rather than a parameter, so it targets the editor inflated
                // most recently.
                var editText = view.FindViewById<EditText>(cardDetailsProperty.EditTextResourceId);
                KeyboardUtility.ShowKeyboard(editText);
            };

            // This lambda's view parameter hides the field, so saving reads from whatever view the
            // caller passes in.
            SaveCardProperty = (view, viewModel) =>
            {
                if (EditorViewResourceId <= 0)
                {
                    throw new NullReferenceException(
                        "An EditorViewResourceId must be defined in order to inflate the editor.");
                }
                if (viewModel == null || viewModel.Card == null)
                {
                    throw new NullReferenceException(
                        "A valid CardDetailsViewModel.Card property is necessary to Save.");
                }

                var editTextView = view.FindViewById<EditText>(cardDetailsProperty.EditTextResourceId);

                if (editTextView == null)
                {
                    throw new NullReferenceException("The EditText view is necessary to Save.");
                }

                // Stores the raw text. Unlike the watcher, it does not transform the value.
                cardDetailsProperty.SetValue(viewModel.Card, editTextView.Text);
                viewModel.IsDirty = true;
            };
        }

        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        public Action ShowKeyboard { get; private set; }

        public override int DetailsViewResourceId
        {
            get { return Resource.Layout.CardPropertyDetailTextRow; }
        }

        public override int EditorViewResourceId
        {
            get { return Resource.Layout.EditTextRow; }
        }
    }
}
