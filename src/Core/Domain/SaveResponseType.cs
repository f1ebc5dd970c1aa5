namespace JalvaLix.Core.Domain
{
    /// <summary>
    /// Result of a card save.
    /// </summary>
    public enum SaveResponseType
    {
        Succeeded,
        /// <summary>
        /// Saved locally while offline, not on the server.
        /// </summary>
        OfflineSucceeded,
        Failed,
        /// <summary>
        /// The save needs a WIP override comment; compare IMoveCardService.MoveCard.
        /// </summary>
        WipOverrideCommentRequired,
        CardNotFound,
        /// <summary>
        /// The card is checked out, so the save was not applied.
        /// </summary>
        CheckedOut
    }

    public static class SaveResponseTypeExtensions
    {
        /// <summary>
        /// True when the request itself cannot succeed as sent (a WIP comment is needed or the
        /// card is gone), so retrying it unchanged is pointless.
        /// </summary>
        public static bool IsErrorClientSide(this SaveResponseType responseType)
        {
            return responseType == SaveResponseType.WipOverrideCommentRequired || responseType == SaveResponseType.CardNotFound;
        }
    }
}
