using System;
using System.Runtime.Serialization;
using JalvaLix.Core.API;

namespace JalvaLix.Core.Exceptions
{
    /// <summary>
    /// An exception that represents an exception that occurred when there was a communication problem with the JalvaLix API.
    /// </summary>
    [Serializable]
    public class JalvaLixAPIException : Exception
    {
        #region Constants

        /// <summary>
        /// The default message.
        /// </summary>
        public const string DEFAULT_MESSAGE = "A problem occurred while communicating with the API or during the processing of the data.";
        /// <summary>
        /// The card not found message.
        /// </summary>
        public const string CARD_NOT_FOUND = "Card not Found";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="JalvaLixAPIException"/> class with the specified message and response code.
        /// </summary>
        /// <param name="message"><b>optional</b> - The exception message.</param>
        /// <param name="responseCode"><b>optional</b> - The API response code.</param>
        public JalvaLixAPIException(string message, ResponseCode responseCode) : this(message, responseCode, null) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalvaLixAPIException"/> class with the specified message and inner exception.
        /// </summary>
        /// <param name="message"><b>optional</b> - The exception message.</param>
        /// <param name="innerException"><b>optional</b> - The exception that caused this exception.</param>
        public JalvaLixAPIException(string message, Exception innerException) : this(message, ResponseCode.None, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalvaLixAPIException"/> class with the specified message, response code and inner exception.
        /// </summary>
        /// <param name="message"><b>optional</b> - The exception message.</param>
        /// <param name="responseCode"><b>optional</b> - The API response code.</param>
        /// <param name="innerException"><b>optional</b> - The exception that caused this exception.</param>
        public JalvaLixAPIException(string message, ResponseCode responseCode = ResponseCode.None, Exception innerException = null)
            : base(string.IsNullOrEmpty(message) ? (innerException == null ? DEFAULT_MESSAGE : innerException.Message) : message, innerException) {
            // Every public constructor ends here, so this is the only place ResponseCode is set at
            // construction; the overload taking only an inner exception passes ResponseCode.None.
            // The base message is chosen first: a null or empty message falls back to the inner
            // exception's message, or to DEFAULT_MESSAGE when there is no inner exception. For
            // example, ("", ResponseCode.None, an inner exception whose message is "Timeout")
            // gives Message "Timeout", and (null) alone gives DEFAULT_MESSAGE. A message of only
            // spaces is not empty and is kept as given.
            ResponseCode = responseCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JalvaLixAPIException"/> class using serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is <c>null</c> or <see cref="P:System.Exception.HResult" /> is zero (0). </exception>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is <c>null</c>.</exception>
        protected JalvaLixAPIException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Gets or sets the response code.
        /// </summary>
        /// <value>
        /// The response code.
        /// </value>
        public ResponseCode ResponseCode { get; set; }
    }
}
