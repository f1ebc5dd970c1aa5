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
        CardNotFound
    }
}
