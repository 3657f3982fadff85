/*
 * Builds restoration settings for one tooth by turning a tooth number into an index from 0 to 31
 * and parsing a free-text restoration description into a numeric restoration code, optional
 * library, group and item parts, and bridge and type values. The constructor sets the tooth.
 * SetRestoration looks the description up in a case-insensitive table. If there is no exact hit,
 * it matches a key as a prefix and hands the rest of the text to ProcessType. SetBridgeType reads
 * the stored code, so it does nothing until SetRestoration has set a code other than 0 or 11.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PSConnector.Utils
{
    internal class RestorationData
    {
        #region Constants ---------------------------------------------------------------------------------------------

        /// <summary>
        /// Tooth numbers map to consecutive indices in the order 18 down to 11, 21 up to 28, 48
        /// down to 41, then 31 up to 38, so 41 gives 23 and 31 gives 24.
        /// </summary>
        private static Dictionary<int, int> _teethMap = new Dictionary<int, int>()
        {
            {-1, -1},//unknown
            //Region: 18-28
            {18, 0 },
            {17, 1 },
            {16, 2 },
            {15, 3 },
            {14, 4 },
            {13, 5 },
            {12, 6 },
            {11, 7 },
            {21, 8 },
            {22, 9 },
            {23, 10 },
            {24, 11 },
            {25, 12 },
            {26, 13 },
            {27, 14 },
            {28, 15 },
            //Region: 41-48
            {48, 16 },
            {47, 17 },
            {46, 18 },
            {45, 19 },
            {44, 20 },
            {43, 21 },
            {42, 22 },
            {41, 23 },
            //Region: 31-38
            {31, 24 },
            {32, 25 },
            {33, 26 },
            {34, 27 },
            {35, 28 },
            {36, 29 },
            {37, 30 },
            {38, 31 }
        };

        /// <summary>
        /// Each key maps to a restoration code and a display name. Both abutment keys share code 7.
        /// "Dental Bar" is the only entry with code 0, which SetRestoration treats specially.
        /// </summary>
        private static Dictionary<string, KeyValuePair<int, string>> _restorationTypesMap = new Dictionary<string, KeyValuePair<int, string>>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"Simple Coping", new KeyValuePair<int, string>(1, "Simple Coping") },
            {"Anatomical Coping", new KeyValuePair<int, string>(2, "Anatomical Coping") },
            {"Crown", new KeyValuePair<int, string>(3, "Crown") },
            {"Crown Pontic", new KeyValuePair<int, string>(4, "Pontic") },
            {"Anatomical Pontic", new KeyValuePair<int, string>(5, "Reduced Pontic") },
            {"Telescope Coping", new KeyValuePair<int, string>(6, "Telescopic Crown") },
            {"Custom Abutment", new KeyValuePair<int, string>(7, "Abutment") },
            {"Standard Abutment", new KeyValuePair<int, string>(7, "Abutment") },
            {"Inlay/Onlay", new KeyValuePair<int, string>(8, "Inlay/Onlay") },
            {"Inlay/Onlay(reduced)", new KeyValuePair<int, string>(9, "Reduced Inlay/Onlay") },
            {"Press-over", new KeyValuePair<int, string>(10, "Pressed Crown") },
            {"Dental Bar Implant", new KeyValuePair<int, string>(11, "Bar Abutment") },
            {"Dental Bar", new KeyValuePair<int, string>(0, "Bar")},
            {"Crown Abutment", new KeyValuePair<int, string>(14, "Crown Abutment") },
            {"Anatomical Abutment", new KeyValuePair<int, string>(15, "Anatomical Abutment") },
            {"Veneer", new KeyValuePair<int, string>(16, "Veneer") }
        };
        #endregion ---------------------------------------------------------------------------------------------

        private int _toothNumber = -1;
        private int _toothID = -1; //bpc tooth map id
        private int _bridgeType = 0;
        /// <summary>
        /// Starts at 2 and is changed only by the code 0 branch of SetRestoration.
        /// </summary>
        private int _type = 2;
        private int _restoration = 0;
        private string _restorationTypeName = string.Empty;
        private string _library = string.Empty;
        private string _group = string.Empty;
        private string _item = string.Empty;

        #region Properties ---------------------------------------------------------------------------------------------
        public int ToothID
        {
            get { return _toothID; }
        }

        public int Bridge
        {
            get { return _bridgeType; }
        }

        public int Type
        {
            get { return _type; }
        }

        public int Restoration
        {
            get { return _restoration; }
        }

        public string Library
        {
            get { return _library; }
        }

        public string Group
        {
            get { return _group; }
        }

        public string Item
        {
            get { return _item; }
        }
        #endregion ---------------------------------------------------------------------------------------------

        #region Members ---------------------------------------------------------------------------------------------

        public RestorationData(int toothNumber)
        {
            SetToothNumber(toothNumber);
        }

        /// <summary>
        /// Any number not in the table, such as 99, yields -1, the same index as the -1 entry.
        /// </summary>
        public static int GetToothID(int toothNumber)
        {
            int toothId = -1;

            if (!_teethMap.TryGetValue(toothNumber, out toothId))
            {
                toothId = -1;
            }

            return toothId;
        }

        public void SetRestoration(string restorationType)
        {
            // The trimmed text is kept even when no table entry matches. In that case the other
            // fields keep their previous values.
            _restorationTypeName = (restorationType ?? string.Empty).Trim();

            if (!string.IsNullOrEmpty(restorationType))
            {
                KeyValuePair<int, string> restorationValue;
                // An exact, case-insensitive match on the trimmed text sets only the code. The
                // library, group and item parts are left unchanged.
                if(_restorationTypesMap.TryGetValue(_restorationTypeName, out restorationValue))
                {
                    _restoration = restorationValue.Key;

                    // For the bar entry this forces the bridge type to 2 and the type to 0.
                    // SetBridgeType later leaves this bridge value alone.
                    if (_restoration == 0)
                    {
                        // work-around
                        _bridgeType = 2;
                        _type = 0;
                    }
                }
                else
                {
                    string[] inputTypes = new string[_restorationTypesMap.Keys.Count];
                    _restorationTypesMap.Keys.CopyTo(inputTypes, 0);
                    // Longest first, so "Crown Pontic" is tried before "Crown".
                    Array.Sort(inputTypes, (a, b) => b.Length.CompareTo(a.Length));

                    // The remainder passed to ProcessType comes from this lowered copy, so the
                    // library, group and item values come out in lower case.
                    string tmp = restorationType.ToLower();

                    //detect restoration type:
                    foreach (string rType in inputTypes)
                    {
                        // The loop stops at the first key that begins the description. The search
                        // uses the untrimmed text, so leading spaces prevent any match.
                        if (tmp.Length >= rType.Length
                            && tmp.StartsWith(rType.ToLower()))
                        {
                            // The recursive call hits the exact-match branch, which sets the code
                            // and replaces the stored name with the matched key.
                            SetRestoration(rType);
                            // Example: "Crown Pontic: MyLib : Front : A1" sets code 4 and passes
                            // ": mylib : front : a1" on to ProcessType.
                            ProcessType(tmp.Substring(rType.Length));
                            break;
                        }
                    }
                }
            }
        }

        protected void ProcessType(string complexType)
        {
            if (!string.IsNullOrEmpty(complexType))
            {
                // Each match is a run of non-colon characters. A colon yields a zero-length match,
                // which is skipped below, so ": mylib : front : a1" gives " mylib ", " front " and
                // " a1".
                var partPattern = new Regex(@"[\s]*([^:]*)[\s]*", RegexOptions.Compiled);

                Match match = partPattern.Match(complexType);
                List<string> values = new List<string>();

                for (; match.Success; match = match.NextMatch())
                {
                    if (match.Length > 0)
                    {
                        values.Add(match.Value);
                    }
                }

                //ok, we have to find valid type of Restoration
                if (values.Count == 3)
                {
                    // The parts are assigned only when there are exactly three non-empty segments.
                    // Any other count leaves the earlier values in place.
                    _library = values[0].Trim();
                    _group = values[1].Trim();
                    _item = values[2].Trim();
                }
            }
        }

        /// <summary>
        /// Stores the raw number and refreshes the index together, so ToothID always reflects the
        /// last number set.
        /// </summary>
        public void SetToothNumber(int toothNumber)
        {
            _toothNumber = toothNumber;
            _toothID = GetToothID(toothNumber);
        }

        public void SetBridgeType(bool isConnected)
        {
            // The bar (0) and bar abutment (11) codes keep their bridge type. Because _restoration
            // starts at 0, this method has no effect before a restoration has been set.
            if (_restoration != 0 && _restoration != 11)
            {
                _bridgeType = isConnected ? 1 : 0;
            }
        }
        #endregion ---------------------------------------------------------------------------------------------
    }
}
