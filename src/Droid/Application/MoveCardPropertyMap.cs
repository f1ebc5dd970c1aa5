/*
 * Provides a card-property row and an editor that moves a card by walking a lane hierarchy. The
 * row is a read-only text line. The editor lists the child lanes of the current level in
 * MoveCardViewModel. Tapping a lane that has children navigates down, and tapping the parent row
 * navigates up. Tapping a leaf lane records it as the selection and publishes a Done or Cancel
 * menu message, depending on whether it differs from the card's lane. Inflating the editor
 * subscribes to LaneRelationshipLoadedMessage, which redraws on the UI thread. Saving or
 * UnSubscribeEditor ends that subscription, and saving writes the selected lane back into the
 * card.
 */
namespace JalvaLix.Droid.Application
{
    using System;
    using Android.App;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using JalvaLix.Core.Domain;
    using JalvaLix.Core.Extensions;
    using JalvaLix.Core.Logging;
    using JalvaLix.Core.Messages;
    using JalvaLix.Core.ViewModels;
    using JalvaLix.Droid.Adapters;
    using MonoCross;

    public class MoveCardPropertyMap : CardPropertyMap
    {
        /// <summary>
        /// Kept only to marshal Redraw onto the UI thread when a lane-relationship message arrives.
        /// </summary>
        private readonly Activity _activity;

        private static int EditListViewResource
        {
            get { return Resource.Id.LaneSelectListView; }
        }

        /// <summary>
        /// Holds the navigation state: the current LaneRelationship level and SelectedLane. It is
        /// initialized in InflateEditor, so the adapter and redraw helpers depend on the editor
        /// having been inflated first.
        /// </summary>
        private readonly MoveCardViewModel _moveCardViewModel;
        private View _editorView;
        private ListView _listView;
        private ListAdapter<Lane> _adapter;
        /// <summary>
        /// Resource ids for the lane list item, the parent-row line and its text, the item layout,
        /// and the checkable container used to clear checks on parent lanes.
        /// </summary>
        private readonly int itemText = Resource.Id.MoveCardLaneText;
        private readonly int parentRowId = Resource.Id.SelectBoardLaneParentNameLine;
        private readonly int parentTextId = Resource.Id.SelectBoardLaneParentText;
        private readonly int itemLayout = Resource.Layout.MoveToLane;
        private readonly int checkableLane = Resource.Id.MoveCardLayout;

