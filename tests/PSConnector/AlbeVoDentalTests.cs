/*
 * Drives AlbeVoDental through its public calls, each test using a settings file written into a
 * fresh temporary folder, so no orders or lock files carry over between tests. Every call that
 * reaches the service fails at the channel. The tests check that this failure text ends up in
 * GetLastError while the local rules still hold: stage names, requested fields, task codes, lock
 * files and zipping. A Notifier records the download events in order. It can also hold the batch
 * thread at the listing step, so the batch state can be probed while the batch runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using PSConnector;
using PSConnector.Interfaces;
using PSConnector.Managers;
using PSConnector.Utils;
using Xunit;

namespace Tests.PSConnector
{
    /// <summary>
    /// AlbeVoDental as its host calls it, against an endpoint on this machine where nothing answers.
    /// </summary>
    public class AlbeVoDentalTests : IDisposable
    {
        private const string EndPoint = "http://127.0.0.1:9/albevo";
        /// <summary>
        /// The fragment every service failure here is expected to contain, because each call that
        /// goes out to EndPoint fails before any reply.
        /// </summary>
        private const string ChannelError = "binding does not support";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and never
        /// sees another test's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "psd-" + Guid.NewGuid().ToString("N"));

        public AlbeVoDentalTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// Deletes recursively, taking any order folders, lock files and zips that a test left
        /// behind.
        /// </summary>
        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// The root that the settings file's FileName points into; the resume test builds its item
        /// folder under it by hand as Orders/order#2/item#5.
        /// </summary>
        private string Orders => Path.Combine(_dir, "Orders");

        /// <summary>
        /// Init must return true even though the connection check inside it fails. With withFields
        /// false the Group is empty, which lets a test reach the missing-fields check in
        /// DownloadOrderItem.
        /// </summary>
        private AlbeVoDental InitDental(bool withFields = true)
        {
            string settings = Path.Combine(_dir, "details.xml");
            // FileName is the orders root followed by the OrderRef and OrderItemRef keywords; the
            // Group lists the Details IDs to request.
            File.WriteAllText(settings,
                "<Details><FileName>" + Orders + "/OrderRef/OrderItemRef</FileName><Groups><Group>" +
                (withFields ? "<Details ID=\"OrderRef\" /><Details ID=\"Material\" />" : "") +
                "</Group></Groups></Details>");

            var dental = new AlbeVoDental();
            Assert.True(dental.Init(EndPoint, "user", "secret", settings));
            return dental;
        }

        /// <summary>
        /// Release starts signalled, so ordinary runs pass straight through the listing. A test
        /// that swaps in an unsignalled Release keeps the batch parked after Listed is set.
        /// </summary>
        private class Notifier : IPSTeamDentalEvent
        {
            /// <summary>
            /// Not synchronised; the tests read it only after DownloadOrderItems has returned.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            public ManualResetEvent Listed = new ManualResetEvent(false);
            public ManualResetEvent Release = new ManualResetEvent(true);

            public bool DownloadStarted(string code) { Events.Add("started " + code); return true; }
            public bool DownloadFinished(string code) { Events.Add("finished " + code); return true; }
            public bool DownloadOrderItemsListFinished(int total)
            {
                Events.Add("listed " + total);
                Listed.Set();
                // Blocks the thread that raised the event, so the batch cannot move past the
                // listing until the test sets Release.
                Release.WaitOne();
                return true;
            }
        }

        [Fact]
        public void Init_ChecksTheConnectionAndReportsTheFailure()
        {
            // Init returns true here, yet IsConnected is false and the last error is the channel
            // failure, so Init keeps the reason instead of failing.
            AlbeVoDental dental = InitDental();

            Assert.False(dental.IsConnected());
            Assert.Contains(ChannelError, dental.GetLastError());
        }

        [Fact]
        public void GetOrderItemsList_RejectsUnknownStageAndAsksTheServerForAKnownOne()
        {
            // Both calls return an empty list rather than null.
            AlbeVoDental dental = InitDental();

            // "Polishing" is refused locally with UNKNOWN_STAGE.
            Assert.Empty(dental.GetOrderItemsList("Polishing"));
            Assert.StartsWith(Messages.UNKNOWN_STAGE, dental.GetLastError());

            // "Scan" passes the stage check, and its only error comes from the service call.
            Assert.Empty(dental.GetOrderItemsList("Scan"));
            Assert.DoesNotContain(Messages.UNKNOWN_STAGE, dental.GetLastError());
            Assert.Contains(ChannelError, dental.GetLastError());
        }

        [Fact]
        public void DownloadOrderItem_ChecksFieldsAndTaskCode()
        {
            // With no requested fields the call stops before the task code is judged, even for a
            // code shaped like the accepted item#5.
            AlbeVoDental dental = InitDental(withFields: false);
            Assert.False(dental.DownloadOrderItem("item#1"));
            Assert.StartsWith(Messages.NO_REQUESTED_ORDER_ITEM_FIELDS, dental.GetLastError());

            dental = InitDental();
            // With fields present, "item-1" is refused by the task code check, and the message is
            // TASK_ITEM_ID_INCORRECT formatted with that code.
            Assert.False(dental.DownloadOrderItem("item-1"));
            Assert.StartsWith(string.Format(Messages.TASK_ITEM_ID_INCORRECT, "item-1"), dental.GetLastError());
        }

        [Fact]
        public void DownloadOrderItems_ResumesAnUnfinishedOrderItemWithEvents()
        {
            // Recreates what an interrupted download leaves behind: an item folder under the
            // orders root, a details.xml naming the item, and a lock file marked as loading.
            string item = Path.Combine(Orders, "order#2", "item#5");
            Directory.CreateDirectory(item);
            File.WriteAllText(Path.Combine(item, "details.xml"),
                "<Details><OrderItemRef>item#5</OrderItemRef><UpdatedDate>2026-03-04 05:06:07Z</UpdatedDate></Details>");
            // The text matches what LockLoading writes for the user given to Init, as
            // UtilRulesTests shows for u1.
            File.WriteAllText(item + ".dental.lock", "Loading by user");
            AlbeVoDental dental = InitDental();
            var notifier = new Notifier();

            dental.DownloadOrderItems("Scan", notifier);

            // The unfinished item is listed and processed although the server returned nothing:
            // the count comes first, then started and finished for item#5.
            Assert.Equal(new[] { "listed 1", "started item#5", "finished item#5" }, notifier.Events);
            Assert.Contains(ChannelError, dental.GetLastError());
            Assert.False(File.Exists(item + ".dental.lock"));

            // Called directly, with no batch running, the download goes on and releases the lock.
            File.WriteAllText(item + ".dental.lock", "Loading by user");
            // The result is true even though the service cannot be reached.
            Assert.True(dental.DownloadOrderItem("item#5"));
            Assert.False(File.Exists(item + ".dental.lock"));
        }

        [Fact]
        public void StartDownloadOrderItems_RunsOneBatchAtATimeUntilEnded()
        {
            AlbeVoDental dental = InitDental();
            // An unsignalled Release parks the batch thread inside DownloadOrderItemsListFinished,
            // so the batch stays running while the test probes it.
            var notifier = new Notifier { Release = new ManualResetEvent(false) };
            // -1 means no batch is running.
            Assert.Equal(-1, dental.GetProgressDownloadOrderItems());

            Assert.True(dental.StartDownloadOrderItems("Scan", notifier));
            // The bound turns a hang into a failure instead of a stuck test run.
            Assert.True(notifier.Listed.WaitOne(TimeSpan.FromSeconds(30)));
            // A second start is refused while the first batch is still parked.
            Assert.False(dental.StartDownloadOrderItems("Scan", notifier));
            Assert.StartsWith(Messages.DOWNLOAD_ORDER_ITEMS_WAS_STARTED, dental.GetLastError());
            Assert.InRange(dental.GetProgressDownloadOrderItems(), 0, 1);

            // End returns while the batch thread is still blocked in the notifier, so it does not
            // wait for that thread; Release is set only afterwards, and progress reads -1 right
            // away.
            Assert.True(dental.EndDownloadOrderItems());
            notifier.Release.Set();
            Assert.Equal(-1, dental.GetProgressDownloadOrderItems());
            // Once the batch has ended, a second End fails with
            // DOWNLOAD_ORDER_ITEMS_WASNT_STARTED.
            Assert.False(dental.EndDownloadOrderItems());
            Assert.StartsWith(Messages.DOWNLOAD_ORDER_ITEMS_WASNT_STARTED, dental.GetLastError());
        }

        [Fact]
        public void GetDocumentAndPutDocument_FailWithTheReason()
        {
            AlbeVoDental dental = InitDental();
            string missingFolder = Path.Combine(_dir, "none", "doc.pdf");
            // A target whose folder does not exist makes GetDocument fail, and the error names
            // that folder.
            Assert.False(dental.GetDocument(missingFolder, "document#1", -1, false));
            Assert.Contains(Path.Combine(_dir, "none"), dental.GetLastError());

            // PutDocument signals failure with an empty string rather than null, and the error
            // names the missing file.
            Assert.Equal(string.Empty, dental.PutDocument(Path.Combine(_dir, "missing.pdf"), "doc", "document#1"));
            Assert.Contains("missing.pdf", dental.GetLastError());

            string file = Path.Combine(_dir, "doc.pdf");
            File.WriteAllText(file, "pdf");
            // With the file present, the code "document1" is the failure, and the error names it.
            Assert.Equal(string.Empty, dental.PutDocument(file, "doc", "document1"));
            Assert.Contains("document1", dental.GetLastError());
        }

        [Fact]
        public void UploadOrderItemDocumentsForStage_ZipsTheScans()
        {
            // Two scan files sit in the item folder. The Scan stage upload leaves item#3_scans.zip
            // beside them, named after the item code, even though the service cannot be reached.
            string item = Path.Combine(_dir, "item#3");
            Directory.CreateDirectory(item);
            File.WriteAllText(Path.Combine(item, "upper.stl"), "solid upper");
            File.WriteAllText(Path.Combine(item, "lower.stl"), "solid lower");
            AlbeVoDental dental = InitDental();

            dental.UploadOrderItemDocumentsForStage("item#3", item, StageType.Scan);

            var entries = new Dictionary<string, string>();
            using (var zip = new ZipFile(Path.Combine(item, "item#3_scans.zip")))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Each entry is read back as text to check that both the bare names and the
                    // contents survived zipping.
                    using (var reader = new StreamReader(zip.GetInputStream(entry)))
                        entries[entry.Name] = reader.ReadToEnd();
                }
            }
            Assert.Equal(2, entries.Count);
            Assert.Equal("solid upper", entries["upper.stl"]);
            Assert.Equal("solid lower", entries["lower.stl"]);
        }

        [Fact]
        public void UploadOrderItemStageOperation_IsWaitedForAndAFailureEndsTheWait()
        {
            string item = Path.Combine(_dir, "item#4");
            Directory.CreateDirectory(item);
            File.WriteAllText(Path.Combine(item, "upper.stl"), "solid upper");
            AlbeVoDental dental = InitDental();

            // DoUpload runs the upload on another thread, and ResetEvent is signalled when that
            // thread ends.
            var upload = new UploadOrderItemStageOperation(dental, "item#4", item, StageType.Scan);
            upload.DoUpload();
            // A bounded wait; the zip existing afterwards shows the work was done before the
            // signal.
            Assert.True(upload.ResetEvent.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.True(File.Exists(Path.Combine(item, "item#4_scans.zip")));

            // The folder is gone: the upload throws on its thread, the wait still ends and the
            // reason is kept.
            var failing = new UploadOrderItemStageOperation(dental, "item#6", Path.Combine(_dir, "gone"), StageType.Scan);
            // Also returns at once; the failure is seen only through ResetEvent and GetLastError.
            failing.DoUpload();
            Assert.True(failing.ResetEvent.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Contains("gone", dental.GetLastError());
        }

        [Fact]
        public void CompleteOrderItemStage_ChecksStagesAndFolder()
        {
            AlbeVoDental dental = InitDental();

            // The third argument is checked as a stage name, and the message is UNKNOWN_STAGE
            // followed by that name.
            Assert.False(dental.CompleteOrderItemStage(_dir, "Scan", "Polishing"));
            Assert.StartsWith(Messages.UNKNOWN_STAGE + " Polishing", dental.GetLastError());

            // Moving from Cad to Scan succeeds on a folder that gives no order item id.
            Assert.True(dental.CompleteOrderItemStage(_dir, "Cad", "Scan"));

            // Moving from Scan to Cad needs that id, and _dir has none, so the call fails with
            // CANNOT_FIND_ORDER_ITEM_ID.
            Assert.False(dental.CompleteOrderItemStage(_dir, "Scan", "Cad"));
            Assert.StartsWith(Messages.CANNOT_FIND_ORDER_ITEM_ID, dental.GetLastError());

            // The wait for outstanding stage completions reports true within the given limit.
            Assert.True(dental.WaitAllCompleteOrderItemStage(100));
        }
    }
}
