/*
 * Builds the ordered list of property rows shown for one card on Android. Each row pairs a
 * property descriptor with a CardPropertyMap subclass that renders and edits it; the descriptor's
 * GetValue and SetValue lambdas read and write a Card field. The constructor captures the
 * activity, card, boards and user context, and resolves validation, security and reachability
 * services from the TinyIoC container. Map decides edit permission once, then builds descriptors
 * in display order and hands each map to AddIfAble, which drops maps needing board data while
 * offline with an unloaded board. Rows accumulate in a list field that Map returns directly and
 * never clears.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Views;
using JalvaLix.Core.ApplicationServices;
using JalvaLix.Core.Domain;
using JalvaLix.Core.Interfaces;
using JalvaLix.Core.Logging;
using Strings = JalvaLix.Core.Strings;
using JalvaLix.Core.Utility;
using JalvaLix.Core.ViewModels;
using TinyIoC;

namespace JalvaLix.Droid.Application
{
    public class CardPropertyMapService
    {
        /// <summary>
        /// Collects the maps built by Map in display order. Map returns this field itself rather
        /// than a copy, so the caller and this instance share one list.
        /// </summary>
        private readonly List<CardPropertyMap> _mapList = new List<CardPropertyMap>();

        private readonly Card _card;
        private readonly Board _board;
        private readonly TaskBoard _taskBoard;
        private readonly Activity _activity;
        private readonly LayoutInflater _inflater;
        private readonly ICardValidationService _cardValidationService;
        private readonly ISecurityService _securityService;
        /// <summary>
        /// Not readonly because it depends on the action passed to Map. Map sets it before any map
        /// is built and passes it unchanged to every map.
        /// </summary>
        private bool _hasCardEditPermission;
        private readonly IReachabilityManager _reachabilityManager;
        private readonly UserContext _userContext;

        /// <summary>
        /// Card and board are not checked here but at the start of Map. The three services come
        /// from TinyIoCContainer.Current, so their interfaces must be registered before this
        /// constructor runs.
        /// </summary>
        public CardPropertyMapService(Activity activity, Card card, Board board, TaskBoard taskBoard, UserContext userContext)
        {
            _userContext = userContext;
            _activity = activity;
            _card = card;
            _board = board;
            _taskBoard = taskBoard;
            // One inflater from the activity is shared by every map created in Map.
            _inflater = LayoutInflater.From(activity);
            _cardValidationService = TinyIoCContainer.Current.Resolve<ICardValidationService>();
            _securityService = TinyIoCContainer.Current.Resolve<ISecurityService>();
            _reachabilityManager = TinyIoCContainer.Current.Resolve<IReachabilityManager>();
        }


        /// <summary>
        /// Yields rows in this order: title, description, lane, card type, class of service (if
        /// enabled), assigned users, priority, start date, finish date, size, tags, block reason,
        /// card ID (if enabled), parent card (if any) and external link. Throws
        /// ApplicationException when the card or board is null.
        /// </summary>
        public List<CardPropertyMap> Map(BoardAction boardAction)
        {
            if (_card == null)
            {
                throw new ApplicationException("Cannot map properties when card is null.");
            }

            if (_board == null)
            {
                throw new ApplicationException("Cannot map properties when board is null.");
            }

            // The View action sets the flag to true without a permission check. For any other
            // action, the user's EditCard permission on this board decides. For example,
            // BoardAction.View gives true, and any other action gives whatever HasPermission
            // returns for EditCard.
            _hasCardEditPermission = boardAction == BoardAction.View || _securityService.HasPermission(_userContext.User, BoardAction.EditCard, _board);

            // The only descriptor marked IsRequired; its hint text comes from Android string
            // resources.
            var titleProperty = new CardDetailsTextProperty
                {
                    Title = "Title",
                    Hint = _activity.GetString(Resource.String.AddCardTitleHint),
                    GetValue = (c) => { return c.Title; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    SetValue = (c, value) => { c.Title = value.ToString(); },
                    IsRequired = true,
                    CardPropertyValidator = _cardValidationService.TitleValidator()
                };
            // Passing false means the row is added whatever the connectivity or board loading
            // state.
            AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, titleProperty, _hasCardEditPermission, isTappable: true), false);
            
            var descriptionProperty = new CardDetailsTextProperty
                {
                    Title = "Description",
                    GetValue = (c) => { return c.Description; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    SetValue = (c, value) => { c.Description = value.ToString(); },
                    CardPropertyValidator = _cardValidationService.DescriptionValidator(),
                    Type = CardDetailsTextProperty.DataType.Html
                };
            AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, descriptionProperty, _hasCardEditPermission, isTappable: true), false);
            
            // SetValue expects a Lane object and copies both its Id and Title onto the card, so
            // LaneTitle stays in step with LaneId. The validator reused here is the title
            // validator.
            var cardLaneProperty = new CardDetailsTextProperty
                {
                    Title = "Lane",
                    GetValue = (c) => { return c.LaneTitle; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    SetValue = (c, value) => { var lane = (Lane)value; c.LaneId = lane.Id; c.LaneTitle = lane.Title; },
                    CardPropertyValidator = _cardValidationService.TitleValidator()
                };

            // Requires board data, so while offline this row appears only if the board is already
            // loaded.
            AddIfAble(new MoveCardPropertyMap(_activity, _inflater, new MoveCardPropertyViewModel(_card, _board, _taskBoard,cardLaneProperty), _hasCardEditPermission), true);
            
            var cardTypeProperty = new GraphicCardDetailsProperty
            {
                Title = "Card Type",
                GetValue = (c) => { return c.TypeName; },
                ColorHex = (c) => { return c.TypeColorHex; },
                IconPath = (c) => { return c.TypeIconPath; } ,
                SetValue = (c, value) =>
                    {
                        // SetValue receives a CardType and copies it along with its id, name,
                        // color and icon path onto the card. This lets the GetValue, ColorHex and
                        // IconPath lambdas read the new type's values.
                        var ct = (CardType)value;
                        c.Type = ct;
                        c.TypeId = ct.Id;
                        c.TypeName = ct.Name;
                        c.TypeColorHex = ct.ColorHex;
                        c.TypeIconPath = ct.IconPath;
                    }
            };

            AddIfAble(new CardTypePropertyMap(_activity, _inflater, _card, _taskBoard, cardTypeProperty, _board, CardDetailsProperty.PropertyNames.CardType.ToString(), _hasCardEditPermission, _userContext), requiresBoardData: true);

            // Shown only when the board enables class of service. The title falls back to "Class
            // of Service" when the board's custom label is null or empty.
            if (_board != null && _board.ClassOfServiceEnabled)
            {
                var cardClassOfServiceProperty = new GraphicCardDetailsProperty
                {
                    Title = string.IsNullOrEmpty(_board.CustomIconFieldLabel) ? "Class of Service" : _board.CustomIconFieldLabel,
                    GetValue = (c) => { return c.ClassOfServiceTitle; },
                    ColorHex = (c) => { return c.ClassOfServiceColorHex; },
                    IconPath = (c) => { return c.ClassOfServiceIconPath; },
                    SetValue = (c, value) =>
                        {
                            var coz = (ClassOfService)value;
                            c.ClassOfServiceId = coz.Id;
                            c.ClassOfServiceColorHex = coz.ColorHex;
                            c.ClassOfServiceIconPath = coz.IconPath;
                            c.ClassOfServiceTitle = coz.Title;
                        }
                };

                AddIfAble(new ClassOfServicePropertyMap(_activity, _inflater, _card, cardClassOfServiceProperty, _board, CardDetailsProperty.PropertyNames.ClassOfService.ToString(), _hasCardEditPermission, _userContext), requiresBoardData: true);
            }

            AddIfAble(new AssignedUsersPropertyMap(_activity, _inflater, _card, _board, _hasCardEditPermission, _userContext), requiresBoardData: true);
            
            // LocalIconMap keys each priority by its enum name. Critical, High and Low point to
            // drawables, while Normal has a null entry.
            var cardPriorityProperty = new GraphicCardDetailsProperty
                {
                    Title = "Priority",
                    GetValue = (c) => { return c.PriorityText; },
                    SetValue = (c, value) =>
                        {
                            // Only Priority is assigned; the getter reads PriorityText.
                            var priority = (PriorityType)value;
                            c.Priority = priority;
                        },
                    LocalIconMap = new Dictionary<string, int?> {
                        { PriorityType.Critical.ToString(), Resource.Drawable.pri_critical },
                        { PriorityType.High.ToString(), Resource.Drawable.pri_high },
                        { PriorityType.Normal.ToString(), null }, 
                        { PriorityType.Low.ToString(), Resource.Drawable.pri_low }
                    }
                };

            AddIfAble(new PriorityPropertyMap(_activity, _inflater, _card, cardPriorityProperty, _board, CardDetailsProperty.PropertyNames.Priority.ToString(), _hasCardEditPermission, _userContext), requiresBoardData: true);
            
            // Both date rows store the chosen value as text through value.ToString().
            var cardStartDateProperty = new CardDetailsProperty
                {
                    Title = Strings.CardStartDateText,
                    GetValue = (c) => { return c.StartDate; },
                    SetValue = (c, value) => { c.StartDate = value.ToString(); }
                };
            AddIfAble(new DatePropertyMap(_inflater, _card, _userContext.User, cardStartDateProperty, _hasCardEditPermission), false);

            var cardFinishDateProperty = new CardDetailsProperty
                {
                    Title = Strings.CardFinishDateText,
                    GetValue = (c) => { return c.DueDate; },
                    SetValue = (c, value) => { c.DueDate = value.ToString(); }
                };
            AddIfAble(new DatePropertyMap(_inflater, _card, _userContext.User, cardFinishDateProperty, _hasCardEditPermission), false);

            // GetValue shows an empty string when CardHelper.ShowSize is false, otherwise the size
            // in invariant-culture digits. SetValue turns empty input back into 0 and otherwise
            // calls int.Parse, which throws on text that is not an integer. For example, ""
            // becomes 0 and "5" becomes 5.
            var cardSizeProperty = new CardDetailsTextProperty
                {
                    Title = "Card Size",
                    GetValue = (c) => { return CardHelper.ShowSize(c) ? c.Size.ToString(CultureInfo.InvariantCulture) : string.Empty; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    SetValue = (c, value) => { c.Size = string.IsNullOrEmpty(value.ToString()) ? 0 : int.Parse(value.ToString()); },
                    Type = CardDetailsTextProperty.DataType.Numeric,
                    CardPropertyValidator = _cardValidationService.SizeValidator()
                };
            AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, cardSizeProperty, _hasCardEditPermission, true), false);

            var cardPropertyTags = new CardDetailsTextProperty
            {
                Title = "Tags",
                Hint = _activity.GetString(Resource.String.AddCardTagsHint),
                GetValue = (c) => { return c.Tags; },
                TitleResourceId = Resource.Id.CardDetailsListRowH,
                EditTextResourceId = Resource.Id.CardTitleEditText,
                SetValue = (c, value) => { c.Tags = value.ToString(); },
                CardPropertyValidator = _cardValidationService.TagsValidator(),
            };
            AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, cardPropertyTags, _hasCardEditPermission, true), false);

            // The editor always opens empty through GetEditorValue, and its title follows the
            // current state. Every save toggles IsBlocked and stores the entered text. For
            // example, saving "waiting" on an unblocked card gives IsBlocked true and BlockReason
            // "waiting"; the next save unblocks it and replaces the reason with the new text.
            var cardBlockReasonProperty = new CardDetailsTextProperty
                {
                    Title = "Block Reason",
                    EditorTitle = (c) => { return c.IsBlocked ? "Unblock Reason": "Block Reason"; },
                    GetValue = (c) => { return c.BlockReason; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    GetEditorValue = (c) => { return string.Empty; },
                    SetValue = (c, value) => { c.IsBlocked = !c.IsBlocked; c.BlockReason = value.ToString(); },
                    CardPropertyValidator = _cardValidationService.BlockReasonValidator()
                };
            AddIfAble(new BlockReasonPropertyMap(_activity,  _inflater, _card, cardBlockReasonProperty, _hasCardEditPermission), false);

            // Shown only when the board enables card IDs. The validator receives the board, and
            // the row requires board data.
            if (_board != null && _board.IsCardIdEnabled)
            {
                var cardIdProperty = new CardDetailsTextProperty
                {
                    Title = "Card ID",
                    GetValue = (c) => { return c.ExternalCardID; },
                    TitleResourceId = Resource.Id.CardDetailsListRowH,
                    EditTextResourceId = Resource.Id.CardTitleEditText,
                    SetValue = (c, value) => { c.ExternalCardID = value.ToString(); },
                    CardPropertyValidator = _cardValidationService.ExternalIdValidator(_board)
                };

                AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, cardIdProperty, _hasCardEditPermission, isTappable: true), true);
            }

            // Parent card row appears only when connections are enabled and the card has a parent.
            // The descriptor has no SetValue.
            if (_card.EnableConnections && CardHelper.HasParentCard(_card))
            {
                var cardParentCardIdProperty = new CardDetailsTextProperty
                {
                    Title = "Parent Card",
                    GetValue = (c) =>
                        {
                            // Looks the parent up in the board's ParentCards by id.
                            // SingleOrDefault throws if two entries share that id.
                            var parentCard = _board.ParentCards.SingleOrDefault(p => p.Id == c.ParentCardId.Value);
                            if (parentCard != null)
                            {
                                return parentCard.Title;
                            }
                            // A parent missing from the board is logged, and the row shows
                            // "Unavailable" instead of failing.
                            _log.Error("ParentCard for card [{0}] not found in board [{1}] ParentCards list.", c.Id, _board.Id);
                            return "Unavailable";
                        }
                };

                AddIfAble(new SingleTextCardPropertyMap(_inflater, _card, cardParentCardIdProperty, _hasCardEditPermission), requiresBoardData: true);
            }

            // A display-only descriptor whose getter shows the system name. The two descriptors
            // below edit the name and URL, using their own view resource ids.
            var cardPropertyExternalLink = new CardDetailsProperty
            {
                Title = "External Link",
                GetValue = (c) => { return c.ExternalSystemName; },
            };

            var cardPropertyExternalSystemName = new CardDetailsTextProperty
            {
                Title = "External System Name",
                Hint = _activity.GetString(Resource.String.AddCardExternalSystemName),
                GetValue = (c) => { return c.ExternalSystemName; },
                TitleResourceId = Resource.Id.CardExternalSystemNameTextView,
                EditTextResourceId = Resource.Id.CardExternalSystemNameEditText,
                SetValue = (c, value) => { c.ExternalSystemName = value.ToString(); },
                CardPropertyValidator = _cardValidationService.ExternalSystemNameValidator(),
            };

            var cardPropertyExternalLinkUrl = new CardDetailsTextProperty
            {
                Title = "External Link",
                Hint = _activity.GetString(Resource.String.AddCardExternalSystemLink),
                GetValue = (c) => { return c.ExternalSystemUrl; },
                TitleResourceId = Resource.Id.CardExternalSystemLinkTextView,
                EditTextResourceId = Resource.Id.CardExternalSystemLinkEditText,
                SetValue = (c, value) => { c.ExternalSystemUrl = value.ToString(); },
                CardPropertyValidator = _cardValidationService.ExternalLinkUrlValidator(),
            };

            // All three descriptors go into one row, which is added whatever the connectivity
            // state.
            AddIfAble(new ExternalLinkPropertyMap(
                _activity,
                _inflater,
                _card,
                cardPropertyExternalLink,
                cardPropertyExternalSystemName,
                cardPropertyExternalLinkUrl,
                _hasCardEditPermission),
                false);

            // Hands out the live field, so a second call on the same instance returns the earlier
            // rows plus a new set.
            return _mapList;
        }
        
        /// <summary>
        /// Treats a null existing value as empty, then compares it with the new text using ordinal
        /// string inequality. For example, null against "" gives false, and "a" against "b" gives
        /// true. A null newValue throws at ToString.
        /// </summary>
        public static bool AreDifferent(string existingValue, Java.Lang.ICharSequence newValue)
        {
            if (existingValue == null)
            {
                existingValue = string.Empty;
            }

            return existingValue != newValue.ToString(); 
        }

        /// <summary>
        /// A map is dropped only when all three conditions hold: there is no connection, it
        /// requires board data, and the board is not loaded. Otherwise it is appended. A dropped
        /// map is omitted silently, leaving no gap in the order.
        /// </summary>
        private void AddIfAble(CardPropertyMap map, bool requiresBoardData)
        {
            if (_reachabilityManager.HasConnection || !requiresBoardData || _board.IsLoaded)
            {
                _mapList.Add(map);
            }
        }

        /// <summary>
        /// Static logger, used by the parent card getter when the parent is not found.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(CardPropertyMapService));
    }
}
