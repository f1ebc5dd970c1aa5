/*
 * Declares enums for the target of a card deep link, the action a board is used for, and a named
 * app feature.
 */
using JalvaLix.Core.Domain;

namespace JalvaLix.Core.ApplicationServices
{
    public enum CardDeepLinkAction
    {
        ViewCard,
        ViewTaskboardCard
    }

    public enum BoardAction
    {
        AddCard,
        EditCard,
        MoveCard,
        AssignedToCard,
        AddComment,
        EditComment,
        SaveAttachment,
        DeleteCard,
        View,
        Mentionable
    }

    public enum Feature
    {
        Notifications
    }
}
