/*
 * Priority picker that always uses local drawable icons. Its list items are the keys of the
 * property's LocalIconMap parsed into PriorityType values, in key order. SetSelectedItem looks up
 * the card's priority in that same key order, so the checked position lines up with the adapter.
 * Priorities are compared by their enum names.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using Koush;


namespace JalvaLix.Droid.Application
{
    public class PriorityPropertyMap : GraphicCardPropertyMap<PriorityType>
    {
        public PriorityPropertyMap(Activity activity, LayoutInflater layoutInflater, Card card,
                                               GraphicCardDetailsProperty cardDetailsProperty, Board board,
                                               string cardColorField, bool hasEditPermission, UserContext userContext) : base(activity, layoutInflater, card, cardDetailsProperty, board, cardColorField,
                                               hasEditPermission, userContext) {}

        /// <summary>
        /// Always LocalIcon, whatever the board's color field. The layouts below are fixed to the
        /// icon versions to match.
        /// </summary>
        protected override GraphicCardPropertyType GraphicType { get { return GraphicCardPropertyType.LocalIcon; } }

        public override int DetailsViewResourceId
        {
            get { return Resource.Layout.CardPropertyDetailIconRow; }
        }

        public override int EditorViewResourceId
        {
            get { return Resource.Layout.IconSelectView; }
        }

        protected override ListAdapter<PriorityType> CreateAdapter(int itemLayout, int itemText)
        {
            // Enum.Parse throws ArgumentException if a key does not name a PriorityType member.
            var priorities = CardDetailsProperty.LocalIconMap.Keys.Select(p => (PriorityType)Enum.Parse(typeof(PriorityType), p)).ToList();
            var adapter = new ListAdapter<PriorityType>(priorities, (position, convertView, parent, list) =>
            {
                var item = list[position];
                try
                {
                    var view = convertView ?? LayoutInflater.Inflate(itemLayout, null);

                    view.FindViewById<TextView>(itemText).Text = item.ToString();
                    // Looks up the icon by the priority's name. A null id hides the image, which
                    // also resets a recycled row that showed an icon.
                    var localIconResourceId = CardDetailsProperty.LocalIconMap[item.ToString()];
                    var image = view.FindViewById<ImageView>(Resource.Id.PriorityIcon);
                    
                    if (localIconResourceId != null)
                    {
                        image.SetImageDrawable(ContextCompat.GetDrawable(Activity, localIconResourceId.Value));
                        image.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        image.Visibility = ViewStates.Gone;
                    }

                    return view;
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    throw;
                }
            });
            return adapter;
        }

        protected override bool HasSelectionChanged(Card card, PriorityType selectedItem)
        {
            // Compares enum names as text. For example, "High" against "High" means no change.
            return card.Priority.ToString() != selectedItem.ToString();
        }

        protected override void SetSelectedItem(ListView listView, Card card)
        {
            // The index in the key list equals the adapter position. IndexOf returns -1 when the
            // card's priority is not a key.
            listView.SetItemChecked(CardDetailsProperty.LocalIconMap.Keys.ToList().IndexOf(card.Priority.ToString()), true);
        }
    }
}
