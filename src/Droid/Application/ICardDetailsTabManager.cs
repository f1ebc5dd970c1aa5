namespace JalvaLix.Droid.Application
{
    /// <summary>
    /// Maps each card details tab to its page index in the pager.
    /// </summary>
    public interface ICardDetailsTabManager
    {
        void Initialize();
        void SetPosition(CardDetailsTab tab, int index);
        int GetPosition(CardDetailsTab tab);
    }
}
