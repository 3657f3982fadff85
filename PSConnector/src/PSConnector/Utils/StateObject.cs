namespace PSConnector.Utils
{
    /// <summary>
    /// A flag that callers lock on while they read or change it.
    /// </summary>
    public class StateObject
    {
        private bool _isSet;

        public StateObject(bool isSet)
        {
            _isSet = isSet;
        }

        public void Set()
        {
            _isSet = true;
        }

        public void Unset()
        {
            _isSet = false;
        }

        public bool IsSet()
        {
            return _isSet;
        }
    }
}
