namespace Veltelio.OrderManager
{
    /// <summary>
    /// The order manager service that the program hosting the report viewer hands in; the one it
    /// hands in also implements IReporting.
    /// </summary>
    public interface IOrderManager
    {
    }
}
