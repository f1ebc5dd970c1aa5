/*
 * Extension helpers on Card that decide which parts of a card view to show, parse the card's date
 * strings, and prepare cards moving between local and remote form. The Show methods are plain
 * checks, and ShowInfoBar combines six of them. Date parsing depends on card.DateFormat.
 * InitializeLocal sets it from the user, and InitializeRemote reads the existing value to reformat
 * due and start dates into the user's format. GetDrillThroughStatisticsState ranks the
 * drill-through statistics into one state. CompleteRemoteBootstrapAsync finds or fetches a card's
 * board and then saves the card through the card service.
 */
using JalvaLix.Core.Domain;
using JalvaLix.Core.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JalvaLix.Core.API;
using JalvaLix.Core.ApplicationServices;

namespace JalvaLix.Core.Utility
{
	public static class CardHelper
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(CardHelper));

		public static bool ShowHeaderBar ( this Card card )
		{
			return card.IsHeaderEnabled && !string.IsNullOrWhiteSpace ( card.ExternalCardID );
		}

		public static bool ShowAssignedUsers ( this Card card )
		{
			return card.AssignedUsers != null && card.AssignedUsers.Any ();
		}

		public static bool ShowSecondaryUser ( this Card card )
		{
			// For example, with 2 users a second user is shown but no extra count; with 3 users
			// both are shown. Both checks read AssignedUsers.Count directly, unlike the null check
			// in ShowAssignedUsers.
			return card.AssignedUsers.Count >= 2;
		}

		public static bool ShowAdditionalUserCount ( this Card card )
		{
			return card.AssignedUsers.Count > 2;
		}

		public static bool ShowPriority ( this Card card )
		{
			return ( card.Priority != PriorityType.Normal );
		}

		public static bool ShowDueDate ( this Card card )
		{
			return !string.IsNullOrWhiteSpace ( card.DueDate );
		}

		public static bool ShowBlocked ( this Card card )
		{
			return card.IsBlocked;
		}

		public static bool ShowTags ( this Card card )
		{
			return !string.IsNullOrEmpty ( card.Tags );
		}

		public static bool ShowSize ( this Card card )
		{
			return card.Size > 0;
		}

		public static bool ShowIcon ( this Card card )
		{
			return card.Icon.IsDrawable ();
		}

		/// <summary>
		/// All six checks run before Any looks at them, so each one is evaluated even when an
		/// earlier one is already true.
		/// </summary>
		public static bool ShowInfoBar ( this Card card )
		{
			var props = new List<bool> {
				card.ShowPriority (),
				card.ShowDueDate (),
				card.ShowBlocked (),
				card.ShowTags (),
				card.ShowSize (),
				card.ShowIcon ()
			};

			return props.Any(v => v);
		}

		/// <summary>
		/// Blank input returns false without logging, and date stays DateTime.MinValue. Any parse
		/// failure, including an empty card.DateFormat, is logged and returns false with date left
		/// at MinValue.
		/// </summary>
		public static bool TryParseDate ( this Card card, string dateString, out DateTime date )
		{
			date = DateTime.MinValue;

			if ( string.IsNullOrWhiteSpace ( dateString ) )
				return false;

			try
			{
				Throw.IfNullOrEmpty ( () => card.DateFormat );
				date = DateTime.ParseExact ( dateString, card.DateFormat, CultureInfo.InvariantCulture );
				return true;
			}
			catch ( Exception ex )
			{
				log.Error ( ex, "Unable to parse Card Date value '{0}' with format '{1}'.", dateString, card.DateFormat );
				return false;
			}
		}

		/// <summary>
		/// On success the time part is dropped, so a string holding a time of day yields midnight
		/// of that day. On any failure the error is logged and today's date is returned, so callers
		/// cannot tell a bad string from today.
		/// </summary>
		public static DateTime ParseDate ( this Card card, string date )
		{
			try
			{
				Throw.IfNullOrEmpty ( () => card.DateFormat );
				var parsedDate = DateTime.ParseExact ( date, card.DateFormat, CultureInfo.InvariantCulture );

				return parsedDate.Date;
			}
			catch ( Exception ex )
			{
				log.Error ( ex, "Unable to parse Card Date value '{0}' with format '{1}'.", date, card.DateFormat );
				return DateTime.Now.Date;
			}
		}

		/// <summary>
		/// Converts the description to plain text. It copies the user's date format and the board's
		/// task board, connection, version and header switches onto the card. The card, board, user
		/// and a non-empty user date format are all required.
		/// </summary>
		public static void InitializeLocal ( this Card card, Board board, ActionContext actionContext )
		{
			Throw.IfAnyNull (
				() => card,
				() => board,
				() => actionContext.UserContext.User
			);

			Throw.IfNullOrEmpty ( () => actionContext.UserContext.User.DateFormat );

			card.Description = card.Description.AsPlainText ();
			card.DateFormat = actionContext.UserContext.User.DateFormat;
			card.EnableTaskBoards = board.EnableTaskBoards;
			card.EnableConnections = board.ConnectionsEnabled ();
			card.BoardVersion = board.Version;
			card.IsHeaderEnabled = board.IsHeaderEnabled;
		}

		/// <summary>
		/// Converts the description to HTML and rewrites due and start dates into the user's date
		/// format.
		/// </summary>
		public static void InitializeRemote ( this Card card, ActionContext actionContext )
		{
			Throw.IfAnyNull (
				() => card,
				() => actionContext.UserContext.User
			);

			Throw.IfNullOrEmpty ( () => actionContext.UserContext.User.DateFormat );

			card.Description = card.Description.AsHtml ();

			DateTime dueDate;

			// Parsing uses the card's own DateFormat, not the user's. If parsing fails, the error
			// is logged and the original string is kept unchanged.
			if ( !string.IsNullOrEmpty ( card.DueDate ) && TryParseDate ( card, card.DueDate, out dueDate ) )
			{
				card.DueDate = dueDate.ToString ( actionContext.UserContext.User.DateFormat, CultureInfo.InvariantCulture );
			}

			DateTime startDate;

			if ( !string.IsNullOrEmpty ( card.StartDate ) && TryParseDate ( card, card.StartDate, out startDate ) )
			{
				card.StartDate = startDate.ToString ( actionContext.UserContext.User.DateFormat, CultureInfo.InvariantCulture );
			}
		}

		public static bool IsChildOfTaskboard ( this Card card )
		{
			return card.ParentTaskboardId.HasValue;
		}

		public static bool HasConnectedCards ( this Card card )
		{
			return card.HasDrillThroughBoard || card.HasMultipleDrillThroughBoards;
		}

		public static bool HasParentCard ( this Card card )
		{
			return card.ParentCardId.HasValue || ( card.ParentCardIds != null && card.ParentCardIds.Length > 0 );
		}

		public static bool HasTaskboard ( this Card card )
		{
			return card.TaskBoardTotalSize.HasValue && card.TaskBoardTotalSize > 0;
		}

		/// <summary>
		/// The checks run in order of precedence: None, Unavailable, Error, Warning, then Complete.
		/// Complete needs both progress values, complete at least total and complete above zero. So
		/// 5 of 5 is Complete, 4 of 5 is Normal, and 0 of 0 is Normal.
		/// </summary>
		public static DrillThroughStatisticsState GetDrillThroughStatisticsState(this Card card)
		{
			if (!card.HasConnectedCards())
			{
				return DrillThroughStatisticsState.None;
			}

			if (card.DrillThroughStatistics == null)
			{
				return DrillThroughStatisticsState.Unavailable;
			}

			if (card.DrillThroughStatistics.IsAnyCardProjectedFinishDatePastParentCardProjectedFinishedDate)
			{
				return DrillThroughStatisticsState.Error;
			}

			if (card.DrillThroughStatistics.BlockedCards > 0 || card.DrillThroughStatistics.NumberOfCardsPastDue > 0)
			{
				return DrillThroughStatisticsState.Warning;
			}

			if (card.DrillThroughProgressComplete != null && card.DrillThroughProgressTotal != null &&
				card.DrillThroughProgressComplete >= card.DrillThroughProgressTotal &&
				card.DrillThroughProgressComplete > 0)
			{
				return DrillThroughStatisticsState.Complete;
			}

			return DrillThroughStatisticsState.Normal;
		}

		/// <summary>
		/// Saves a card fetched from the server against its board. A board missing from boards is
		/// read through boardService, or from the API when there is none, and added to boards.
		/// </summary>
		public static async Task CompleteRemoteBootstrapAsync ( Card card, List<Board> boards, ICardService cardService, IBoardService boardService, IJalvaLixApi api, ActionContext actionContext )
		{
			var board = boards.FirstOrDefault ( b => b.Id == card.BoardId );

			if ( board == null )
			{
				// The board service is preferred when one is given. The API is used only when
				// boardService is null.
				board = boardService != null ? await boardService.Get ( card.BoardId, actionContext ) : await api.GetBoard ( card.BoardId, actionContext );
				// The caller's list is extended, so later calls with the same list reuse this
				// board instead of fetching it again.
				boards.Add ( board );
			}

			await cardService.Save ( card, board, actionContext );
		}
	}
}
