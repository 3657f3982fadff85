/*
 * Declares a callback that receives a proxy of type T, and a call outcome with three values.
 */
namespace PSConnector.Utils
{
    public delegate void UseServiceDelegate<T>(T proxy);

    public enum CallResult
    {
        Ok,
        NeedAuthenticate,
        Failed
    }
}
