using TinyMessenger;

namespace JalvaLix.Core.Messages
{
    /// <summary>
    /// Message to launch device camera to take photo and return
    /// </summary>
    public class TakePhotoMessage : TinyMessageBase
    {
        /// <summary>
        /// Message to launch device camera to take photo and return
        /// </summary>
        public TakePhotoMessage(object sender)
            : base(sender)
        {
        }
    }
}
