using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    /// <summary>
    /// Message to launch OS camera roll photo picker
    /// </summary>
    public class ChoosePhotoMessage : TinyMessageBase
    {
        /// <summary>
        /// Message to launch OS camera roll photo picker
        /// </summary>
        public ChoosePhotoMessage(object sender) : base(sender)
        {
        }
    }
}