        public MoveCardPropertyMap(Activity activity, LayoutInflater layoutInflator, MoveCardPropertyViewModel moveCardPropertyViewModel, bool hasEditPermission)
            : base(hasEditPermission, true)
        {
            _moveCardViewModel = new MoveCardViewModel();
            _activity = activity;
            Title = moveCardPropertyViewModel.Property.Title;
            LayoutInflater = layoutInflator;

            // The collapsed row shows the property's current value read from the card.
            InflateRow = () => InflateTextDetailRow(moveCardPropertyViewModel.Property, moveCardPropertyViewModel.Card);
            InflateEditor = (container, savedInstanceState) =>
            {
                try {
                    if (LayoutInflater == null) {
                        throw new NullReferenceException("Inflator must be specified before inflating editor.");
                    }

                    if (EditorViewResourceId <= 0) {
                        throw new NullReferenceException(
                            "An EditorViewResourceId must be defined in order to inflate the editor.");
                    }
                    // Subscribing before the views exist is harmless: Redraw returns early while
                    // _editorView or _listView is still null.
                    _messageService.Subscribe<LaneRelationshipLoadedMessage>(this, LaneRelationshipLoaded);
                    _editorView = LayoutInflater.Inflate(EditorViewResourceId, container, false);
                    _moveCardViewModel.Initialize(moveCardPropertyViewModel.Card, moveCardPropertyViewModel.Board, moveCardPropertyViewModel.TaskBoard);
                    // DrawParentRow looks up views inside _editorView, so it must come after the
                    // inflate above and after Initialize has set LaneRelationship.
                    DrawParentRow();
                    _listView = _editorView.FindViewById<ListView>(EditListViewResource);
                    // CreateAdapter reads LaneRelationship.Children, which Initialize has just
                    // populated.
                    _adapter = CreateAdapter(itemLayout, itemText);
                    _listView.Adapter = _adapter;
                    _listView.ChoiceMode = ChoiceMode.Single;
                    // Restores the check on the lane the view model already holds as selected, if
                    // any.
                    SetSelectedItem();
                    _listView.ItemClick += (sender, args) =>
                    {
                        // Uses the position the single-choice list has marked as checked to look
                        // up the lane in the adapter.
                        var item = ((ListView)args.Parent).CheckedItemPosition;
                        var selectedItem = ((ListAdapter<Lane>)_listView.Adapter)[item];
                        // Lanes with children are containers, not targets: tapping one navigates
                        // into it and returns without touching IsDirty or the menu.
                        if (selectedItem.ChildLaneIds != null && selectedItem.ChildLaneIds.Count > 0) {
                            _moveCardViewModel.NavigateDown(selectedItem);
                            Redraw();
                            return;
                        }
                        // Dirty means the leaf lane differs from the card's current lane. For
                        // example, re-tapping the card's own lane gives false, and the menu shows
                        // Cancel.
                        IsDirty = HasSelectionChanged(moveCardPropertyViewModel.Card, selectedItem);
                        _listView.SetItemChecked(item, true);
                        _moveCardViewModel.SelectedLane = selectedItem;
                        _messageService.Publish(new EditCardPropertyMenuMessage(
                                this,
                                IsDirty ? MenuOption.Done : MenuOption.Cancel));
                    };
                    // Without edit permission the list ignores taps, and HandleParentClick also
                    // refuses upward navigation.
                    _listView.Enabled = HasEditPermission;
                    return _editorView;
                } catch (Exception ex) {
                    log.Error(ex);
                    throw;
                }
            };

            SaveCardProperty = (view, viewModel) =>
            {
                if (EditorViewResourceId <= 0) {
                    throw new NullReferenceException(
                        "An EditorViewResourceId must be defined in order to inflate the editor.");
                }

                if (viewModel == null || viewModel.Card == null) {
                    throw new NullReferenceException(
                        "A valid CardDetailsViewModel.Card property is necessary to Save.");
                }

                // Writes the lane chosen in the editor into the card through the property's
                // setter, then marks the details view model dirty.
                moveCardPropertyViewModel.Property.SetValue(viewModel.Card, _moveCardViewModel.SelectedLane);

                viewModel.IsDirty = true;
                // Stops lane-relationship redraws once the value is saved; UnSubscribeEditor does
                // the same when the editor is dismissed without saving.
                _messageService.Unsubscribe(this);
            };

            UnSubscribeEditor = () =>
            {
                _messageService.Unsubscribe(this);
            };
        }

        public override int DetailsViewResourceId
        {
            get { return Resource.Layout.cardProperty; }
        }

        public override int EditorViewResourceId
        {
            get { return Resource.Layout.MoveToBoard; }
        }

        /// <summary>
        /// Binds the current level's child lanes to a ListAdapter. Item views are reused through
        /// convertView, so every visual state is set explicitly on each bind.
        /// </summary>
        protected ListAdapter<Lane> CreateAdapter(int itemLayout, int itemText)
        {
            var dataset = _moveCardViewModel.LaneRelationship.Children;
            var adapter = new ListAdapter<Lane>(dataset,
                (position, convertView, parent, list) =>
                {
                    var lane = list[position];
                    try {
                        View itemView = convertView ?? LayoutInflater.Inflate(itemLayout, null);
                        var isLeafLane = lane.ChildLaneIds == null || lane.ChildLaneIds.Count == 0;
                        // Parent lanes are never shown as checked, even on a recycled row or when
                        // the list's check state lands on them. Only leaf lanes can become the
                        // selection.
                        if (!isLeafLane) //pretend we're never checked.
                        {
                            var checkableLaneLayout = itemView.FindViewById<CheckableLinearLayout>(checkableLane);
                            checkableLaneLayout.Checked = false;
                        }
                        var txt = itemView.FindViewById<FontTextView>(itemText);
                        txt.Text = lane.Title;
                        var arrow = itemView.FindViewById<ImageView>(Resource.Id.MoveCardArrow);
                        // Parent lanes show a drill-down arrow and hide the checkbox; leaf lanes
                        // do the reverse.
                        arrow.Visibility = isLeafLane ? ViewStates.Gone : ViewStates.Visible;
                        var checkBox = itemView.FindViewById<CheckBox>(Resource.Id.MoveCardCheckBox);
                        checkBox.Visibility = isLeafLane ? ViewStates.Visible : ViewStates.Gone;
                        return itemView;
                    } catch (Exception e) {
                        log.Error(e);
                        throw;
                    }
                });
            return adapter;
        }

        /// <summary>
        /// Moves one level up and redraws, unless the view model is already at the top or the user
        /// lacks edit permission.
        /// </summary>
        private void HandleParentClick(object sender, EventArgs args)
        {
            if (!_moveCardViewModel.CanNavigateUp || !HasEditPermission) {

                return;
            }
            _moveCardViewModel.NavigateUp();
            Redraw();
        }

