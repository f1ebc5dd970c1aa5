/*
 * Card model holding a card's board, lane, type, assignment, blocking, date, drill-through and
 * task board data. Several read-only properties derive their values: IsNew from Id, PriorityText
 * from Priority, and the assigned-user shortcuts from the first entry of AssignedUsers when
 * CardHelper.ShowAssignedUsers allows it. IsValidToPost checks the title and, on request, the date
 * order before a card is sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Domain
{
    [DebuggerDisplay("{GetType().Name,nq} [{Id}] {Title} [{Index}]")]
	public class Card : IId<long>
	{
		/// <summary>
		/// EnableTaskBoards starts true; the other bools start false, and AssignedUsers and the
		/// arrays start null.
		/// </summary>
		public Card ()
		{
		    EnableTaskBoards = true;
		}
        
        /// <summary>
        /// Any Id of zero or below counts as unsaved; IgnoreDataMember keeps this derived flag out
        /// of data-contract serialization.
        /// </summary>
        [IgnoreDataMember]
	    public bool IsNew
	    {
	        get { return Id <= 0; }
	    }
        
        public string SystemType { get; set; }

        public long Id { get; set; }

        public long BoardId { get; set; }

        public string BoardTitle { get; set; }

        public long LaneId { get; set; }

        public string LaneTitle { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public CardType Type { get; set; }

        public long TypeId { get; set; }

        public PriorityType Priority { get; set; }

        /// <summary>
        /// The enum member name of Priority, for display.
        /// </summary>
        public string PriorityText { get { return Priority.ToString(); } }

        public string TypeName { get; set; }

        public string TypeIconPath { get; set; }

        public string TypeColorHex { get; set; }

        public int Size { get; set; }

		public bool Active { get; set; }

		public string Color { get; set; }

        public string Icon { get; set; }

		public int Version { get; set; }

		public List<AssignedUserInfo> AssignedUsers { get; set; }

        /// <summary>
        /// These shortcuts read the first assigned user when CardHelper.ShowAssignedUsers(this) is
        /// true; otherwise they return an empty string or 0.
        /// </summary>
        public string AssignedUserName { get { return CardHelper.ShowAssignedUsers(this) ? AssignedUsers.First().FullName : string.Empty; } }

        public long AssignedUserId { get { return CardHelper.ShowAssignedUsers(this) ? AssignedUsers.First().Id : 0; } }

        /// <summary>
        /// Builds a new list of every assigned id, in list order, on each read; when
        /// ShowAssignedUsers is false it is an empty list, never null.
        /// </summary>
        public List<long> AssignedUserIds { get { return CardHelper.ShowAssignedUsers(this) ? AssignedUsers.Select(x => x.Id).ToList() : new List<long>(); } }

        public string GravatarLink { get { return CardHelper.ShowAssignedUsers(this) ? AssignedUsers.First().GravatarLink : string.Empty; } }

        public string SmallGravatarLink { get { return CardHelper.ShowAssignedUsers(this) ? AssignedUsers.First().SmallGravatarLink : string.Empty; } }
		
		public bool IsBlocked	{ get; set; }

		public string BlockReason { get; set; }

		public string BlockStateChangeDate { get; set; }

		public int Index { get; set; }

        /// <summary>
        /// Dates are strings; IsValidToPost parses them with DateFormat.
        /// </summary>
        public string StartDate { get; set; }

        public string DueDate { get; set; }

        public string UserWipOverrideComment { get; set; }

        public string ExternalSystemName { get; set; }

        public string ExternalSystemUrl { get; set; }

        public string ExternalCardID { get; set; }

        public string ExternalCardIdPrefix { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// Drill-through and parent links exist both as one nullable id and as an id array; this
        /// class does not keep the two in step.
        /// </summary>
        public long? DrillThroughBoardId { get; set; }

        public long[] CardDrillThroughBoardIds { get; set; }

        public long? ParentCardId { get; set; }

        public long[] ParentCardIds { get; set; }

        public bool HasDrillThroughBoard { get; set; }

        public bool HasMultipleDrillThroughBoards { get; set; }

        public DrillThroughStatistics DrillThroughStatistics { get; set; }

        public int? DrillThroughCompletionPercent { get; set; }

		public int? DrillThroughProgressTotal { get; set; }

		public int? DrillThroughProgressComplete { get; set; }

        public int? DrillThroughProgressSizeComplete { get; set; }

        public int? DrillThroughProgressSizeTotal { get; set; }

        public long? ParentTaskboardId { get; set; }

        public long? ClassOfServiceId { get; set; }

        public string ClassOfServiceTitle { get; set; }

        public string ClassOfServiceIconPath { get; set; }

        public string ClassOfServiceColorHex { get; set; }

        public int CountOfOldCards { get; set; }

        public GetCardContextsSingleResult[] CardContexts { get; set; }

        public long? CurrentTaskBoardId { get; set; }

        public string CurrentContext { get; set; }

        public int? TaskBoardCompletionPercent { get; set; }

        public int? TaskBoardTotalCards { get; set; }

        public int? TaskBoardTotalSize { get; set; }

        /// <summary>
        /// The completed count and size are plain ints, while the task board totals above are
        /// nullable.
        /// </summary>
        public int TaskBoardCompletedCardCount { get; set; }

        public int TaskBoardCompletedCardSize { get; set; }

        public string LastMove { get; set; }

        public string LastActivity { get; set; }

        public string DateArchived { get; set; }

        public int CommentsCount { get; set; }

        public string LastComment { get; set; }

        public int AttachmentsCount { get; set; }

        public string LastAttachment { get; set; }

        public long? ParentBoardId { get; set; }

        public long[] ParentBoardIds { get; set; }

        public int BoardVersion { get; set; }

        public bool EnableTaskBoards { get; set; }

        public bool EnableConnections { get; set; }

        public bool IsHeaderEnabled { get; set; }

        public string CardTypeIconColor { get; set; }

        public string CardTypeIconName { get; set; }

        public string ClassOfServiceCustomIconColor { get; set; }

        public string ClassOfServiceCustomIconName { get; set; }
		
		public string DateFormat { get; set; }

		public CheckinStatus CheckinStatus { get; set; }

		/// <summary>
		/// A card needs a title to be posted; with checkDates its start date may also not be after
		/// its due date (both read with DateFormat).
		/// </summary>
		public bool IsValidToPost(out string validationText, bool checkDates)
		{
			DateTime start, due;
			// Null means valid: each check below sets the text only on failure, and the return
			// compares against null.
			validationText = null;
			// A blank title is reported first and hides any date problem. The date check needs
			// checkDates and needs both strings to parse exactly with DateFormat in the invariant
			// culture, so a missing or malformed date passes. Only a start strictly after the due
			// date fails: a start one day after the due date is rejected, while equal dates pass.
			if (string.IsNullOrWhiteSpace(Title))
				validationText = Strings.CardTitleHint;
			else if (checkDates && DateTime.TryParseExact(StartDate, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
				&& DateTime.TryParseExact(DueDate, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out due) && start > due)
				validationText = string.Format("Card {0} must be before {1}", Strings.CardStartDateText, Strings.CardFinishDateText);
			return validationText == null;
		}
    }
}
