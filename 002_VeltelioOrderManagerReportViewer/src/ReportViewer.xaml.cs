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
        private bool updating;
        private PropertyChangedEventHandler propertyChangedEventHandler;

        public ReportViewer()
            : base()
        {
            InitializeComponent();

            // Setting an empty report lets the preview show before any report name or queries are
            // bound.
            reportViewer.Model = new DevExpress.Xpf.Printing.XtraReportPreviewModel { Report = new XtraReport() };
        }

        private void DataQueryPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            ReportDataQuery dataQuery = sender as ReportDataQuery;
            if (dataQuery == null)
            {
                return;
            }

            // The service is not checked here, so a change to a query before OrderManager is set
            // reaches the build with a null client.
            if (!String.IsNullOrEmpty(ReportName) &&
                dataQuery.DataQuery != null &&
                !String.IsNullOrEmpty(dataQuery.DataQueryType))
            {
                UpdateReportPreview();
            }
        }

        private static void OnDependencyPropertyChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // This only hooks the new array. A previous array keeps its handler and can still
            // trigger refreshes.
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
                    // The handler is cached so that the same delegate instance is later removed.
                    reportViewer.propertyChangedEventHandler = reportViewer.DataQueryPropertyChanged;
                }

                // Removing first keeps the handler from being added twice when the same array is
                // set again. Only the first query is watched, so edits to the others do not
                // refresh. An empty array throws here.
                dataQuery[0].PropertyChanged -= reportViewer.propertyChangedEventHandler;
                dataQuery[0].PropertyChanged += reportViewer.propertyChangedEventHandler;
            }

            if (e.NewValue != null)
            {
                if ((e.Property == ReportViewer.ReportNameProperty) ||
                    (e.Property == ReportViewer.DataQueryProperty) ||
                    (e.Property == ReportViewer.OrderManagerProperty))
                {
                    ReportViewer reportViewer = d as ReportViewer;
                    // Every source must be present before a build: a name, a service, and a first
                    // query with both a query and a type. Any property that arrives later triggers
                    // the build.
                    if (reportViewer != null &&
                        !String.IsNullOrEmpty(reportViewer.ReportName) &&
                        reportViewer.OrderManager != null &&
                        reportViewer.DataQuery != null &&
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
                if (updating)
                {
                    return;
                }

                // Writing DataQuery and DataQueryType below raises PropertyChanged on the query,
                // which calls back into this method. The flag makes that re-entrant call return at
                // once.
                updating = true;
                foreach (ReportDataQuery query in dataQuery)
                {
                    if (query.DataQuery != null)
                    {
                        DataTransferObjectBase dataTransferObject = query.DataQuery as DataTransferObjectBase;
                        if (dataTransferObject != null)
                        {
                            // If the type is a derivation of a basic type then we need to get the basic type.
                            Type type = dataTransferObject.GetType();
                            // Walks up to the type that derives directly from
                            // DataTransferObjectBase. An object whose class is
                            // DataTransferObjectBase itself would pass its base and run up to
                            // object, whose BaseType is null.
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

                // The flag is cleared before the build, so only the rewriting loop is guarded. A
                // later change to a query still refreshes the preview.
                updating = false;

                DevExpress.Xpf.Printing.XtraReportPreviewModel previewModel = reportViewer.Model as DevExpress.Xpf.Printing.XtraReportPreviewModel;
                // A fresh report replaces the one shown, so pages from an earlier build are not
                // kept.
                previewModel.Report = new XtraReport();
                XtraReport report = previewModel.Report as XtraReport;

                // The service must also implement IReporting, otherwise the cast yields null.
                IReporting reportClient = this.OrderManager as IReporting;
                // BuildReport returns the serialized document as bytes. The stream only needs to
                // live while it is loaded.
                using (MemoryStream reportStream = new MemoryStream(reportClient.BuildReport(ReportName, dataQuery)))
                {
                    report.PrintingSystem.LoadDocument(reportStream);
                }
            }
        }
    }
}
