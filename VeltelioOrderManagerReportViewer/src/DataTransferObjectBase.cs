using System;

namespace Veltelio.OrderManager.DataTransferObjects
{
    /// <summary>
    /// The base of the objects that the order manager service sends and receives.
    /// </summary>
    public class DataTransferObjectBase
    {
        public Guid Id { get; set; }
    }
}
