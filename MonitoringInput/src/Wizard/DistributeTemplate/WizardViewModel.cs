/*
 * Runs the wizard that fills in an MTemplate and writes it to a .mrpt file. The constructor stamps
 * the sender and model metadata, loads the period list and builds two or three pages, with the
 * source page only when the template has Sources. The main page copies Code into the template
 * before moving on. The last page turns Next into a download that serializes the template to XML,
 * writes it with a checksum and closes the window once the template records the chosen name. The
 * view model subscribes to the template's PropertyChanged and must be disposed to detach;
 * WizardWindow does this when it closes.
 */
using Converter;
using Converter.ExcelConvert;
using Shared.Base;
using Shared.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace MonitoringInput.Wizard.DistributeTemplate
{
    public class WizardViewModel: BaseWizardViewModel<WizardWindow>, IDisposable
    {     
        public WizardViewModel(WizardWindow owner, MTemplate mTemplate, string periodsFileName, string senderName, Guid userId)
            : base(owner)
        {
            this.MTemplate = mTemplate;
            _periodsFileName = periodsFileName;
            _senderName = senderName;
            _userId = userId;

            // Created before init, because init's page switch and the template change handler it
            // attaches use these commands.
            FinishCommand = new DelegateCommand(onFinishCommand);
            DownloadCommand = new DelegateCommand(onDownloadCommand, canDownloadCommand);
            SelectFileCommand = new DelegateCommand(onSelectFileCommand);

            init();
        }

        private string _periodsFileName;
        private string _senderName;
        private Guid _userId;


        private string _code;
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
                RaisePropertyChanged("Code");
                // Code is one of the conditions of canNextCommand on the main page, so the Next
                // button is re-evaluated on every edit.
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        private string _nextButtonText = "Вперед";
        public string NextButtonText
        {
            get
            {
                return _nextButtonText;
            }
            set
            {
                _nextButtonText = value;
                RaisePropertyChanged("NextButtonText");
            }
        }

        private bool _isOpenTemplate;
        public bool IsOpenTemplate
        {
            get
            {
                return _isOpenTemplate;
            }
            set
            {
                _isOpenTemplate = value;
                RaisePropertyChanged("IsOpenTemplate");
            }
        }

        private MTemplate _mTemplate;
        public MTemplate MTemplate
        {
            get
            {
                return _mTemplate;
            }
            set
            {
                _mTemplate = value;
                RaisePropertyChanged("MTemplate");
            }
        }

        private ObservableCollection<Period> _periodCollection;
        public ObservableCollection<Period> PeriodCollection
        {
            get
            {
                return _periodCollection;
            }
            set
            {
                _periodCollection = value;
                RaisePropertyChanged("PeriodCollection");
            }
        }

        private Period _selectedPeriod;
        public Period SelectedPeriod
        {
            get
            {
                return _selectedPeriod;
            }
            set
            {
                _selectedPeriod = value;
                RaisePropertyChanged("SelectedPeriod");
                // Choosing the placeholder period disables Next on the main page; the re-query
                // keeps the button in step.
                NextCommand.RaiseCanExecuteChanged();
            }
        }


        private Source _selectedSource;
        public Source SelectedSource
        {
            get
            {
                return _selectedSource;
            }
            set
            {
                _selectedSource = value;
                RaisePropertyChanged("SelectedSource");
            }
        }

        private string _downloadFileName;
        public string DownloadFileName
        {
            get
            {
                return _downloadFileName;
            }
            set
            {
                _downloadFileName = value;
                RaisePropertyChanged("DownloadFileName");
                // Both commands depend on a non-empty file name: DownloadCommand directly, and
                // Next through it on the last page.
                DownloadCommand.RaiseCanExecuteChanged();
                NextCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand DownloadCommand { get; set; }
        private void onDownloadCommand(object data)
        {
            var fileName = DownloadFileName;
            var d = Path.GetDirectoryName(fileName);
            // Path.GetDirectoryName gives the folder part, which is created first so the write
            // does not meet a missing folder.
            if (!Directory.Exists(d)) Directory.CreateDirectory(d);

            if (File.Exists(fileName))
            {
                var r = MessageBox.Show(string.Format("Файл\r\n\"{0}\"\r\nуже существует.\r\n\r\nУдалить файл?", fileName), "Мониторинг", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (r == MessageBoxResult.No) return;
                // Attributes are reset to Normal before deletion, so a read-only file can be
                // removed too.
                File.SetAttributes(fileName, FileAttributes.Normal);
                File.Delete(fileName);
            }
            // The chosen period goes into the template just before serialization, so the file
            // reflects the selection at download time.
            applySelectedPeriod();
            Converter.Utils.WriteFile(fileName, this.MTemplate.ToXElement().ToString());
            Converter.Utils.SaveCheckSum(fileName);
            // The written file is the one FinishCommand opens and DownloadFileUC keeps.
            MTemplate.DownloadFileName = fileName;
            MessageBox.Show("Файл шаблона сформирован.", "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        private bool canDownloadCommand(object data)
        {
            return !string.IsNullOrEmpty(DownloadFileName);
        }
        private void applySelectedPeriod()
        {
            // The placeholder period clears any period on the template; a real one is stored as
            // its Clone() rather than as the instance held in PeriodCollection.
            if (SelectedPeriod.IsFake)
            {
                if (MTemplate.Period != null) MTemplate.Period = null;                
            }
            else
            {
                MTemplate.Period = SelectedPeriod.Clone();
            }
        }


        public DelegateCommand SelectFileCommand { get; set; }
        private void onSelectFileCommand(object data)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog()
            {
                InitialDirectory = ConfigHelper.TemplateFolder,
                DefaultExt = ".mrpt",
                CheckFileExists = false,
                Filter = string.Format("Monitoring template files|{0}", ".mrpt")
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                var fileName = saveFileDialog.FileName;
                // The extension check is case-sensitive, so any other extension is replaced:
                // C:\t\a.MRPT and C:\t\a both become C:\t\a.mrpt.
                if (Path.GetExtension(fileName) != ".mrpt")
                    fileName = string.Format(@"{0}\{1}{2}", Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName), ".mrpt");
                DownloadFileName = fileName;
            }
        }

        public DelegateCommand FinishCommand { get; set; }
        private void onFinishCommand(object data)
        {
            // Only with IsOpenTemplate does finishing open the saved template; otherwise it just
            // closes the wizard.
            if (IsOpenTemplate)
            {
                if (!File.Exists(MTemplate.DownloadFileName))
                {
                    MessageBox.Show(string.Format("", MTemplate.DownloadFileName), "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Warning);
                    _owner.Close();
                }
                else
                {
                    // The wizard's own owner is captured before Close so the model window can be
                    // parented to it after the wizard is gone.
                    var wnd = _owner.Owner;
                    _owner.Close();
                    Converter.Utils.SaveCheckSum(MTemplate.DownloadFileName);
                    var modelData = new ReportData.ModelObj(MTemplate.DownloadFileName);
                    var model = new ModelWindow(modelData);
                    model.Owner = wnd;
                    model.ShowDialog();
                }
            }
            else
            {
                _owner.Close();
            }
        }

        protected override void onNextCommand(object data)
        {
            if (CurrentControl is Forms.MainDataUC)
            {
                // The typed Code reaches the template only when leaving the main page.
                MTemplate.Models.Code = Code;
                base.onNextCommand(data);
            }
            else if (CurrentControl is Forms.DownloadFileUC)
            {
                // On the last page, Next acts as finish: it writes the file and closes the wizard
                // once the template is saved under the chosen name.
                if (DownloadCommand.CanExecute(null))
                {
                    DownloadCommand.Execute(null);
                    // If the overwrite question is declined, onDownloadCommand returns before
                    // updating MTemplate.DownloadFileName, so the window stays open unless the
                    // template already held this name.
                    if (MTemplate.DownloadFileName == DownloadFileName) _owner.Close();
                }
            }
            else
            {
                base.onNextCommand(data);
            }
        }
        protected override bool canNextCommand(object data)
        {
            if (CurrentControl is Forms.MainDataUC)
            {
                // On the main page Next needs a real period, a following page and a non-empty
                // Code; on the download page it needs only a file name.
                return !SelectedPeriod.IsFake && base.canNextCommand(data) && !string.IsNullOrEmpty(Code);
            }
            else if (CurrentControl is Forms.DownloadFileUC)
            {
                return DownloadCommand.CanExecute(null);
            }
            else
            {
                return base.canNextCommand(data);
            }
        }

        private void init()
        {
            // Missing SendingData or Sender objects are created first so the sender name and user
            // id can be stored.
            if (MTemplate.SendingData == null) MTemplate.SendingData = new SendingData();
            if (MTemplate.SendingData.Sender == null) MTemplate.SendingData.Sender = new Sender();
            MTemplate.SendingData.Sender.Name = _senderName;
            MTemplate.SendingData.Sender.Id = _userId;

            // Every run stamps fresh metadata: the current time, a new GUID, revision "1.0" and
            // StartedAt on January 1 of the current year.
            MTemplate.Models.StoreDate = DateTime.Now;
            MTemplate.Models.GUID = Guid.NewGuid();
            MTemplate.Models.Revision = "1.0";
            MTemplate.Models.StartedAt = new DateTime(DateTime.Now.Year, 1, 1);
            MTemplate.Models.IsFGO = true;

            // The periods file is read as UTF-8. Every Period child of its root becomes an entry
            // after the placeholder at index 0; without the file only the placeholder is offered.
            XElement el = new XElement("Periods");
            PeriodCollection = new ObservableCollection<Period>();
            if (File.Exists(_periodsFileName))
            {
                using (var fs = File.OpenRead(_periodsFileName))
                using (var sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                {
                    // A periods file whose text is not well-formed XML makes XElement.Parse throw,
                    // so the constructor fails.
                    el = XElement.Parse(sr.ReadToEnd());
                }
            }
            PeriodCollection.Add(new Period()
            {
                Name = "Не выбран", 
                IsFake = true
            });
            foreach (var p in el.Elements("Period")) PeriodCollection.Add(Period.Parse(p));

            // The placeholder starts selected, so Next is disabled on the main page until a real
            // period is chosen; it is set before CurrentControl because canNextCommand reads
            // SelectedPeriod.IsFake.
            SelectedPeriod = PeriodCollection[0];

            // SourceEditUC is included only when the template has a Sources collection, and
            // SelectedSource starts on its first item, or null when that collection is empty.
            if (MTemplate.Sources != null)
            {
                SelectedSource = MTemplate.Sources.FirstOrDefault();
                _controls = new List<UserControl>()
                {
                    new Forms.MainDataUC()  { DataContext = this },
                    new Forms.SourceEditUC() { DataContext = this },
                    new Forms.DownloadFileUC() { DataContext = this }
                };
            }
            else
            {
                _controls = new List<UserControl>()
                {
                    new Forms.MainDataUC()  { DataContext = this },
                    new Forms.DownloadFileUC() { DataContext = this }
                };
            }

            // Both page lists hold at least two controls, so both buttons come out visible.
            IsNextVisible = _controls.Count > 1;
            IsPrevVisible = _controls.Count > 1;
            CurrentControl = _controls.First();

            MTemplate.PropertyChanged += MTemplate_PropertyChanged;
        }

        protected override void currentControl_changed()
        {
            // On the last page the Next button is relabelled as the finishing action; on every
            // other page the default label is restored.
            if (CurrentControl is Forms.DownloadFileUC)
                NextButtonText = "Готово";
            else
                NextButtonText = "Вперед";
        }

        public void CreateTemplateFileName()
        {
            // Builds folder\Name$Revision.mrpt: TemplateFolder D:\T, Name Plan and Revision 1.0
            // give D:\T\Plan$1.0.mrpt. Setting DownloadFileName re-queries both commands.
            this.DownloadFileName = string.Format(@"{0}\{1}${2}{3}", ConfigHelper.TemplateFolder, MTemplate.Models.Name, MTemplate.Models.Revision, ".mrpt");
        }

        private void MTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the template's DownloadFileName, as after a download, re-queries
            // DownloadCommand.
            if (e.PropertyName == "DownloadFileName") DownloadCommand.RaiseCanExecuteChanged();
        }

        public void Dispose()
        {
            // Detaches the handler added at the end of init, so the template's event no longer
            // keeps this view model reachable.
            if (MTemplate != null)
                MTemplate.PropertyChanged -= MTemplate_PropertyChanged;
        }

    }
}
