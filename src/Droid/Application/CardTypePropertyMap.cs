/*
 * Backs the card type picker for one card. It narrows the board's card types to task types or to
 * card types, pre-checks the card's current type in a ListView, and builds rows showing each
 * type's name with either a color swatch or a remote icon. It overrides three hooks of the generic
 * GraphicCardPropertyMap base, using the base's Board, LayoutInflater, GraphicType, _userContext
 * and log members. The filtered list is built once in the constructor and is shared by
 * pre-selection and the adapter, so checked indexes match row positions.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Koush;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Utility;
using JalvaLix.Droid.Utility;

namespace JalvaLix.Droid.Application
{
    using JalvaLix.Droid.Adapters;

    public sealed class CardTypePropertyMap : GraphicCardPropertyMap<CardType>
    {
        private ListAdapter<CardType> adapter;
        private readonly List<CardType> cardTypes;

        public CardTypePropertyMap(Activity activity, LayoutInflater layoutInflater, Card card, TaskBoard taskboard, GraphicCardDetailsProperty cardDetailsProperty, Board board, string cardColorField, bool hasEditPermission, UserContext userContext)
            : base(activity, layoutInflater, card, cardDetailsProperty, board, cardColorField, hasEditPermission, userContext)
        {
            // Task types are used when a task board is given and is either saved (Id above 0) or
            // new. Otherwise plain card types are used. For example, a task board with Id 0 that
            // is not new gets card types.
            if (taskboard != null && (taskboard.Id > 0 || taskboard.IsNew))
            {
                cardTypes = Board.CardTypes.Where(ct => ct.IsTaskType).ToList();
            }
            else
            {
                cardTypes = Board.CardTypes.Where(ct => ct.IsCardType).ToList();
            }
        }

        /// <summary>
        /// Compares by Id only, and counts a card with no type as changed.
        /// </summary>
        protected override bool HasSelectionChanged(Card card, CardType cardType)
        {
            return card.Type == null || card.Type.Id != cardType.Id;
        }

        protected override void SetSelectedItem(ListView listView, Card card)
        {
            // A card with no type or a non-positive type id leaves every row unchecked.
            if (card.Type == null || card.Type.Id <= 0)
            {
                return;
            }

            // The card's type may be absent from the filtered list, for example with a card type
            // id on a task board; then nothing is pre-checked.
            var selected = cardTypes.FirstOrDefault(ct => ct.Id == card.Type.Id);
            if (selected == null)
            {
                return;
            }

            // The index comes from the same cardTypes list the adapter displays, so the checked
            // position matches the row for that type.
            listView.SetItemChecked(cardTypes.IndexOf(selected), true);
        }

        protected override ListAdapter<CardType> CreateAdapter(int itemLayout, int itemText)
        {
            // Kept in a field and also returned. Each call replaces the previous adapter.
            adapter = new ListAdapter<CardType>(cardTypes, (position, convertView, parent, list) =>
                                                               {
                                                                   var ct = list[position];
                                                                   try
                                                                   {
                                                                       // Reuses convertView when the ListView supplies one,
                                                                       // inflating a fresh row only otherwise.
                                                                       var row = convertView ?? LayoutInflater.Inflate(itemLayout, null);
                                                                       row.FindViewById<TextView>(itemText).Text = ct.Name;
                                                                       // Color mode fills the row rectangle with the type's
                                                                       // color. Otherwise an icon is loaded only when
                                                                       // IsDrawable accepts the icon path.
                                                                       if (GraphicType == GraphicCardPropertyType.Color)
                                                                       {
                                                                           var rectangle = row.FindViewById<LinearLayout>(Resource.Id.RowRec);
                                                                           rectangle.SetBackgroundColor(ColorUtility.ToAndroidColor(ct.ColorHex));
                                                                       }
                                                                       else if (ImageUrlUtility.IsDrawable(ct.IconPath))
                                                                       {
                                                                           var icon = row.FindViewById<ImageView>(Resource.Id.RowIcon);
                                                                           // The icon path is turned into a URL using an
                                                                           // ActionContext built from the user context.
                                                                           var iconUrl = ImageUrlUtility.AsIconUrl(ct.IconPath, new ActionContext(_userContext));
                                                                           UrlImageViewHelper.SetUrlDrawable(icon, iconUrl, (Drawable)null, 172800000);
                                                                           icon.Visibility = ViewStates.Visible;
                                                                       }
                                                                       return row;
                                                                   }
                                                                   catch (System.Exception ex)
                                                                   {
                                                                       // Logs the failure, then rethrows with throw; to
                                                                       // keep the original stack trace.
                                                                       log.Error(ex);
                                                                       throw;
                                                                   }
                                                               });
            return adapter;
        }
    }
}
