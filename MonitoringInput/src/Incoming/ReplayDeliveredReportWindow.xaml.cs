/*
 * Lists delivered reports in a window and shows a checksum for the selected one. The view model
 * wraps each report as a CommonWrapper, keeps the wrappers in an ObservableCollection with its
 * default ListCollectionView, and recomputes Kod whenever the selection changes. The window's
 * ViewModel property reads and writes DataContext, and the view model holds the window so
 * CloseCommand can close it.
 */
namespace MonitoringInput.Incoming
{
    using System.Windows;
    using Shared.Base;
    using System.Windows.Data;
    using System.Windows.Controls;
    using Shared;
    using Converter;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Shared.Command;
    using MonitoringInput.Wrappers;


    /// <summary>
    /// Interaction logic for ReplayDeliveredReportWindow.xaml
    /// </summary>
    public partial class ReplayDeliveredReportWindow : Window
    {
        public ReplayDeliveredReportViewModel ViewModel
        {
            // The as cast gives null when DataContext holds anything other than this view model.
            get { return this.DataContext as ReplayDeliveredReportViewModel; }
            set { this.DataContext = value; }
        }

        public ReplayDeliveredReportWindow()
        {
            InitializeComponent();
        }
    }

    public class ReplayDeliveredReportViewModel : BasePropertyChanged
    {
        private ReplayDeliveredReportWindow _owner;
        private ObservableCollection<CommonWrapper> _wrappers;
        private CommonWrapper _selectedCommonWrapper;
        private ListCollectionView _wrappersView;
        private string _kod;

        public ObservableCollection<CommonWrapper> Wrappers
        {
            get { return _wrappers; }
            set
            {
                _wrappers = value;
                RaisePropertyChanged("Wrappers");
            }
        }

        public CommonWrapper SelectedCommonWrapper
        {
            get { return _selectedCommonWrapper; }
            set
            {
                _selectedCommonWrapper = value;
                RaisePropertyChanged("SelectedCommonWrapper");
                // Kod is refreshed only for a non-null selection, so clearing the selection keeps
                // the previous checksum.
                if (SelectedCommonWrapper != null)
                    Kod = Converter.Utils.GetReportStorageItemCheckSum(SelectedCommonWrapper.Data as Converter.Data.Report, true);

            }
        }

        public ListCollectionView WrappersView
        {
            get { return _wrappersView; }
            set
            {
                _wrappersView = value;
                RaisePropertyChanged("WrappersView");
            }
        }

        public string Kod
        {
            get { return _kod; }
            set
            {
                _kod = value;
                RaisePropertyChanged("Kod");
            }
        }
        #region Commands
        public DelegateCommand CloseCommand { get; set; }
        #endregion
        #region On funcitons

        /// <summary>
        /// The data argument is ignored, and closing goes through the owner passed to the
        /// constructor.
        /// </summary>
        private void onCloseCommand(object data)
        {
            _owner.Close();
        }
        #endregion



        public ReplayDeliveredReportViewModel(ReplayDeliveredReportWindow owner, IEnumerable<Converter.Data.Report> reports)
        {
            this._owner = owner;

            CloseCommand = new DelegateCommand(onCloseCommand);

            Wrappers = new ObservableCollection<MonitoringInput.Wrappers.CommonWrapper>();
            // The view is taken from this same collection instance, so the Add calls below show up
            // in WrappersView, while assigning a new Wrappers later leaves WrappersView on the old
            // collection.
            WrappersView = (ListCollectionView)CollectionViewSource.GetDefaultView(Wrappers);


            foreach (var report in reports)
            {
                var w = new MonitoringInput.Wrappers.CommonWrapper(report) { DocType = DocTypeEnum.Report, DocTypeText = "Отчет" };
                // At most one message text is set: ErrorDescription goes to WarningText for
                // Warning, to ErrorText for IncorrectFormat, and any other status leaves both
                // null.
                w.WarningText = (report.ReportStatus == ReportStatusEnum.Warning ? report.ErrorDescription : null);
                w.ErrorText = (report.ReportStatus == ReportStatusEnum.IncorrectFormat ? report.ErrorDescription : null);
                Wrappers.Add(w);
            }
        }
    }
}
