using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PSConnector.Utils
{
    /// <summary>
    /// The order items of one download batch, how far the batch has got, and the local folder of
    /// each order item found under the root folder.
    /// </summary>
    public class DownloadOrderItemsProcessData
    {
        /// <summary>
        /// The progress reported when no download runs.
        /// </summary>
        public const float NoProgress = -1;

        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _orderItemPaths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string[] _orderItemsList;
        private int _processedIndex = -1;

        public string[] OrderItemsList
        {
            get { lock (_sync) { return _orderItemsList; } }
            set
            {
                lock (_sync)
                {
                    _orderItemsList = value;
                    _processedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Moves to the next order item; false when the list is done.
        /// </summary>
        public bool IncrementProcessedIndex()
        {
            lock (_sync)
            {
                if (_orderItemsList == null)
                    return false;

                if (_processedIndex < _orderItemsList.Length)
                    _processedIndex++;

                return _processedIndex < _orderItemsList.Length;
            }
        }

        public string ProcessedOrderItem
        {
            get
            {
                lock (_sync)
                {
                    return _orderItemsList != null && _processedIndex >= 0 && _processedIndex < _orderItemsList.Length
                        ? _orderItemsList[_processedIndex] : String.Empty;
                }
            }
        }

        /// <summary>
        /// The share of the list already processed, from 0 to 1.
        /// </summary>
        public float Progress()
        {
            lock (_sync)
            {
                if (_orderItemsList == null || _orderItemsList.Length == 0)
                    return 0;

                return (float)Math.Max(_processedIndex, 0) / _orderItemsList.Length;
            }
        }

        /// <summary>
        /// Forgets the batch.
        /// </summary>
        public void Reset()
        {
            OrderItemsList = null;
        }

        /// <summary>
        /// The folder where the order item was found, or empty.
        /// </summary>
        public string GetOrderItemIDPath(string orderItemId)
        {
            string path;
            lock (_sync)
            {
                return !String.IsNullOrEmpty(orderItemId) && _orderItemPaths.TryGetValue(orderItemId, out path) ? path : String.Empty;
            }
        }

        /// <summary>
        /// Looks through the details.xml files under rootPath: remembers each order item's folder,
        /// adds to list the order items whose folder still carries a loading lock, and returns the
        /// newest UpdatedDate found, or DateTime.MinValue.
        /// </summary>
        public DateTime InitDownloadedOrderItemsList(string rootPath, ref List<string> list)
        {
            DateTime latest = DateTime.MinValue;

            lock (_sync)
            {
                _orderItemPaths.Clear();
            }

            if (String.IsNullOrEmpty(rootPath) || !Directory.Exists(rootPath))
                return latest;

            foreach (string detailsXml in Directory.GetFiles(rootPath, "details.xml", SearchOption.AllDirectories))
            {
                Dictionary<string, string> values = UtilMethods.GetDetailsValues(new string[] { "OrderItemRef", "UpdatedDate" }, new FileInfo(detailsXml));

                string orderItemId;
                if (!values.TryGetValue("OrderItemRef", out orderItemId) || String.IsNullOrEmpty(orderItemId))
                    continue;

                string folder = Path.GetDirectoryName(detailsXml);
                lock (_sync)
                {
                    _orderItemPaths[orderItemId] = folder;
                }

                string lockedBy = UtilMethods.LockedByString(folder);
                if (lockedBy != null && lockedBy.StartsWith(UtilMethods.LOADING_BY, StringComparison.OrdinalIgnoreCase)
                    && list.FindIndex(s => String.Compare(s, orderItemId, true) == 0) < 0)
                {
                    list.Add(orderItemId);
                }

                // UpdatedDate is written in the "u" pattern with the server's value as it is.
                string updated;
                DateTime date;
                if (values.TryGetValue("UpdatedDate", out updated)
                    && DateTime.TryParseExact(updated, "u", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date)
                    && date > latest)
                {
                    latest = date;
                }
            }

            return latest;
        }
    }
}
