/*
 * Generic base for card properties picked from a list of colors or icons. The constructor wires
 * three delegates. InflateRow draws the read-only row. InflateEditor builds a single-choice list
 * from the subclass's CreateAdapter, checks the current value through SetSelectedItem, and on each
 * tap uses HasSelectionChanged to set IsDirty and publish the menu state. SaveCardProperty writes
 * the checked item back to the card. EditListViewResource is set by InflateEditor and read by
 * SaveCardProperty, so the editor must be inflated before saving.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.OS;
using Koush;

namespace JalvaLix.Droid.Application
{
    public abstract class GraphicCardPropertyMap<T> : CardPropertyMap
    {
        /// <summary>
        /// Used to build remote icon URLs, both here and in subclasses' adapters.
        /// </summary>
        protected readonly UserContext _userContext;

        /// <summary>
        /// Set by InflateEditor to the list id for the current graphic type; it stays 0 until then.
        /// </summary>
        private int EditListViewResource { get; set; }
        private string CardColorField { get; set; }
        protected Board Board { get; private set; }
        protected Card Card { get; private set; }
        protected GraphicCardDetailsProperty CardDetailsProperty { get; private set; }
        protected Activity Activity { get; private set; }
        /// <summary>
        /// The style is Color when the board's color field equals the field name passed in, and
        /// RemoteIcon otherwise. Subclasses can override it.
        /// </summary>
        protected virtual GraphicCardPropertyType GraphicType { get { return Board.CardColorField == CardColorField ? GraphicCardPropertyType.Color : GraphicCardPropertyType.RemoteIcon; } }

        protected GraphicCardPropertyMap(Activity activity, LayoutInflater layoutInflater, Card card,
                                               GraphicCardDetailsProperty cardDetailsProperty, Board board,
                                               string cardColorField, bool hasEditPermission, UserContext userContext) : base(hasEditPermission, true)
        {
            _userContext = userContext;
            Title = cardDetailsProperty.Title;
            LayoutInflater = layoutInflater;
            Activity = activity;
            Board = board;
            Card = card;
            CardDetailsProperty = cardDetailsProperty;
            CardColorField = cardColorField;

            InflateRow = () =>
            {
                try
                {
                    var view = LayoutInflater.Inflate(DetailsViewResourceId, null);
                    switch (GraphicType)
                    {
                        case GraphicCardPropertyType.Color:
                            var labelBlob = view.FindViewById<LinearLayout>(Resource.Id.CardPropLabelBlob);
                            var colorBlob = view.FindViewById<LinearLayout>(Resource.Id.CardPropColorBlob);
                            var colorHex = cardDetailsProperty.ColorHex(card);
                            
                            // The label and color blob are shown only when the property yields a
                            // non-blank hex; "ff" gives the color full alpha.
                            if (!string.IsNullOrWhiteSpace(colorHex))
                            {
                                var androidColor = colorHex.ToAndroidColor("ff");
                                colorBlob.SetBackgroundColor(androidColor);
                              
                                // Chained assignment makes both the label and the blob visible.
                                labelBlob.Visibility = 
                                colorBlob.Visibility = ViewStates.Visible;
                            }
                            break;
                        case GraphicCardPropertyType.RemoteIcon:
                            var remoteIconPath = cardDetailsProperty.IconPath(card);
                            if (remoteIconPath.IsDrawable())
                            {
                                var image = view.FindViewById<ImageView>(Resource.Id.CardPropIconImageView);
                                // The remote icon is shown only when its path is drawable, and its
                                // URL is built from the user's action context.
                                UrlImageViewHelper.SetUrlDrawable(image, remoteIconPath.AsIconUrl(userContext.ToActionContext()));
                                image.Visibility = ViewStates.Visible;
                            }
                            break;
                        case GraphicCardPropertyType.LocalIcon:
                            // The card's string value is the map key. A null resource id leaves
                            // the image hidden.
                            var resourceId = cardDetailsProperty.LocalIconMap[cardDetailsProperty.GetValue(card)];
                            if (resourceId != null)
                            {
                                var image = view.FindViewById<ImageView>(Resource.Id.CardPropIconImageView);
                                image.SetImageDrawable(ContextCompat.GetDrawable(activity, resourceId.Value));
                                image.Visibility = ViewStates.Visible;
                            }
                            break;
                    }

                    var cardDetailsRowTitle = view.FindViewById<TextView>(Resource.Id.CardPropName);
                    cardDetailsRowTitle.Text = Title.ToUpper();

                    var cardDetailsRowValue = view.FindViewById<TextView>(Resource.Id.CardPropText);
                    // The hint appears only when the property value is empty, for example "No
                    // Priority".
                    cardDetailsRowValue.Hint = string.Format("No {0}", cardDetailsProperty.Title);
                    cardDetailsRowValue.Text = cardDetailsProperty.GetValue(card);

                    var dragIndicator = view.FindViewById<ImageView>(Resource.Id.CardPropDragIndicator);
                    dragIndicator.Visibility = ViewStates.Gone;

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
                    // The accent color is applied to the editor's header background below.
                    var labelColor = ColorUtility.GetColor(activity, Resource.Color.accent);
                    int priorityView, itemText, itemLayout;

                    // Picks the ids for each graphic type. Both icon types share the same icon
                    // layout and list.
                    switch (GraphicType)
                    {
                        case GraphicCardPropertyType.Color:
                            priorityView = Resource.Id.ColorView;
                            itemText = Resource.Id.PriorityText;
                            itemLayout = Resource.Layout.TextRowWithColorCheckable;
                            EditListViewResource = Resource.Id.ColorList;
                            break;
                        case GraphicCardPropertyType.RemoteIcon:
                        case GraphicCardPropertyType.LocalIcon:
                            priorityView = Resource.Id.IconView;
                            itemText = Resource.Id.ClassOfServiceText;
                            itemLayout = Resource.Layout.TextRowWithIconCheckable;
                            EditListViewResource = Resource.Id.IconList;
                            break;
                        default:
                            // Any other enum value throws NotSupportedException.
                            throw new NotSupportedException("Uknown graphic type {0} specified.".FormatSafely(GraphicType));
                    }

                    if (EditorViewResourceId <= 0)
                    {
                        throw new NullReferenceException("An EditorViewResourceId must be defined in order to inflate the editor.");
                    }
                    
                    var view = LayoutInflater.Inflate(EditorViewResourceId, container, false);
                    var priorityLayout = view.FindViewById<CheckableLinearLayout>(priorityView);
                    priorityLayout.SetBackgroundColor(labelColor);
                    var priorityTextView = view.FindViewById<TextView>(Resource.Id.PriorityLabel);
                    priorityTextView.Text = Title.ToUpper();

                    // SaveCardProperty finds this same list later through EditListViewResource.
                    ListView listView = view.FindViewById<ListView>(EditListViewResource);
                    listView.Adapter = CreateAdapter(itemLayout, itemText);
                    // Single-choice mode makes CheckedItemPosition identify the one selection that
                    // the tap handler and SaveCardProperty read.
                    listView.ChoiceMode = ChoiceMode.Single;

                    // Runs after the adapter is set, so the positions it checks refer to the
                    // adapter's items.
                    SetSelectedItem(listView, card);

                    listView.ItemClick += (sender, args) =>
                    {
                        // Single-choice mode has already updated CheckedItemPosition for the tap
                        // when this handler runs.
                        var position = ((ListView)args.Parent).CheckedItemPosition;
                        var listAdapter = (ListAdapter<T>)(listView.Adapter);
                        var selectedItem = listAdapter[position];

                        // Compares only with the card's stored value, so tapping back to the
                        // original item clears IsDirty.
                        IsDirty = HasSelectionChanged(card, selectedItem);
                        listView.SetItemChecked(position, true);
                        _messageService.Publish(new EditCardPropertyMenuMessage(this,
                                                                               IsDirty
                                                                                   ? MenuOption.Done
                                                                                   : MenuOption.None));
                    };
                    // Without edit permission the list is disabled, so no taps occur and IsDirty
                    // stays false.
                    listView.Enabled = HasEditPermission;
                    return view;
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    throw;
                }
            };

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
                var listView = view.FindViewById<ListView>(EditListViewResource);
                if (listView == null)
                {
                    throw new NullReferenceException("The list view is necessary to Save.");
                }
                // Reads the item at the checked position from the adapter that InflateEditor
                // created.
                T selectedItem = ((ListAdapter<T>)listView.Adapter)[listView.CheckedItemPosition];
                cardDetailsProperty.SetValue(viewModel.Card, selectedItem);
                // Marks the view model dirty once the value has been written.
                viewModel.IsDirty = true;
            };
        }

        /// <summary>
        /// The adapter's item order must match the positions that SetSelectedItem checks.
        /// </summary>
        protected abstract ListAdapter<T> CreateAdapter(int itemLayout, int itemText);
        protected abstract bool HasSelectionChanged(Card card, T selectedItem);
        protected abstract void SetSelectedItem(ListView listView, Card card);

        public override int DetailsViewResourceId
        {
            get
            {
                // Repeats the field comparison rather than reading GraphicType, so an overridden
                // GraphicType does not change these layouts.
                return Board.CardColorField == CardColorField
                           ? Resource.Layout.CardPropertyDetailColorRow
                           : Resource.Layout.CardPropertyDetailIconRow;
            }
        }

        public override int EditorViewResourceId
        {
            get
            {
                return Board.CardColorField == CardColorField
                           ? Resource.Layout.ColorSelectView
                           : Resource.Layout.IconSelectView;
            }
        }
    }
}
