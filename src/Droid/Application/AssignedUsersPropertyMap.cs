/*
 * Builds the "Users" card property, which has two parts: a summary row and an editor. The summary
 * row shows up to two assigned users' avatars and a "+N" count. The editor is a multi-choice list
 * of users with a row of filter buttons. InflateEditor creates a UsersViewModel from the board and
 * card and binds its Users to a ListAdapter. Clicking a list item or a filter button changes the
 * view model's selection or ToggleBy, pushes Users back into the adapter and re-checks the
 * selected rows. SaveCardProperty copies SelectedUsers onto the card, and UnSubscribeEditor
 * detaches the handlers. InflateEditor must run before saving, clicking or unsubscribing, because
 * _viewModel, _listView and _adapter are only set there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Adapters.ViewHolders;
using JalvaLix.Droid.Views;
using TinyIoC;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;
using Koush;
using static JalvaLix.Core.Utility.ImageUrlUtility;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Application
{
	public class AssignedUsersPropertyMap : CardPropertyMap
	{
		/// <summary>
		/// Cache duration, in milliseconds, handed to every avatar load in both the row and the
		/// editor.
		/// </summary>
		private const long AvatarCacheDurationMilliseconds = 172800000L;

		private readonly ISecurityService _securityService;
		private ListAdapter<UserViewModel> _adapter;
		private ListView _listView;
        /// <summary>
        /// Placeholder drawable passed with every avatar URL load in this class.
        /// </summary>
        private readonly Android.Graphics.Drawables.Drawable _defaultAvatar;
        /// <summary>
        /// Replaced with a new instance each time InflateEditor runs, so selection state lasts only
        /// for one editor session.
        /// </summary>
        private UsersViewModel _viewModel;
		/// <summary>
		/// Every RadioButton that gets a filter Click handler is recorded here, so
		/// UnSubscribeEditor can remove the same handlers later.
		/// </summary>
		private IList<RadioButton> _assignedStatusFilterRadioButtons;

		public AssignedUsersPropertyMap(Activity activity, LayoutInflater layoutInflator, Card card, Board board, bool hasEditPermission, UserContext userContext)
            : base(hasEditPermission)
		{
			// All the lambdas below capture card, so a null card is rejected here instead of
			// failing later inside a view callback.
			if (card == null)
			{
				throw new ArgumentException(string.Format("Card cannot be null for {0}.", GetType().Name));
			}

		    _securityService = TinyIoC.TinyIoCContainer.Current.Resolve<ISecurityService>();
		    _adapter = null;
            _defaultAvatar = Android.Support.V4.Content.ContextCompat.GetDrawable(activity, Resource.Drawable.miniMemberFill);
            Title = "Users";
			LayoutInflater = layoutInflator;
			_assignedStatusFilterRadioButtons = new List<RadioButton>();
	        // Converted once and captured by both lambdas to build avatar URLs from user ids.
	        var actionContext = UserContextHelper.ToActionContext(userContext);

		    InflateRow = () =>
		    {
		        try
		        {
		            var view = LayoutInflater.Inflate(DetailsViewResourceId, null);

		            // A null AssignedUsers list is treated the same as an empty one.
		            var assignedUsersCount = card.AssignedUsers != null ? card.AssignedUsers.Count : 0;

		            // Each avatar slot is filled only when that index exists and is not null. A
		            // null first entry leaves slot one as the layout defines it, while slot two
		            // can still be shown.
		            if (assignedUsersCount > 0 && card.AssignedUsers[0] != null)
		            {
		                var userAvatar = view.FindViewById<ImageView>(Resource.Id.UserAvatar1);
                        UrlImageViewHelper.SetUrlDrawable(userAvatar, card.AssignedUsers[0].AssignedUserId.AsAvatarUrl(actionContext), _defaultAvatar, AvatarCacheDurationMilliseconds);
                        userAvatar.Visibility = ViewStates.Visible;
		            }

		            if (assignedUsersCount > 1 && card.AssignedUsers[1] != null)
		            {
		                var userAvatar = view.FindViewById<ImageView>(Resource.Id.UserAvatar2);
                        UrlImageViewHelper.SetUrlDrawable(userAvatar, card.AssignedUsers[1].AssignedUserId.AsAvatarUrl(actionContext), _defaultAvatar, AvatarCacheDurationMilliseconds);
                        userAvatar.Visibility = ViewStates.Visible;
                    }

		            // Users beyond the first two are summarised as a count, so 5 assigned users
		            // give two avatars and "+3".
		            if (assignedUsersCount > 2)
		            {
		                var userExtraCountText = view.FindViewById<TextView>(Resource.Id.UserAvatarExtraCount);
		                var count = assignedUsersCount - 2;
		                userExtraCountText.Text = string.Format("+{0}", count);
		                userExtraCountText.Visibility = ViewStates.Visible;
		            }

		            var titleTextView = view.FindViewById<TextView>(Resource.Id.CardPropertyTitleTextView);
		            titleTextView.Text = "ASSIGNED USERS";
		            var detailsTextView = view.FindViewById<TextView>(Resource.Id.CardPropertyDetailsTextView);
		            detailsTextView.Text = "View or edit users";

		            var showMoreButton = view.FindViewById<ImageView>(Resource.Id.CardPropertyShowMore);
		            // The show-more arrow is hidden in this row.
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
                // Colour used as the background of the editor header.
                var emptyFilterColor = ColorUtility.GetColor(activity, Resource.Color.blanditude);

                // Loads a user's avatar into an image view. It does nothing when the view model or
                // its User is null. It also returns early when the view's Tag, as a string,
                // already equals the user id, which leaves the current image unchanged.
                Action<ImageView, UserViewModel> setIndicator = (image, userViewModel) =>
                {
                    if (userViewModel == null || userViewModel.User == null)
                    {
                        return;
                    }

                    if (image.Tag != null)
                    {
                        if (image.Tag.ToString() == userViewModel.User.Id.ToString())
                        {
                            return;
                        }
                    }

                    UrlImageViewHelper.SetUrlDrawable(image, userViewModel.User.Id.AsAvatarUrl(actionContext), _defaultAvatar, AvatarCacheDurationMilliseconds);
                    image.Visibility = ViewStates.Visible;
                };

			    if (EditorViewResourceId <= 0)
			    {
			        throw new NullReferenceException("An EditorViewResourceId must be defined in order to inflate the editor.");
			    }

			    // Passing attachToRoot false sizes the view for container without adding it; the
			    // caller decides where the returned view goes.
			    var view = LayoutInflater.Inflate(EditorViewResourceId, container, false);
                var toggleMenuLayout = view.FindViewById<LinearLayout>(Resource.Id.listEditorViewHeader);
                toggleMenuLayout.SetBackgroundColor(emptyFilterColor);
                var cardPropertyTitle = view.FindViewById<TextView>(Resource.Id.listEditorViewHeaderTitle);
			    cardPropertyTitle.Text = Title.ToUpper();
				_viewModel = new UsersViewModel(board, card, _securityService, _messageService);

				_listView = view.FindViewById<ListView>(Resource.Id.ListViewEditor);
				// The row callback reuses convertView when Android hands one back and reads its
				// child views from the AssignedUsersViewHolder stored in Tag. Only freshly
				// inflated rows need the FindViewById lookups.
				_adapter = new ListAdapter<UserViewModel>(_viewModel.Users,
					(position, convertView, parent, list) =>
					{
						var user = list[position];
						try
						{
							CheckableLinearLayout layout;
							CheckBox checkbox;
							TextView nameTextView;
							ImageView avatar;

							if (convertView == null)
							{
								convertView = LayoutInflater.Inflate(Resource.Layout.member_list_item, null);
								
								layout = convertView.FindViewById<CheckableLinearLayout>(Resource.Id.memberCheckableLayout);
								checkbox = convertView.FindViewById<CheckBox>(Resource.Id.memberCheckbox);
								nameTextView = convertView.FindViewById<TextView>(Resource.Id.memberNameTextView);
								avatar = convertView.FindViewById<ImageView>(Resource.Id.memberIconImageView);

								convertView.Tag = new AssignedUsersViewHolder
								{
									IconCheckableLayout = layout,
									CheckBox = checkbox,
									IconText = nameTextView,
									Avatar = avatar,
								};
							}
							else
							{
								var viewHolder = (AssignedUsersViewHolder)convertView.Tag;
								layout = viewHolder.IconCheckableLayout;
								checkbox = viewHolder.CheckBox;
								nameTextView = viewHolder.IconText;
								avatar = viewHolder.Avatar;
							}

							// Enabled state follows the view model, and the checkbox mirrors
							// IsSelected each time a row is bound, so a recycled row never keeps
							// its previous user's tick.
							layout.Enabled = user.IsEnabled;
							layout.Clickable = !user.IsEnabled;
							checkbox.Visibility = ViewStates.Visible;
							checkbox.Checked = user.IsSelected;
							nameTextView.Text = user.User.FullName;

							setIndicator(avatar, user);

							return convertView;
						}
						catch (Exception ex)
						{
							log.Error(ex);
							throw;
						}
					});

			    _listView.Adapter = _adapter;
                _listView.ChoiceMode = ChoiceMode.Multiple;
				// Runs after the adapter is assigned, because SetSelectedUsers reads rows through
				// _listView.Adapter.
				SetSelectedUsers();

                _listView.ItemClick += OnListViewItemClick;
			    // Without edit permission the list is disabled, so no item clicks reach the
			    // handler.
			    _listView.Enabled = HasEditPermission;

			    var toggleMenu = view.FindViewById<LinearLayout>(Resource.Id.toggleMenuSegmentContainer);
			    toggleMenu.Visibility = ViewStates.Visible;
			    var segmentContainer = view.FindViewById<SegmentedRadioGroup>(Resource.Id.toggleMenuRadioGroupSegmented);
			    // Only children that are RadioButtons get the handler; any other child in the
			    // segment group is skipped.
			    for (int i = 0; i < segmentContainer.ChildCount; i++)
			    {
			        var toggleMenuButton = segmentContainer.GetChildAt(i) as RadioButton;

			        if (toggleMenuButton != null)
			        {
			            toggleMenuButton.Click += OnAssignedUserFilterButtonClick;
			            _assignedStatusFilterRadioButtons.Add(toggleMenuButton);
			        }
			    }

			    return view;
			};

			// Replaces the card's AssignedUsers with the currently selected users and marks both
			// the card view model and this map as dirty.
			SaveCardProperty = (view, viewModel) =>
			{
			    viewModel.Card.AssignedUsers = _viewModel.SelectedUsers
			        .Select(u => u.User.AsAssignedUserInfo())
			        .ToList();
				viewModel.IsDirty = true;
				IsDirty = true;
			};

            // Requires InflateEditor to have run, since it uses _listView and the recorded
            // buttons.
            UnSubscribeEditor = () =>
		    {
                _listView.ItemClick -= OnListViewItemClick;
                foreach (var toggleMenuButton in _assignedStatusFilterRadioButtons)
                {
                    toggleMenuButton.Click -= OnAssignedUserFilterButtonClick;
                }
		    };
		}

		public override int DetailsViewResourceId
		{
			get { return Resource.Layout.CardPropertyView; }
		}

		public override int EditorViewResourceId
		{
			get { return Resource.Layout.ListEditorView; }
		}

		/// <summary>
		/// Reads the row's checked state from the list, which in multiple-choice mode reflects the
		/// tap that raised this event. A checked row selects the user only if IsAssignable. An
		/// unchecked row always deselects. UpdateUsers then re-applies checks from the view model,
		/// so a non-assignable user's row ends up unchecked again.
		/// </summary>
		private void OnListViewItemClick(object sender, AdapterView.ItemClickEventArgs args)
		{
			var itemPositions = _listView.CheckedItemPositions;
			var user = _adapter[args.Position];

			if (itemPositions.Get(args.Position))
			{
				if (user.IsAssignable)
				{
					user.IsSelected = true;
				}
			}
			else
			{
				user.IsSelected = false;
			}

			UpdateUsers();
			IsDirty = _viewModel.IsDirty;
		}


		/// <summary>
		/// Maps the tapped button to the UsersViewModel.Toggle value whose description equals the
		/// button text. Single throws if no value, or more than one, matches. It then reapplies the
		/// list with the new filter.
		/// </summary>
		private void OnAssignedUserFilterButtonClick(object sender, EventArgs e)
		{
		    var menuButton = sender as RadioButton;
		    Throw.IfNull(() => menuButton);

		    var toggles = EnumHelper.EnumToList<UsersViewModel.Toggle>();
		    var toggle = toggles.Single(t => EnumHelper.GetDescription(t) == menuButton.Text);
			_viewModel.ToggleBy = toggle;
			UpdateUsers();
		}

		/// <summary>
		/// Refreshes the adapter from _viewModel.Users and then re-syncs the list's checked
		/// positions, so the checks match the current filter's ordering.
		/// </summary>
		private void UpdateUsers()
		{
			_adapter.UpdateDataSet(_viewModel.Users);
			SetSelectedUsers();
		}

		/// <summary>
		/// Clears all checked state first, then checks each selected user at its index in Users.
		/// For example, if Users is [A, B, C] and B and C are selected, positions 1 and 2 end up
		/// checked.
		/// </summary>
		private void SetSelectedUsers()
		{
			_listView.CheckedItemPositions.Clear();
			ClearCheckedItems();

			foreach (var user in _viewModel.Users.Where(u => u.IsSelected))
			{
				var position = _viewModel.Users.IndexOf(user);
				_listView.SetItemChecked(position, true);
				var anotherView = _listView.Adapter.GetView(position, null, _listView);
				var checkbox =
					anotherView.FindViewById<CheckBox>(Resource.Id.memberCheckbox);
				checkbox.Checked = user.IsSelected;
			}
		}

		/// <summary>
		/// Visits every list position and builds a row through the adapter with no recycled view,
		/// unchecking that row's checkbox.
		/// </summary>
		private void ClearCheckedItems()
		{
			for (int i = 0; i < _listView.Count; i++)
			{
				var anotherView = _listView.Adapter.GetView(i, null, _listView);
				var checkbox =
					anotherView.FindViewById<CheckBox>(Resource.Id.memberCheckbox);
				checkbox.Checked = false;
			}
		}
    }
}
