namespace JalvaLix.Core.API
{
    /// <summary>
    /// App-level result codes. Some numbers match HTTP status codes, but 100 and 200 to 203 have
    /// their own meanings described below.
    /// </summary>
    public enum ResponseCode
    {
        None = 0,

        /// <summary>
        /// Used for queries that were successful, but didnt return a result
        /// </summary>
        NoData = 100,
        /// <summary>
        /// Indicates a successful query for data.
        /// </summary>
        DataRetrievalSuccess = 200,

        /// <summary>
        /// Indicates successful add of data.
        /// </summary>
        DataInsertSuccess = 201,

        /// <summary>
        /// Indicates successful update of data.
        /// </summary>
        DataUpdateSuccess = 202,

        /// <summary>
        /// Indicates successful deletion of data.
        /// </summary>
        DataDeleteSuccess = 203,

        /// <summary>
        /// Named after HTTP 404 and 422.
        /// </summary>
        NotFound = 404,

        UnprocessableEntity = 422,

        /// <summary>
        /// Default exception code
        /// </summary>
        SystemException = 500,

        /// <summary>
        /// An exception where you can still honor the request
        /// </summary>
        MinorException = 501,

        /// <summary>
        /// This is information context the user triggered
        /// </summary>
        UserException = 502,

        /// <summary>
        /// An exception where you cannot honor the request
        /// </summary>
        FatalException = 503,

        // Throttling
        ThrottleWaitResponse = 800,

        /// <summary>
        /// Returned when an action breaks a work-in-progress limit and needs a comment before it
        /// can go ahead.
        /// </summary>
        WipOverrideCommentRequired = 900,

        /// <summary>
        /// Returned when the user must ask for the email again.
        /// </summary>
        ResendingEmailRequired = 902,
        /// <summary>
        /// Any 401
        /// </summary>
        UnauthorizedAccess = 1000,

        UnableToDownloadFile,
    }
}
