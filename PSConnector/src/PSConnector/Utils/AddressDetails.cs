/*
 * Holds a customer's address, either as values assigned through its properties or as a Field array
 * that each property reads on demand. Each getter returns its cached value. While that value is
 * null or empty and a Field array is present, the getter looks the value up by a fixed field code
 * and stores the result. AddressString joins the parts with commas, taking them from the Field
 * array when one was given and from the cached values otherwise. GetAddress does the same for any
 * Field array without needing an instance.
 */
using System;
using System.Linq;
using System.Text;
using PSConnector.AlbeVo;
using PSConnector.AlbeVoSecureService;

namespace PSConnector.Utils
{
    public class AddressDetails
    {
        #region private vars

        /// <summary>
        /// Source for the lazy lookups. It stays null when the parameterless constructor is used,
        /// so the getters then return only what was assigned.
        /// </summary>
        private Field[] _data;

        private string _taskCode = string.Empty;
        private string _title = string.Empty;
        private string _line1 = string.Empty;
        private string _line2 = string.Empty;
        private string _town = string.Empty;
        private string _zip = string.Empty;
        private string _country = string.Empty;
        private string _phone = string.Empty;

        #endregion

        public string TaskCode
        {
            get
            {
                // An empty result is not treated as found, so a field that is missing or empty is
                // looked up again on every read. Assigning an empty string likewise lets the next
                // read fall back to the Field array.
                if (string.IsNullOrEmpty(_taskCode) && _data != null)
                {
                    _taskCode = AlbeVoConnector.GetFieldValue<string>(_data, "taskCode");
                }

                return _taskCode;
            }
            set { _taskCode = value; }
        }

        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_title) && _data != null)
                {
                    _title = AlbeVoConnector.GetFieldValue<string>(_data, "title");
                }

                return _title;
            }
            set { _title = value; }
        }

        public string Line1
        {
            get
            {
                if (string.IsNullOrEmpty(_line1) && _data != null)
                {
                    _line1 = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Address_L1");
                }

                return _line1;
            }
            set { _line1 = value; }
        }

        public string Line2
        {
            get
            {
                if (string.IsNullOrEmpty(_line2) && _data != null)
                {
                    _line2 = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Address_L2");
                }

                return _line2;
            }
            set { _line2 = value; }
        }

        public string Town
        {
            get
            {
                if (string.IsNullOrEmpty(_town) && _data != null)
                {
                    _town = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Address_Town");
                }

                return _town;
            }
            set { _town = value; }
        }

        public string Zip
        {
            get
            {
                if (string.IsNullOrEmpty(_zip) && _data != null)
                {
                    _zip = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Address_ZIP");
                }

                return _zip;
            }
            set { _zip = value; }
        }

        public string Country
        {
            get
            {
                if (string.IsNullOrEmpty(_country) && _data != null)
                {
                    _country = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Address_Country");
                }

                return _country;
            }
            set { _country = value; }
        }

        public string Phone
        {
            get
            {
                if (string.IsNullOrEmpty(_phone) && _data != null)
                {
                    _phone = AlbeVoConnector.GetFieldValue<string>(_data, "Customer.Phone");
                }

                return _phone;
            }
            set { _phone = value; }
        }

        public AddressDetails()
        { 
        }

        /// <summary>
        /// Keeps a reference to the caller's array, so later changes to its elements show up in
        /// values that have not yet been cached.
        /// </summary>
        public AddressDetails(Field[] data)
        {
            _data = data;
        }

        public string AddressString
        {
            get
            {
                // With a Field array present, values assigned through the setters are ignored and
                // the string is rebuilt from the array on every read.
                if (_data != null)
                {
                    return GetAddress(_data);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // Reads the backing fields directly rather than through the getters, so no
                    // lookups happen here. Example: title "Mr", line1 "1 Main St" and phone "555"
                    // give "Mr,1 Main St,555".
                    if (!string.IsNullOrEmpty(_title)) sb.Append(_title).Append(",");
                    if (!string.IsNullOrEmpty(_line1)) sb.Append(_line1).Append(",");
                    if (!string.IsNullOrEmpty(_line2)) sb.Append(_line2).Append(",");
                    if (!string.IsNullOrEmpty(_town)) sb.Append(_town).Append(",");
                    if (!string.IsNullOrEmpty(_zip)) sb.Append(_zip).Append(",");
                    if (!string.IsNullOrEmpty(_country)) sb.Append(_country).Append(",");
                    if (!string.IsNullOrEmpty(_phone)) sb.Append(_phone);

                    // Strips every trailing comma, which removes the last separator left behind
                    // when phone is empty. When every part is empty, the result is an empty
                    // string.
                    return sb.ToString().TrimEnd(",".ToCharArray());
                }
            }
        }

        /// <summary>
        /// Static, so a caller can format a Field array without building an instance. A null array
        /// gives an empty string.
        /// </summary>
        public static string GetAddress(Field[] a_customerTaskData)
        { 
            StringBuilder sb = new StringBuilder();

            if (a_customerTaskData != null)
            {
                // The order of these codes fixes the order of the parts in the output.
                string[] addressFieldsCode = new string[] { "Title", "Customer.Address_L1", "Customer.Address_L2", "Customer.Address_Town", 
                                                            "Customer.Address_ZIP", "Customer.Address_Country", "Customer.Phone" };

                for (int i = 0; i < addressFieldsCode.Length; i++)
                {
                    string fieldValue = AlbeVoConnector.GetFieldValue<string>(a_customerTaskData, addressFieldsCode[i]);
                    // Empty values are skipped, so no empty segments or doubled commas appear
                    // between parts.
                    if (!string.IsNullOrEmpty(fieldValue))
                    {
                        sb.Append(fieldValue);
                        sb.Append(",");
                    }
                }                
            }
            // Removes all trailing commas, including any that end the last value itself. Example:
            // the values "Flat 2" and "Leeds" build "Flat 2,Leeds,", which is trimmed to "Flat
            // 2,Leeds".
            return sb.ToString().TrimEnd(",".ToArray());
        }
    }
}
