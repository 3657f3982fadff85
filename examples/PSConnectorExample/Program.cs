/*
 * Walks a host through the connector: Init with endpoint, user, password and details file, the
 * connection check, the last error, then the order items of one stage and their download. Each
 * result is echoed to the console.
 */
using System;
using PSConnector.Interfaces;
using PSConnector.Managers;

namespace PSConnectorExample
{
    /// <summary>
    /// Does the host's part: Init, list the order items of a stage, download them with a notifier.
    /// Usage: PSConnectorExample.exe endpoint user password details.xml stage
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Receives the download callbacks, prints each one with its task code or total, and
        /// answers every one with true.
        /// </summary>
        private class Notifier : IPSTeamDentalEvent
        {
            public bool DownloadStarted(string orderItemTaskCode)
            {
                Console.WriteLine("DownloadStarted: " + orderItemTaskCode);
                return true;
            }

            public bool DownloadFinished(string orderItemTaskCode)
            {
                Console.WriteLine("DownloadFinished: " + orderItemTaskCode);
                return true;
            }

            public bool DownloadOrderItemsListFinished(int total)
            {
                Console.WriteLine("DownloadOrderItemsListFinished: " + total);
                return true;
            }
        }

        public static int Main(string[] args)
        {
            // A wrong argument count prints the usage and exits with 2 before any connector is
            // made.
            if (args.Length != 5)
            {
                Console.WriteLine("Usage: PSConnectorExample.exe endpoint user password details.xml stage");
                return 2;
            }

            IPSTeamDental dental = new AlbeVoDental();
            Console.WriteLine("Init: " + dental.Init(args[0], args[1], args[2], args[3]));
            // IsConnected waits until the connection check has finished.
            Console.WriteLine("IsConnected: " + dental.IsConnected());
            Console.WriteLine("LastError: " + dental.GetLastError().Trim());

            // The same stage, args[4], selects both the items listed here and the ones handed to
            // the download.
            string[] orderItems = dental.GetOrderItemsList(args[4]);
            Console.WriteLine("Order items of " + args[4] + ": " + string.Join(", ", orderItems));

            dental.DownloadOrderItems(args[4], new Notifier());
            // Progress is read once, right after DownloadOrderItems returns, and is printed with
            // the error that the download left.
            Console.WriteLine("Progress: " + dental.GetProgressDownloadOrderItems());
            Console.WriteLine("LastError: " + dental.GetLastError().Trim());
            return 0;
        }
    }
}
