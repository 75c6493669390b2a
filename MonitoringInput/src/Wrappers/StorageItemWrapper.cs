/*
 * Wraps a stored BaseItemData document for display. It classifies the wrapped object by its exact
 * runtime type into a DocTypeEnum value, derives a caption and yes/no flags from that value,
 * exposes the document as XML text, and opens the matching viewer window. Every flag and the
 * caption recompute DocType on each read, so a wrapper around an unrecognized type throws from any
 * of them. Open picks one branch by those flags; reports and templates are first located on disk
 * by matching their metadata, and a failed search is logged and shown to the user instead of
 * opening a window.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Windows.Documents.Serialization;
using System.Windows.Resources;
using System.Windows.Controls;

namespace MonitoringInput.Wrappers
{
    public class StorageItemWrapper : Shared.Base.BaseWrapper<Converter.Data.BaseItemData>
    {

        public StorageItemWrapper(Converter.Data.BaseItemData data)
            : base(data)
        {
        }

        public Converter.DocTypeEnum DocType
        {
            get
            {
                // Full type names are compared for equality, so only these exact classes match; a
                // subclass of any of them, or any other type, reaches the final throw.
                if (Data.GetType().FullName == typeof(Converter.Data.PwdRequest).FullName) return Converter.DocTypeEnum.Request;
                else if (Data.GetType().FullName == typeof(Converter.Data.PwdResponse).FullName) return Converter.DocTypeEnum.Response;
                else if (Data.GetType().FullName == typeof(Converter.Data.Ticket).FullName) return Converter.DocTypeEnum.Ticket;
                else if (Data.GetType().FullName == typeof(Converter.Data.Report).FullName) return Converter.DocTypeEnum.Report;
                else if (Data.GetType().FullName == typeof(Converter.Data.Template).FullName) return Converter.DocTypeEnum.Template;
                else if (Data.GetType().FullName == typeof(Converter.Data.PermissionOnEmptyRequest).FullName) return Converter.DocTypeEnum.PermissionOnEmptyRequest;
                else if (Data.GetType().FullName == typeof(Converter.Data.PermissionOnEmptyResponse).FullName) return Converter.DocTypeEnum.PermissionOnEmptyResponse;
                else if (Data.GetType().FullName == typeof(Converter.Data.UserInformation).FullName) return Converter.DocTypeEnum.UserInfo;
                else throw new InvalidOperationException(string.Format("Непредвиденный тип данных исходного класса: {0}", Data.GetType().FullName));
            }
        }

        public string Xml
        {
            get
            {
                // Serialized anew on every read through the data object's ToXElement.
                return Data.ToXElement().ToString();
            }
        }

        public string DocTypeText
        {
            get
            {
                // Calls DocType again for each comparison, so an unrecognized data type throws
                // here rather than reaching the final fallback text.
                if (DocType == Converter.DocTypeEnum.Request) return "Запрос на ввод противоречивых данных";
                else if (DocType == Converter.DocTypeEnum.Response) return "Ответ на запрос ввода противоречивых данных";
                else if (DocType == Converter.DocTypeEnum.Ticket) return "Квитанция";
                else if (DocType == Converter.DocTypeEnum.Report) return "Отчет";
                else if (DocType == Converter.DocTypeEnum.Template) return "Шаблон";
                else if (DocType == Converter.DocTypeEnum.PermissionOnEmptyRequest) return "Запрос на разрешение отсутствующего отчета в консолидированном отчете";
                else if (DocType == Converter.DocTypeEnum.PermissionOnEmptyResponse) return "Ответ на отсутствующий отчет в консолидированном отчете";
                else if (DocType == Converter.DocTypeEnum.UserInfo) return "Пользователь";
                else return "Не определено";
            }
        }

        public bool IsPermissionOnEmptyRequest
        {
            get
            {
                // Like the flags below, recomputed from DocType, which rereads the data type on
                // each access.
                return DocType == Converter.DocTypeEnum.PermissionOnEmptyRequest;
            }
        }

        public bool IsPermissionOnEmptyResponse
        {
            get
            {
                return DocType == Converter.DocTypeEnum.PermissionOnEmptyResponse;
            }
        }

        public bool IsRequest
        {
            get
            {
                return DocType == Converter.DocTypeEnum.Request;
            }
        }

        public bool IsResponse
        {
            get
            {
                return DocType == Converter.DocTypeEnum.Response;
            }
        }

        public bool IsTicket
        {
            get
            {
                return DocType == Converter.DocTypeEnum.Ticket;
            }
        }

        public bool IsReport
        {
            get
            {
                return DocType == Converter.DocTypeEnum.Report;
            }
        }

        public bool IsTemplate
        {
            get
            {
                return DocType == Converter.DocTypeEnum.Template;
            }
        }

        /// <summary>
        /// Each branch shows a modal window owned by owner, so Open returns only after it closes;
        /// UserInformation data matches no branch and opens nothing. The user argument is passed
        /// only to the report window.
        /// </summary>
        public void Open(System.Windows.Window owner, ExternalData.BaseUser user)
        {
            if (IsRequest)
            {
                // Request and response documents open different viewer types; each receives the
                // data cast to its concrete class.
                var w = new Incoming.RequestAndResponseWindow();
                w.ViewModel = new Incoming.RequestAndResponseViewModel(w, Data as Converter.Data.PwdRequest, true);
                w.Owner = owner;
                w.ShowDialog();
            }
            else if (IsResponse)
            {
                var w = new Incoming.ResponseViewWindow();
                w.ViewModel = new Incoming.ResponseViewViewModel(w, Data as Converter.Data.PwdResponse, false, false);
                w.Owner = owner;
                w.ShowDialog();
            }
            else if (IsTicket)
            {
                Incoming.TicketViewWindow window = new Incoming.TicketViewWindow();
                var vm = new Incoming.TicketViewViewModel(window, Data as Converter.Data.Ticket, null, true);
                window.ViewModel = vm;
                window.Owner = owner;
                window.ShowDialog();
            }
            else if (IsReport)
            {
                var report = (Data as Converter.Data.Report);
                string fileName = null;
                // Searches the report folder and the archive root for report files whose code,
                // sender and receiver codes, send date, revision, period interval and year all
                // equal this report's.
                var reports = ReportHelper.GetReportFileNames(new string[] { ConfigHelper.ReportFolder, ConfigHelper.ArcFolderRoot }, a => { 
                    return a.Code == report.Code && a.CodeFrom == report.CodeFrom && a.CodeTo == report.CodeTo && a.SendDate == report.SendDate && a.Revision == report.Revision && a.Period.Interval.Equals(report.Period.Interval) && a.Year == report.Year; }, null);
             
                // When several files match, the last one in the returned order is used.
                if (reports.Any()) fileName = reports.LastOrDefault();

                // With no match the message is written to the log and shown, and no window opens.
                if (string.IsNullOrEmpty(fileName))
                {
                    string msg = string.Format("Для отчета с\r\nшифром шаблона=\"{0}\",\r\n за отчетный период=\"{1}\", {2},\r\nотправитель=\"{3}\",\r\nполучатель=\"{4}\" не найден файл отчета.",
                        report.Code, report.Period != null ? report.Period.Interval.ToString() : "Не определен", report.Year, report.CodeFrom, report.CodeTo);
                    Logger.Instance.Save(msg);
                    System.Windows.MessageBox.Show(msg, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                }
                else
                {
                    var reportObj = new ReportObjLocal(fileName);
                    var window = new ReportWindow(reportObj.ro, user);
                    window.Owner = owner;
                    window.ShowDialog();
                }
            }
            else if (IsTemplate)
            {
                var template = (Data as Converter.Data.Template);
                // The first template file matching Code, Revision and Id is taken; FirstOrDefault
                // yields null when none matches.
                string fileName = ReportHelper.GetTemplateFileNames(a => a.Code == template.Code && a.Revision == template.Revision && a.Id == template.Id).FirstOrDefault();

                ModelWindow window = null;
                // Without a file the message is logged and shown, and window stays null.
                if (fileName == null)
                {
                    var msg = string.Format("Не найден файл для шаблона с параметрами: Code={0}, Revision={1}, Id={2}\r\nВозможно файл был удален", template.Code, template.Revision, template.Id);
                    Logger.Instance.Save(msg);
                    System.Windows.MessageBox.Show(msg, "Мониторинг", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
                else
                {
                    var templateObj = new ReportData.ModelObj(fileName);
                    window = new ModelWindow(templateObj);
                    window.Owner = owner;
                    window.ShowDialog();
                }
            }
            else if (IsPermissionOnEmptyRequest)
            {
                // Both permission-on-empty documents open their own window type, each with the
                // typed data cast from Data.
                ResponseWindows.ResponseOnEmptyReportSimpleWindow window = new ResponseWindows.ResponseOnEmptyReportSimpleWindow();
                window.ViewModel = new ResponseWindows.ResponseOnEmptyReportSimpleViewModel(window, Data as Converter.Data.PermissionOnEmptyRequest, true);
                window.Owner = owner;
                window.ShowDialog();
            }
            else if (IsPermissionOnEmptyResponse)
            {
                ResponseWindows.ResponseOnEmptyReportViewWindow window = new ResponseWindows.ResponseOnEmptyReportViewWindow();
                window.ViewModel = new ResponseWindows.ResponseOnEmptyReportViewViewModel(window, Data as Converter.Data.PermissionOnEmptyResponse, false);
                window.Owner = owner;
                window.ShowDialog();
            }

        }
    }
}
