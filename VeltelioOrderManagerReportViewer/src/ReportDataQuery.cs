/*
 * Holds one report query's object and the name of its type, and raises PropertyChanged with that
 * property's name after every set, even when the value is unchanged.
 */
using System.ComponentModel;

namespace Veltelio.OrderManager.DataTransferObjects
{
    /// <summary>
    /// One query of a report: what to report on and the name of its type.
    /// </summary>
    public class ReportDataQuery : INotifyPropertyChanged
    {
        private object _dataQuery;
        private string _dataQueryType;

        public event PropertyChangedEventHandler PropertyChanged;

        public object DataQuery
        {
            get { return _dataQuery; }
            set
            {
                _dataQuery = value;
                // The event is raised after the field is stored, so a handler that reads DataQuery
                // sees the new value; with no subscribers, nothing is raised.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataQuery)));
            }
        }

        public string DataQueryType
        {
            get { return _dataQueryType; }
            set
            {
                _dataQueryType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DataQueryType)));
            }
        }
    }
}
