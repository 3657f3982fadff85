/*
 * Shows a DevExpress report preview whose content is built by the bound order manager service from
 * a report name and a set of data queries. The three dependency properties share one change
 * callback. That callback moves the viewer's PropertyChanged handler from an old query array to a
 * new one, and starts a build once a name, an IReporting service and a usable first query are all
 * set. An edit to any watched query also starts a build. Each build first turns data transfer
 * objects in the queries into an Id plus a base type name, then loads the service's report bytes
 * into a new XtraReport.
 */
using Veltelio.OrderManager.DataTransferObjects;
using DevExpress.XtraReports.UI;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Veltelio.OrderManager.Report.Viewer
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer : UserControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty DataQueryProperty = DependencyProperty.Register(
            "DataQuery",
            typeof(ReportDataQuery[]),
            typeof(ReportViewer),
            new PropertyMetadata(
                null,
                OnDependencyPropertyChange));

        public ReportDataQuery[] DataQuery
        {
            // Uses as, so a value that is not a ReportDataQuery array reads as null rather than
            // throwing.
            get { return GetValue(DataQueryProperty) as ReportDataQuery[]; }
            set { SetValue(DataQueryProperty, value); }
        }

        public static readonly DependencyProperty ReportNameProperty = DependencyProperty.Register(
            "ReportName",
            typeof(string),
            typeof(ReportViewer),
            new PropertyMetadata(
                null,
                OnDependencyPropertyChange));

        public string ReportName
        {
            get { return (string)GetValue(ReportNameProperty); }
            set { SetValue(ReportNameProperty, value); }
        }

        public static readonly DependencyProperty OrderManagerProperty = DependencyProperty.Register(
            "OrderManager",
            typeof(IOrderManager),
            typeof(ReportViewer),
            new FrameworkPropertyMetadata(
                null,
                OnDependencyPropertyChange));

        public IOrderManager OrderManager
        {
            get { return (IOrderManager)GetValue(OrderManagerProperty); }
            set { SetValue(OrderManagerProperty, value); }
        }
        #endregion

        private object lockObject = new object();
        /// <summary>
        /// Monitor locks re-enter on the same thread, so this flag, not lockObject, is what refuses
        /// a nested build.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Created on the first DataQuery assignment and then reused, so the instance added to one
        /// array is the one removed from it when the array is replaced.
        /// </summary>
        private PropertyChangedEventHandler propertyChangedEventHandler;

        public ReportViewer()
            : base()
        {
            InitializeComponent();

            // Gives the preview an empty report up front; UpdateReportPreview casts Model to
            // XtraReportPreviewModel and relies on this.
            reportViewer.Model = new DevExpress.Xpf.Printing.XtraReportPreviewModel { Report = new XtraReport() };
        }

        private void DataQueryPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the query that changed is checked here, not DataQuery[0] as in
            // OnDependencyPropertyChange, but the build still uses the whole array.
            ReportDataQuery dataQuery = sender as ReportDataQuery;
            if (dataQuery == null)
            {
                return;
            }

            // The build needs a service that implements IReporting.
            if (!String.IsNullOrEmpty(ReportName) &&
                this.OrderManager is IReporting &&
                dataQuery.DataQuery != null &&
                !String.IsNullOrEmpty(dataQuery.DataQueryType))
            {
                UpdateReportPreview();
            }
        }

        private static void OnDependencyPropertyChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The queries of a replaced array no longer refresh this viewer.
            ReportDataQuery[] oldDataQuery = e.OldValue as ReportDataQuery[];
            ReportViewer oldReportViewer = d as ReportViewer;
            // Runs for every property change; only a DataQuery change can carry an array as its
            // old value, so setting DataQuery to null also unhooks the old queries.
            if (oldDataQuery != null && oldReportViewer != null && oldReportViewer.propertyChangedEventHandler != null)
            {
                foreach (ReportDataQuery query in oldDataQuery)
                {
                    query.PropertyChanged -= oldReportViewer.propertyChangedEventHandler;
                }
            }

            if ((e.NewValue != null) && (e.Property == ReportViewer.DataQueryProperty))
            {
                // Remove event handler if it exists
                ReportDataQuery[] dataQuery = e.NewValue as ReportDataQuery[];
                if (dataQuery == null)
                {
                    return;
                }

                ReportViewer reportViewer = d as ReportViewer;

                if (reportViewer.propertyChangedEventHandler == null)
                {
                    reportViewer.propertyChangedEventHandler = reportViewer.DataQueryPropertyChanged;
                }

                // Removing first keeps the handler from being added twice when the same array is
                // set again. Every query is watched, so an edit to any of them refreshes.
                foreach (ReportDataQuery query in dataQuery)
                {
                    query.PropertyChanged -= reportViewer.propertyChangedEventHandler;
                    query.PropertyChanged += reportViewer.propertyChangedEventHandler;
                }
            }

            // A null new value never starts a build, so clearing any property leaves the last
            // report shown.
            if (e.NewValue != null)
            {
                if ((e.Property == ReportViewer.ReportNameProperty) ||
                    (e.Property == ReportViewer.DataQueryProperty) ||
                    (e.Property == ReportViewer.OrderManagerProperty))
                {
                    ReportViewer reportViewer = d as ReportViewer;
                    // Every source must be present before a build: a name, a service that
                    // implements IReporting, and a first query with both a query and a type. Any
                    // property that arrives later triggers the build.
                    if (reportViewer != null &&
                        !String.IsNullOrEmpty(reportViewer.ReportName) &&
                        reportViewer.OrderManager is IReporting &&
                        reportViewer.DataQuery != null &&
                        reportViewer.DataQuery.Length > 0 &&
                        reportViewer.DataQuery[0].DataQuery != null &&
                        !String.IsNullOrEmpty(reportViewer.DataQuery[0].DataQueryType))
                    {
                        reportViewer.UpdateReportPreview();
                    }
                }
            }
        }

        private void UpdateReportPreview()
        {
            ReportDataQuery[] dataQuery = DataQuery;
            if (dataQuery == null)
            {
                return;
            }

            lock (lockObject)
            {
                // If setting the query properties below raises PropertyChanged,
                // DataQueryPropertyChanged calls back here on the same thread, and this return
                // stops that nested build.
                if (updating)
                {
                    return;
                }

                updating = true;
                foreach (ReportDataQuery query in dataQuery)
                {
                    // Queries holding anything other than a DataTransferObjectBase are passed to
                    // the service as they are.
                    if (query.DataQuery != null)
                    {
                        DataTransferObjectBase dataTransferObject = query.DataQuery as DataTransferObjectBase;
                        if (dataTransferObject != null)
                        {
                            // If the type is a derivation of a basic type then we need to get the basic type.
                            Type type = dataTransferObject.GetType();
                            // Stops at the class directly under DataTransferObjectBase: for C
                            // deriving from B deriving from DataTransferObjectBase, type goes from
                            // C to B and the name sent is B.
                            while (type.BaseType != typeof(DataTransferObjectBase))
                            {
                                type = type.BaseType;
                            }

                            // Replace the supplied data transfer object with an Id.
                            query.DataQuery = dataTransferObject.Id;
                            query.DataQueryType = type.Name;
                        }
                    }
                }

                updating = false;

                DevExpress.Xpf.Printing.XtraReportPreviewModel previewModel = reportViewer.Model as DevExpress.Xpf.Printing.XtraReportPreviewModel;
                // A fresh report for each build, so pages from the previous document are not kept.
                previewModel.Report = new XtraReport();
                XtraReport report = previewModel.Report as XtraReport;

                // Both callers checked that the service implements IReporting.
                IReporting reportClient = this.OrderManager as IReporting;
                // BuildReport returns the document as bytes, which LoadDocument reads into the new
                // report's printing system; the stream is disposed once loaded, still inside the
                // lock.
                using (MemoryStream reportStream = new MemoryStream(reportClient.BuildReport(ReportName, dataQuery)))
                {
                    report.PrintingSystem.LoadDocument(reportStream);
                }
            }
        }
    }
}
