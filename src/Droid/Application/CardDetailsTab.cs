namespace JalvaLix.Droid.Application
{
    /// <summary>
    /// The tabs of the card details screen.
    /// </summary>
    public enum CardDetailsTab
    {
        Details,
        Comments,
        Attachments,
        Tasks,
        Connections
    }
}
