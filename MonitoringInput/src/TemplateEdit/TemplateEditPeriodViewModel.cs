/*
 * Loads the Period section of a template XML file into an editable Period object for the edit
 * window, and on OK writes it back into the same file. The constructor parses the file once to
 * fill Period. Saving re-reads the file, swaps only the Period element, and rewrites the file with
 * a fresh checksum. Both commands close the owner window.
 */
#region Usings

using System.Collections.Generic;
using Shared.Base;
using Shared.Command;
using Converter;
using System.Xml.Linq;
using System.Windows;
using ReportData;
using MonitoringInput.ExternalData;
using System.Xml.Serialization;
using System.Xml.XPath;
using Converter.ExcelConvert;

#endregion

namespace MonitoringInput.TemplateEdit
{
    public class TemplateEditPeriodViewModel : BasePropertyChanged
    {
        private TemplateEditPeriodWindow _owner;
        private string _templateFileName;

        #region Свойства

        private Period _period;
        public Period Period
        {
            get { return _period; }
            set { _period = value; RaisePropertyChanged("Period"); }
        }
        #endregion

        #region Команды

        public DelegateCommand OkCommand { get; set; }
        private void onOkCommand(object data)
        {
            // Saves first, so if saveFile throws, neither the message nor the close happens and
            // the window stays open.
            saveFile();
            MessageBox.Show("Отредактированные данные шаблона сохранены", "Мониторинг", MessageBoxButton.OK, MessageBoxImage.Information);
            _owner.Close();
        }
        private bool canOkCommand(object data) { return true; }

        public DelegateCommand CancelCommand { get; set; }
        private void onCancelCommand(object data)
        {
            _owner.Close();
        }
        private bool canCancelCommand(object data) { return true; }
        #endregion

        #region Конструктор
        public TemplateEditPeriodViewModel(TemplateEditPeriodWindow owner, string templateFileName)
        {
            _owner = owner;
            _templateFileName = templateFileName;

            OkCommand = new DelegateCommand(onOkCommand, canOkCommand);
            CancelCommand = new DelegateCommand(onCancelCommand, canCancelCommand);
                        
            XElement xmlElement = XElement.Parse(Converter.Utils.ReadFile(_templateFileName));
            Period = Period.Parse(xmlElement.Element("Period"));
        }
        #endregion
        #region Методы
        private void saveFile()
        {
            // The file is parsed again instead of reusing the constructor's copy, so only Period
            // is replaced and everything else comes from the current file contents.
            XElement xmlElement = XElement.Parse(Converter.Utils.ReadFile(_templateFileName));
            XElement periodElement = xmlElement.Element("Period");
            // Both Period and Models must be children of the root, because Remove and
            // AddBeforeSelf are called on them directly. The new Period always lands just before
            // Models, wherever it stood before.
            periodElement.Remove();
            XElement modelsElement = xmlElement.Element("Models");
            modelsElement.AddBeforeSelf(Period.ToXElement());

            Converter.Utils.WriteFile(_templateFileName, xmlElement.ToString());
            // The checksum is refreshed after the write, so it matches the rewritten content.
            Converter.Utils.SaveCheckSum(_templateFileName);
        }
        #endregion
    }
}
