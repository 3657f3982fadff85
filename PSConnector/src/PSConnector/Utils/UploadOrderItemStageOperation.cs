/*
 * Runs the upload of one order item's documents for a stage on a background thread and lets
 * callers wait for it to end. DoUpload resets the event and starts a thread whose static entry
 * point unwraps the operation and calls RunUpload. RunUpload hands the work to the AlbeVoDental
 * manager, stores any exception text in the manager's last error, signals the event and then
 * passes itself back to the manager. The static Navigate helpers are separate: they point a
 * WebBrowser at a URI and can pump messages until the page loads or time runs out.
 */
using PSConnector.Managers;
using System;
using System.Threading;
using System.Windows.Forms;
using PSConnector.Interfaces;

namespace PSConnector.Utils
{
    public class UploadOrderItemStageOperation
    {
        /// <summary>
        /// Starts signalled, so a wait on an operation that was never started returns at once;
        /// DoUpload resets it and RunUpload sets it again when the upload ends.
        /// </summary>
        private ManualResetEvent _resetEvent = new ManualResetEvent(true);
        public ManualResetEvent ResetEvent
        {
            get { return _resetEvent; }
        }

        private AlbeVoDental _dentalMgr = null;

        private string _orderItemFolder = string.Empty;

        public string OrderItemFolder
        {
            get { return _orderItemFolder; }
            set { _orderItemFolder = value; }
        }

        private string _orderItemId = string.Empty;

        public string OrderItemId
        {
            get { return _orderItemId; }
            set { _orderItemId = value; }
        }

        private StageType _stageToComplete = StageType.Unknown;

        public StageType StageToComplete
        {
            get { return _stageToComplete; }
            set { _stageToComplete = value; }
        }

        public UploadOrderItemStageOperation(AlbeVoDental dentalMgr, string orderItemId, string orderItemFolder, StageType stageToComplete)
        {
            _dentalMgr = dentalMgr;
            _orderItemId = orderItemId;
            _orderItemFolder = orderItemFolder;
            _stageToComplete = stageToComplete;
        }

        public void DoUpload()
        {
            Thread uploadThread = new Thread(new ParameterizedThreadStart(UploadFilesForStage));
            // Reset before the thread starts, so a wait right after DoUpload waits for the upload.
            if (_dentalMgr != null)
                _resetEvent.Reset();
            // The thread starts even with no manager; RunUpload then does nothing, and the event,
            // never reset, stays signalled.
            uploadThread.Start(this);
        }

        /// <summary>
        /// Matches ParameterizedThreadStart, so the operation arrives as object; any other argument
        /// is ignored.
        /// </summary>
        private static void UploadFilesForStage(object parameter)
        {
            if (parameter != null)
            {
                UploadOrderItemStageOperation op = parameter as UploadOrderItemStageOperation;
                if (op != null)
                {
                    op.RunUpload();
                }
            }
        }

        /// <summary>
        /// Returns whether the page finished loading within waitTime; an exception from Navigate
        /// leaves false with its details in errorMsg, while a timeout leaves errorMsg unchanged.
        /// </summary>
        public static bool Navigate(WebBrowser browser, string uri, TimeSpan waitTime, ref string errorMsg)
        {
            if (!string.IsNullOrEmpty(uri) && browser != null)
            {
                try
                {
                    browser.Navigate(uri);
                    return WaitLoad(browser, waitTime);
                }
                catch (Exception ex) { errorMsg = UtilMethods.GetErrorInfo(ex); }
            }

            return false;
        }

        /// <summary>
        /// Returns true once navigation is requested, without waiting for the page to load.
        /// </summary>
        public static bool Navigate(WebBrowser browser, string uri, ref string errorMsg)
        {
            if (!string.IsNullOrEmpty(uri) && browser != null)
            {
                try
                {
                    browser.Navigate(uri);
                    return true;
                }
                catch (Exception ex) { errorMsg = UtilMethods.GetErrorInfo(ex); }
            }

            return false;
        }

        private static bool WaitLoad(WebBrowser browser, TimeSpan wait_time)
        {
            if (browser != null)
            {
                DateTime start = DateTime.Now;
                DateTime end = DateTime.Now;

                TimeSpan elapsed = end - start;
                // Application.DoEvents pumps the message queue so the browser can advance its
                // ReadyState while this loop spins. For example, with wait_time of 5 seconds and a
                // page that loads in 2, the loop exits after about 2 seconds and true is returned.
                while (elapsed < wait_time && browser.ReadyState != WebBrowserReadyState.Complete)
                {
                    Application.DoEvents();

                    end = DateTime.Now;
                    elapsed = end - start;
                }

                // Checked again so that a page completing just as the time runs out still counts
                // as loaded.
                return (browser.ReadyState == WebBrowserReadyState.Complete);
            }

            return false;
        }

        private void RunUpload()
        {
            if (_dentalMgr != null)
            {
                try
                {
                    _dentalMgr.UploadOrderItemDocumentsForStage(_orderItemId, _orderItemFolder, _stageToComplete);
                }
                catch (Exception ex)
                {
                    // A failed upload is reported by the manager; it must not end the process.
                    _dentalMgr._lastError = UtilMethods.GetErrorInfo(ex);
                }

                // Set after success or failure alike, and before the manager callback, so waiters
                // are released even when the upload threw.
                _resetEvent.Set();

                _dentalMgr.CompleteOrderItemStageUploadDone(this);
            }
        }
    }
}
