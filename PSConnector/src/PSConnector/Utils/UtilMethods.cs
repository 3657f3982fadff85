/*
 * Static helpers for order items kept on disk. A lock file beside the item path stores the owner's
 * name. IsLocked, LockedByString and Lock all derive its path the same way, so they agree on which
 * file they test, read, create and delete. Values are read from a details.xml file through a
 * case-insensitive XPath context and updated in place by UpdateDetailsGroup, and the first line of
 * a status file is parsed into StageType. Most methods swallow exceptions and return a default
 * (false, empty or StageType.Unknown) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using PSConnector.Interfaces;

namespace PSConnector.Utils
{
    /// <summary>
    /// All members are static; the only state is materialNamesMap, a public static field, so any
    /// change to it affects every later VerifyValue call.
    /// </summary>
    public class UtilMethods
    {
        /// <summary>
        /// Keys are matched ignoring case, so "cocr" and "CoCr" both map to "Chrome Cobalt"; names
        /// not listed pass through VerifyValue unchanged.
        /// </summary>
        public static Dictionary<string, string> materialNamesMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Zirconia", "Zirconium"},
            { "Titanium", "Titanium"},
            { "CoCr", "Chrome Cobalt"},
        };

        /// <summary>
        /// Prefix written into the lock file by LockLoading; Lock accepts an owner with or without
        /// it as the same user.
        /// </summary>
        public const string LOADING_BY = "Loading by ";
        public static string GetErrorInfo(Exception ex)
        {
            // Walks the InnerException chain outermost first, one line per message; a null
            // exception gives an empty string.
            StringBuilder sb = new StringBuilder(1024);

            while (ex != null)
            {
                sb.AppendLine(ex.Message);
                ex = ex.InnerException;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Null gives an empty string, DateTime values get one of two fixed formats chosen by
        /// valName, and anything else uses its own ToString.
        /// </summary>
        public static string GetString(Object val, string valName)
        {
            if (null != val)
            {
                if (typeof(System.DateTime) == val.GetType())
                {
                    // valName is lowercased before the comparison, so "UpdatedDate" and
                    // "UPDATEDDATE" also take the full date-time branch.
                    if (0 == String.Compare(valName.ToLower(), "updateddate"))
                    {    
                        //date-time            DateTime  String (following the pattern "u") Linux
                        DateTime dt = (DateTime)val;
                        // The "u" pattern writes the value as stored with a trailing Z; it does
                        // not convert to UTC first.
                        return dt.ToString("u");
                    }
                    else
                    {

                        //To make sure that date - time only (as is) was sent by any service:
                        //when reading a date - time value override ToString method with a pattern that has date but not time.
                        DateTime dt = (DateTime)val;
                        // ToLocalTime treats an Unspecified kind as UTC, so the shown day can
                        // shift: a UTC value late in the evening prints as the next day in a zone
                        // ahead of UTC. The quoted slashes stay literal whatever the culture's
                        // date separator is.
                        return dt.ToLocalTime().ToString("dd'/'MM'/'yyyy");
                    }
                }
                else
                    return val.ToString();
            }

            return String.Empty;
        }

        public static bool IsLocked(string orderItemRootPath)
        {
            // ChangeExtension swaps the last segment's extension, so "orders/item1" and
            // "orders/item1.xml" both map to "orders/item1.dental.lock".
            string lockFileName = Path.GetFullPath(Path.ChangeExtension(orderItemRootPath, @"dental.lock"));

            return File.Exists(lockFileName);
        }//end IsLocked()

        public static string LockedByString(string orderItemRootPath)
        {
            string lockedBy = String.Empty;

            string lockFileName = Path.GetFullPath(Path.ChangeExtension(orderItemRootPath, @"dental.lock"));
            if (File.Exists(lockFileName))
            {
                FileInfo fiLockFile = new FileInfo(lockFileName);
                using (StreamReader sr = fiLockFile.OpenText())
                {
                    // Lock writes the name with no newline, so the first line is the whole owner
                    // string; an empty lock file yields null, which matches no user.
                    lockedBy = sr.ReadLine();
                }
            }

            return lockedBy;
        }//end LockedByString()

        public static bool LockLoading(string orderItemRootPath, string userName, bool bYes)
        {
            // Passes the prefixed name as the owner, so the file records "Loading by " plus the
            // user; a later Lock with the plain name still matches it.
            return Lock(orderItemRootPath, LOADING_BY + userName, bYes);
        }//end LockLoading()

        /// <summary>
        /// With bYes true it takes the lock or confirms the caller already holds it; with bYes
        /// false it releases the lock only for its recorded owner. The result is true only when the
        /// caller holds the lock (bYes true) or has just released it (bYes false).
        /// </summary>
        public static bool Lock(string orderItemRootPath, string userName, bool bYes)
        {
            try
            {
                string lockFileName = Path.GetFullPath(Path.ChangeExtension(orderItemRootPath, @"dental.lock"));

                if (bYes)
                {
                    if (!IsLocked(orderItemRootPath))
                    {
                        // The owner name is written as UTF-8 without a byte order mark, so
                        // LockedByString reads back exactly the string given.
                        FileStream fs = File.Create(lockFileName);
                        byte[] byteUserName = (new UTF8Encoding(false)).GetBytes(userName);
                        fs.Write(byteUserName, 0, byteUserName.Length);
                        fs.Close();
                        return true;
                    }
                    else
                    {
                        string lockedBy = LockedByString(orderItemRootPath);
                        string loadingUser = LOADING_BY + userName;
                        // A lock held by this user, plain or loading, counts as success, so taking
                        // the lock again is harmless. Another owner falls through to false.
                        if (0 == String.Compare(lockedBy, loadingUser, true) || 0 == String.Compare(lockedBy, userName, true))
                            return true;
                    }
                }
                else
                {
                    // Releasing when no lock file exists falls through to false.
                    if (!bYes && IsLocked(orderItemRootPath))
                    {
                        string lockedBy = LockedByString(orderItemRootPath);
                        string loadingUser = LOADING_BY + userName;
                        if (0 == String.Compare(userName, lockedBy, true) || (0 == String.Compare(loadingUser, lockedBy, true)))
                        {
                            // Another user's lock is left in place and the call returns false.
                            File.Delete(lockFileName);
                            return true;
                        }
                    }
                }
            }
            catch { }

            // Reached on any exception, on a lock held by someone else, or on releasing with no
            // lock present.
            return false;
        }

        /// <summary>
        /// Finds the Groups element with ID a_groupID under the root's autofillin child and creates
        /// it if absent. In the Group child of that Groups whose Value equals a_keywords[a_groupID]
        /// (appended if none has it), sets the Value of each Details whose ID is a key, then
        /// appends Details for keys not found. Names, IDs and values are compared ignoring case.
        /// Returns true when the file was changed and saved. a_errorMsg is cleared on entry and
        /// gets the outermost exception message on failure.
        /// </summary>
        public static bool UpdateDetailsGroup(string a_detailsXML, Dictionary<string, string> a_keywords, string a_groupID, ref string a_errorMsg)
        {
            a_errorMsg = String.Empty;

            // A null dictionary or empty path or group ID returns false without touching
            // a_errorMsg beyond clearing it.
            if (String.IsNullOrEmpty(a_detailsXML) || String.IsNullOrEmpty(a_groupID) || null == a_keywords)
                return false;

            if (!a_keywords.ContainsKey(a_groupID))
                return false;

            try
            {
                if (File.Exists(a_detailsXML))
                {
                    string materialValue = String.Empty;

                    // materialValue is the Value that identifies the Group element under the
                    // chosen Groups.
                    if (!a_keywords.TryGetValue(a_groupID, out materialValue))
                        return false;

                    // Set by any matched or appended node; only then is the file rewritten.
                    bool PerformSave = false;

                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, DTDs and external entities are not fetched while the file
                    // loads.
                    xDoc.XmlResolver = null;
                    xDoc.Load(a_detailsXML);

                    var nav = xDoc.CreateNavigator();

                    bool bCreateGroup = true;
                    // From the document root, the first move reaches the root's first child and
                    // the second its first child, so the loop scans the children of that first
                    // node.
                    if (nav.MoveToFirstChild() && nav.MoveToFirstChild())
                    {
                        do
                        {
                            // Element names are compared after lowercasing, so "AutoFillIn" also
                            // matches.
                            if (0 == String.Compare(nav.Name.ToLower(), "autofillin"))
                            {
                                if (nav.MoveToFirstChild())
                                {
                                    do
                                    {
                                        // MoveToAttribute moves onto the attribute; MoveToParent
                                        // below steps back to the element so MoveToNext keeps
                                        // walking siblings.
                                        if (0 == String.Compare(nav.Name, "Groups", true) && nav.MoveToAttribute("ID", String.Empty))
                                        {
                                            string idValue = nav.Value;
                                            nav.MoveToParent();
                                            if (0 == String.Compare(idValue, a_groupID, true))
                                            {
                                                bCreateGroup = false;
                                                break;
                                            }
                                        }
                                    } while (nav.MoveToNext());

                                    // No match left the navigator on the last child, so it steps
                                    // back up to autofillin before appending there. If autofillin
                                    // has no children it is already there.
                                    if (bCreateGroup)
                                        nav.MoveToParent();
                                }

                                if (!bCreateGroup)
                                    break;

                                // AppendChild adds the new Groups as the last child of autofillin,
                                // which is why walking to the last sibling lands on it.
                                using (XmlWriter xWriter = nav.AppendChild())
                                {
                                    xWriter.WriteStartElement("Groups");
                                    xWriter.WriteAttributeString("ID", a_groupID);
                                    xWriter.WriteEndElement();
                                    xWriter.Close();
                                }

                                if (!nav.MoveToFirstChild())
                                    break;
                                else
                                {
                                    // Empty body: the loop only advances to the last child, the
                                    // Groups just written.
                                    do
                                    {
                                    } while (nav.MoveToNext());
                                }

                                break;
                            }
                        } while (nav.MoveToNext());

                        // A case-insensitive copy lets IDs match ignoring case and lets matched
                        // keys be removed without touching the caller's dictionary. Keys that
                        // differ only in case make this constructor throw, which ends in the
                        // catch. The copy still holds a_groupID itself, so it is matched or
                        // appended as a Details like any other key.
                        Dictionary<string, string> keywords = new Dictionary<string, string>(a_keywords, StringComparer.OrdinalIgnoreCase);
                        string currentValue;
                        // Only when the navigator ended on a Groups element whose ID still matches
                        // does any update happen; otherwise nothing is saved and false is
                        // returned.
                        if (0 == String.Compare(nav.Name.ToLower(), "groups"))
                        {
                            var group = nav.CreateNavigator();
                            if (group.MoveToAttribute("ID", String.Empty) && 0 == String.Compare(group.Value, a_groupID, true))
                            {
                                var groupWithDetails = nav.CreateNavigator();
                                var groupWithDetails1 = nav.CreateNavigator();
                                bool bGroupFound = false;
                                if (groupWithDetails.MoveToFirstChild())
                                {
                                    // The Group of this material may be any child of Groups.
                                    do
                                    {
                                        groupWithDetails1 = groupWithDetails.CreateNavigator();
                                        // A clone tests the Value attribute so groupWithDetails
                                        // stays on the element; the loop stops on the first child
                                        // whose Value equals the material ignoring case.
                                        bGroupFound = groupWithDetails1.MoveToAttribute("Value", String.Empty) && 0 == String.Compare(groupWithDetails1.Value, materialValue, true);
                                    } while (!bGroupFound && groupWithDetails.MoveToNext());

                                    if (bGroupFound)
                                    {
                                        if (groupWithDetails.MoveToFirstChild())
                                        {
                                            do
                                            {
                                                var detailNode = groupWithDetails.CreateNavigator();
                                                // Children without an ID attribute are skipped and
                                                // keep their values.
                                                if (detailNode.MoveToAttribute("ID", String.Empty))
                                                {
                                                    string key = detailNode.Value;
                                                    if (keywords.TryGetValue(key, out currentValue))
                                                    {
                                                        detailNode = groupWithDetails.CreateNavigator();
                                                        // A fresh clone is needed because the first one was
                                                        // left on the ID attribute. A Details whose ID
                                                        // matches but which has no Value attribute is not
                                                        // updated, and its key stays to be appended as a new
                                                        // Details.
                                                        if (detailNode.MoveToAttribute("Value", String.Empty))
                                                        {
                                                            // Any matched Details counts as a change even if its
                                                            // value is already equal, so the file is still
                                                            // rewritten. Removing the key means a later
                                                            // duplicate ID is left as it is.
                                                            detailNode.SetValue(currentValue);
                                                            PerformSave = true;
                                                            keywords.Remove(key);
                                                        }
                                                    }
                                                }//end for current node text box
                                            } while (groupWithDetails.MoveToNext());

                                            // Back on the Group, so missing details are appended to it.
                                            groupWithDetails.MoveToParent();
                                        }//end for all details nodes
                                    }
                                    else
                                    {
                                        // The search ended on Groups' last child; stepping up lets
                                        // the new Group be appended to Groups. If Groups had no
                                        // children the navigator never left it.
                                        groupWithDetails.MoveToParent();
                                    }
                                }

                                if (!bGroupFound)
                                {
                                    // No Group has this material, so one is appended to Groups and
                                    // then entered, and all keys become Details under it.
                                    using (XmlWriter xWriter = groupWithDetails.AppendChild())
                                    {
                                        xWriter.WriteStartElement("Group");
                                        xWriter.WriteAttributeString("Value", materialValue);
                                        PerformSave = true;
                                        xWriter.WriteEndElement();
                                        xWriter.Close();
                                    }

                                    groupWithDetails.MoveToFirstChild();
                                    while (groupWithDetails.MoveToNext())
                                    {
                                    }
                                }//end if group without details

                                // New Details are appended only when the navigator is on an
                                // element named group ignoring case, so a matched child with
                                // another name gets updates but no new Details.
                                if (keywords.Count > 0 && 0 == String.Compare(groupWithDetails.Name.ToLower(), "group"))
                                {
                                    foreach (var detailAttribute in keywords.Keys)
                                    {
                                        using (XmlWriter xWriter = groupWithDetails.AppendChild())
                                        {
                                            xWriter.WriteStartElement("Details");
                                            xWriter.WriteAttributeString("ID", detailAttribute);
                                            xWriter.WriteAttributeString("Value", keywords[detailAttribute]);
                                            PerformSave = true;
                                            xWriter.WriteEndElement();
                                            xWriter.Close();
                                        }//end for persisting to XML from C#
                                    }
                                }//end if missing details
                            }
                        }
                        if (PerformSave)
                        {
                            // CloseOutput releases the file when the writer is disposed; UTF-8
                            // without a byte order mark and indentation are used for the rewritten
                            // file.
                            using (XmlWriter xWriter = XmlWriter.Create(a_detailsXML, new XmlWriterSettings() { Encoding = new UTF8Encoding(false), CloseOutput = true, Indent = true }))
                            {
                                xDoc.Save(xWriter);
                            }//close the xml file
                            return true;
                        }//end if any change perform to save the changes in the XML
                    }//end if we have possible groups and details
                }//end if details xml exists
            }//end try
            catch (Exception ex)
            {
                // Any exception, including from loading, navigating or saving, ends here and the
                // method returns false.
                a_errorMsg = ex.Message;
            }

            return false;
        }//end UpdateDetailsGroup()

        /// <summary>
        /// Parses a stage name ignoring case, giving Unknown and false on null, empty or unparsable
        /// input.
        /// </summary>
        public static bool GetStage(string a_stringStage, out StageType a_enumStage)
        {
            a_enumStage = StageType.Unknown;
            if (!String.IsNullOrEmpty(a_stringStage))
            {
                try
                {
                    // Enum.Parse also accepts numeric strings, so "7" succeeds even if no
                    // StageType member has that value.
                    a_enumStage = (StageType)Enum.Parse(typeof(StageType), a_stringStage, true);
                    return true;
                }
                catch
                { }
            }

            return false;
        }

        /// <summary>
        /// An empty path returns an empty string without touching the file system.
        /// </summary>
        public static string GetDetailsValue(string a_name, string a_path)
        {
            if (!String.IsNullOrEmpty(a_path))
                return GetDetailsValue(a_name, new FileInfo(a_path));
            else
                return String.Empty;
        }//end GetDetailsValue()

        public static string GetDetailsValue(string a_name, FileInfo a_fi)
        {
            string result = String.Empty;

            try
            {
                if (!String.IsNullOrEmpty(a_name) && null != a_fi)
                {
                    string filePath = a_fi.FullName;

                    // A directory is replaced by the details.xml inside it; if there is none, the
                    // result stays empty.
                    if ((a_fi.Attributes & (FileAttributes.Directory)) == (FileAttributes.Directory))
                    {
                        FileInfo[] foundFiles = new DirectoryInfo(a_fi.FullName).GetFiles("details.xml");
                        if (null != foundFiles && foundFiles.Length > 0)
                            a_fi = foundFiles[0];
                        else
                            a_fi = null;
                    }//end if we got path instead of file

                    if (null != a_fi)
                    {
                        if (a_fi.Exists)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.Load(a_fi.FullName);

                            // The lowercased name goes after "details/" as the argument of the
                            // context's fnd function; SelectSingleNode takes the first node in
                            // document order for which it holds, and its InnerText is the result.
                            var context = CaseInsensetiveContext.GetInstance(doc);

                            XmlNode curNode = doc.SelectSingleNode(string.Format("//*[f:fnd('details/{0}')]", a_name.ToLowerInvariant()), context);
                            if (null != curNode)
                                result = curNode.InnerText;
                        }//end if we got the XML details
                    }//end if we got path to the XML file
                }//end if we got inputs
            }
            catch
            { }

            // Any exception leaves the empty string as the result.
            return result;
        }//end GetDetailsValue()

        public static Dictionary<string, string>
                    GetDetailsValues(string[] a_names, FileInfo a_fi)
        {
            Dictionary<string, string> result =
                    new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                // Null or empty names, or a null file, give an empty dictionary.
                if (null != a_names && a_names.Length > 0 && null != a_fi)
                {
                    string filePath = a_fi.FullName;

                    if ((a_fi.Attributes & (FileAttributes.Directory)) == (FileAttributes.Directory))
                    {
                        FileInfo[] foundFiles = new DirectoryInfo(a_fi.FullName).GetFiles("details.xml");
                        if (null != foundFiles && foundFiles.Length > 0)
                            a_fi = foundFiles[0];
                        else
                            a_fi = null;
                    }//end if we got path instead of file

                    if (null != a_fi)
                    {
                        if (a_fi.Exists)
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.Load(a_fi.FullName);

                            var context = CaseInsensetiveContext.GetInstance(doc);

                            foreach (string curName in a_names)
                            {
                                // Each name is queried on its own; names with no matching node are
                                // absent from the result, and names differing only in case share
                                // one entry.
                                XmlNode curNode = doc.SelectSingleNode(string.Format("//*[f:fnd('details/{0}')]", curName.ToLowerInvariant()), context);
                                if (null != curNode)
                                    result[curName] = curNode.InnerText;
                            }//end for all names
                        }//end if we got the XML details
                    }//end if we got path to the XML file
                }//end if we got inputs
            }
            catch
            { }

            // If a later query throws, the entries already found are still returned.
            return result;
        }//end GetDetailsValues()

        /// <summary>
        /// Accepts the status file itself or a directory holding a file named "status", and reads
        /// the stage from its first line.
        /// </summary>
        public static StageType GetStage(string path)
        {
            StageType result = StageType.Unknown;

            try
            {
                if (!String.IsNullOrEmpty(path))
                {
                    FileInfo fi = new FileInfo(path);

                    if ((fi.Attributes & (FileAttributes.Directory)) == (FileAttributes.Directory))
                    {
                        FileInfo[] foundFiles = new DirectoryInfo(fi.FullName).GetFiles("status");
                        if (null != foundFiles && foundFiles.Length > 0)
                            fi = foundFiles[0];
                        else
                            fi = null;
                    }//end if we got path instead of file

                    if (null != fi)
                    {
                        if (fi.Exists)
                        {
                            using (StreamReader sr = fi.OpenText())
                            {
                                // Only the first line counts; surrounding spaces are kept, so "
                                // ready" matches no name and gives Unknown.
                                string status = sr.ReadLine();

                                if (!String.IsNullOrEmpty(status))
                                {
                                    status = status.ToLower();
                                    string[] enumValues = Enum.GetNames(typeof(StageType));
                                    // Unlike the out-parameter overload, the line must equal a
                                    // member name ignoring case, so numeric text like "2" is
                                    // rejected and gives Unknown.
                                    if (Array.FindIndex(enumValues, delegate(string name) { return (name.ToLower() == status); }) >= 0)
                                        result = (StageType)Enum.Parse(typeof(StageType), status, true);
                                }
                            }
                        }//end if we got the status file
                    }//end if we got path to the status file
                }//end if we got inputs
            }
            catch
            { }

            return result;
        }

        public static string VerifyValue(string name, string val)
        {
            string result;

            // Only a field named Material (any case) is mapped: VerifyValue("material", "cocr")
            // returns "Chrome Cobalt", while other fields return val unchanged.
            if (0 == String.Compare(name, "Material", true) && materialNamesMap.TryGetValue(val, out result))
                val = result;

            return val;
        }
    }//end class UtilMethods
}//end namespace PSConnector.Utils
