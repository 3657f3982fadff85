/*
 * Gathers the connector's fixed error texts as constants for connection start-up, the download of
 * order items, order-item ids and the details XML.
 */
namespace PSConnector
{
    /// <summary>
    /// Error texts that the connector leaves for GetLastError.
    /// </summary>
    public static class Messages
    {
        public const string UNKNOWN_STAGE = "Unknown stage.";
        public const string INIT_CONNECTION_IN_PROGRESS = "The connection to AlbeVo is still being checked.";
        public const string CONNECT_NOT_CALLED = "Init has not been called.";
        public const string CANNOT_START_THREAD_JOB = "The download could not be started.";
        public const string DOWNLOAD_ORDER_ITEMS_WAS_STARTED = "The download of order items has already been started.";
        public const string DOWNLOAD_ORDER_ITEMS_WASNT_STARTED = "The download of order items has not been started.";
        public const string ORDER_ITEM_ID_IS_EMPTY = "The order item id is empty.";
        public const string NO_REQUESTED_ORDER_ITEM_FIELDS = "The details settings name no order item fields to request.";
        /// <summary>
        /// The {0} placeholder stands for the rejected id, so this text needs formatting with that
        /// id before use, or the braces show literally.
        /// </summary>
        public const string TASK_ITEM_ID_INCORRECT = "The order item id {0} is not a task code of the form topic#number.";
        /// <summary>
        /// {0} stands for the file that failed to load.
        /// </summary>
        public const string INVALID_XML_FILE = "The XML file {0} is not valid.";
        public const string CANNOT_FIND_ORDER_ITEM_ID = "No order item id was found for the folder.";
    }
}
