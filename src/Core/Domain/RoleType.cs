/*
 * Board access roles numbered upward from None as 0 to BoardCreator as 5; each Description
 * attribute holds the label to show, such as Manager for BoardManager.
 */
using System.ComponentModel;

namespace JalvaLix.Core.Domain
{
    public enum RoleType
    {
        [Description("No access")]
        None = 0,
        
        [Description("Reader")]
        BoardReader = 1,
        
        [Description("User")]
        BoardUser = 2,
        
        [Description("Manager")]
        BoardManager = 3,
        
        [Description("Administrator")]
        BoardAdministrator = 4,
        
        [Description("Board Creator")]
        BoardCreator = 5
    }
}
