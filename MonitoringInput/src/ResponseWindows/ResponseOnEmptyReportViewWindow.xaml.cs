/*
 * Shows a received permission or refusal about a missing report and lets the user register it
 * locally. The response's Kod decides how it is presented: a non-empty Kod is a permission, an
 * empty one a refusal. The matching template is found by code and revision among the .mrpt files
 * under ConfigHelper.TemplateFolder. Apply adds the response to the local Receive list unless one
 * with the same Id is already there, saves, and closes the window. When the apply button is
 * hidden, the view is read-only.
 */
using Converter.Data;
using LocalStorage;
using MonitoringInput.ExternalData;
using MonitoringInput.Properties;
using Shared.Base;
using Shared.Command;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace MonitoringInput.ResponseWindows
{
    /// <summary>
    /// Логика взаимодействия для ResponseOnEmptyReportViewWindow.xaml
    /// </summary>
    public partial class ResponseOnEmptyReportViewWindow
    {
        /// <summary>
        /// Returns null when DataContext holds some other type.
        /// </summary>
        public ResponseOnEmptyReportViewViewModel ViewModel { get { return DataContext as ResponseOnEmptyReportViewViewModel; } set { DataContext = value; } }

        public ResponseOnEmptyReportViewWindow()
        {
            InitializeComponent();
        }
    }

    public class ResponseOnEmptyReportViewViewModel : BasePropertyChanged
    {
        private ResponseOnEmptyReportViewWindow _owner;
        /// <summary>
        /// Computed from IsReadOnly, which is why that setter also raises "Title".
        /// </summary>
        public string Title { get { return IsReadOnly ? "Просмотр разрешения/запрета на отсутствие отчета организации в консолидированном отчете" : "Просмотр и регистрация разрешения/запрета на отсутствие отчета организации в консолидированном отчете"; } }
        private bool _isReadOnly;
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                _isReadOnly = value;
                RaisePropertyChanged("IsReadOnly", "Title");
            }
        }

        private bool _isVisibleApplyButton;
        public bool IsVisibleApplyButton
        {
            get { return _isVisibleApplyButton; }
            set
            {
                _isVisibleApplyButton = value;
                RaisePropertyChanged("IsVisibleApplyButton");
            }
        }

        private ObservableCollection<Template> _templates;
        public ObservableCollection<Template> Templates
        {
            get { return _templates; }
            set
            {
                _templates = value;
                RaisePropertyChanged("Templates");
            }
        }
        private Template _selectedTemplate;
        public Template SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged("SelectedTemplate", "SelectedTemplateText", "IsTemplateFound");
            }
        }

        public string SelectedTemplateText
        {
            get
            {
                if (SelectedTemplate == null)
                    return "Не найден";
                // For example, FullName "Form A" with Revision 3 gives "Form A (3)".
                return string.Format("{0} ({1})", SelectedTemplate.FullName, SelectedTemplate.Revision);
            }
        }

        public bool IsTemplateFound { get { return SelectedTemplate != null; } }



        private PermissionOnEmptyResponse _response;
        public PermissionOnEmptyResponse Response
        {
            get { return _response; }
            set
            {
                _response = value;
                // ResponseText and IsResponseSuccessed are computed from Response, so they are
                // raised together.
                RaisePropertyChanged("Response", "ResponseText", "IsResponseSuccessed");
            }
        }
        public string ResponseText
        {
            get
            {
                // Reads Response.Kod directly, so Response must be non-null whenever the binding
                // reads this. A null or empty Kod is shown as a refusal, matching how refusals are
                // created with an empty Kod.
                if (string.IsNullOrEmpty(Response.Kod))
                    return "Получен отказ.";
                return string.Format("Получено разрешение. Код разрешения:{0}", Response.Kod);
            }
        }

        public bool IsResponseSuccessed { get { return !string.IsNullOrEmpty(Response.Kod); } }

        public DelegateCommand ApplyCommand { get; set; }
        private void onApplyCommand(object data)
        {
            // The Id check keeps Apply idempotent. Opening and applying the same response twice
            // stores it once and saves only the first time.
            if (!Storage.Instance.PermissionOnEmptyResponses.Receive.Any(a => a.Id == Response.Id))
            {
                Storage.Instance.PermissionOnEmptyResponses.Receive.Add(Response);
                Storage.Instance.Save();
            }
            _owner.Close();

        }
        private bool canApplyCommand(object data)
        {
            return true;
        }

        public DelegateCommand CancelCommand { get; set; }
        private void onCancelCommand(object data)
        {
            _owner.Close();
        }

        private bool canCancelCommand(object data)
        {
            return true;
        }
        /// <summary>
        /// IsReadOnly is always the inverse of isVisibleApplyButton, so a view without the apply
        /// button is read-only. Response is set before loadTemplates because the template match
        /// reads its CodeTemplate and RevisionTemplate.
        /// </summary>
        public ResponseOnEmptyReportViewViewModel(ResponseOnEmptyReportViewWindow owner, PermissionOnEmptyResponse response, bool isVisibleApplyButton = true)
        {
            _owner = owner;
            Response = response;
            IsVisibleApplyButton = isVisibleApplyButton;
            IsReadOnly = !isVisibleApplyButton;
            ApplyCommand = new DelegateCommand(onApplyCommand, canApplyCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            Templates = new ObservableCollection<Template>();
            loadTemplates();
            // Stays null when no template matches, which shows "Не найден".
            SelectedTemplate = Templates.FirstOrDefault(a => a.Code == Response.CodeTemplate && a.Revision == Response.RevisionTemplate);

        }
        private void loadTemplates()
        {
            
            // Searches every subfolder and keeps only files whose extension is exactly ".mrpt".
            // GetFiles throws if the folder does not exist.
            string[] files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);
            foreach (string file in files.Where(a => Path.GetExtension(a) == ".mrpt"))
            {
                Templates.Add(Template.ParseFromFile(file));
            }
        }
    }
}
