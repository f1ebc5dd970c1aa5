using JalvaLix.Core.Domain;

namespace JalvaLix.Core.Messages
{
    /// <summary>
    /// Message for surfacing login information.
    /// </summary>
    public class LoginMessage : TinyMessenger.TinyMessageBase
    {
        /// <summary>
        /// Creates LoginMessage.
        /// </summary>
        /// <param name="sender">Sender of the message.</param>
        /// <param name="status">Login status.</param>
        public LoginMessage(object sender, LoginStatus status)
            : base(sender)
        {
            // Status is fixed at construction; subscribers read the outcome only from this
            // property.
            Status = status;
        }

        /// <summary>
        /// Gets login status.
        /// </summary>
        public LoginStatus Status { get; private set; }

        /// <summary>
        /// Overrides method to display something meaningful when called.
        /// </summary>
        /// <returns>A string that contains the message type and login status.</returns>
        public override string ToString()
        {
            return string.Format("[{0}: Status={1}]", GetType().Name, Status);
        }
    }
}
