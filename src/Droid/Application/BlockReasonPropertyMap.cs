/*
 * Builds the "blocked reason" card property on top of the single-text property map. The summary
 * row shows "BLOCKED" or "NOT BLOCKED", shows the red flag icon only for a blocked card, and shows
 * the card's block reason as its text. The editor delegates the text field to AddTextEditor. Its
 * watcher re-evaluates IsDirty on every edit and publishes an EditCardPropertyMenuMessage offering
 * Done when dirty and Cancel otherwise.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Data;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;

namespace JalvaLix.Droid.Application
{
	public class BlockReasonPropertyMap : SingleTextCardPropertyMap
	{
		public BlockReasonPropertyMap(Context activity, LayoutInflater layoutInflator, Card card, CardDetailsTextProperty cardDetailsProperty, bool hasEditPermission)
			: base(layoutInflator, card, cardDetailsProperty, hasEditPermission, true)
		{
			// Captured by the watcher to transform and validate each edit.
			var validator = cardDetailsProperty.CardPropertyValidator;

			InflateRow = () =>
			{
				try
				{
					// Assigns the inherited view member that InflateEditor also writes, so it
					// holds whichever view was inflated last.
					view = LayoutInflater.Inflate(DetailsViewResourceId, null);

					var titleTextView = view.FindViewById<TextView>(Resource.Id.CardPropertyTitleTextView);
					titleTextView.Text = card.IsBlocked ? "BLOCKED" : "NOT BLOCKED";
					var detailsTextView = view.FindViewById<TextView>(Resource.Id.CardPropertyDetailsTextView);
					// The hint appears only when BlockReason is empty; with a Title of "Reason" it
					// reads "No Reason".
					detailsTextView.Hint = String.Format("No {0}", Title);
					var blockedFlag = view.FindViewById<ImageView>(Resource.Id.CardPropertyBlockFlag);
					blockedFlag.SetImageDrawable(ContextCompat.GetDrawable(activity, Resource.Drawable.blocked_icon_red));
					blockedFlag.Visibility = card.IsBlocked ? ViewStates.Visible : ViewStates.Gone;
					detailsTextView.Text = card.BlockReason;
					var showMoreButton = view.FindViewById<ImageView>(Resource.Id.CardPropertyShowMore);
					showMoreButton.Visibility = ViewStates.Gone;

					return view;
				}
				catch (Exception ex)
				{
					log.Error(ex);
					throw;
				}
			};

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
			            throw new NullReferenceException("An EditorViewResourceId must be defined in order to inflate the editor.");
			        }

			        view = LayoutInflater.Inflate(EditorViewResourceId, container, false);

			        // An already-blocked card starts dirty when editable, before any text changes.
			        IsDirty = card.IsBlocked && HasEditPermission;

			        // For a card that is not blocked, the edit counts as dirty only if the
			        // transformed text differs from the current editor value and is valid. For a
			        // blocked card, any valid text is dirty, even if it is unchanged.
			        var watcher = new TextWatcher((newText) =>
			        {
			            var updated = validator.TransformedValue(newText.ToString());

			            if (!card.IsBlocked)
			            {
			                IsDirty = CardPropertyMapService.AreDifferent(cardDetailsProperty.GetEditorValue(card), new Java.Lang.String(updated)) && validator.IsValid(updated);
			            }
			            else
			            {
			                IsDirty = validator.IsValid(updated);
			            }

			            _messageService.Publish(new EditCardPropertyMenuMessage(this, IsDirty ? MenuOption.Done : MenuOption.Cancel));
			        });

			        return AddTextEditor(view, card, cardDetailsProperty, watcher, HasEditPermission);
			    }
			    catch (Exception ex)
			    {
			        log.Error(ex);
			        throw;
			    }
			};
		}

		public override int DetailsViewResourceId
		{
			get { return Resource.Layout.CardPropertyBlockView; }
		}
	}
}
