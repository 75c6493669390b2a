/*
 * Backs the window that shows a received permission-or-refusal response for entering contradictory
 * data, and optionally registers it in local storage. On construction it parses every .mrpt
 * template and .rptm report under the configured folders. It then selects the template and report
 * whose Id matches the response's IdTemplate and IdReport. Apply stores a clone of the response
 * unless one with the same Id is already received, saves, and closes. Cancel only closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Shared.Base;
using Shared.Command;
using Converter.Data;
using System.IO;
using LocalStorage;
using MonitoringInput.Wrappers;

namespace MonitoringInput.Incoming
{
    public class ResponseViewViewModel: BasePropertyChanged
    {
        ResponseViewWindow _owner;
        public ResponseViewViewModel(ResponseViewWindow owner, PwdResponse response, bool isVisibleApplyButton = true, bool isShowReport = true)
        {
            _owner = owner;
            Response = response;
            IsVisibleApplyButton = isVisibleApplyButton;
            // Read-only mode is tied to hiding the apply button, and it also switches Title to the
            // view-only wording.
            IsReadOnly = !isVisibleApplyButton;
            IsShowReport = isShowReport;
            ApplyCommand = new DelegateCommand(onApplyCommand, canApplyCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
            Templates = new ObservableCollection<Template>();
            // The collections must be filled before the selections are looked up; FirstOrDefault
            // leaves a selection null when no Id matches, and the Text and Found properties then
            // report it as not found.
            loadTemplates();
            SelectedTemplate = Templates.FirstOrDefault(a => a.Id == Response.IdTemplate);
            Reports = new ObservableCollection<Converter.Data.Report>();
            loadReports();
            SelectedReport = Reports.FirstOrDefault(a => a.Id == Response.IdReport);
        }

        bool _isShowReport = false;
        public bool IsShowReport
        {
            get { return _isShowReport; }
            set { _isShowReport = value; RaisePropertyChanged("IsShowReport"); }
        }
        public string Title
        {
            get
            {
                return IsReadOnly ? "Просмотр разрешения/запрета на ввод противоречивых данных" :
                    "Просмотр и регистрация разрешения/запрета на ввод противоречивых данных";
            }
        }
        bool _isReadOnly;
        public bool IsReadOnly 
        { 
            get { return _isReadOnly; }
            // Title is computed from IsReadOnly, so both notifications are raised together.
            set { _isReadOnly = value; RaisePropertyChanged("IsReadOnly", "Title"); }
        }
        bool _isVisibleApplyButton;
        public bool IsVisibleApplyButton
        {
            get { return _isVisibleApplyButton; }
            set { _isVisibleApplyButton = value; RaisePropertyChanged("IsVisibleApplyButton"); }
        }

        ObservableCollection<Template> _templates;
        public ObservableCollection<Template> Templates
        {
            get { return _templates; }
            set { _templates = value; RaisePropertyChanged("Templates"); }
        }
        Template _selectedTemplate;
        public Template SelectedTemplate
        {
            get { return _selectedTemplate; }
            // The derived text and found flag are raised too, so their bindings refresh with the
            // selection.
            set { _selectedTemplate = value; RaisePropertyChanged("SelectedTemplate", "SelectedTemplateText", "IsTemplateFound"); }
        }

        public string SelectedTemplateText
        {
            // Shows the full name and revision, e.g. "Form A (3)", or "Не найден" when no template
            // matched.
            get { return SelectedTemplate == null ? "Не найден" : string.Format("{0} ({1})", SelectedTemplate.FullName, SelectedTemplate.Revision); }
        }
        public bool IsTemplateFound
        {
            get { return SelectedTemplate != null; }
        }

        PwdResponse _response;
        public PwdResponse Response
        {
            get { return _response; }
            set { _response = value; RaisePropertyChanged("Response", "ResponseText", "IsResponseSuccessed"); }
        }


        ObservableCollection<Converter.Data.Report> _reports;
        public ObservableCollection<Converter.Data.Report> Reports
        {
            get { return _reports; }
            set { _reports = value; RaisePropertyChanged("Reports"); }
        }
        Converter.Data.Report _selectedReport;
        public Converter.Data.Report SelectedReport
        {
            get { return _selectedReport; }
            set 
            { 
                _selectedReport = value; 
                RaisePropertyChanged("SelectedReport", "SelectedReportText", "IsReportFound"); 
            }
        }

        public string SelectedReportText
        {
            // Shows the full name and send date separated by a comma, or "Не найден" when no
            // report matched.
            get { return SelectedReport == null ? "Не найден" : string.Format("{0}, {1}", SelectedReport.FullName, SelectedReport.SendDate); }
        }
        public bool IsReportFound
        {
            get { return SelectedReport != null; }
        }


        public string ResponseText
        {
            // An empty or null Kod means a refusal; any other Kod is a permission and is shown as
            // its code.
            get { return string.IsNullOrEmpty(Response.Kod) ? "Получен отказ." :  string.Format("Получено разрешение. Код разрешения:{0}",Response.Kod); }
        }

        public bool IsResponseSuccessed
        {
            get { return !string.IsNullOrEmpty(Response.Kod); }
        }

        

        public DelegateCommand ApplyCommand { get; set; }
        void onApplyCommand(object data)
        {
            // The Id check keeps the same response from being stored twice when it is applied
            // again; a clone is stored rather than the bound instance.
            if (!Storage.Instance.PwdResponses.Receive.Any(a => a.Id == Response.Id))
            {
                Storage.Instance.PwdResponses.Receive.Add(Response.Clone() as PwdResponse);
                Storage.Instance.Save();
            }
            // The window closes whether or not anything was added.
            _owner.Close();
        }
        bool canApplyCommand(object data)
        {
            return true;
        }

        public DelegateCommand CancelCommand { get; set; }
        void onCancelCommand(object data)
        {
            _owner.Close();
        }
        bool canCancelCommand(object data)
        {
            return true;
        }


        void loadTemplates()
        {

            // All subfolders are searched; the extension test is an ordinal, case-sensitive
            // comparison, so a file ending in ".MRPT" is skipped.
            var files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories);
            foreach (var fileName in files.Where(a => Path.GetExtension(a) == ".mrpt"))
                Templates.Add(Template.ParseFromFile(fileName));
        }

        void loadReports()
        {

            // Reports are collected the same way, but only files ending in ".rptm" are kept.
            var files = Directory.GetFiles(ConfigHelper.ReportFolder, "*", SearchOption.AllDirectories);
            foreach (var fileName in files.Where(a => Path.GetExtension(a) == ".rptm"))
                Reports.Add(Converter.Data.Report.ParseFromFile(fileName));
        }
    }
}