        private void DrawParentRow()
        {
            var layout = _editorView.FindViewById<LinearLayout>(parentRowId);
            // The parent row is hidden at the top level, where there is nothing to navigate up to.
            layout.Visibility = _moveCardViewModel.CanNavigateUp ? ViewStates.Visible : ViewStates.Gone;
            if (_moveCardViewModel.CanNavigateUp) {
                // Redraw calls this after every navigation, so removing the handler before adding
                // it keeps exactly one handler attached.
                layout.Click -= HandleParentClick;
                layout.Click += HandleParentClick;
                var txt = _editorView.FindViewById<TextView>(parentTextId);
                // Relies on LaneRelationship.Parent being set whenever CanNavigateUp is true.
                txt.Text = _moveCardViewModel.LaneRelationship.Parent.Title;
            }
        }

        private void LaneRelationshipLoaded(LaneRelationshipLoadedMessage message)
        {
            // Redraw touches list views, so it is posted to the UI thread rather than run on
            // whatever thread published the message.
            _activity.RunOnUiThread(Redraw);
        }

        /// <summary>
        /// Refreshes the list after navigation or a lane-relationship load. It does nothing until
        /// both the data and the editor views exist.
        /// </summary>
        private void Redraw()
        {
            if (_moveCardViewModel.LaneRelationship == null || _moveCardViewModel.LaneRelationship.Children == null ||
                _editorView == null || _listView == null) {
                return;
            }
            DrawParentRow();
            // Clears the checked state at each position of the new level, so a check left over
            // from the previous level does not show on the same row position.
            foreach (var lane in _moveCardViewModel.LaneRelationship.Children) {
                var laneIndex = _moveCardViewModel.LaneRelationship.Children.IndexOf(lane);
                _listView.SetItemChecked(laneIndex, false);
            }
            _adapter.UpdateDataSet(_moveCardViewModel.LaneRelationship.Children);
            // After the dataset swap, re-marks the selected lane at its index in the newly shown
            // level.
            SetSelectedItem();
        }

        /// <summary>
        /// Builds the collapsed detail row: the title is upper-cased, optional properties get a "No
        /// &lt;Title&gt;" hint, HTML text properties show a "View or edit" prompt instead of their
        /// raw value, and the drill-down arrow is hidden.
        /// </summary>
        private View InflateTextDetailRow(CardDetailsProperty cardDetailsProperty, Card card)
        {
            try {
                var view = LayoutInflater.Inflate(DetailsViewResourceId, null);
                var title = view.FindViewById<TextView>(Resource.Id.CardPropertyTitle);

                title.Text = cardDetailsProperty.Title.ToUpper();
                var value = view.FindViewById<TextView>(Resource.Id.CardPropertyText);
                if (!cardDetailsProperty.IsRequired) {
                    value.Hint = "No " + cardDetailsProperty.Title; // used in the conditional if the text value is the empty string because data-binding wasn't resolving empty string to the hint in some cases in views
                }
                var textDetailsProperty = cardDetailsProperty as CardDetailsTextProperty;
                if (textDetailsProperty != null) {
                    value.Text = textDetailsProperty.Type == CardDetailsTextProperty.DataType.Html
                        ? "View or edit " + textDetailsProperty.Title.ToLower()
                        : textDetailsProperty.GetValue(card);
                } else {
                    value.Text = cardDetailsProperty.GetValue(card);
                }
                var arrow = view.FindViewById<ImageView>(Resource.Id.DetailRowArrow);
                arrow.Visibility = ViewStates.Gone;
                return view;
            } catch (Exception e) {
                log.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Marks SelectedLane as checked in the list. With no selection it returns quietly, and
        /// with no lane data it logs an error instead of throwing.
        /// </summary>
        private void SetSelectedItem()
        {
            if (_moveCardViewModel.SelectedLane == null) {
                return;
            }

            if (_moveCardViewModel.LaneRelationship == null || _moveCardViewModel.LaneRelationship.Children == null)
            {
                log.Error("LaneRelationship or Children was null when trying to set selected item.");
                return;
            }

            var index = _moveCardViewModel.LaneRelationship.Children.IndexOf(_moveCardViewModel.SelectedLane);
            _listView.SetItemChecked(index, true);
        }

        private bool HasSelectionChanged(Card card, Lane selectedItem)
        {
            return _moveCardViewModel.HasSelectionChanged(card, selectedItem);
        }
    }
}
