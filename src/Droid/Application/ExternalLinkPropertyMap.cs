/*
 * Shows and edits a card's external link as two text properties, a system name and a URL, under
 * one detail row. The constructor wires the delegates that the base map invokes. InflateRow builds
 * the read-only row, with a partner icon that opens the link in a browser when tapped.
 * InflateEditor builds two text editors that share one watcher, which recomputes IsDirty and
 * publishes the menu state. SaveCardProperty writes both fields back to the view model's card, and
 * UnSubscribeDetail detaches the icon's click handler. The icon and its handler are shared between
 * InflateRow and UnSubscribeDetail, so unsubscribing only affects the row inflated last.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Messages;
using JalvaLix.Core.ViewModels;
using JalvaLix.Droid.Adapters;
using JalvaLix.Droid.Utility;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.Content;
using JalvaLix.Core.ApplicationServices;
using TinyIoC;

namespace JalvaLix.Droid.Application
{
    public class ExternalLinkPropertyMap : TextCardPropertyMap
    {
        /// <summary>
        /// Both refer to the latest inflated row; each InflateRow call overwrites them.
        /// </summary>
        private ImageView icon;
        private EventHandler clickEventHandler;
        /// <summary>
        /// Resolved once at construction, so the TinyIoC container must already register
        /// IUrlValidationService.
        /// </summary>
        private readonly IUrlValidationService urlValidationService;

        public ExternalLinkPropertyMap(Activity activity, LayoutInflater layoutInflater, Card card,
                                       CardDetailsProperty cardDetailsProperty,
                                       CardDetailsTextProperty externalSystemNameProperty, 
                                       CardDetailsTextProperty externalLinkProperty,
                                       bool hasEditPermission) : base(hasEditPermission, true)
        {
            Title = cardDetailsProperty.Title;
            // InflateRow and InflateEditor read this later, and the editor throws if it is null.
            LayoutInflater = layoutInflater;
            urlValidationService = TinyIoCContainer.Current.Resolve<IUrlValidationService>();

            // Does nothing when no row has been inflated or the last row had no handler attached.
            UnSubscribeDetail = () =>
                {
                    if (icon != null && clickEventHandler != null)
                    {
                        icon.Click -= clickEventHandler;
                    }
                };

            InflateRow = () =>
            {
                try
                {
                    var view = LayoutInflater.Inflate(DetailsViewResourceId, null);

                    TextView cardDetailsRowTitle = view.FindViewById<TextView>(Resource.Id.CardPropName);
                    cardDetailsRowTitle.Text = cardDetailsProperty.Title.ToUpper();

                    TextView cardDetailsRowValue = view.FindViewById<TextView>(Resource.Id.CardPropText);
                    // Only optional properties get a placeholder. For example, Title "Link" shows
                    // the hint "No Link".
                    if (!cardDetailsProperty.IsRequired)
                    {
                        cardDetailsRowValue.Hint = string.Format("No {0}", cardDetailsProperty.Title);
                    }

                    icon = view.FindViewById<ImageView>(Resource.Id.CardPropIconImageView);
                    // The icon is made visible here and then hidden below when either field is
                    // empty.
                    icon.SetImageDrawable(ContextCompat.GetDrawable(activity, Resource.Drawable.partners));
                    icon.Visibility = ViewStates.Visible;

                    cardDetailsRowValue.Text = cardDetailsProperty.GetValue(card);
                    // Both the system name and the link must be non-empty before the icon stays
                    // visible and takes clicks.
                    if (!String.IsNullOrEmpty(externalSystemNameProperty.GetValue(card)) &&
                        !String.IsNullOrEmpty(externalLinkProperty.GetValue(card)))
                    {
                        icon.Visibility = ViewStates.Visible;
                        // The link is captured when the row is built, so an edited link only takes
                        // effect after the row is inflated again.
                        var link = externalLinkProperty.GetValue(card);

                        clickEventHandler = (sender, args) =>
                            {
                                try
                                {
                                    System.Uri uri;
                                    // When the service yields an absolute URI, its normalized form
                                    // replaces the captured text for this and later clicks.
                                    // Otherwise the raw text goes to Android unchanged.
                                    if (urlValidationService.TryGetAbsoluteUri(link, out uri))
                                    {
                                        link = uri.AbsoluteUri;
                                    }

                                    // ACTION_VIEW with the browsable category lets the system
                                    // choose an app that can open the URI.
                                    var intent = new Intent(Intent.ActionView);
                                    intent.AddCategory(Intent.CategoryBrowsable);
                                    intent.SetData(Android.Net.Uri.Parse(link));
                                    activity.StartActivity(intent);
                                }
                                catch (Exception ex)
                                {
                                    // Any failure to start the activity, such as no app handling
                                    // the intent, is logged and shown to the user with the link
                                    // text. It is not rethrown.
                                    log.Error(ex);
                                    AlertUtility.ShowAlert(new WeakReference<Activity>(activity),
                                                           string.Format("Unable to open link {0}.", link));
                                }
                            };
                        icon.Click += clickEventHandler;
                    }
                    else
                    {
                        icon.Visibility = ViewStates.Gone;
                    }

                    // Drag reordering does not apply to this row, so the indicator is hidden.
                    ImageView dragIndicator = view.FindViewById<ImageView>(Resource.Id.CardPropDragIndicator);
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
                    // Resolved on each editor inflation. ExternalLinkValidator checks the two
                    // values together as a pair.
                    var cardValidationService = TinyIoCContainer.Current.Resolve<ICardValidationService>();
                    var externalLinkValidator = cardValidationService.ExternalLinkValidator();

                    if (LayoutInflater == null)
                    {
                        throw new NullReferenceException("Inflator must be specified before inflating editor.");
                    }
                    
                    if (EditorViewResourceId <= 0)
                    {
                        throw new NullReferenceException(
                            "An EditorViewResourceId must be defined in order to inflate the editor.");
                    }

                    var view = LayoutInflater.Inflate(EditorViewResourceId, container, false);
                    
                    // One watcher serves both editors. A change in either field re-reads both
                    // EditTexts and both stored card values.
                    var watcher = new TextWatcher(newText =>
                    {
                        var origExternalSystemName = externalSystemNameProperty.GetValue(card);
                        var origExternalLink = externalLinkProperty.GetValue(card);
                        
                        var externalSystemName_newValue = view.FindViewById<EditText>(externalSystemNameProperty.EditTextResourceId).Text;
                        var externalLink_newValue = view.FindViewById<EditText>(externalLinkProperty.EditTextResourceId).Text;
                        
                        // Each new value passes through its property's transform before validation
                        // and comparison, so the checks compare transformed text with what the
                        // card holds.
                        var externalSystemNameTransformed = externalSystemNameProperty.CardPropertyValidator.TransformedValue(externalSystemName_newValue);
                        var externalLinkTransformed = externalLinkProperty.CardPropertyValidator.TransformedValue(externalLink_newValue);

                        // The edit is dirty only when each field is valid alone, the pair is valid
                        // together, and at least one field differs from the card. For example, a
                        // changed but invalid URL leaves IsDirty false.
                        IsDirty = 
                            externalSystemNameProperty.CardPropertyValidator.IsValid(externalSystemNameTransformed) && 
                            externalLinkProperty.CardPropertyValidator.IsValid(externalLinkTransformed) &&
                            externalLinkValidator.IsValid(externalSystemNameTransformed, externalLinkTransformed) &&
                            (origExternalLink != externalLinkTransformed || 
                                origExternalSystemName != externalSystemNameTransformed);

                        // Shows the Done menu option only while the edit is dirty.
                        _messageService.Publish(new EditCardPropertyMenuMessage(this, IsDirty ? MenuOption.Done : MenuOption.None));
                    });

                    // Both editors go into the same view with the same watcher and edit
                    // permission; the second call receives the view returned by the first.
                    view = AddTextEditor(view, card, externalSystemNameProperty, watcher, HasEditPermission);
                    view = AddTextEditor(view, card, externalLinkProperty, watcher, HasEditPermission);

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

                var text2 = view.FindViewById<EditText>(externalSystemNameProperty.EditTextResourceId);
                if (text2 == null)
                {
                    throw new NullReferenceException("The EditText2 view is necessary to Save.");
                }
                // The system name is stored as typed, while the link below passes through its
                // transform before it is stored.
                externalSystemNameProperty.SetValue(viewModel.Card, text2.Text);

                var text3 = view.FindViewById<EditText>(externalLinkProperty.EditTextResourceId);
                if (text3 == null)
                {
                    throw new NullReferenceException("The EditText2 view is necessary to Save.");
                }
                externalLinkProperty.SetValue(viewModel.Card, externalLinkProperty.CardPropertyValidator.TransformedValue(text3.Text));

                // The view model is marked dirty unconditionally once both values are written.
                viewModel.IsDirty = true;
            };
        }

        public override int DetailsViewResourceId
        {
            // The read-only row uses the icon row layout, so it has the image view that InflateRow
            // looks up.
            get { return Resource.Layout.CardPropertyDetailIconRow; }
        }

        public override int EditorViewResourceId
        {
            // The editor layout must contain the EditTexts whose ids both properties name, or Save
            // throws.
            get { return Resource.Layout.EditTextExternalLinkRow; }
        }
    }
}
