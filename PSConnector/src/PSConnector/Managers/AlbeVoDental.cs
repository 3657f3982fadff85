/*
 * Keeps a local folder tree of dental order items in step with a remote task service reached
 * through AlbeVoConnector, and pushes stage results back to it. Init creates the connector, reads
 * a details template that sets which remote fields are wanted and how local folders are named, and
 * starts a background connection check; every public call then waits on that check through
 * IsConnectionInited. Listing, downloading and uploading share one _pathLocator whose keywords are
 * refilled for each item before paths are computed, so item work must not overlap. A background
 * download thread walks the assigned items, and the _doDownload flag, checked by CanGo, lets
 * EndDownloadOrderItems stop it between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using PSConnector.AlbeVoSecureService;
using PSConnector.AlbeVo;
using PSConnector.Interfaces;
using PSConnector.Utils;
using PSConnector.Exceptions;
using System.Windows.Forms;

namespace PSConnector.Managers
{
    /// <summary>
    /// Exposed to COM with no generated class interface, so COM clients reach it only through
    /// IPSTeamDental under the fixed ProgId below.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("01CD4D00-0E43-4ba1-B8E0-687E9BF71186"), ComVisible(true)]
    [ProgId("PSConnector.Managers.AlbeVoDental")]
    public class AlbeVoDental : IPSTeamDental
    {
        /// <summary>
        /// Default value of _namePattern and the keyword key for the item task code; it is used
        /// again whenever the details template's filename does not end in a known keyword.
        /// </summary>
        const string ORDER_ITEM_REF = "OrderItemRef";
        /// <summary>
        /// Folder name searched for below the item folder when CAD results are uploaded, and
        /// created inside the item folder when cadstl, camproject or machiningsetup documents are
        /// downloaded.
        /// </summary>
        const string MACHINE_DATA = "Machine Data";
        /// <summary>
        /// Appended to the item folder path to form the sibling folder for scan documents, e.g.
        /// C:\x\item#5 gives C:\x\item#5_scans, and also used in the scan zip name.
        /// </summary>
        const string SCAN_POSTFIX = "_scans";
        /// <summary>
        /// Suffix for the zip that bundles .dental model files before upload.
        /// </summary>
        const string MODEL_POSTFIX = "_model";

        /// <summary>
        /// Prefix of the synthetic stage code "completed#0" that GetOrderItemUpdatedDateAndStage
        /// produces, which GetStage turns into StageType.Complete.
        /// </summary>
        const string COMPLETED_STAGE = "completed#";

        #region "Private variables"
        /// <summary>
        /// Most methods record failures here and return false or empty results instead of throwing;
        /// GetLastError appends the connector's own last error to it.
        /// </summary>
        internal string _lastError = String.Empty;

        /// <summary>
        /// Maps each group id read from the details template to the remote field name to request;
        /// filled by UpdateFromDetailsSettings, and when it is empty DownloadOrderItem refuses to
        /// run.
        /// </summary>
        private Dictionary<string, string> _requestedFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Maps a keyword to a pair: index 0 is the task code prefix of the response row to read
        /// from and index 1 the field in that row, e.g. "OrderDate" reads CreatedDate from the row
        /// whose code starts with "order#".
        /// </summary>
        private static Dictionary<string, string[]> _fieldLookup = new Dictionary<string, string[]>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"OrderRef", new string[]{"order", "TaskCode"}},
            {"OrderDate", new string[]{"order", "CreatedDate"}},
            {"OrderReference", new string[]{"order", "Order.Customer_Ref"}},
            {"OrderedBy", new string[]{"order", "Order.Ordered_By"}},
            {"EstimatedDeliveryDate", new string[]{"order", "DueDate"}},
            {"NeededByDate", new string[]{"order", "BaseDueDate"}},
            {"OrderCustomer", new string[]{"order", "Order.Customer_Name"}},
            {"OrderItemRef", new string[]{"item", "TaskCode"}},
            {"OrderItemDescription", new string[]{"item", "Title"}},
            {"Material", new string[]{"item", "Item.Material"}},
            {"Colour", new string[]{"item", "Item.Colour"}},
            {"Thickness", new string[]{"item", "Item.Thickness"}},
        };

        /// <summary>
        /// Sixty per-tooth fields requested for setup.xml: for each of the groups 11-18, 21-28,
        /// 31-38 and 41-48, eight PrepType fields plus seven Connected fields between neighbouring
        /// teeth, parsed by the regexes in UpdateOrderItemSetupXml.
        /// </summary>
        private static string[] _orderSetupFields = new string[]
        {
            "Item.PrepType_T11","Item.Connected_T11T12","Item.PrepType_T12","Item.Connected_T12T13","Item.PrepType_T13","Item.Connected_T13T14","Item.PrepType_T14","Item.Connected_T14T15",//T11-T18
            "Item.PrepType_T15","Item.Connected_T15T16","Item.PrepType_T16","Item.Connected_T16T17","Item.PrepType_T17","Item.Connected_T17T18","Item.PrepType_T18",

            "Item.PrepType_T21","Item.Connected_T21T22","Item.PrepType_T22","Item.Connected_T22T23","Item.PrepType_T23","Item.Connected_T23T24","Item.PrepType_T24","Item.Connected_T24T25",//T21-T28
            "Item.PrepType_T25","Item.Connected_T25T26","Item.PrepType_T26","Item.Connected_T26T27","Item.PrepType_T27","Item.Connected_T27T28","Item.PrepType_T28",

            "Item.PrepType_T31","Item.Connected_T31T32","Item.PrepType_T32","Item.Connected_T32T33","Item.PrepType_T33","Item.Connected_T33T34","Item.PrepType_T34","Item.Connected_T34T35",//T31-T38
            "Item.PrepType_T35","Item.Connected_T35T36","Item.PrepType_T36","Item.Connected_T36T37","Item.PrepType_T37","Item.Connected_T37T38","Item.PrepType_T38",

            "Item.PrepType_T41","Item.Connected_T41T42","Item.PrepType_T42","Item.Connected_T42T43","Item.PrepType_T43","Item.Connected_T43T44","Item.PrepType_T44","Item.Connected_T44T45",//T41-T48
            "Item.PrepType_T45","Item.Connected_T45T46","Item.PrepType_T46","Item.Connected_T46T47","Item.PrepType_T47","Item.Connected_T47T48","Item.PrepType_T48"
        };

        /// <summary>
        /// Relative page used to accept a completed stage; the key is the stage being completed,
        /// taken from _completeStageMap, not the stage being moved to.
        /// </summary>
        private static Dictionary<StageType, string> _stagePages = new Dictionary<StageType, string>()
        {
            {StageType.Scan, "/Customise/CustomForms/Scanning.aspx"},
            {StageType.Cad, "/Customise/CustomForms/CADModel.aspx"},
            {StageType.Mill, "/Customise/CustomForms/CAMToolpath.aspx"},
            {StageType.Manufacture, "/Customise/CustomForms/CAMToolpath.aspx"},
            // Note. All milling stages are sorted after the CAM toolpath stage. That means we can use 'CAMToolpath.aspx for all of these'.
        };

        /// <summary>
        /// Maps the stage being moved to onto the stage that must be completed: moving to Cad
        /// completes Scan, moving to Manufacture completes Cad, and any other target makes
        /// CompleteOrderItemStage return true with nothing done.
        /// </summary>
        private static Dictionary<StageType, StageType> _completeStageMap = new Dictionary<StageType, StageType>()
        {
            { StageType.Cad, StageType.Scan },
            { StageType.Manufacture, StageType.Cad },
        };

        /// <summary>
        /// Stays null until the first Init; CheckConnector guards every use and reports
        /// CONNECT_NOT_CALLED.
        /// </summary>
        private PSConnector.AlbeVo.AlbeVoConnector _connector = null;
        /// <summary>
        /// Non-null only while a background batch runs; CanGo consults the stop flag only then, and
        /// DownloadOrderItemsThreadCancelled sets it back to null.
        /// </summary>
        private Thread _downloadThread = null;
        /// <summary>
        /// Callback for per-item progress; set when a batch starts and cleared when the download
        /// state is reset.
        /// </summary>
        private IPSTeamDentalEvent _eventNotifier = null;
        /// <summary>
        /// Non-null while the connection check runs; IsConnectionInited blocks on
        /// _initConnectionEvent only while this is set.
        /// </summary>
        private Thread _checkConnectionThread = null;
        /// <summary>
        /// Stage name handed from StartDownloadOrderItems to the thread body, since the thread
        /// start passes only this instance.
        /// </summary>
        private string _downloadForStage = StageType.All.ToString();
        /// <summary>
        /// Serves both as the stop flag and as the monitor object that CanGo and SetDoDownload
        /// lock.
        /// </summary>
        private StateObject _doDownload = new StateObject(false);
        /// <summary>
        /// Maximum wait for the connection check in IsConnectionInited (two minutes); the
        /// one-second value below is how long EndDownloadOrderItems waits before aborting the
        /// download thread.
        /// </summary>
        private TimeSpan _waitThreadStopPeriod = new TimeSpan(0, 2, 0);
        private TimeSpan _waitThreadStopPeriodSmall = new TimeSpan(0, 0, 1);

        /// <summary>
        /// Reset when the check thread starts and set when CheckConnection returns, so callers
        /// block until the first check is over.
        /// </summary>
        private ManualResetEvent _initConnectionEvent = new ManualResetEvent(false);
        /// <summary>
        /// Stage-completion uploads still pending; always accessed under a lock on the list itself,
        /// added by CompleteOrderItemStage and removed by CompleteOrderItemStageUploadDone.
        /// </summary>
        private List<UploadOrderItemStageOperation> _completeStageOperationList = new List<UploadOrderItemStageOperation>();

        /// <summary>
        /// Holds the batch item list, the current index used for progress, and the local folder
        /// recorded for each already downloaded item.
        /// </summary>
        private DownloadOrderItemsProcessData _downloadProcessData = new DownloadOrderItemsProcessData();

        /// <summary>
        /// Root folder derived from the template's filename path; passed to
        /// InitDownloadedOrderItemsList when a batch starts.
        /// </summary>
        private string _rootPath = String.Empty;
        /// <summary>
        /// BaseKeywords hold customer and address values and AddKeywords hold order and item
        /// values; both feed UpdatePathChunks, which decides RealPath and so every local path.
        /// </summary>
        private PathLocator _pathLocator = new PathLocator();
        /// <summary>
        /// Cache of customer address details by customer task code, compared case-insensitively;
        /// locked because both the download thread and direct callers use it, and cleared whenever
        /// the download state is reset.
        /// </summary>
        private Dictionary<string, AddressDetails> _addresses = new Dictionary<string, AddressDetails>(StringComparer.OrdinalIgnoreCase);

        //header/path pattern
        private string _namePattern = ORDER_ITEM_REF;
        /// <summary>
        /// Receives the template path as resolved by UpdateFromDetailsSettings during Init.
        /// </summary>
        private string _detailsXmlPath = String.Empty;

        /// <summary>
        /// Shared by every details.xml and setup.xml write: UTF-8 without a byte order mark,
        /// indented, and closing the underlying stream when the writer is disposed.
        /// </summary>
        private XmlWriterSettings _xmlws = new XmlWriterSettings
        {
            Encoding = new UTF8Encoding(false),
            CloseOutput = true,
            Indent = true,
        };
        #endregion

        #region "Public interface"
        /// <summary>
        /// constructor
        /// </summary>
        public AlbeVoDental()
        {
            // Customer and address keywords start empty and are filled for each item by
            // InitCustomerDetails.
            _pathLocator.BaseKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"Customer", String.Empty},
                {"CustomerAddress", String.Empty},
                {"DeliveryAddress", String.Empty},
            };

            // Order and item keywords start empty and are filled for each item by
            // UpdateOrderItemDetailsXml; the key set also fixes which elements details.xml
            // receives.
            _pathLocator.AddKeywords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"OrderRef", String.Empty},
                {"OrderDate", String.Empty},
                {"OrderReference", String.Empty},
                {"OrderedBy", String.Empty},
                {"EstimatedDeliveryDate", String.Empty},
                {"NeededByDate", String.Empty},
                {"OrderCustomer", String.Empty},
                {ORDER_ITEM_REF, String.Empty},
                {"OrderItemDescription", String.Empty},
                {"Material", String.Empty},
                {"Colour", String.Empty},
                {"Thickness", String.Empty},
                {"UpdatedDate", String.Empty},
            };

            // These ServicePointManager settings are process-wide, so they change HTTP connection
            // limits for everything in the process, not only for this instance; the idle time is
            // in milliseconds.
            System.Net.ServicePointManager.DefaultConnectionLimit = 10;
            System.Net.ServicePointManager.MaxServicePoints = 4;
            System.Net.ServicePointManager.MaxServicePointIdleTime = 20000;//20 sec
        }

        public bool Init(string ep, string userName, string userPassword, string detailsXml)
        {
            try
            {
                _lastError = String.Empty;
                // On the first call the connector is simply created; on later calls a re-init
                // happens only if the login, password or endpoint differs from the current one.
                bool doInit = false;
                if (_connector == null)
                {
                    doInit = true;
                    _connector = new PSConnector.AlbeVo.AlbeVoConnector(ep, userName, userPassword);
                }
                else
                {
                    // Login is compared case-insensitively and the password case-sensitively; once
                    // doInit is true, every following field is reassigned even if it is unchanged.
                    doInit = !(String.Compare(_connector.UserLogin, userName, true) == 0);
                    if (doInit)
                        _connector.UserLogin = userName;

                    doInit = doInit || (String.Compare(_connector.UserPassword, userPassword, false) != 0);
                    if (doInit)
                        _connector.UserPassword = userPassword;

                    doInit = doInit || !_connector.IsSameEndpoint(ep);
                    if (doInit)
                        _connector.EndPoint = ep;
                    // A changed account or endpoint stops any running batch so it cannot go on
                    // under the old credentials.
                    if (doInit)
                        EndDownloadOrderItems();
                }

                // Runs on every Init, not only on re-init, so a new template path takes effect at
                // once; detailsXml comes back resolved, or empty if no template was found.
                UpdateFromDetailsSettings(ref detailsXml);
                _detailsXmlPath = detailsXml;

                if (doInit)
                {
                    // Returns true as soon as the check thread is started; whether authentication
                    // succeeded is only known later through IsConnected.
                    return StartCheckConnectionInternal();
                }
                else
                {
                    // No re-init needed: report the last authentication result, or true while a
                    // check is still running.
                    return _checkConnectionThread == null ? _connector.WasAuthenticated : true;
                }
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
            }
            return false;
        }

        public string GetLastError()
        {
            // Both parts are joined by a newline; before Init only the local error is returned.
            return _connector != null ? _lastError + "\n" + _connector.LastError : _lastError;
        }

        public bool IsConnected()
        {
            // May block for up to two minutes while the connection check thread is still running.
            return _connector != null && IsConnectionInited() && _connector.WasAuthenticated;
        }

        public string[] GetOrderItemsList(string stage)
        {
            return GetOrderItemsList(stage, DateTime.MinValue);
        }

        /// <summary>
        /// querying to tasks assigned to current user
        /// </summary>
        /// <param name="stage">stage of manufacture</param>
        /// <returns>array of node_id</returns>
        protected string[] GetOrderItemsList(string stage, DateTime latestUpdateDate)
        {
            return GetOrderItemsList(stage, latestUpdateDate, null);
        }

        /// <summary>
        /// Finds the item tasks for the current user in two steps: it asks the stage topics for
        /// tasks assigned to the user whose status is not 3 and collects their "job#" parent codes,
        /// then it fetches those jobs and collects their "item#" parents. Codes are lower-cased and
        /// de-duplicated. An unknown stage, a pending connection check, a missing connector or a
        /// stop request yields an empty array.
        /// </summary>
        protected string[] GetOrderItemsList(string stage, DateTime latestUpdateDate, AlbeVoConnectorSession a_session)
        {
            StageType eStage = StageType.Unknown;

            if (!UtilMethods.GetStage(stage, out eStage))
            {
                _lastError = Messages.UNKNOWN_STAGE;
                return new string[0];
            }

            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return new string[0];
            }

            if (!CheckConnector() || !CanGo())
                return new string[0];

            _lastError = String.Empty;
            string[] passedOrderItems = new string[0];
            AlbeVoConnectorSession session = null;

            try
            {
                // Uses the caller's session when given; otherwise it opens its own, which the
                // finally block closes.
                session = a_session == null ? _connector.GetSession() : a_session;

                // Selects tasks whose assignees include the current login, ignoring case.
                FilterField filter1 = new FilterField
                {
                    Name = "assignees",
                    Operator = ComparisonOperator.equals,
                    Val = _connector.UserLogin,
                    MatchCase = false
                };

                // Topic order matters: topicStages refers to these entries by index.
                string[] topics = new string[]{"scanning", "cad", "cam", "milling",
                    "packaging", "finishing", "invoicing",
                    "lbmanufacturing", "manufacturing", "measuring",
                    "osmanufacturing", "psmeasuring", "qa", "sintering"};

                // Index of the first topic for a stage; -1 means every topic. Mill and Manufacture
                // both map to "cam".
                Dictionary<StageType, int> topicStages = new Dictionary<StageType, int>()
                {
                    {StageType.All, -1},
                    {StageType.Scan, 0},
                    {StageType.Cad, 1},
                    {StageType.Mill, 2},
                    {StageType.Manufacture, 2},
                };

                // A stage missing from topicStages leaves loops at 0, so no topic is queried and
                // the result is empty.
                int iTopic = -2;
                int loops = 0;
                if (topicStages.TryGetValue(eStage, out iTopic))
                {
                    // E.g. All gives loops = 14 starting at index 0; Cad gives loops = 1 at index
                    // 1 ("cad").
                    loops = iTopic < 0 ? topics.Length : 1;
                    iTopic = iTopic < 0 ? 0 : iTopic;
                }

                var passedTaskCodes = new Dictionary<string, string>();
                Field[][] responseData = null;

                // Not = true turns this into "status is not 3".
                FilterField filter2 = new FilterField
                {
                    Name = "status",
                    Operator = ComparisonOperator.equals,
                    Not = true,
                    Val = (byte)3
                };

                // A minimum date means no previous download date is known, so the full filtered
                // query runs; otherwise only tasks updated since that date are fetched and
                // filtered here instead.
                bool isFirsttime = latestUpdateDate == DateTime.MinValue;
                while (loops-- > 0 && CanGo() && iTopic >= 0)
                {
                    if (isFirsttime)
                    {
                        _connector.Call(session, service =>
                        {
                            responseData = service.GetTopicTasks(topics[iTopic], new string[] { "taskCode", "parentTasks" }, new FilterField[] { filter1, filter2 });
                        });
                    }
                    else
                    {
                        _connector.Call(session, service =>
                        {
                            // This call takes no filters, so status and assignees are requested
                            // and checked locally with the same rules as filter1 and filter2.
                            responseData = service.GetTopicUpdatedTasks(topics[iTopic], new string[] { "taskCode", "parentTasks", "status", "assignees" }, latestUpdateDate);
                        });
                        if (responseData != null && responseData.Length > 0)
                        {
                            List<Field[]> resultedArray = new List<Field[]>();
                            foreach (Field[] fa in responseData)
                            {
                                // set filter
                                byte status = AlbeVoConnector.GetFieldValue<byte>(fa, "status");

                                string[] assignedUsers = AlbeVoConnector.GetFieldValue<string[]>(fa, "assignees");
                                if (assignedUsers != null && status != 3)
                                {
                                    if (Array.FindIndex(assignedUsers, (assignedUser)=>
                                    {
                                        return String.Compare(assignedUser, _connector.UserLogin, true) == 0;
                                    }) > -1)
                                    {
                                        resultedArray.Add(fa);
                                    }
                                }
                            }

                            // The response array is replaced only when at least one row was
                            // dropped.
                            if (resultedArray.Count < responseData.Length)
                            {
                                responseData = resultedArray.ToArray();
                            }
                        }
                    }

                    // Only parent codes starting with "job#" are kept; the dictionary removes
                    // duplicates across topics.
                    if (responseData != null && responseData.Length > 0)
                    {
                        foreach (Field[] fa in responseData)
                        {
                            string[] parentTasks = AlbeVoConnector.GetFieldValue<string[]>(fa, "parentTasks");

                            if (parentTasks != null && parentTasks.Length > 0)
                            {
                                Array.ForEach(parentTasks, code =>
                                {
                                    string taskCode = code.ToLower();
                                    if (taskCode.StartsWith("job#"))
                                    {
                                        passedTaskCodes[taskCode] = taskCode;
                                    }
                                });
                            }
                        }
                    }
                    // Moves to the next topic; the loop ends when loops runs out or CanGo reports
                    // a stop.
                    iTopic++;
                }

                // now we have found "job#0" IDs
                // so let's query topic for Item tasks...

                if (passedTaskCodes.Count > 0 && CanGo())
                {
                    // Second step: the collected job codes are fetched to learn their item
                    // parents.
                    responseData = null;
                    _connector.Call(session, service =>
                    {
                        responseData = service.GetTasks(passedTaskCodes.Keys.ToArray(), new string[] { "taskCode", "parentTasks" });
                    });

                    // Cleared so that only item codes, not job codes, remain in the result.
                    passedTaskCodes.Clear();
                    if (responseData != null && responseData.Length > 0)
                    {
                        foreach (Field[] fa in responseData)
                        {
                            string[] parentTasks = AlbeVoConnector.GetFieldValue<string[]>(fa, "parentTasks");

                            if (parentTasks != null && parentTasks.Length > 0)
                            {
                                Array.ForEach(parentTasks, code =>
                                {
                                    string taskCode = code.ToLower();
                                    if (taskCode.StartsWith("item#"))
                                    {
                                        passedTaskCodes[taskCode] = taskCode;
                                    }
                                });
                            }

                            // Checked once per row so that a stop request ends long scans early.
                            if (!CanGo())
                                break;
                        }
                    }
                }

                // The result may be empty when no job had an "item#" parent.
                passedOrderItems = passedTaskCodes.Keys.ToArray();
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
            }
            finally
            {
                // Only a session this method opened is closed here.
                if (a_session == null)
                    _connector.CloseSession(session);
            }

            return passedOrderItems;
        }

        /// <summary>
        /// download latest OrderItem version on local drive
        /// </summary>
        /// <param name="orderItemId">taskCode of OrderItem</param>
        /// <returns>true on success</returns>
        public bool DownloadOrderItem(string orderItemId)
        {
            return DownloadOrderItem(orderItemId, null);
        }

        /// <summary>
        /// Accepts either a bare task code such as "item#12" or a folder path ending in one. If the
        /// details data changed since the last run, it refreshes customer keywords, details.xml,
        /// setup.xml, the status file and the stage documents; if not, it only downloads the
        /// current stage's documents. Returns true when some item folder was written.
        /// </summary>
        protected bool DownloadOrderItem(string orderItemId, AlbeVoConnectorSession a_session)
        {
            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return false;
            }

            // Trailing separators are removed so Path.GetFileName returns the last segment, e.g.
            // "C:\jobs\item#12\" gives "item#12".
            orderItemId = orderItemId.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            if (CheckConnector())
            {
                string directoryToClose = String.Empty; //UpdateOrderItemDetailsXml can change the path
                AlbeVoConnectorSession session = null;
                bool downloaded = false;

                try
                {
                    if (String.IsNullOrEmpty(orderItemId))
                    {
                        // Thrown into the general catch below, so it reaches the caller only as
                        // _lastError.
                        throw new ArgumentException(Messages.ORDER_ITEM_ID_IS_EMPTY, "orderItemId");
                    }

                    if (_requestedFields.Count == 0)
                    {
                        _lastError = Messages.NO_REQUESTED_ORDER_ITEM_FIELDS;
                        return false;
                    }

                    string orderItemName = Path.GetFileName(orderItemId);
                    // The name must look like text, '#', digits: "item#12" passes, "item12" fails.
                    Regex itemPattern = new Regex(@"(.+)\#(\d+)", RegexOptions.Compiled);
                    Match itemMatch = itemPattern.Match(orderItemName);

                    if (!itemMatch.Success)
                    {
                        _lastError = String.Format(Messages.TASK_ITEM_ID_INCORRECT, orderItemId);
                        return false;
                    }

                    string tmpdir = orderItemId;
                    // For a path, its full form becomes the locator's original path and only the
                    // last segment is kept as the task code.
                    if (tmpdir.Contains(Path.DirectorySeparatorChar) || tmpdir.Contains(Path.AltDirectorySeparatorChar))
                    {
                        _pathLocator.OriginalPath = Path.GetFullPath(orderItemId);
                        orderItemId = orderItemName;
                    }
                    else
                    {
                        tmpdir = String.Empty;
                    }

                    session = a_session == null ? _connector.GetSession() : a_session;

                    if (CanGo())
                    {
                        // A folder recorded from an earlier download replaces the path worked out
                        // above; empty means the item is not known locally.
                        tmpdir = _downloadProcessData.GetOrderItemIDPath(orderItemId);

                        bool orderNeedUpdate = true;
                        string stage1 = String.Empty;

                        if (!String.IsNullOrEmpty(tmpdir))
                        {
                            // For a known item, the stored UpdatedDate is compared with the
                            // server; stage1 receives the current stage either way.
                            orderNeedUpdate = OrderItemNeedUpdate(session, orderItemId, tmpdir, out stage1);
                        }

                        if (orderNeedUpdate)
                        {
                            // Customer keywords must be filled before the details step, because
                            // both sets of keywords decide the folder path.
                            InitCustomerDetails(session, orderItemId);

                            string stage = String.Empty;
                            // May set tmpdir to the computed item folder, and returns true only
                            // when details.xml was written.
                            if (UpdateOrderItemDetailsXml(session, orderItemId, ref tmpdir, out stage))
                            {
                                // Marks the folder whose lock call runs in the finally block and
                                // also signals success.
                                directoryToClose = tmpdir;
                                UpdateOrderItemSetupXml(session, orderItemId, tmpdir);
                                UpdateOrderStageFiles(session, orderItemId, tmpdir, stage);
                            }

                            else if (!String.IsNullOrEmpty(stage) && DownloadOrderItemFiles(session, stage, tmpdir))
                            {
                                // Reached when details.xml was left as it is but the item has a
                                // current stage: only its documents are fetched and a placeholder
                                // model is created if none exists.
                                CheckAndCreateDummyDentalModel(tmpdir);
                                directoryToClose = tmpdir;
                            }
                        }
                        else if (DownloadOrderItemFiles(session, stage1, tmpdir))
                        {
                            CheckAndCreateDummyDentalModel(tmpdir);
                            directoryToClose = tmpdir;
                        }
                    }
                    // Success means some folder was processed by one of the branches above.
                    downloaded = !String.IsNullOrEmpty(directoryToClose);
                }
                catch (ThreadAbortException)
                {
                    // An abort from EndDownloadOrderItems lands here; the shared download state is
                    // reset, and the runtime rethrows the abort when the catch ends.
                    DownloadOrderItemsThreadCancelled();
                }
                catch (AppDomainUnloadedException)
                {
                    DownloadOrderItemsThreadCancelled();
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                }
                finally
                {
                    // Runs in finally so the folder's lock call happens even after an error part
                    // way through.
                    if (!String.IsNullOrEmpty(directoryToClose))
                        UtilMethods.Lock(directoryToClose, _connector.UserLogin, false);

                    if (a_session == null)
                        _connector.CloseSession(session);
                }
                return downloaded;
            }
            return false;
        }

        /// <summary>
        /// download all latest builds of OrderItems
        /// </summary>
        /// <param name="stage">stage of manufacture</param>
        public void DownloadOrderItems(string stage, IPSTeamDentalEvent eventNotifier)
        {
            // Runs a whole batch on the calling thread: it sets the stop flag, builds the item
            // list from the local record plus the server's changed items, and downloads each one
            // while the notifier and CanGo allow it.
            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return;
            }

            if (CheckConnector())
            {
                try
                {
                    // SetDoDownload only tries the monitor, so it fails if CanGo holds it on
                    // another thread at that moment.
                    if (!SetDoDownload(true))
                    {
                        _lastError = Messages.CANNOT_START_THREAD_JOB;
                        return;
                    }

                    var tmpListToDownload = new List<string>();
                    // Returns the date passed on to GetOrderItemsList and fills the list with
                    // entries from the local record under _rootPath.
                    DateTime latestUpdateDate = _downloadProcessData.InitDownloadedOrderItemsList(_rootPath, ref tmpListToDownload);

                    _eventNotifier = eventNotifier;
                    // With a known date, only items whose tasks changed since then are returned.
                    string[] orderItemsList = GetOrderItemsList(stage, latestUpdateDate);

                    // fix the situation when the job was rejected and a new was added to same path.
                    if (orderItemsList != null)
                    {
                        // Server items not yet listed are inserted at the front in server order,
                        // e.g. local [a, b] and server [c, a] give [c, a, b]; names are compared
                        // ignoring case.
                        int iIndex = 0;
                        foreach (string item in orderItemsList)
                        {
                            if (tmpListToDownload.FindIndex(s => String.Compare(s, item, true) == 0) < 0)
                                tmpListToDownload.Insert(iIndex++, item);
                        }
                    }

                    // Progress reported by GetProgressDownloadOrderItems is measured against this
                    // array.
                    _downloadProcessData.OrderItemsList = tmpListToDownload.ToArray();

                    // Now we are ready..
                    if (_downloadProcessData.OrderItemsList != null
                        && CanGo() && EndDownloadOrderItemList(_downloadProcessData.OrderItemsList.Length))
                    {
                        // Advances the processed index and returns false after the last item.
                        while (_downloadProcessData.IncrementProcessedIndex())
                        {
                            string oi = _downloadProcessData.ProcessedOrderItem;

                            if (!CanGo())
                                break;

                            // The notifier can skip one item by returning false from
                            // DownloadStarted, or stop the batch by returning false from
                            // DownloadFinished.
                            if (BeginDownloadOrderItem(oi))
                            {
                                // The result is not checked; a failed item leaves its error in
                                // _lastError and the batch goes on.
                                DownloadOrderItem(oi);

                                if (!EndDownloadOrderItem(oi))
                                    break;
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    DownloadOrderItemsThreadCancelled();
                }
                catch (AppDomainUnloadedException)
                {
                    DownloadOrderItemsThreadCancelled();
                }
                finally
                {
                    // Clears the flag however the loop ended, so a later batch can start.
                    SetDoDownload(false);
                }
            }
        }

        /// <summary>
        /// download latest version of built document
        /// </summary>
        /// <param name="pathToSave">local path (dir or name) to save file</param>
        /// <param name="documentTaskCode">task code of document</param>
        /// <param name="version">version of document (Note! Version.NONE means take latest)</param>
        /// <param name="isFastView">request for fastview file</param>
        /// <returns>true on success</returns>
        public bool GetDocument(string pathToSave, string documentTaskCode, int version, bool isFastView)
        {
            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return false;
            }

            if (CheckConnector())
            {
                try
                {
                    // Success means the connector returned a non-empty local file path.
                    return (!String.IsNullOrEmpty(_connector.GetFile(pathToSave, documentTaskCode, version, isFastView)));
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                }
            }
            return false;
        }

        /// <summary>
        /// upload new version of built document
        /// </summary>
        /// <param name="filePath">local file path</param>
        /// <param name="documentName">document name</param>
        /// <param name="documentTaskCode">task code of document</param>
        /// <returns>document taskCode on success</returns>
        public string PutDocument(string filePath, string documentName, string documentTaskCode)
        {
            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return String.Empty;
            }

            if (CheckConnector())
            {
                try
                {
                    // Returns the document task code from SaveFile, or empty after an error.
                    return _connector.SaveFile(filePath, documentName, documentTaskCode);
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// upload the documents of an order item produced at the given stage
        /// </summary>
        /// <param name="orderItemId">task code of order item</param>
        /// <param name="orderItemFolder">local folder of order item</param>
        /// <param name="stage">stage of manufacture</param>
        public void UploadOrderItemDocumentsForStage(string orderItemId, string orderItemFolder, StageType stage)
        {
            // Maps each local file to upload onto its document topic. Which files are gathered and
            // which hierarchy tasks receive the new documents depends on the stage; other stages
            // gather nothing and nothing is uploaded.
            var files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (!IsConnectionInited())
            {
                _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                return;
            }
            // Hierarchy task whose attached documents are matched against the files.
            string TopicPrefix = String.Empty;
            var attachedDocsForPut = new List<string>();
            // Task code prefixes of hierarchy tasks that also receive newly created documents;
            // each prefix is used at most once.
            var attachedDocsForUpload = new List<string>();
            // Temporary zips deleted after the upload.
            var filesForRemove = new List<string>();

            // Scan stage: the new documents are also linked to the first scanning# and cad# tasks.
            if (stage == StageType.Scan)
            {
                TopicPrefix = "scanning#";
                attachedDocsForUpload.AddRange(new string[] { TopicPrefix, "cad#" });
                string[] fileList;

                // STL files from the item folder and from its sibling "_scans" folder are bundled
                // together.
                fileList = Directory.GetFiles(orderItemFolder, "*.stl", SearchOption.TopDirectoryOnly);
                if (fileList != null && fileList.Length > 0)
                {
                    attachedDocsForPut.AddRange(fileList);
                }

                if (Directory.Exists(orderItemFolder + SCAN_POSTFIX))
                {
                    fileList = Directory.GetFiles(orderItemFolder + SCAN_POSTFIX, "*.stl", SearchOption.TopDirectoryOnly);
                    if (fileList != null && fileList.Length > 0)
                    {
                        attachedDocsForPut.AddRange(fileList);
                    }
                }

                if (attachedDocsForPut.Count > 0)
                {
                    string orderItemName = Path.GetFileName(orderItemFolder);
                    // E.g. folder C:\x\item#5 gives C:\x\item#5\item#5_scans.zip; this zip is not
                    // in filesForRemove and stays on disk.
                    string filename = Path.ChangeExtension(Path.Combine(orderItemFolder, orderItemName + SCAN_POSTFIX), "zip");
                    ZipUtil.ZipFiles(attachedDocsForPut.ToArray(), filename, String.Empty);

                    FileInfo zipFI = new FileInfo(filename);
                    if (zipFI.Exists && zipFI.Length > 0)
                    {
                        files[filename] = "scan";
                    }
                }

                // Model files must start with the folder name, e.g. "item#5*.dental"; they are
                // zipped inside the folder and the zip is deleted after upload.
                fileList = Directory.GetFiles(orderItemFolder, String.Format("{0}*.dental", Path.GetFileName(orderItemFolder)), SearchOption.TopDirectoryOnly);
                if (fileList != null && fileList.Length > 0)
                {
                    string orderItemName = Path.GetFileName(orderItemFolder);
                    string filename = Path.ChangeExtension(Path.Combine(orderItemFolder, orderItemName + MODEL_POSTFIX), "zip");
                    ZipUtil.ZipFiles(fileList, filename, String.Empty);

                    FileInfo zipFI = new FileInfo(filename);
                    if (zipFI.Exists && zipFI.Length > 0)
                    {
                        files[filename] = "model";
                        filesForRemove.Add(filename);
                    }
                }
            }
            else if (stage == StageType.Cad)
            {
                // CAD stage: the new documents are also linked to the first cad#, cam# and
                // lbmanufacturing# tasks.
                TopicPrefix = "cad#";
                attachedDocsForUpload.AddRange(new string[] { TopicPrefix, "cam#", "lbmanufacturing#" });
                string[] fileList;

                fileList = Directory.GetFiles(orderItemFolder, String.Format("{0}*.dental", Path.GetFileName(orderItemFolder)), SearchOption.TopDirectoryOnly);
                if (fileList != null && fileList.Length > 0)
                {
                    // Several model files are zipped into a zip beside the folder, e.g.
                    // C:\x\item#5_model.zip; a single file is uploaded as it is.
                    if (fileList.Length > 1)
                    {
                        String zipPath = Path.ChangeExtension(orderItemFolder + MODEL_POSTFIX, "zip");
                        if (ZipUtil.ZipFiles(fileList, zipPath, String.Empty))
                        {
                            files[zipPath] = "model";
                        }
                    }
                    else
                    {
                        files[fileList[0]] = "model";
                    }
                }

                // Only the first "Machine Data" folder found at any depth is used.
                fileList = Directory.GetDirectories(orderItemFolder, MACHINE_DATA, SearchOption.AllDirectories);
                if (fileList != null && fileList.Length > 0)
                {
                    // XML files from that folder form the machiningsetup document.
                    string[] tmpFileList = Directory.GetFiles(fileList[0], "*.xml", SearchOption.AllDirectories);
                    if (tmpFileList != null && tmpFileList.Length > 0)
                    {
                        if (tmpFileList.Length > 1)
                        {
                            String zipPath = Path.ChangeExtension(orderItemFolder + "_MachiningSetup", "zip");
                            if (ZipUtil.ZipFiles(tmpFileList, zipPath, String.Empty))
                            {
                                files[zipPath] = "machiningsetup";
                                filesForRemove.Add(zipPath);
                            }
                        }
                        else
                        {
                            files[tmpFileList[0]] = "machiningsetup";
                        }
                    }

                    // Every file in the folder, XML included, forms the cadstl document; one file
                    // is uploaded directly, several are zipped.
                    tmpFileList = Directory.GetFiles(fileList[0], "*.*", SearchOption.AllDirectories);
                    if (tmpFileList != null && tmpFileList.Length > 0)
                    {
                        if (tmpFileList.Length > 1)
                        {
                            String zipPath = Path.ChangeExtension(orderItemFolder + "_CadStl", "zip");
                            if (ZipUtil.ZipFiles(tmpFileList, zipPath, String.Empty))
                            {
                                files[zipPath] = "cadstl";
                                filesForRemove.Add(zipPath);
                            }
                        }
                        else
                        {
                            files[tmpFileList[0]] = "cadstl";
                        }
                    }
                }
            }
            else if (stage == StageType.Mill || stage == StageType.Manufacture)
            {
                // Mill and Manufacture stages: the new documents are also linked to the first cam#
                // task.
                TopicPrefix = "cam#";
                attachedDocsForUpload.AddRange(new string[] { TopicPrefix });

                string[] fileList;

                // Each folder ending in "_dmill" is zipped beside itself, e.g. ...\part_dmill
                // gives ...\part_dmill.zip; the first one giving a non-empty zip is uploaded and
                // the search stops.
                fileList = Directory.GetDirectories(orderItemFolder, "*_dmill", SearchOption.AllDirectories);
                if (fileList != null && fileList.Length > 0)
                {
                    string zipDir = String.Empty;
                    for (int i = 0; i < fileList.Length; i++)
                    {
                        if (Directory.Exists(fileList[i]))
                        {
                            // zip all unfinished toolpath project
                            zipDir = Path.ChangeExtension(fileList[i], "zip");
                            ZipUtil.ZipFiles(fileList[i], zipDir, String.Empty);

                            FileInfo zipFI = new FileInfo(zipDir);
                            if (zipFI.Exists && zipFI.Length > 0)
                            {
                                zipDir = zipFI.FullName;
                                filesForRemove.Add(zipDir);
                                break;
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(zipDir))
                    {
                        files[zipDir] = "camproject";
                    }
                }
            }

            // Nothing is sent when no file was gathered.
            if (files.Count > 0 && CheckConnector())
            {
                AlbeVoConnectorSession session = null;
                try
                {
                    session = _connector.GetSession();
                    Field[][] responseData = null;

                    _connector.Call(session, service =>
                    {
                        // Item.Delivery_Address holds a customer task code; that customer's Title
                        // is used below as a fallback when looking up an existing document.
                        responseData = service.GetTasks(new string[] { orderItemId.ToLower() }, new string[] { "taskCode", "Item.Delivery_Address" });
                    });

                    string fastPath = String.Empty;
                    if (responseData != null && responseData.Length > 0)
                    {
                        string customerCode = AlbeVoConnector.GetFieldValue<string>(responseData[0], "Item.Delivery_Address");
                        if (!String.IsNullOrEmpty(customerCode))
                        {
                            _connector.Call(session, service =>
                            {
                                responseData = service.GetTasks(new string[] { customerCode.ToLower() }, new string[] { "taskCode", "Title" });
                            });
                            if (responseData != null && responseData.Length > 0)
                            {
                                fastPath = AlbeVoConnector.GetFieldValue<string>(responseData[0], "Title");
                            }
                        }
                    }

                    string[] allAttachedDocs = null;
                    var documentNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var attachedDocs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    List<string> taskCodes = null;
                    // Within the item's hierarchy, the first task whose code starts with
                    // TopicPrefix supplies the attached documents, grouped by the part before '#',
                    // e.g. "model#17" under "model".
                    _connector.Call(session, service =>
                    {
                        responseData = service.GetTasksFromHierarchy(orderItemId, new string[] { "taskCode", "attachedDocumentTasks" }, -1, false, null);
                    });

                    if (responseData != null && responseData.Length > 0)
                    {
                        foreach (Field[] fa in responseData)
                        {
                            string tc = AlbeVoConnector.GetFieldValue<string>(fa, "taskCode");
                            if (!String.IsNullOrEmpty(tc) && tc.ToLower().StartsWith(TopicPrefix))
                            {
                                allAttachedDocs = AlbeVoConnector.GetFieldValue<string[]>(fa, "attachedDocumentTasks");
                                // That task has no attached documents, so every file will be
                                // treated as new.
                                if (allAttachedDocs == null)
                                    break;

                                Array.ForEach(allAttachedDocs, (a_taskCode) =>
                                {
                                    string[] topic = a_taskCode.Split(new char[] { '#' });
                                    if (topic.Length > 0)
                                    {
                                        if (!attachedDocs.TryGetValue(topic[0], out taskCodes))
                                        {
                                            taskCodes = new List<string>();
                                            attachedDocs[topic[0]] = taskCodes;
                                        }
                                        taskCodes.Add(a_taskCode);
                                    }
                                });
                                break;
                            }
                        }
                    }

                    // Request names of already attached documents for getting a topic
                    if (allAttachedDocs != null && allAttachedDocs.Length > 0)
                    {
                        // Looks up each attached document's current name so files can be matched
                        // to documents by name.
                        _connector.Call(session, service =>
                        {
                            responseData = service.GetTasks(allAttachedDocs, new string[] { "taskCode", "Title", "attachedFiles" });
                        });

                        if (responseData != null)
                        {
                            foreach (Field[] fa in responseData)
                            {
                                string tc = AlbeVoConnector.GetFieldValue<string>(fa, "taskCode");
                                var attachedFiles = AlbeVoConnector.GetFieldValue<AttachmentFile[]>(fa, "attachedFiles");
                                if (attachedFiles != null && attachedFiles.Length > 0)
                                {
                                    // Walks from the last attachment backwards and takes the first
                                    // one that is not a fast view; documents without attachments
                                    // fall back to their title.
                                    int i = attachedFiles.Length;
                                    while (i-- > 0)
                                    {
                                        if (!attachedFiles[i].IsFastView)
                                        {
                                            documentNameMap[tc] = attachedFiles[i].FileName;
                                            break;
                                        }
                                    }
                                }
                                // A file may not exist. So let's check title.
                                else
                                {
                                    var title = AlbeVoConnector.GetFieldValue<string>(fa, "title");
                                    if (!String.IsNullOrEmpty(title))
                                    {
                                        documentNameMap[tc] = title;
                                    }
                                }
                            }
                        }
                    }


                    // For each file, picks the document to save into: an existing document of the
                    // same topic whose stored name equals the file name or its stem, ignoring
                    // case, otherwise "<topic>#-1".
                    var newDocumentCodes = new List<string>();
                    foreach (string path in files.Keys)
                    {
                        string topic = files[path];
                        string name_chunk = Path.GetFileNameWithoutExtension(path);
                        string basename = Path.GetFileName(path);

                        string documentCode = String.Empty;
                        // Need to compare a file name with original name reprosenting a document.
                        if (attachedDocs.TryGetValue(topic, out taskCodes))
                        {
                            var items = taskCodes.FindAll(item => { return documentNameMap.ContainsKey(item); });

                            bool documentFound = false;
                            foreach (string item in items)
                            {
                                if (String.Compare(documentNameMap[item], basename, true) == 0
                                    || String.Compare(Path.GetFileNameWithoutExtension(documentNameMap[item]), name_chunk, true) == 0)
                                {
                                    documentCode = item;
                                    documentFound = true;
                                    break;
                                }
                            }

                            if (!documentFound)
                            {
                                // The "#-1" code is what SaveFile receives when no matching
                                // document was found.
                                documentCode = topic + "#-1";
                            }
                        }
                        else
                        {
                            documentCode = topic + "#-1";
                        }

                        // One more trying..get title
                        string tmpDocumentCode = String.Empty;
                        // Fallback: a task of that topic whose Title equals the delivery
                        // customer's title, compared ignoring case.
                        if (documentCode.EndsWith("#-1") && !String.IsNullOrEmpty(fastPath))
                        {
                            FilterField filter = new FilterField
                            {
                                MatchCase = false,
                                Name = "Title",
                                Operator = ComparisonOperator.equals,
                                Val = fastPath
                            };


                            _connector.Call(session, service =>
                            {
                                responseData = service.GetTopicTasks(topic, new string[] { "taskCode" }, new FilterField[] { filter });
                            });

                            if (responseData != null && responseData.Length > 0)
                            {
                                tmpDocumentCode = AlbeVoConnector.GetFieldValue<string>(responseData[0], "taskCode");
                                if (!String.IsNullOrEmpty(tmpDocumentCode))
                                {
                                    documentCode = tmpDocumentCode;
                                }
                            }
                        }

                        tmpDocumentCode = documentCode;
                        // The returned code replaces the one sent; an empty name is passed so the
                        // connector decides the document name.
                        documentCode = _connector.SaveFile(session, path, String.Empty, tmpDocumentCode);

                        // Only codes that differ from the one sent, and do not end in "#-1", count
                        // as newly created documents; updated existing documents are not linked
                        // again.
                        if (!String.IsNullOrEmpty(documentCode) && !documentCode.EndsWith("#-1") && String.Compare(tmpDocumentCode, documentCode, true) != 0)
                        {
                            newDocumentCodes.Add(documentCode);
                        }
                    }

                    // New documents are linked to the item and to the first hierarchy task
                    // matching each remaining prefix, all in one SaveTasks call.
                    if (attachedDocsForUpload.Count > 0 && newDocumentCodes.Count > 0)
                    {
                        string[] taskCodesForAdd = newDocumentCodes.ToArray();

                        // Insert a file to some topics at once.
                        List<Field[]> allFields = new List<Field[]>();
                        // Reused for every row; ToArray copies its content, so clearing it later
                        // does not change rows already added.
                        List<Field> arrFields = new List<Field>();

                        // Add to order item
                        arrFields.Add(new Field()
                        {
                            Name = "TaskCode",
                            Val = orderItemId,
                        });
                        arrFields.Add(new Field()
                        {
                            Name = "AddedAttachedDocumentTasks",
                            Val = taskCodesForAdd,
                        });
                        allFields.Add(arrFields.ToArray());

                        // Add to tasks
                        responseData = null;
                        _connector.Call(session, service =>
                        {
                            responseData = service.GetTasksFromHierarchy(orderItemId, new string[] { "taskCode" }, -1, false, null);
                        });

                        if (responseData != null && responseData.Length > 0)
                        {
                            for (int i = 0; i < responseData.Length && attachedDocsForUpload.Count > 0; i++)
                            {
                                Field[] fa = responseData[i];

                                string tc = AlbeVoConnector.GetFieldValue<string>(fa, "taskcode");

                                // E.g. in the Scan stage the first "scanning#..." task takes the
                                // scanning# slot and that prefix is removed so later scanning
                                // tasks are skipped.
                                int iIndex = attachedDocsForUpload.FindIndex(item => { return tc.ToLower().StartsWith(item); });
                                if (iIndex >= 0 && iIndex < attachedDocsForUpload.Count)
                                {
                                    attachedDocsForUpload.RemoveAt(iIndex);
                                    arrFields.Clear();
                                    arrFields.Add(new Field()
                                    {
                                        Name = "TaskCode",
                                        Val = tc,
                                    });
                                    arrFields.Add(new Field()
                                    {
                                        Name = "AddedAttachedDocumentTasks",
                                        Val = taskCodesForAdd,
                                    });
                                    allFields.Add(arrFields.ToArray());
                                }
                            }
                        }

                        responseData = null;
                        _connector.Call(session, service =>
                        {
                            // One call saves every row built above.
                            responseData = service.SaveTasks(allFields.ToArray(), String.Empty, String.Empty, false);
                        });
                    }

                    // Temporary zips are deleted; a failed delete is ignored.
                    if (filesForRemove.Count > 0)
                    {
                        foreach (var file in filesForRemove)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch
                                {}
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                }
                finally
                {
                    // The session opened in this method is always closed here.
                    _connector.CloseSession(session);
                }
            }
        }

        /// <summary>
        /// Completes the stage that moving to nextStage requires: it finds the item's task code
        /// from details.xml or the folder names, starts the upload of that stage's documents, logs
        /// a WebBrowser in and opens the stage's accept page. Same-stage, backward or unmapped
        /// moves return true without doing anything.
        /// </summary>
        public bool CompleteOrderItemStage(string orderItemFolder, string currentStage, string nextStage)
        {
            try
            {
                orderItemFolder = orderItemFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                StageType currentStageType = StageType.Unknown;
                if (!UtilMethods.GetStage(currentStage, out currentStageType))
                {
                    _lastError = Messages.UNKNOWN_STAGE + " " + currentStage;
                    return false;
                }

                StageType nextStageType = StageType.Unknown;
                if (!UtilMethods.GetStage(nextStage, out nextStageType))
                {
                    _lastError = Messages.UNKNOWN_STAGE + " " + nextStage;
                    return false;
                }

                // Relies on the StageType value order: a move to the same stage or an earlier one
                // needs no completion.
                if (currentStageType >= nextStageType)
                {
                    return true;
                }

                StageType completionStage = currentStageType;
                // E.g. Scan to Cad completes Scan; a move to Mill has no map entry and returns
                // true.
                if (!_completeStageMap.TryGetValue(nextStageType, out completionStage))
                {
                    return true;
                }

                if (!IsConnectionInited())
                {
                    _lastError = Messages.INIT_CONNECTION_IN_PROGRESS;
                    return false;
                }

                // Timeout for the login navigation; the accept page navigation uses the helper's
                // own overload.
                TimeSpan delay = new TimeSpan(0,2, 0);

                if (CheckConnector() && !String.IsNullOrEmpty(orderItemFolder) && Path.IsPathRooted(orderItemFolder))
                {
                    DirectoryInfo di = new DirectoryInfo(orderItemFolder);
                    // The first details.xml at any depth supplies the item reference.
                    FileInfo[] foundFiles = di.GetFiles("details.xml", SearchOption.AllDirectories);

                    string orderItemId = String.Empty;
                    if (foundFiles != null && foundFiles.Length > 0)
                    {
                        orderItemId = UtilMethods.GetDetailsValue("orderitemref", foundFiles[0]);
                    }

                    // Fallback over at most two levels: the folder name itself if it starts with
                    // "item#", otherwise its first "item#*" subfolder, e.g. C:\jobs\order1
                    // containing item#7 gives "item#7" on the second pass.
                    int iLimitation = 2;
                    string dir = orderItemFolder;
                    while (String.IsNullOrEmpty(orderItemId) && iLimitation-- > 0)
                    {
                        string dirname = Path.GetFileName(dir.TrimEnd('\\', '/'));
                        if (!String.IsNullOrEmpty(dirname))
                        {
                            if (dirname.ToLower().StartsWith("item#"))
                            {
                                orderItemId = dirname;
                            }
                        }

                        if (String.IsNullOrEmpty(orderItemId))
                        {
                            var subdir = Directory.GetDirectories(dir, "item#*");
                            if (subdir == null || subdir.Length <= 0)
                                break;

                            dir = subdir[0];
                        }
                    }

                    if (!String.IsNullOrEmpty(orderItemId))
                    {
                        string urlParams = String.Empty;
                        if (_stagePages.TryGetValue(completionStage, out urlParams))
                        {
                            // Needs exactly one '#', e.g. "item#7" gives ["item", "7"], used later
                            // as the query "item=7".
                            string[] nameChunks = orderItemId.Split("#".ToCharArray());
                            if (nameChunks != null && nameChunks.Length == 2)
                            {
                                // Registered before DoUpload runs so WaitAllCompleteOrderItemStage
                                // can see it; CompleteOrderItemStageUploadDone removes it.
                                var operation = new UploadOrderItemStageOperation(this, orderItemId, orderItemFolder, completionStage);
                                lock (_completeStageOperationList)
                                {
                                    _completeStageOperationList.Add(operation);
                                }

                                operation.DoUpload();

                                // The browser logs in first so the accept page below is requested
                                // in the same browser.
                                string url = _connector.EndPoint + string.Format("/Login.aspx?autoregistration=1&uid={0}&pwd={1}&OriginalCmd={2}", Uri.EscapeDataString(_connector.UserLogin), Uri.EscapeDataString(_connector.UserPassword), String.Empty);
                                var wb = new WebBrowser();

                                if (!UploadOrderItemStageOperation.Navigate(wb, url, delay, ref _lastError))
                                    return false;

                                if (!string.IsNullOrEmpty(urlParams))
                                {
                                    // E.g. completing Scan for item#7 opens
                                    // "<endpoint>/Customise/CustomForms/Scanning.aspx?item=7&action=accept".
                                    url = _connector.EndPoint + urlParams + "?"+ nameChunks[0] + "=" + nameChunks[1] + "&action=accept";
                                    return UploadOrderItemStageOperation.Navigate(wb, url, ref _lastError);
                                }
                            }
                            else
                            {
                                _lastError = String.Format(Messages.TASK_ITEM_ID_INCORRECT, orderItemId);
                            }
                        }
                    }
                    else
                    {
                        _lastError = Messages.CANNOT_FIND_ORDER_ITEM_ID;
                    }
                }
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
            }

            return false;
        }

        public bool WaitAllCompleteOrderItemStage(int milliseconds)
        {
            // Handles are copied under the lock and waited on outside it, so the done callback can
            // take the lock meanwhile.
            var resetEvents = new List<ManualResetEvent>();
            lock (_completeStageOperationList)
            {
                foreach (var op in _completeStageOperationList)
                {
                    resetEvents.Add(op.ResetEvent);
                }
            }

            // True at once when nothing is pending; otherwise true only if every pending upload
            // signals within the given milliseconds.
            return resetEvents.Count <= 0 || WaitHandle.WaitAll(resetEvents.ToArray(), milliseconds);
        }

        public void CompleteOrderItemStageUploadDone(UploadOrderItemStageOperation operation)
        {
            if (operation != null)
            {
                lock (_completeStageOperationList)
                {
                    // Matches by reference, so only this exact operation object is removed.
                    int idx = _completeStageOperationList.FindIndex((item) => { return item == operation; });
                    if (idx >= 0 && idx < _completeStageOperationList.Count)
                    {
                        _completeStageOperationList.RemoveAt(idx);
                    }
                }
            }
        }

        /// <summary>
        /// run thread for downloading Order Items
        /// </summary>
        /// <param name="stage">stage of manufacture</param>
        /// <returns>true on success</returns>
        public bool StartDownloadOrderItems(string stage, IPSTeamDentalEvent eventNotifier)
        {
            try
            {
                // Only one batch at a time; a second start fails with
                // DOWNLOAD_ORDER_ITEMS_WAS_STARTED.
                if (_downloadThread == null)
                {
                    _downloadForStage = stage;
                    _eventNotifier = eventNotifier;

                    // The thread receives this instance as its parameter and runs
                    // DownloadOrderItems for the saved stage in a single-threaded apartment.
                    _downloadThread = new Thread(new ParameterizedThreadStart(DoDownloadOrderItems));
                    _downloadThread.SetApartmentState(ApartmentState.STA);
                    _downloadThread.Start(this);

                    return true;
                }

                _lastError = Messages.DOWNLOAD_ORDER_ITEMS_WAS_STARTED;
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
            }

            return false;
        }

        /// <summary>
        /// end thread for downloading Order Items
        /// </summary>
        /// <returns>true on success</returns>
        public bool EndDownloadOrderItems()
        {
            if (_downloadThread != null)
            {
                // Clearing the flag lets the loops end at the next CanGo check; the thread gets
                // one second before it is aborted.
                if (SetDoDownload(false))
                {
                    if (!_downloadThread.Join(_waitThreadStopPeriodSmall))
                    {
                        _downloadThread.Abort();
                    }
                }
                else
                {
                    // The flag's monitor was busy, so the thread is aborted at once.
                    _downloadThread.Abort();
                }

                // The state is reset here on the caller's thread as well, and true is returned
                // even when the thread had to be aborted.
                DownloadOrderItemsThreadCancelled();
                return true;
            }

            _lastError = Messages.DOWNLOAD_ORDER_ITEMS_WASNT_STARTED;
            return false;
        }

        /// <summary>
        /// check is download thread in progress
        /// </summary>
        /// <returns> -1 mean there is no process thread</returns>
        public float GetProgressDownloadOrderItems()
        {
            if (_downloadThread != null)
            {
                // Progress comes from the batch's processed index; without a running thread
                // NoProgress is returned.
                return _downloadProcessData.Progress();
            }
            return DownloadOrderItemsProcessData.NoProgress;
        }
        #endregion

        #region "class methods"
        /// <summary>
        /// thread job
        /// </summary>
        /// <param name="albevoDental"></param>
        protected static void DoDownloadOrderItems(Object albevoDental)
        {
            if (albevoDental != null)
            {
                // Static thread entry; the instance is passed as the thread parameter.
                AlbeVoDental pstDental = albevoDental as AlbeVoDental;
                if (pstDental != null)
                {
                    pstDental.DownloadOrderItems();
                }
            }
        }

        protected bool StartCheckConnectionInternal()
        {
            try
            {
                // Starts a check only if none is running, and returns true in both cases.
                if (_checkConnectionThread == null)
                {
                    _checkConnectionThread = new Thread(new ParameterizedThreadStart(DoCheckConnection));
                    _checkConnectionThread.SetApartmentState(ApartmentState.STA);
                    _checkConnectionThread.Start(this);
                }
                return true;
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
            }
            return false;
        }

        /// <summary>
        /// thread job
        /// </summary>
        /// <param name="albevoDental"></param>
        protected static void DoCheckConnection(Object albevoDental)
        {
            if (albevoDental != null)
            {
                AlbeVoDental pstDental = albevoDental as AlbeVoDental;
                if (pstDental != null)
                {
                    // Reset before the check so IsConnectionInited callers wait, then Set after
                    // CheckConnection returns so they go on.
                    pstDental._initConnectionEvent.Reset();
                    pstDental._connector.CheckConnection();
                    pstDental._initConnectionEvent.Set();

                    // Clearing the thread field makes IsConnectionInited return at once from then
                    // on.
                    pstDental.CheckConnectionThreadCancelled();
                }
            }
        }

        private bool CheckConnector()
        {
            if (_connector == null)
            {
                _lastError = Messages.CONNECT_NOT_CALLED;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the details template and reads from it the folder naming rule and the requested
        /// fields. It tries the plain name and then the "_dm" variant, and stops at the first one
        /// that yields any known field. detailsXml is updated in place and ends empty when no
        /// template file was found.
        /// </summary>
        private void UpdateFromDetailsSettings(ref String detailsXml)
        {

            this._rootPath = String.Empty;
            // E.g. "details.xml" is tried first, then "details_dm.xml".
            string[] ending = new string[] { string.Empty, "_dm" };

            for (int e = 0; e < ending.Length; e++)
            {
                string detailsXmlName;
                // No path given: the template is looked for in three folders relative to the
                // assembly's location, in this order.
                if (String.IsNullOrEmpty(detailsXml))
                {
                    detailsXmlName = String.Format("details{0}.xml", ending[e]).ToLower();
                    var assembly = Assembly.GetAssembly(this.GetType());
                    string assemblyFolder = Path.GetDirectoryName(assembly.Location);
                    detailsXml = Path.GetFullPath(Path.Combine(assemblyFolder, String.Format(@"..\..\file\dental\{0}", detailsXmlName)));

                    if (!File.Exists(detailsXml))
                    {
                        detailsXml = Path.GetFullPath(Path.Combine(assemblyFolder, String.Format(@"..\..\file\dental\details\{0}", detailsXmlName)));
                    }

                    if (!File.Exists(detailsXml))
                    {
                        detailsXml = Path.GetFullPath(Path.Combine(assemblyFolder, String.Format(@"..\dcam\file\dental\details\{0}", detailsXmlName)));
                    }
                }
                else
                {
                    // A given path keeps its stem and extension with the variant inserted, e.g.
                    // C:\cfg\details.xml gives details_dm.xml in C:\cfg on the second pass;
                    // because detailsXml is replaced each pass, the second pass starts from the
                    // first pass's result.
                    detailsXmlName = String.Format("{0}{1}{2}",
                        Path.GetFileNameWithoutExtension(detailsXml),
                        ending[e],
                        Path.GetExtension(detailsXml));

                    // A path that is an existing folder gets the name appended; otherwise the name
                    // replaces the file part.
                    if (!detailsXml.ToLower().EndsWith(detailsXmlName) && Directory.Exists(detailsXml))
                    {
                        detailsXml = Path.Combine(detailsXml, detailsXmlName);
                    }
                    else
                    {
                        detailsXml = Path.Combine(Path.GetDirectoryName(detailsXml), detailsXmlName);
                    }
                }

                if (!Path.IsPathRooted(detailsXml))
                {
                    // Relative paths are resolved against the application's base folder.
                    detailsXml = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, detailsXml));
                }

                if (!File.Exists(detailsXml))
                {
                    // Last fallback: a fixed folder under the user's roaming application data,
                    // used only if it already exists; it also becomes the locator's original path.
                    string defPathStore = Path.GetFullPath(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Veltelio"));

                    if (Directory.Exists(defPathStore))
                    {
                        _pathLocator.OriginalPath = Directory.CreateDirectory(defPathStore).FullName;

                        detailsXml = Path.Combine(_pathLocator.OriginalPath, detailsXmlName);
                    }
                }

                if (File.Exists(detailsXml))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // No resolver, so external entities and DTDs are not fetched while
                        // loading.
                        doc.XmlResolver = null;
                        doc.Load(detailsXml);
                        // Supplies the f:fnd function used in the queries below.
                        System.Xml.Xsl.XsltContext context = CaseInsensetiveContext.GetInstance(doc);

                        // The filename node may sit directly under details or under details/group.
                        XmlNode n = doc.SelectSingleNode("//*[f:fnd('details/filename')]", context);
                        if (n == null)
                        {
                            n = doc.SelectSingleNode("//*[f:fnd('details/group/filename')]", context);
                        }

                        if (n != null)
                        {
                            // If the last segment names a keyword, e.g.
                            // C:\Lab\Customer\OrderItemRef, folders are named by that keyword's
                            // value under C:\Lab\Customer; otherwise the whole path is the
                            // original path and folders are named by the item reference.
                            string tmpName = Path.GetFullPath(n.InnerText);
                            this._namePattern = Path.GetFileName(tmpName);

                            if (this._pathLocator.BaseKeywords.ContainsKey(_namePattern) ||
                                this._pathLocator.AddKeywords.ContainsKey(_namePattern))
                            {
                                this._pathLocator.OriginalPath = Path.GetDirectoryName(tmpName);
                            }
                            else
                            {
                                _namePattern = ORDER_ITEM_REF;
                                this._pathLocator.OriginalPath = tmpName;
                            }

                            this._rootPath = this._pathLocator.RootPath;
                        }

                        // get path pattern
                        XmlNodeList nodeList = doc.SelectNodes("//*[f:fnd('details/groups/group')]", context);
                        // Cleared on every pass, so only the last template read counts.
                        this._requestedFields.Clear();
                        if (nodeList != null)
                        {
                            foreach (XmlNode node in nodeList)
                            {
                                // Every details child of a group is checked for an id attribute;
                                // known ids map to the remote field, e.g. id="Colour" gives
                                // "Item.Colour", and unknown ids are ignored.
                                System.Xml.XPath.XPathNavigator nav1 = node.CreateNavigator();
                                if (nav1.MoveToFirstChild())
                                {
                                    do
                                    {
                                        if (String.Compare("details", nav1.Name.ToLower()) == 0)
                                        {
                                            System.Xml.XPath.XPathNavigator nav2 = nav1.CreateNavigator();
                                            if (nav2.MoveToFirstAttribute())
                                            {
                                                do
                                                {
                                                    if (String.Compare("id", nav2.Name.ToLower()) == 0)
                                                    {
                                                        string[] lookup = null;
                                                        if (_fieldLookup.TryGetValue(nav2.Value.ToLower(), out lookup) && lookup != null)
                                                        {
                                                            this._requestedFields[nav2.Value] = lookup[1];
                                                        }
                                                    }
                                                } while (nav2.MoveToNextAttribute());
                                            }
                                        }
                                    } while (nav1.MoveToNext());
                                }
                            }
                        }

                        if (this._requestedFields.Count > 0)
                        {
                            // Always requested once any field is known, because the update date
                            // and the stage are worked out from them; the break skips the "_dm"
                            // variant.
                            this._requestedFields["UpdatedDate"] = "UpdatedDate";
                            this._requestedFields["Status"] = "Status";
                            break;
                        }
                    }
                    catch (Exception exc)
                    {
                        _lastError = UtilMethods.GetErrorInfo(exc);
                    }
                }
                else
                {
                    // A missing file leaves detailsXml empty, so the next pass searches the
                    // default folders again.
                    detailsXml = String.Empty;
                }
            }
        }

        /// <summary>
        /// Fetches the requested fields for the item's hierarchy and its parents, fills
        /// AddKeywords, computes the item's details.xml and folder, and merges the keywords into
        /// details.xml unless its stored UpdatedDate matches the server's. Returns true only when
        /// details.xml was written and the folder path is known; scheduledStage receives the item's
        /// current stage code either way.
        /// </summary>
        private bool UpdateOrderItemDetailsXml(AlbeVoConnectorSession session, string orderItemId, ref String orderItemPath, out string scheduledStage)
        {
            scheduledStage = String.Empty;

            StageType stage = StageType.Unknown;

            Field[][] responseData = null;

            _connector.Call(session, service =>
            {
                responseData = service.GetTasksFromHierarchy(orderItemId, _requestedFields.Values.ToArray(), -1, false, null);
            });

            DateTime updatedDate = DateTime.MinValue;

            if (responseData != null && responseData.Length > 0)
            {
                // An item not yet known locally whose current stage needs no download is skipped
                // before any folder is created.
                if (GetOrderItemUpdatedDateAndStage(responseData, out updatedDate, out scheduledStage)
                    && String.IsNullOrEmpty(_downloadProcessData.GetOrderItemIDPath(orderItemId))
                    && !IsNeedDownload(GetStage(scheduledStage)))
                {
                    return false;
                }

                Field[][] responseDataAdd = null;
                _connector.Call(session, service =>
                {
                    // The item row is fetched again for its parent codes.
                    responseDataAdd = service.GetTasks(new string[] { orderItemId }, new string[] { "taskCode", "parentTasks", "associates", "childTasks", "Status" });
                });

                // Step 2. Search KEYWORDS if need
                if (responseDataAdd != null && responseDataAdd.Length > 0)
                {
                    // do we have "Customer" as a parent?
                    string[] parents = AlbeVoConnector.GetFieldValue<string[]>(responseDataAdd[0], "parentTasks");
                    if (parents != null && parents.Length > 0)
                    {
                        // The item's parents, such as its order, are fetched with the same fields,
                        // so keywords like OrderRef can be read from the "order#" row.
                        _connector.Call(session, service =>
                        {
                            responseDataAdd = service.GetTasks(parents, _requestedFields.Values.ToArray());
                        });
                    }
                }

                if (responseDataAdd != null && responseDataAdd.Length > 0)
                {
                    // Parent rows are appended after the hierarchy rows, so for each keyword a
                    // matching hierarchy row is found first.
                    List<Field[]> allFields = new List<Field[]>(responseDataAdd.Length + responseData.Length);
                    allFields.AddRange(responseData);
                    allFields.AddRange(responseDataAdd);
                    responseData = allFields.ToArray();
                }
            }
            stage = GetStage(scheduledStage);

            if (responseData != null)
            {
                // Called before the order and item keywords are refilled for this item.
                _pathLocator.TidyUpAddKeywords();

                // Keys are copied first because the loop assigns values, and that would break
                // enumeration of the live key collection.
                string[] keys = new string[_pathLocator.AddKeywords.Count];
                _pathLocator.AddKeywords.Keys.CopyTo(keys, 0);

                // Values shaped like task codes, e.g. "customer#42", are replaced by that task's
                // Title below, except for keys ending in "ref", which keep the code.
                Regex itemPattern = new Regex(@"(.+)\#(\d+)", RegexOptions.Compiled);
                var nodeValuesForPostProcessing = new Dictionary<string, string>();
                foreach (string key in keys)
                {
                    string[] lookup = null;
                    if (_fieldLookup.TryGetValue(key, out lookup))
                    {
                        foreach (Field[] fa in responseData)
                        {
                            string code = AlbeVoConnector.GetFieldValue<string>(fa, "taskCode");
                            if (code.ToLower().StartsWith(lookup[0].ToLower() + "#"))
                            {
                                string value = UtilMethods.GetString(AlbeVoConnector.GetFieldValue(fa, lookup[1]), lookup[1]);
                                // An empty NeededByDate becomes "ASAP".
                                value = GetDefaultValue(value, key);

                                if (itemPattern.Match(value).Success && !key.ToLower().EndsWith("ref"))
                                {
                                    nodeValuesForPostProcessing[key] = value;
                                }

                                // Only the first matching row is used.
                                _pathLocator.AddKeywords[key] = UtilMethods.VerifyValue(key, value);
                                break;
                            }
                        }
                    }
                    else if (String.Compare(key, "UpdatedDate", true) == 0)
                    {
                        // The latest update date over all rows, formatted by
                        // UtilMethods.GetString.
                        _pathLocator.AddKeywords[key] = UtilMethods.VerifyValue(key, UtilMethods.GetString(updatedDate, key));
                    }
                }

                if (nodeValuesForPostProcessing.Count > 0)
                {
                    Field[][] addResponseData = null;
                    _connector.Call(session, service =>
                    {
                        addResponseData = service.GetTasks(nodeValuesForPostProcessing.Values.ToArray(), new string[] { "taskCode", "Title" });
                    });

                    if (addResponseData != null)
                    {
                        foreach (string key in nodeValuesForPostProcessing.Keys)
                        {
                            foreach (Field[] fa in addResponseData)
                            {
                                string code = AlbeVoConnector.GetFieldValue<string>(fa, "taskCode");
                                // The stored value is matched against the returned task code,
                                // ignoring case, and replaced by its Title.
                                if (String.Compare(code, _pathLocator.AddKeywords[key], true) == 0)
                                {
                                    _pathLocator.AddKeywords[key] = UtilMethods.VerifyValue(key, AlbeVoConnector.GetFieldValue<string>(fa, "title"));
                                    break;
                                }
                            }
                        }
                    }
                }

                // Path chunks must be rebuilt from the new keywords before any path is computed.
                _pathLocator.UpdatePathChunks();

                // let's find it
                string detailXmlPath = String.Empty;
                // E.g. RealPath C:\Lab\Acme and naming value item#12 give
                // C:\Lab\Acme\item#12\details.xml.
                if (!GetOrderItemPath(orderItemId, FileType.Details, out detailXmlPath))
                {
                    return false;
                }

                // The folder path is computed only when the caller had none.
                if (String.IsNullOrEmpty(orderItemPath) && !GetOrderItemPath(orderItemId, FileType.SubDirectory, out orderItemPath))
                {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                System.Xml.XPath.XPathNavigator nav = null;

                bool needToCreateFiles = false;

                try
                {
                    if (File.Exists(detailXmlPath))
                    {
                        doc.Load(detailXmlPath);

                        nav = doc.CreateNavigator();
                        System.Xml.Xsl.XsltContext context = CaseInsensetiveContext.GetInstance(doc);

                        XmlNode n = doc.SelectSingleNode("//*[f:fnd('details/updateddate')]", context);

                        string odate = String.Empty;
                        if (n != null)
                        {
                            odate = n.InnerText;
                        }

                        // The same UpdatedDate string as stored means nothing changed, so the file
                        // is not rewritten; an existing file with an unknown stage is also left
                        // alone.
                        if (!String.IsNullOrEmpty(odate) && String.Compare(UtilMethods.GetString(updatedDate, "UpdatedDate"), odate) == 0)
                        {
                            return false;
                        }
                        else if (!IsValid(stage))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A new details.xml is created only for a stage that needs a download.
                        if (!IsNeedDownload(stage))
                        {
                            return false;
                        }
                        needToCreateFiles = true;
                    }
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                    return false;
                }

                String dir = Path.GetDirectoryName(detailXmlPath);

                if (needToCreateFiles)
                {
                    DirectoryInfo di = new DirectoryInfo(dir);
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                }

                // Taken before the file is written; if this lock call fails nothing is written.
                if (!UtilMethods.LockLoading(orderItemPath, _connector.UserLogin, true))
                {
                    return false;
                }

                // A new file starts as an empty Details element and is reloaded, so the merge
                // below treats new and existing files alike.
                if (needToCreateFiles)
                {
                    using (var writer = XmlWriter.Create(detailXmlPath, _xmlws))
                    {
                        writer.WriteProcessingInstruction("xml", @"version=""1.0"" encoding=""UTF-8""");

                        writer.WriteStartElement("Details");
                        writer.WriteEndElement();

                        writer.Close();
                    }

                    doc.Load(detailXmlPath);
                }

                // Comments
                Field[][] commentsResponseData = null;
                _connector.Call(session, service =>
                {
                    // All history reply texts are joined without separators into the Comments1
                    // keyword.
                    commentsResponseData = service.GetTaskHistories(orderItemId, new string[] { "taskCode", "replies" });
                });
                if (commentsResponseData != null && commentsResponseData.Length > 0)
                {
                    string reply;
                    var comments = new StringBuilder();
                    for (int i = 0; i < commentsResponseData.Length; i++)
                    {
                        reply = AlbeVoConnector.GetFieldValue<string>(commentsResponseData[i], "ReplyText");
                        if (!String.IsNullOrEmpty(reply))
                        {
                            comments.Append(reply);
                        }
                    }
                    reply = comments.ToString();
                    if (!String.IsNullOrEmpty(reply))
                    {
                        _pathLocator.AddKeywords["Comments1"] = UtilMethods.VerifyValue("Comments1", reply);
                    }
                }

                // let's save
                nav = doc.CreateNavigator();
                nav.MoveToFirstChild();
                // The root element must be "details", compared ignoring case.
                if (String.Compare(nav.Name.ToLower(), "details") != 0)
                {
                    _lastError = String.Format(Messages.INVALID_XML_FILE, orderItemPath);
                    return false;
                }

                // Starts with every keyword; matching child elements are updated in place and
                // removed from this set, and the rest are appended as new escaped elements.
                var keywordsNotFound = new Dictionary<string, string>();
                foreach (string k in _pathLocator.BaseKeywords.Keys)
                {
                    keywordsNotFound[k] = k;
                }
                foreach (string k in _pathLocator.AddKeywords.Keys)
                {
                    keywordsNotFound[k] = k;
                }

                if (nav.MoveToFirstChild())
                {
                    String value = String.Empty;
                    do
                    {
                        // Element names are matched against the keyword dictionaries, whose
                        // lookups ignore case.
                        if (_pathLocator.BaseKeywords.TryGetValue(nav.Name, out value) || _pathLocator.AddKeywords.TryGetValue(nav.Name, out value))
                        {
                            nav.SetValue(value);
                            keywordsNotFound.Remove(nav.Name);
                        }
                    } while (nav.MoveToNext());

                    nav.MoveToParent();
                }

                if (keywordsNotFound.Count > 0)
                {
                    String value;
                    foreach (string kw in keywordsNotFound.Keys)
                    {
                        if (_pathLocator.BaseKeywords.TryGetValue(kw, out value) || _pathLocator.AddKeywords.TryGetValue(kw, out value))
                        {
                            nav.AppendChild(String.Format("<{0}>{1}</{0}>", kw, System.Security.SecurityElement.Escape(value)));
                        }
                    }
                }

                // The whole document is saved over the file with the shared writer settings.
                using (var writer = XmlWriter.Create(detailXmlPath, _xmlws))
                {
                    doc.Save(writer);
                }
                // Makes sure the file ends with CRLF.
                FixNL(detailXmlPath);
            }

            return !String.IsNullOrEmpty(orderItemPath);
        }

        /// <summary>
        /// Builds or updates setup.xml in the item folder with 32 Tooth elements whose bridge and
        /// restoration attributes come from the item's per-tooth fields.
        /// </summary>
        private void UpdateOrderItemSetupXml(AlbeVoConnectorSession session, string orderItemId, string documentPathName)
        {
            documentPathName = Path.GetFullPath(Path.Combine(documentPathName, "setup.xml"));

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                // A missing file is created as an empty Setup element; any other load error is
                // recorded and the method returns.
                doc.Load(documentPathName);
            }
            catch (System.IO.FileNotFoundException)
            {
                using (var writer = XmlWriter.Create(documentPathName, _xmlws))
                {
                    writer.WriteProcessingInstruction("xml", @"version=""1.0"" encoding=""UTF-8""");

                    writer.WriteStartElement("Setup");
                    writer.WriteEndElement();

                    writer.Close();
                }
                doc.Load(documentPathName);
            }
            catch (Exception e)
            {
                _lastError = UtilMethods.GetErrorInfo(e);
                return;
            }

            System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();

            nav.MoveToFirstChild();
            if (String.Compare(nav.Name.ToLower(), "setup") != 0)
            {
                // Thrown to the caller; DownloadOrderItem catches it and stores the message.
                throw new Exception(String.Format(Messages.INVALID_XML_FILE, documentPathName));
            }

            Field[][] responseData = null;
            _connector.Call(session, service =>
            {
                responseData = service.GetTasks(new string[] { orderItemId }, _orderSetupFields);
            });
            if (responseData != null && responseData.Length > 0)
            {
                // rx takes the tooth from a PrepType field, e.g. "Item.PrepType_T23" gives 23; rxi
                // takes the first tooth of a Connected pair, e.g. "Item.Connected_T23T24" gives
                // 23, and its value is parsed as a boolean bridge flag.
                Regex rx = new Regex(@"Item.PrepType_T(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                Regex rxi = new Regex(@"Item.Connected_T(\d+)T(\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                Match m = null;
                var teethData = new Dictionary<int, RestorationData>();

                RestorationData restoration = null;
                int toothid = -1;
                int toothid1 = -1;
                int isBridge = -1;
                string r = string.Empty;

                // Only the item's own row is read, and only fields with a value.
                foreach (Field fld in responseData[0])
                {
                    if (fld.Val != null)
                    {
                        toothid = -1;
                        isBridge = -1;
                        r = string.Empty;
                        m = rx.Match(fld.Name);
                        if (m.Success)
                        {
                            toothid = Int32.Parse(m.Groups[1].Value);
                            r = fld.Val.ToString();
                        }
                        else
                        {
                            m = rxi.Match(fld.Name);
                            if (m.Success)
                            {
                                toothid = Int32.Parse(m.Groups[1].Value);

                                isBridge = Boolean.Parse(fld.Val.ToString()) ? 1 : 0;
                            }
                        }

                        restoration = null;
                        if (toothid > -1)
                        {
                            // Step 1 - Bridges
                            toothid1 = RestorationData.GetToothID(toothid);
                            if (toothid1 > -1 && !teethData.TryGetValue(toothid1, out restoration))
                            {
                                restoration = new RestorationData(toothid);
                                teethData[restoration.ToothID] = restoration;
                            }

                            // A PrepType value sets the restoration, a Connected value the bridge
                            // type.
                            if (!String.IsNullOrEmpty(r))
                            {
                                restoration.SetRestoration(r);
                            }
                            if (isBridge > -1)
                            {
                                restoration.SetBridgeType(isBridge == 1);
                            }
                        }
                    }
                }
                {
                    bool IsEmpty;
                    // For each position i the navigator steps to the i-th child of Setup; if that
                    // child does not exist a new Tooth with ID=i is appended, otherwise its
                    // attributes are overwritten. E.g. a file with 10 Tooth elements has 0..9
                    // updated and 10..31 appended.
                    for (int i = 0; i < 32; i++)
                    {
                        IsEmpty = !nav.MoveToFirstChild();
                        for (int n = i; n-- > 0 && !IsEmpty;)
                        {
                            IsEmpty = !nav.MoveToNext();
                            if (IsEmpty)
                            {
                                // Steps back to Setup so the append below adds to the root.
                                nav.MoveToParent();
                                break;
                            }
                        }

                        // Positions without data are written with zeros and empty strings.
                        if (!teethData.TryGetValue(i, out restoration))
                        {
                            restoration = null;
                        }

                        if (IsEmpty)
                        {
                            nav.AppendChild(String.Format(@"<Tooth Bridge=""{0}"" WaxupScan=""0"" Scan=""0"" Type=""{1}"" Waxup=""0"" Ancillary=""0"" ID=""{2}"" Restoration=""{3}"" Library=""{4}"" Group=""{5}"" Item=""{6}""/>",
                                restoration == null ? 0 : restoration.Bridge,
                                restoration == null ? 0 : restoration.Type,
                                i,
                                restoration == null ? 0 : restoration.Restoration,
                                restoration == null ? String.Empty : restoration.Library,
                                restoration == null ? String.Empty : restoration.Group,
                                restoration == null ? String.Empty : restoration.Item));
                        }
                        else
                        {
                            System.Xml.XPath.XPathNavigator node = nav.CreateNavigator();
                            if (node.MoveToFirstAttribute())
                            {
                                do
                                {
                                    switch (node.Name.ToLower())
                                    {
                                        case "bridge":
                                            node.SetValue(restoration != null ? restoration.Bridge.ToString() : "0");
                                            break;
                                        case "type":
                                            node.SetValue(restoration != null ? restoration.Type.ToString() : "0");
                                            break;
                                        case "id":
                                            // An existing Tooth at position i must carry ID i; any
                                            // other value makes the file invalid.
                                            if (node.Value != i.ToString())
                                            {
                                                throw new Exception(String.Format(Messages.INVALID_XML_FILE, documentPathName));
                                            }
                                            break;
                                        case "restoration":
                                            node.SetValue(restoration != null ? restoration.Restoration.ToString() : "0");
                                            break;
                                        case "library":
                                            node.SetValue(restoration != null ? restoration.Library : String.Empty);
                                            break;
                                        case "group":
                                            node.SetValue(restoration != null ? restoration.Group : String.Empty);
                                            break;
                                        case "item":
                                            node.SetValue(restoration != null ? restoration.Item : String.Empty);
                                            break;
                                    }
                                } while (node.MoveToNextAttribute());
                            }

                            // Back to Setup before the next position is looked for.
                            nav.MoveToParent();
                        }
                    }
                }

                using (var writer = XmlWriter.Create(documentPathName, _xmlws))
                {
                    doc.Save(writer);
                }
            }
            // Runs even when the server returned nothing, so the file on disk always ends with
            // CRLF.
            FixNL(documentPathName);
        }

        /// <summary>
        /// Writes the item's stage into a one-line "status" file in the item folder when the change
        /// is allowed, then downloads that stage's documents. Returns the stage parsed from the
        /// code, Unknown included.
        /// </summary>
        private StageType UpdateOrderStageFiles(AlbeVoConnectorSession session, string orderItemId, string documentPathName, string stage)
        {
            StageType stageType = GetStage(stage);
            if (IsValid(stageType))
            {
                try
                {
                    string statusExisted = string.Empty;
                    string statusFile = Path.GetFullPath(Path.Combine(documentPathName, "status"));
                    if (File.Exists(statusFile))
                    {
                        using (StreamReader sr = File.OpenText(statusFile))
                        {
                            // Only the first line is read; a stored "Id" counts as the same stage
                            // as Scan, and a stored "Check" as the same as Mill or Manufacture, so
                            // neither is overwritten.
                            statusExisted = sr.ReadLine();
                            if (!String.IsNullOrEmpty(statusExisted))
                            {
                                if ( stageType == StageType.Scan )
                                {
                                    if ( String.Compare(statusExisted.Trim().ToLower(), StageType.Id.ToString().ToLower()) == 0 )
                                    {
                                        statusExisted = stageType.ToString();
                                    }
                                }
                                else if ( stageType == StageType.Mill || stageType == StageType.Manufacture )
                                {
                                    if ( String.Compare(statusExisted.Trim().ToLower(), StageType.Check.ToString().ToLower()) == 0 )
                                    {
                                        statusExisted = stageType.ToString();
                                    }
                                }
                            }
                        }
                    }

                    // E.g. a stored "CAD" with new stage Scan gives Cad then Scan; they differ and
                    // no blocked pair applies, so the file is rewritten.
                    if ( String.Compare( statusExisted, stageType.ToString(), true ) != 0
                        && CanStatusBeChanged(GetStageFromStatus(statusExisted), stageType ))
                    {
                        if (File.Exists(statusFile))
                        {
                            File.Delete(statusFile);
                        }

                        using (StreamWriter sw = new StreamWriter(statusFile))
                        {
                            // Written upper-case with CRLF, e.g. "MANUFACTURE\r\n".
                            sw.Write(stageType.ToString().ToUpper());
                            sw.Write("\r\n");
                            sw.Close();
                        }
                    }

                    if (DownloadOrderItemFiles(session, stage, documentPathName))
                    {
                        CheckAndCreateDummyDentalModel(documentPathName);
                    }
                }
                catch (Exception e)
                {
                    // Only the message is kept here, not the full error info the other handlers
                    // record.
                    _lastError = e.Message;
                }
            }
            return stageType;
        }

        private bool CanStatusBeChanged(StageType oldStatus, StageType newStatus)
        {
            // Unknown never replaces a status; when the old status comes after the new one in
            // StageType order, Id to Scan and Check to Cad are refused; any other differing pair,
            // forward or backward, is allowed.
            if (newStatus != StageType.Unknown)
            {
                if (oldStatus > newStatus)
                {
                    if ( newStatus == StageType.Scan && oldStatus == StageType.Id )
                    {
                        return false;
                    }

                    if ( newStatus == StageType.Cad && oldStatus == StageType.Check )
                    {
                        return false;
                    }
                }
                return oldStatus != newStatus;
            }
            return false;
        }

        private void CheckAndCreateDummyDentalModel(string path)
        {
            if (!String.IsNullOrEmpty(path))
            {
                string dir = Path.GetDirectoryName(path);
                if (Directory.Exists(dir))
                {
                    // E.g. C:\x\item#5 gives C:\x\item#5.dental beside the folder; it is created
                    // empty and only when the parent folder exists.
                    string fileName = Path.ChangeExtension(path, "dental");
                    FileInfo fi = new FileInfo(fileName);
                    if (!fi.Exists)
                    {
                        fi.Create().Close();
                    }
                }
            }
        }

        /// <summary>
        /// Downloads every document attached to the stage task into the item folder or its helper
        /// folders, unpacks zips, moves .dental files into the item folder, then copies the best
        /// stage model to the .dental file beside the folder. Returns false if any download failed,
        /// but the remaining documents are still tried.
        /// </summary>
        private bool DownloadOrderItemFiles(AlbeVoConnectorSession session, string stage, string documentPathName)
        {
            StageType stageType = StageType.Unknown;

            if (String.IsNullOrEmpty(stage))
            {
                // With no stage code, the stage comes from UtilMethods.GetStage on the folder
                // path.
                stageType = UtilMethods.GetStage(documentPathName);
            }
            else
            {
                stageType = GetStage(stage);
            }

            // Stages that need no download count as success.
            if (!IsNeedDownload(stageType))
                return true;

            bool result = true;
            Field[][] responseData = null;
            _connector.Call(session, service =>
            {
                // The stage code itself is used as the task code, e.g. "cad#31".
                responseData = service.GetTasks(new string[] { stage }, new string[] { "taskCode", "AttachedDocumentTasks" });
            });
            if (responseData != null && responseData.Length > 0)
            {
                string[] fileLinks = AlbeVoConnector.GetFieldValue<string[]>(responseData[0], "AttachedDocumentTasks");
                if (fileLinks != null && fileLinks.Length > 0)
                {
                    string file;
                    List<string> deleteFiles = new List<string>();
                    foreach (string s in fileLinks)
                    {
                        String filderName = documentPathName;
                        // Scan documents go into the sibling "_scans" folder, CAD and CAM
                        // documents into "Machine Data" inside the item folder, and all others
                        // into the item folder; each target path ends with a separator.
                        if (s.ToLower().StartsWith("scan#"))
                        {
                            filderName = Path.GetFullPath(documentPathName) + SCAN_POSTFIX + Path.DirectorySeparatorChar;
                            DirectoryInfo di = new DirectoryInfo(filderName);
                            if (!di.Exists)
                            {
                                di.Create();
                            }
                        }
                        else if (s.ToLower().StartsWith("cadstl#") || s.ToLower().StartsWith("camproject#") || s.ToLower().StartsWith("machiningsetup#"))
                        {
                            filderName = Path.Combine(Path.GetFullPath(documentPathName), MACHINE_DATA) + Path.DirectorySeparatorChar;
                            DirectoryInfo di = new DirectoryInfo(filderName);
                            if (!di.Exists)
                            {
                                di.Create();
                            }
                        }
                        else
                        {
                            filderName = filderName + Path.DirectorySeparatorChar;
                        }

                        file = String.Empty;
                        try
                        {
                            file = _connector.GetFile(session, filderName, s, -1, false);
                        }
                        catch (FileDownloadException e)
                        {
                            _lastError = UtilMethods.GetErrorInfo(e);
                            //need to lock directory
                            UtilMethods.LockLoading(documentPathName, _connector.UserLogin, true);
                            result = false;
                        }
                        catch (Exception e)
                        {
                            _lastError = UtilMethods.GetErrorInfo(e);
                            result = false;
                        }

                        if (!String.IsNullOrEmpty(file))
                        {
                            string ext = Path.GetExtension(file);
                            if (!String.IsNullOrEmpty(ext))
                            {
                                ext = ext.ToLower();
                                // Zips are unpacked beside themselves; camproject zips go into a
                                // folder named after the zip, e.g. Machine Data\part_dmill.zip
                                // into Machine Data\part_dmill.
                                if (ext.Contains("zip"))
                                {
                                    string extractDir = Path.GetDirectoryName(file);
                                    if (s.ToLower().StartsWith("camproject#"))
                                    {
                                        extractDir = Path.Combine(extractDir, Path.GetFileNameWithoutExtension(file));
                                    }

                                    List<string> files = new List<string>();
                                    ZipUtil.UnZipFiles(file, extractDir, String.Empty, false, true, ref files);
                                    if (files.Count > 0)
                                    {
                                        deleteFiles.AddRange(files);
                                    }
                                }
                                else
                                {
                                    deleteFiles.Add(file);
                                }
                            }
                            else
                            {
                                deleteFiles.Add(file);
                            }
                        }
                    }

                    // Despite the list's name, files are only moved: a .dental file outside the
                    // item folder is moved in, or deleted if the item folder already has one with
                    // that name; every other file is left in place.
                    foreach (string src in deleteFiles)
                    {
                        try
                        {
                            string fileName = Path.GetFileName(src);
                            string sourceDir = Path.GetDirectoryName(src);
                            string ext = Path.GetExtension(src);

                            // The folder comparison is case-sensitive and ignores a trailing
                            // separator on the item path.
                            if (String.Compare(ext, ".dental", true) == 0 &&
                                String.Compare(sourceDir, documentPathName.TrimEnd("\\/".ToCharArray())) != 0 )
                            {
                                if (File.Exists(Path.Combine(documentPathName, fileName)))
                                {
                                    File.Delete(src);
                                }
                                else
                                {
                                    File.Move(src, Path.Combine(documentPathName, fileName));
                                }
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    // Target model is the .dental file beside the item folder, the same file
                    // CheckAndCreateDummyDentalModel creates.
                    string dental = Path.GetFullPath(Path.ChangeExtension(documentPathName, "dental"));
                    FileInfo dentalFI = new FileInfo(dental);

                    string[] candidates = Directory.GetFiles(Path.GetFullPath(documentPathName), "*_*.dental");
                    if (candidates != null && candidates.Length > 0)
                    {
                        string filePattern;
                        int index;
                        FileInfo fi;

                        // Looks for "_<stage>.dental" from the current stage downwards, e.g.
                        // "_manufacture.dental" first, then earlier stages; the first hit is
                        // copied if the target is missing or smaller, so an empty placeholder is
                        // always replaced. The search stops at the first hit even when nothing is
                        // copied, and never checks the stage with value 0.
                        while (stageType > 0)
                        {
                            filePattern = Path.ChangeExtension(String.Format("_{0}", stageType.ToString()), "dental").ToLower();
                            index = Array.FindIndex(candidates, delegate(string item)
                            {
                                return item.ToLower().EndsWith(filePattern);
                            });

                            if (index >= 0 && index < candidates.Length)
                            {
                                fi = new FileInfo(candidates[index]);
                                if ((dentalFI.Exists && fi.Exists && dentalFI.Length < fi.Length) || !dentalFI.Exists)
                                {
                                    try
                                    {
                                        File.Copy(candidates[index], dental, true);
                                    }
                                    catch
                                    {
                                    }
                                }
                                break;
                            }
                            stageType--;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Maps a task code prefix onto a stage, ignoring case: "cam#4" and "milling#3" both give
        /// Manufacture, never Mill; "completed#0" gives Complete; anything else gives Unknown.
        /// </summary>
        private StageType GetStage(string stage)
        {
            StageType stageType = StageType.Unknown;
            if (!String.IsNullOrEmpty(stage))
            {
                stage = stage.ToLower();

                if (stage.StartsWith("cad#"))
                {
                    stageType = StageType.Cad;
                }
                else if (stage.StartsWith("scanning#"))
                {
                    stageType = StageType.Scan;
                }
                else if (stage.StartsWith("cam#"))
                {
                    stageType = StageType.Manufacture;
                }
                else if (
                    stage.StartsWith("milling#") ||
                    stage.StartsWith("lbmanufacturing#") ||
                    stage.StartsWith("osmanufacturing#") ||
                    stage.StartsWith("qa#") ||
                    stage.StartsWith("packaging#")
                    )
                {
                    stageType = StageType.Manufacture;
                }
                else if (stage.StartsWith(COMPLETED_STAGE))
                {
                    stageType = StageType.Complete;
                }
            }
            return stageType;
        }

        private StageType GetStageFromStatus(string status)
        {
            StageType stageType = StageType.Unknown;

            if (!String.IsNullOrEmpty(status))
            {
                // Normalises case to match enum names, e.g. "MANUFACTURE" gives "Manufacture";
                // strings that are not enum names give Unknown.
                status = status.Substring(0, 1).ToUpper() + status.Substring(1).ToLower();
                if (Enum.IsDefined(typeof(StageType), status))
                {
                    stageType = (StageType)Enum.Parse(typeof(StageType), status);
                }
            }

            return stageType;
        }

        private bool IsNeedDownload(StageType stage)
        {
            // Only these four stages have documents to fetch.
            if (  stage == StageType.Scan
                    || stage == StageType.Cad
                    || stage == StageType.Mill
                    || stage == StageType.Manufacture)
            {
                return true;
            }
            return false;
        }

        private bool IsValid(StageType stage)
        {
            return stage != StageType.Unknown;
        }

        //Makes sure the file ends with a newline
        private void FixNL(String documentPathName)
        {
            if (!String.IsNullOrEmpty(documentPathName))
            {
                // Opened read/write; after the last byte is read the position is at the end, so
                // the writes below append.
                FileStream file = new FileStream(documentPathName, FileMode.OpenOrCreate);

                bool addZeroByte = false;
                bool addNewLine = false;

                // Last byte LF: nothing added; CR: LF added; anything else: CR and LF added.
                if (file.Seek(-1, SeekOrigin.End) != -1)
                {
                    byte c = Convert.ToByte(file.ReadByte());
                    if (c != 0x0A)
                    {
                        addNewLine = true;
                        if (c != 0x0D)
                        {
                            addZeroByte = true;
                        }
                    }
                }

                if (addZeroByte)
                {
                    file.WriteByte(Convert.ToByte('\r'));
                }

                if (addNewLine)
                {
                    file.WriteByte(Convert.ToByte('\n'));
                }

                file.Close();
            }
        }

        private bool BeginDownloadOrderItem(string orderItemTaskCode)
        {
            if (_eventNotifier != null)
            {
                try
                {
                    // An exception from the notifier is swallowed and the item is downloaded
                    // anyway.
                    return _eventNotifier.DownloadStarted(orderItemTaskCode);
                }
                catch
                {}
            }
            return true;
        }

        private bool EndDownloadOrderItem(string orderItemTaskCode)
        {
            if (_eventNotifier != null)
            {
                try
                {
                    // An exception from the notifier is swallowed and the batch goes on.
                    return _eventNotifier.DownloadFinished(orderItemTaskCode);
                }
                catch
                {}
            }
            return true;
        }

        private bool EndDownloadOrderItemList(int count)
        {
            if (_eventNotifier != null)
            {
                try
                {
                    // A notifier error is recorded, but the batch still starts.
                    return _eventNotifier.DownloadOrderItemsListFinished(count);
                }
                catch (Exception e)
                {
                    _lastError = UtilMethods.GetErrorInfo(e);
                }
            }
            return true;
        }

        private void DownloadOrderItems()
        {
            try
            {
                // Thread body; the finally block resets the shared state even after an abort.
                DownloadOrderItems(_downloadForStage, _eventNotifier);
            }
            finally
            {
                DownloadOrderItemsThreadCancelled();
            }
        }

        private void DownloadOrderItemsThreadCancelled()
        {
            // Clearing the thread field makes CanGo ignore the flag again and lets a new batch
            // start.
            if (_downloadThread != null)
            {
                _downloadThread = null;
            }
            _eventNotifier = null;

            // Progress data and the address cache are reset, so the next batch starts with an
            // empty cache.
            _downloadProcessData.Reset();

            lock (_addresses)
            {
                _addresses.Clear();
            }
        }

        private void CheckConnectionThreadCancelled()
        {
            if (_checkConnectionThread != null)
            {
                _checkConnectionThread = null;
            }
        }

        private bool CanGo()
        {
            // Takes the same monitor as SetDoDownload so the flag and the thread field are read
            // together.
            Monitor.Enter(_doDownload);
            // The flag stops a background batch; a direct call with none running always goes on.
            bool canGo = _downloadThread == null || _doDownload.IsSet();
            Monitor.Exit(_doDownload);
            return canGo;
        }

        private bool IsConnectionInited()
        {
            // Blocks up to two minutes while the check runs; returns at once when no check thread
            // exists.
            return _checkConnectionThread == null || _initConnectionEvent.WaitOne(_waitThreadStopPeriod);
        }

        private bool SetDoDownload(bool doDownload)
        {
            // Does not wait: if another thread holds the monitor, this returns false and the flag
            // is left unchanged.
            if (Monitor.TryEnter(_doDownload))
            {
                if (doDownload)
                    _doDownload.Set();
                else
                    _doDownload.Unset();
                Monitor.Exit(_doDownload);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Directory matches no case in GetOrderItemPath, which then returns RealPath unchanged.
        /// </summary>
        private enum FileType { Model, Details, Setup, Lock, Directory, SubDirectory }

        /// <summary>
        /// Builds paths under _pathLocator.RealPath using the value of the _namePattern keyword as
        /// the item name, falling back to the task code when that keyword is missing. E.g. RealPath
        /// C:\Lab\Acme and value item#12 give Details C:\Lab\Acme\item#12\details.xml, Model
        /// C:\Lab\Acme\item#12.dental and Lock C:\Lab\Acme\item#12.dental.lock. A keyword that
        /// exists but is empty makes the name empty.
        /// </summary>
        private bool GetOrderItemPath(string orderItemId, FileType fileType, out string orderItemIdPath)
        {
            orderItemIdPath = String.Empty;

            if (!String.IsNullOrEmpty(orderItemId))
            {
                Regex itemPattern = new Regex(@"(.+)\#(\d+)", RegexOptions.Compiled);
                Match itemMatch = itemPattern.Match(orderItemId);
                if (itemMatch.Success)
                {
                    orderItemIdPath = this._pathLocator.RealPath;

                    String fileName;
                    if (!String.IsNullOrEmpty(this._namePattern))
                    {
                        fileName = String.Empty;
                        if (this._pathLocator.AddKeywords.TryGetValue(this._namePattern, out fileName))
                        {
                            orderItemId = fileName;
                        }
                        else if (this._pathLocator.BaseKeywords.TryGetValue(this._namePattern, out fileName))
                        {
                            orderItemId = fileName;
                        }
                    }

                    switch (fileType)
                    {
                        case FileType.Details:
                            orderItemIdPath = Path.Combine(orderItemIdPath, orderItemId);
                            orderItemIdPath = Path.Combine(orderItemIdPath, "details.xml");
                            break;
                        case FileType.Setup:
                            orderItemIdPath = Path.Combine(orderItemIdPath, orderItemId);
                            orderItemIdPath = Path.Combine(orderItemIdPath, "setup.xml");
                            break;
                        case FileType.Model:
                            orderItemIdPath = Path.Combine(orderItemIdPath, orderItemId);
                            orderItemIdPath = Path.ChangeExtension(orderItemIdPath, "dental");
                            break;
                        case FileType.Lock:
                            orderItemIdPath = Path.Combine(orderItemIdPath, orderItemId);
                            orderItemIdPath = Path.ChangeExtension(orderItemIdPath, "dental.lock");
                            break;
                        case FileType.SubDirectory:
                            orderItemIdPath = Path.Combine(orderItemIdPath, orderItemId);
                            break;
                    }
                }
            }

            return !String.IsNullOrEmpty(orderItemIdPath);
        }

        /// <summary>
        /// Fills the Customer, CustomerAddress and DeliveryAddress keywords for an item. Customer
        /// codes among the item's parents give the customer address; codes among its associates,
        /// plus Item.Delivery_Address, give the delivery address. Cached details are used when any
        /// of them is cached; otherwise all codes are fetched once and cached. Returns true when
        /// keywords were set.
        /// </summary>
        private bool InitCustomerDetails(AlbeVoConnectorSession session, string orderItemId)
        {
            // Called before customer values are refilled; the code below appends to the current
            // values.
            _pathLocator.TidyUpBaseKeywords();

            bool retVal = false;

            if (!String.IsNullOrEmpty(orderItemId))
            {
                Regex itemPattern = new Regex(@"(.+)\#(\d+)", RegexOptions.Compiled);
                Match itemMatch = itemPattern.Match(orderItemId);

                if (!itemMatch.Success)
                {
                    _lastError = String.Format(Messages.TASK_ITEM_ID_INCORRECT, orderItemId);
                    return false;
                }

                if (CheckConnector() && CanGo())
                {
                    try
                    {
                        Field[][] responseData = null;
                        _connector.Call(session, service =>
                        {
                            responseData = service.GetTasks(new string[] { orderItemId }, new string[] { "associates", "parentTasks", "Item.Delivery_Address" });
                        });

                        var addressesToCheck = new List<string>();
                        var restertDetailsToCheck = new List<string>();
                        var allAdresses = new Dictionary<string, string>();
                        AddressDetails addressDetails = null;
                        AddressDetails restartAddressDetails = null;

                        if (responseData != null && responseData.Length > 0)
                        {
                            // CustomerCode
                            string[] parents = AlbeVoConnector.GetFieldValue<string[]>(responseData[0], "parentTasks");
                            if (parents != null)
                            {
                                string[] items = Array.FindAll(parents, item => { return item.ToLower().StartsWith("customer#"); });
                                if (items != null && items.Length > 0)
                                {
                                    addressesToCheck.AddRange(items);
                                    lock (_addresses)
                                    {
                                        foreach (string item in items)
                                        {
                                            allAdresses[item] = item;
                                            // Only the first cached parent customer is used.
                                            if (addressDetails == null)
                                                _addresses.TryGetValue(item, out addressDetails);
                                        }
                                    }
                                }
                            }

                            // Restart?
                            string[] associates = AlbeVoConnector.GetFieldValue<string[]>(responseData[0], "associates");
                            if (associates != null)
                            {
                                string[] items = Array.FindAll(associates, item => { return item.ToLower().StartsWith("customer#"); });
                                if (items != null && items.Length > 0)
                                {
                                    restertDetailsToCheck.AddRange(items);
                                    lock (_addresses)
                                    {
                                        foreach (string item in items)
                                        {
                                            allAdresses[item] = item;
                                            if (restartAddressDetails == null)
                                                _addresses.TryGetValue(item, out restartAddressDetails);
                                        }
                                    }
                                }
                            }

                            string customerCode = AlbeVoConnector.GetFieldValue<string>(responseData[0], "Item.Delivery_Address");
                            if (!String.IsNullOrEmpty(customerCode))
                            {
                                restertDetailsToCheck.Add(customerCode);
                                allAdresses[customerCode] = customerCode;

                                // Already fount in hash
                                if (restartAddressDetails == null)
                                {
                                    lock (_addresses)
                                    {
                                        _addresses.TryGetValue(customerCode, out restartAddressDetails);
                                    }
                                }
                            }

                            // If any code is in the cache, no request is made, even for codes that
                            // are not cached.
                            if (addressDetails != null || restartAddressDetails != null)
                            {
                                if (addressDetails != null)
                                {
                                    _pathLocator.BaseKeywords["Customer"] = addressDetails.Title;
                                    _pathLocator.BaseKeywords["CustomerAddress"] = _pathLocator.BaseKeywords["CustomerAddress"] + addressDetails.AddressString;
                                }
                                if (restartAddressDetails != null)
                                {
                                    // The delivery customer's title is used only when no parent
                                    // customer gave one.
                                    if (String.IsNullOrEmpty(_pathLocator.BaseKeywords["Customer"]))
                                        _pathLocator.BaseKeywords["Customer"] = restartAddressDetails.Title;

                                    _pathLocator.BaseKeywords["DeliveryAddress"] = _pathLocator.BaseKeywords["DeliveryAddress"] + restartAddressDetails.AddressString;
                                }
                                else if (addressDetails != null)
                                {
                                    _pathLocator.BaseKeywords["DeliveryAddress"] = _pathLocator.BaseKeywords["DeliveryAddress"] + addressDetails.AddressString;
                                }
                                retVal = true;

                                _pathLocator.UpdatePathChunks();
                            }
                            else if (allAdresses.Count > 0)
                            {
                                // One request fetches title and address fields for every customer
                                // code collected above.
                                _connector.Call(session, service =>
                                {
                                    responseData = service.GetTasks(allAdresses.Keys.ToArray(),
                                        new string[] {"taskCode", "Title", "Customer.Address_L1", "Customer.Address_L2",
                                            "Customer.Address_Town", "Customer.Address_ZIP", "Customer.Address_Country", "Customer.Phone"});
                                });

                                if (responseData != null && responseData.Length > 0)
                                {
                                    foreach (Field[] fa in responseData)
                                    {
                                        string taskCode = AlbeVoConnector.GetFieldValue<string>(fa, "taskCode");

                                        // Parent customers set Customer and CustomerAddress;
                                        // continue keeps the same code from also being used as a
                                        // delivery address.
                                        if (addressesToCheck.FindIndex(item => { return String.Compare(taskCode, item, true) == 0; }) >= 0)
                                        {
                                            _pathLocator.BaseKeywords["Customer"] = AlbeVoConnector.GetFieldValue<string>(fa, "title");
                                            _pathLocator.BaseKeywords["CustomerAddress"] = _pathLocator.BaseKeywords["CustomerAddress"] + AddressDetails.GetAddress(fa);
                                            lock (_addresses)
                                            {
                                                _addresses[taskCode] = new AddressDetails(fa);
                                            }
                                            continue;
                                        }

                                        if (restertDetailsToCheck.FindIndex(item => { return String.Compare(taskCode, item, true) == 0; }) >= 0)
                                        {
                                            if (String.IsNullOrEmpty(_pathLocator.BaseKeywords["Customer"]))
                                                _pathLocator.BaseKeywords["Customer"] = AlbeVoConnector.GetFieldValue<string>(fa, "title");

                                            _pathLocator.BaseKeywords["DeliveryAddress"] = _pathLocator.BaseKeywords["DeliveryAddress"] + AddressDetails.GetAddress(fa);
                                            lock (_addresses)
                                            {
                                                _addresses[taskCode] = new AddressDetails(fa);
                                            }
                                        }
                                    }

                                    // On this path only, a missing delivery address copies the
                                    // customer address.
                                    if (String.IsNullOrEmpty(_pathLocator.BaseKeywords["DeliveryAddress"]))
                                    {
                                        _pathLocator.BaseKeywords["DeliveryAddress"] = _pathLocator.BaseKeywords["CustomerAddress"];
                                    }

                                    retVal = true;

                                    _pathLocator.UpdatePathChunks();
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _lastError = UtilMethods.GetErrorInfo(e);
                    }
                }
            }

            return retVal;
        }

        private string GetDefaultValue(string val, string valName)
        {
            if (String.IsNullOrEmpty(val) && !String.IsNullOrEmpty(valName))
            {
                // Only NeededByDate gets a default, and only when its value is empty.
                if (String.Compare(valName, "NeededByDate", true) == 0)
                {
                    return "ASAP";
                }
            }
            return val;
        }

        /// <summary>
        /// Decides whether an item already on disk needs its details rewritten by comparing the
        /// UpdatedDate stored in its details with the latest date on the server. No stored date
        /// means an update is needed; an empty server response means no update. stage receives the
        /// current stage code when the server answered.
        /// </summary>
        private bool OrderItemNeedUpdate(AlbeVoConnectorSession session, string orderItemId, string path, out string stage)
        {
            bool retVal = true;

            string xmlOrderItemUpdatedDate = UtilMethods.GetDetailsValue("UpdatedDate", path);
            stage = String.Empty;

            if (!String.IsNullOrEmpty(xmlOrderItemUpdatedDate))
            {
                Field[][] responseData = null;
                _connector.Call(session, service =>
                {
                    responseData = service.GetTasksFromHierarchy(orderItemId, new string[] { "taskCode", "status", "updateddate" }, -1, false, null);
                });

                DateTime tcOrderItemUpdatedDate = DateTime.MinValue;
                if (GetOrderItemUpdatedDateAndStage(responseData, out tcOrderItemUpdatedDate, out stage))
                {
                    // Both dates are compared as strings formatted by UtilMethods.GetString, so
                    // equal text means unchanged.
                    retVal = String.Compare(
                        UtilMethods.GetString(tcOrderItemUpdatedDate, "UpdatedDate"),
                        xmlOrderItemUpdatedDate) != 0;
                }
                else
                {
                    retVal = false;
                }
            }

            return retVal;
        }


        /// <summary>
        /// Scans hierarchy rows for the latest UpdatedDate and the current stage. A row with status
        /// 2 whose code is not job#, item# or order# sets the stage to its code; an item# row with
        /// status 3 sets "completed#0"; the last such row in response order wins. E.g. item#5
        /// (status 1, date D1) and scanning#8 (status 2, date D2 &gt; D1) give stage "scanning#8"
        /// and date D2. Returns true whenever any rows came back.
        /// </summary>
        private bool GetOrderItemUpdatedDateAndStage(Field[][] responseData, out DateTime updatedDate, out string stage)
        {
            updatedDate = DateTime.MinValue;
            stage = String.Empty;

            if (responseData != null && responseData.Length > 0)
            {
                foreach (var row in responseData)
                {
                    string code = AlbeVoConnector.GetFieldValue<string>(row, "TaskCode");
                    if (!String.IsNullOrEmpty(code))
                    {
                        code = code.ToLower();
                        byte status = AlbeVoConnector.GetFieldValue<byte>(row, "Status");

                        if (!code.StartsWith("job#") &&
                            !code.StartsWith("item#") &&
                            !code.StartsWith("order#"))
                        {
                            if (status == 2)
                            {
                                stage = code;
                            }
                        }
                        else if (code.StartsWith("item#") && status == 3)
                        {
                            stage = "completed#0";
                        }

                        DateTime tmpDate = AlbeVoConnector.GetFieldValue<DateTime>(row, "UpdatedDate");
                        if (tmpDate > updatedDate)
                        {
                            updatedDate = tmpDate;
                        }
                    }
                }
                return true;
            }

            return false;
        }
        #endregion

        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Called during COM registration and hands the registry key to AssemblyRegistry.
            AssemblyRegistry.RegisterClass(key);
        }

        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            // Called during COM unregistration and hands the registry key to AssemblyRegistry.
            AssemblyRegistry.UnregisterClass(key);
        }
    }

}
