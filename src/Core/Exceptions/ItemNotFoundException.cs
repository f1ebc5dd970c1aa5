using System;
using System.Runtime.Serialization;
using JalvaLix.Core.Utility;

namespace JalvaLix.Core.Exceptions
{
    /// <summary>
    /// The exception that is thrown when an item could not be found.
    /// </summary>
    [Serializable]
    public class ItemNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ItemNotFoundException"/> class with the specified message.
        /// </summary>
        /// <param name="message"><b>optional</b> - The exception message.</param>
        /// <param name="innerException"><b>optional</b> - The exception that caused this exception.  If specified and message is <c>null</c> then the innerException message will be used.</param>
        public ItemNotFoundException(string message, Exception innerException = null) : base((message.TrimOrNull() ?? (innerException != null ? innerException.Message : "The specified item could not be located.  Please check the item identifier.")), innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemNotFoundException"/> class using serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is <c>null</c> or <see cref="P:System.Exception.HResult" /> is zero (0). </exception>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is <c>null</c>.</exception>
        protected ItemNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
