/*
 * Builds the class-of-service picker on top of the generic graphic property map. The base editor
 * calls CreateAdapter to fill its list, SetSelectedItem to check the card's current value, and
 * HasSelectionChanged on each tap to decide whether the edit is dirty. The list starts with a "No
 * ..." entry whose Id is 0, followed by the board's classes of service in board order. Every list
 * position is therefore the board index plus one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using Android.OS;
using Koush;

namespace JalvaLix.Droid.Application
{
    public sealed class ClassOfServicePropertyMap : GraphicCardPropertyMap<ClassOfService>
    {
        /// <summary>
        /// Holds the adapter from the latest CreateAdapter call; each call replaces it.
        /// </summary>
        private ListAdapter<ClassOfService> adapter;

        public ClassOfServicePropertyMap(Activity activity, LayoutInflater layoutInflater, Card card,
                                               GraphicCardDetailsProperty cardDetailsProperty, Board board,
                                               string cardColorField, bool hasEditPermission, UserContext userContext)
            : base(activity, layoutInflater, card, cardDetailsProperty, board, cardColorField, hasEditPermission, userContext) {}

        protected override ListAdapter<ClassOfService> CreateAdapter(int itemLayout, int itemText)
        {
            var priorities = new List<ClassOfService>();
            // The Id 0 entry stands for "no class of service". Its text uses the property title
            // when one is set: a Title of "Service Level" gives "No Service Level", and a blank
            // Title gives "No Class of Service".
            var none = new ClassOfService { Title = string.Format("No {0}", string.IsNullOrWhiteSpace(Title) ? "Class of Service" : Title), Id = 0 };
            priorities.Add(none);
            priorities = priorities
                .Concat(Board.ClassesOfService)
                .ToList();

            adapter = new ListAdapter<ClassOfService>(priorities, (position, convertView, parent, list) =>
                {
                    var item = list[position];
                    try
                    {
                        // Reuses the recycled row view when the list passes one in; otherwise it
                        // inflates itemLayout with no parent.
                        var view = convertView ?? LayoutInflater.Inflate(itemLayout, null);
                        view.FindViewById<TextView>(itemText).Text = item.Title;
                        if (GraphicType == GraphicCardPropertyType.Color)
                        {
                            // Items with a null ColorHex leave the blob background unchanged. "ff"
                            // gives the color full alpha.
                            if (item.ColorHex != null)
                            {
                                view.FindViewById<LinearLayout>(Resource.Id.CardPropColorBlob).
                                    SetBackgroundColor(item.ColorHex.ToAndroidColor("ff"));
                            }
                        }
                        else
                        {
                            // In icon mode, the remote icon is loaded from a URL built with the
                            // user's context, and it is shown only when the path is drawable.
                            if (item.IconPath.IsDrawable())
                            {
                                var image = view.FindViewById<ImageView>(Resource.Id.PriorityIcon);
                                UrlImageViewHelper.SetUrlDrawable(image, item.IconPath.AsIconUrl(new ActionContext(_userContext)));
                                image.Visibility = ViewStates.Visible;
                            }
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

        protected override bool HasSelectionChanged(Card card, ClassOfService classOfService)
        {
            // ClassOfServiceId is nullable, so a lifted comparison is used. A card with a null id
            // compared with the Id 0 entry counts as changed, while a card whose id is 0 does not.
            return card.ClassOfServiceId != classOfService.Id;
        }

        protected override void SetSelectedItem(ListView listView, Card card)
        {
            // A null or non-positive id checks position 0, the "No ..." entry.
            if (card.ClassOfServiceId <= 0 || !card.ClassOfServiceId.HasValue)
            {
                listView.SetItemChecked(0, true);
            }
            else
            {
                // Single throws if the board has no class with this id, or more than one.
                var s = Board.ClassesOfService.Single(ct => ct.Id == card.ClassOfServiceId && card.ClassOfServiceId.HasValue);
                // Adds 1 to skip the leading "No ..." entry. For example, board index 2 becomes
                // list position 3.
                listView.SetItemChecked(Board.ClassesOfService.IndexOf(s) + 1, true);
            }
        }
    }
}
