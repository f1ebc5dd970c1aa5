/*
 * Shows the tasks tab of card details. It builds a TasksPlaceholderViewModel from a card,
 * refreshes it on resume and publishes the task count so the tab title can be updated. The card
 * survives fragment recreation through JalvaLixApp.UserContext.Card: OnSaveInstanceState stores it
 * there, and InitializeViewModel reads it back when a saved bundle is present.
 */
using Android.App;
using Android.OS;
using Android.Views;
using JalvaLix.Core;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Application;

namespace JalvaLix.Droid.Fragments
{
	public class TasksPlaceholderFragment : CardDetailsFragmentBase
	{
		private TasksPlaceholderViewModel _viewModel;
		private Card _card;

		/// <summary>
		/// Android needs a parameterless constructor to recreate the fragment; _card stays null
		/// until InitializeViewModel restores it.
		/// </summary>
		public TasksPlaceholderFragment()
		{
		}

		public TasksPlaceholderFragment(Card card)
		{
			_card = card;
		}

		public override string Title
		{
			get { return "Tasks"; }
		}

		public override int TabIconResourceId { get { return Resource.Drawable.tab_indicator_tasks; } }

		public override int BadgeCount
		{
			// Reports 0 until OnCreateView has built the view model.
			get { return _viewModel == null ? 0 : _viewModel.TaskBoardTotalCards; }
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// The view model has to exist before the first OnResume, which dereferences it.
			InitializeViewModel(savedInstanceState);

			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		private void InitializeViewModel(Bundle bundle)
		{
			if (bundle != null)
			{
				// Restore value of members from saved state
				_card = JalvaLixApp.UserContext.Card;
			}
			_viewModel = new TasksPlaceholderViewModel(_card);
		}

		public override void OnResume()
		{
			TaskUtility.RunAsync(async delegate
			{
				// The refresh runs in a background task, so the message below carries the count
				// only after the refresh has finished.
				await _viewModel.RefreshCard(JalvaLixApp.UserContext);

				_messageService.PublishAsync(new UpdateTabTitleMessage(this, CardDetailsTab.Tasks, _viewModel.TaskBoardTotalCards, _viewModel.Card.Id));
			});

			// Runs at once, without waiting for the refresh started above.
			base.OnResume();
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutBoolean("bundleSaved", true);
			JalvaLixApp.UserContext.Card = _card;

			base.OnSaveInstanceState(outState);
		}
	}
}
