using System;

namespace PSConnector.Exceptions
{
    /// <summary>
    /// A document's file did not arrive whole from AlbeVo.
    /// </summary>
    public class FileDownloadException : Exception
    {
        public FileDownloadException(string taskCode, int version)
            : base(String.Format("The file of document {0} (version {1}) was not downloaded completely.", taskCode, version))
        {
        }
    }
}
