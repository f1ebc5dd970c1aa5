/*
 * Full board model that adds board settings, user and type lists, and feature flags to BoardBase.
 */
using System;
using System.Collections.Generic;

namespace JalvaLix.Core.Domain
{
    [Serializable]
    public class Board : BoardBase
    {
        /// <summary>
        /// Sets ClassesOfService, CardTypes, BoardUsers, CardContexts, ParentCards and the
        /// inherited Backlog to empty lists; the inherited Lanes, Archive and TopLevelLaneIds are
        /// not set and stay null.
        /// </summary>
        public Board()
        {
            ClassesOfService = new List<ClassOfService>();
            CardTypes = new List<CardType>();
            BoardUsers = new List<User>();
            CardContexts = new List<CardContext>();
            Backlog = new List<Lane>();
            // IsLoaded, AllowUsersToDeleteCards, AllowComments and EnableTaskBoards start true;
            // every other bool starts false and the numbers start at zero.
            IsLoaded = true;
            AllowUsersToDeleteCards = true;
            AllowComments = true;
            EnableTaskBoards = true;
            ParentCards = new List<ParentCard>();
        }

        public string Description { get; set; }
        public bool Active { get; set; }

        public long OrganizationId { get; set; }

        public IList<User> BoardUsers { get; set; }

        public IList<ClassOfService> ClassesOfService { get; set; }

        public RoleType CurrentUserRole { get; set; }

        public IList<CardType> CardTypes { get; set; }

        public bool ClassOfServiceEnabled { get; set; }
        public bool IsCardIdEnabled { get; set; }
        public bool IsHeaderEnabled { get; set; }
        public bool IsPrefixEnabled { get; set; }
        public bool IsPrefixIncludedInHyperlink { get; set; }
        public string Prefix { get; set; }
        public bool IsHyperlinkEnabled { get; set; }
        public string Format { get; set; }

        public bool AllowMultiUserAssignments { get; set; }

        public int ArchiveCardDays { get; set; }

        public bool BaseWipOnCardSize { get; set; }

        public bool ExcludeFromOrgAnalytics { get; set; }
        public bool ExcludeCompletedAndArchiveViolations { get; set; }

        public bool IsPrivate { get; set; }
        public bool IsWelcome { get; set; }

        /// <summary>
        /// Tags are held as one string rather than a list; this class defines no separator for it.
        /// </summary>
        public string AvailableTags { get; set; }

        public bool IsAutoIncrementCardIdEnabled { get; set; }

        public bool AllowAttachments { get; set; }

        /// <summary>
        /// MaxFileSize and DisallowedFileExtensions go with AllowAttachments; this class stores
        /// them without checking them.
        /// </summary>
        public int MaxFileSize { get; set; }
        public string DisallowedFileExtensions { get; set; }

        public string CustomIconFieldLabel { get; set; }

        public bool AllowUsersToDeleteCards { get; set; }

        public bool IsLoaded { get; set; }

        public bool AllowComments { get; set; }

        public bool EnableTaskBoards { get; set; }
        public bool EnableDrillThroughDoneLane { get; set; }
        public IList<CardContext> CardContexts { get; set; }

        public bool EnableDrillThroughBoards { get; set; }
        public bool EnableMultipleDrillThroughBoards { get; set; }

        public IList<ParentCard> ParentCards { get; set; }
    }
}
