/*
 * Defines the connector's COM contract: the interface clients call to connect, list, download and
 * upload order items and documents, a callback interface the caller implements to receive download
 * events, and the stage enum. The fixed Guid and DispId values are what COM clients bind to, so
 * changing them breaks callers already built against them.
 */
using System;
using System.Runtime.InteropServices;

namespace PSConnector.Interfaces
{
    [ComVisible(true)]
    [Guid("E23D5ED3-F773-4f71-B448-691B2CAB1CCE")]
    public interface IPSTeamDentalEvent
    {
        [DispId(1)]
        bool DownloadStarted(string orderItemTaskCode);

        [DispId(2)]
        bool DownloadFinished(string orderItemTaskCode);

        [DispId(3)]
        bool DownloadOrderItemsListFinished(int total);
    }

    [ComVisible(true)]
    [Guid("8DA22CF1-08A3-4f27-8B83-51D97DC6A494")]
    public enum StageType
    {
        Unknown = -2,
        All = -1,
        Setup,
        Scan,
        Id,
        Cad,
        Check,
        Mill,
        Manufacture,
        Complete
    }

    [ComVisible(true)]
    [Guid("1C32FB7F-6B4C-458e-BE4C-8C82F7A10204")]
    public interface IPSTeamDental
    {
        [DispId(1)]
        bool Init(string ep, string userName, string userPassword, string detailsXml);

        [DispId(2)]
        string GetLastError();

        [DispId(3)]
        bool IsConnected();

        /// <summary>
        /// The stage arrives as a string, not as a StageType.
        /// </summary>
        [DispId(4)]
        string[] GetOrderItemsList(string stage);

        [DispId(5)]
        bool DownloadOrderItem(string orderItemID);

        [DispId(6)]
        bool GetDocument(string pathToSave, string documentTaskCode, int version, bool isFastView);

        [DispId(7)]
        string PutDocument(string filePath, string documentName, string documentTaskCode);

        [DispId(8)]
        void DownloadOrderItems(string stage, IPSTeamDentalEvent eventNotifier);

        [DispId(9)]
        bool StartDownloadOrderItems(string stage, IPSTeamDentalEvent eventNotifier);

        [DispId(10)]
        bool EndDownloadOrderItems();

        [DispId(11)]
        float GetProgressDownloadOrderItems();

        [DispId(12)]
        bool CompleteOrderItemStage(string orderItemFolder, string currentStage, string nextStage);

        [DispId(13)]
        bool WaitAllCompleteOrderItemStage(int millicesonds);
    }
}
