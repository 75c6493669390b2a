/*
 * Finds report (.rptm) and template (.mrpt) files by parsing each candidate and testing it against
 * a report, a user or a caller's predicate. It also rewrites the sender and receiver details in
 * report files the user picks, and builds the data object for a new report from a template. Every
 * public method holds the shared __locker for its whole run, so within the process these folder
 * scans, file rewrites and object builds run one at a time. The lock is shared with the other part
 * of this partial class. The list queries finish before they return, so callers get results that
 * no longer read the disk.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using MonitoringInput.Distribute;
using MonitoringInput.Dialogs;
using MonitoringInput.ExternalData;
using System.IO;
using Converter.Data;
using Converter.ExcelConvert;
using MonitoringInput.Wrappers;
using Wintellect.PowerCollections;
using LocalStorage;
using static ReportData.ReportObj;

#endregion

namespace MonitoringInput
{
    public static partial class ReportHelper
    {
        /// <summary>
        /// The single lock for every public method of both parts of this partial class; a caller
        /// already holding it may re-enter, since Monitor locks are reentrant.
        /// </summary>
        private static object __locker = new object();

        #region Общие

        public static void ReplaceReportsProperties(Window owner)
        {
            lock (__locker)
            {
                // Declared outside the try so the catch can hand the backup name to the restore
                // step.
                string bkfileName = null;
                try
                {
                    // The backup is taken before any file is touched, so a failure partway through
                    // a batch can roll back files that were already rewritten.
                    bkfileName = BackupRestoreHelper.Instance.MakeBackup();

                    OpenFileData fileData;
                    fileData = OpenFileWindow.SelectMany(
                        owner,
                        ConfigHelper.ReportFolder,
                        new[] {".rptm"},
                        SearchOption.TopDirectoryOnly,
                        "Выберите отчеты в которых нужно установить реквизиты текущей организации",
                        OpenFileViewTypeEnum.Report);

                    // A cancelled dialog returns here with no message, and the backup made above
                    // is kept.
                    if (fileData == null) return;

                    foreach (var file in fileData.Wrappers.Where(a => a.IsSelected))
                    {
                        // Tracks whether any of the six sender or receiver fields differ, so files
                        // that already match are not rewritten and keep their content and
                        // checksum.
                        var changed = false;
                        var root = XElement.Parse(Converter.Utils.ReadFile(file.FullFileName));
                        var report = MReport.Parse(root);

                        // Sender fields are compared with the current user and receiver fields
                        // with the up-level user; each mismatching field is overwritten in the
                        // parsed model.
                        if (report.SendingData.Sender.Code != CurrentUser.Instance.Code)
                        {
                            report.SendingData.Sender.Code = CurrentUser.Instance.Code;
                            changed = true;
                        }

                        if (report.SendingData.Sender.Name != CurrentUser.Instance.OrganizationName)
                        {
                            report.SendingData.Sender.Name = CurrentUser.Instance.OrganizationName;
                            changed = true;
                        }

                        if (report.SendingData.Sender.Id != CurrentUser.Instance.IdOrganization)
                        {
                            report.SendingData.Sender.Id = CurrentUser.Instance.IdOrganization;
                            changed = true;
                        }

                        if (report.SendingData.Receiver.Code != UpLevelUser.Instance.Code)
                        {
                            report.SendingData.Receiver.Code = UpLevelUser.Instance.Code;
                            changed = true;
                        }

                        if (report.SendingData.Receiver.Name != UpLevelUser.Instance.OrganizationName)
                        {
                            report.SendingData.Receiver.Name = UpLevelUser.Instance.OrganizationName;
                            changed = true;
                        }

                        if (report.SendingData.Receiver.Id != UpLevelUser.Instance.IdOrganization)
                        {
                            report.SendingData.Receiver.Id = UpLevelUser.Instance.IdOrganization;
                            changed = true;
                        }

                        if (changed)

                        {
                            // Attributes are reset to Normal before writing, so a read-only flag
                            // on the file does not block the write.
                            File.SetAttributes(file.FullFileName, FileAttributes.Normal);
                            // Only SendingData is replaced in the file as read: MReport does not carry
                            // every part of a report (comments, children's permissions, OrgMembers,
                            // Tree), so its ToXElement would drop them.
                            root.Element("SendingData").ReplaceWith(report.SendingData.ToXElement());
                            // The whole parsed root is written back, with only its SendingData
                            // element swapped.
                            Converter.Utils.WriteFile(file.FullFileName, root.ToString());
                            // The checksum is saved after the new content is written, so it
                            // matches what is now on disk.
                            Converter.Utils.SaveCheckSum(file.FullFileName);
                        }
                    }

                    // Shown after the loop even when no file needed a change.
                    MessageBox.Show("Реквизиты изменены успешно.", "MonitoringInput", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception exc)
                {
                    // Any failure in the backup, dialog, parse or write steps lands here; the
                    // error is logged before the restore is tried.
                    Logger.Instance.Save(exc);
                    try
                    {
                        // Rolls the data back from the backup made at the start, so files
                        // rewritten earlier in the loop are undone too.
                        BackupRestoreHelper.Instance.MakeRestore(bkfileName, false);
                        MessageBox.Show(
                            string.Format("В процессе изменения данных произошла ошибка:\r\n\"{0}\r\n\r\nИзменения данных были отменены.", exc.Message),
                            "MonitoringInput",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    catch (Exception exceptionBackup)
                    {
                        // A failed restore is logged and reported separately, with advice to
                        // restore from backup by hand.
                        Logger.Instance.Save(exceptionBackup);
                        MessageBox.Show(
                            string.Format("В процессе восстановления данных с резервной копии произошла ошибка:\r\n\"{0}\"\r\nРекомендуется выполнить восстановление с резервной копии.", exceptionBackup.Message),
                            "MonitoringInput",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
            }
        }

        #endregion

        #region Отчеты

        /// <summary>
        /// Найти последний почтительно отчет
        /// </summary>
        /// <returns>null если нет отчета</returns>
        /// <example>
        /// D$0305$713$20160929211741$101001001$000$50$5010/3-160мкг.rptm
        /// </example>
        public static string GetLastReportFile(Report report, BaseUser user, FolderSourceEnum sourceFolder = FolderSourceEnum.Local)
        {
            lock (__locker)
            {
                // The local report folder is the default; the Arc option switches to the archive
                // root. Both are searched recursively.
                var sourceFolderPath = ConfigHelper.ReportFolder;
                if (sourceFolder == FolderSourceEnum.Arc) sourceFolderPath = ConfigHelper.ArcFolderRoot;

                IEnumerable<string> filesWithRevision = null;
                // A fast prefilter on file names: a path qualifies if it contains
                // "FullName$Revision$CodeFrom" of the given report. The query is lazy, so the
                // directory is read again each time it is enumerated.
                filesWithRevision =
                    Directory.GetFiles(sourceFolderPath, "*", SearchOption.AllDirectories).Where(
                        a =>
                            Path.GetExtension(a) == ".rptm" && a.Contains(
                                string.Format("{0}${1}${2}", report.FullName, report.Revision, report.CodeFrom)));
                // When no file name matches the pattern, every .rptm file becomes a candidate, so
                // the parsed fields below decide the match.
                if (filesWithRevision == null || (filesWithRevision != null && !filesWithRevision.Any()))
                {
                    filesWithRevision = Directory.GetFiles(sourceFolderPath, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm");
                }
                var reports = new Dictionary<string, Report>();
                // Each candidate is parsed, and it counts only if it was sent to this user and
                // matches the report's code, sender code, interval, revision and year.
                foreach (var f in filesWithRevision)
                {
                    var allreport = Report.ParseFromFile(f);
                    if (allreport.CodeTo == user.Code &&
                        allreport.Code == report.Code &&
                        allreport.CodeFrom == report.CodeFrom &&
                        allreport.Period.Interval.Equals(report.Period.Interval) &&
                        allreport.Revision == report.Revision &&
                        allreport.Year == report.Year) reports.Add(f, allreport);
                }

                if (reports.Count > 0)
                {
                    // The entry with the latest SendDate wins; OrderBy is stable, so among equal
                    // dates the last one enumerated is returned.
                    var t = reports.OrderBy(a => a.Value.SendDate).LastOrDefault();
                    return t.Key;
                }

                // Null when no file passes the field check.
                return null;
            }
        }

        /// <summary>
        /// Returns every matching path rather than only the latest, with no file-name prefilter.
        /// </summary>
        public static IEnumerable<string> GetReportFileNames(Report report, BaseUser user, FolderSourceEnum sourceFolder = FolderSourceEnum.Local, bool isCheckRevision = true)
        {
            lock (__locker)
            {
                var sourceFolderPath = ConfigHelper.ReportFolder;
                if (sourceFolder == FolderSourceEnum.Arc) sourceFolderPath = ConfigHelper.ArcFolderRoot;

                var files = Directory.GetFiles(sourceFolderPath, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm");
                var result = new List<string>();
                foreach (var f in files)
                {
                    var allreport = Report.ParseFromFile(f);
                    // With isCheckRevision false, files of any revision match, as long as the
                    // other fields agree.
                    if (allreport.CodeTo == user.Code &&
                        allreport.Code == report.Code &&
                        allreport.CodeFrom == report.CodeFrom &&
                        allreport.Period.Interval.Equals(report.Period.Interval) &&
                        (isCheckRevision ? allreport.Revision == report.Revision : true) &&
                        allreport.Year == report.Year) result.Add(f);
                }
                return result;
            }
        }

        /// <summary>
        /// Scans each folder recursively and keeps the files whose parsed report passes check. If
        /// one folder lies inside another, a file in both is added once per folder.
        /// </summary>
        public static IEnumerable<string> GetReportFileNames(IEnumerable<string> folders, Func<Report, bool> check, Func<string, bool> filefilter = null)
        {
            lock (__locker)
            {
                var result = new List<string>();
                foreach (var folder in folders)
                {
                    IEnumerable<string> files = null;
                    // The optional filefilter tests the path before parsing, so rejected files are
                    // never read.
                    if(filefilter != null)
                    {
                        files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm" && filefilter(a));
                    }
                    else
                    {
                        files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".rptm");
                    }
                    foreach (var f in files)
                    {
                        var report = Report.ParseFromFile(f);
                        // check receives each parsed report and decides alone whether its path is
                        // kept.
                        if (check(report)) result.Add(f);
                    }
                }
                return result;
            }
        }
        #endregion

        #region Макеты

        public static IEnumerable<string> GetTemplateFileNames(Func<Template, bool> check)
        {
            lock (__locker)
            {
                var result = new List<string>(); 
                // Recursive search of the template folder; the extension test here is
                // case-sensitive.
                var files = Directory.GetFiles(ConfigHelper.TemplateFolder, "*", SearchOption.AllDirectories).Where(a => Path.GetExtension(a) == ".mrpt");
                foreach (var f in files)
                {
                    var template = Template.ParseFromFile(f);
                    if (check(template)) result.Add(f);
                }
                return result;
            }
        }

        public static IEnumerable<CommonWrapper> GetTemplateWrappers(string folder, SearchOption searchOption)
        {
            lock (__locker)
            {
                var result = new List<CommonWrapper>(); 
                // Unlike the search above, the extension is lower-cased first, so ".MRPT" files
                // are included.
                var files = Directory.GetFiles(folder, "*", searchOption).Where(a => Path.GetExtension(a).ToLower() == ".mrpt");
                foreach (var f in files)
                {
                    var wrapper = CommonWrapper.ParseFromFile(f);
                    // Only wrappers whose DocType is Template are returned. Any other .mrpt
                    // content is dropped without a message.
                    if (wrapper.DocType == Converter.DocTypeEnum.Template) result.Add(wrapper);
                }
                return result;
            }
        }

        #endregion

        /// <summary>
        /// Получить данные отчета для создании нового
        /// </summary>
        /// <param name="templateFileName">Путь к файлу макета</param>
        /// <param name="year">Год отчетности</param>
        /// <param name="selectedInterval">Выбранный период отчетности</param>
        /// <param name="user">Авторизованный пользователь</param>
        /// <returns>Данные для создания нового отчета</returns>
        public static ReportData.ReportObj GetReportDataForCreateNew(string templateFileName, int year, Interval selectedInterval, BaseUser user)
        {
            lock (__locker)
            {
                // The report object is built from the template file, and its fields are then
                // overwritten for the new report.
                ReportData.ReportObj result = new ReportObjLocal(templateFileName).ro;
                // The template's GUID is kept as the link back to the template, and the new report
                // gets its own GUID.
                result.Models_GUID_Template = result.Models_GUID;
                result.Models_GUID = Guid.NewGuid();
                //наборы данных для заполнения
                var members = Member.LoadCollection();
                //Отправитель
                result.SendingData_Sender_Name = user.OrganizationName;
                // Sender details come from the logged-in user.
                result.SendingData_Sender_Id = user.IdOrganization;
                result.SendingData_Sender_Code = user.Code;

                //Получатель
                IEnumerable<Distribute.Member> rs = new List<Distribute.Member>(
                    Distribute.Member.Find(members, a => a.Code == user.Code && !a.IsRemoved));

                // The member list is copied into a List above, so Count and ElementAt do not rerun
                // the search. Zero or several live members with the user's code throw, and the
                // message gives the count.
                if (rs.Count() != 1)
                    throw new InvalidOperationException(
                        string.Format("Среди организаций в дереве с шифром \"{0}\" найдено организаций: {1}", user.Code ?? "<null>", rs.Count()));

                //текущий
                Member current = rs.ElementAt(0);
                //корень
                Member root = current.FindUpToRoot(a => !a.IsTransit);
                // Receiver fields are filled from the member FindUpToRoot returns for the
                // non-transit test; if it returns null, they keep the values read from the
                // template.
                if (root != null)
                {
                    result.SendingData_Receiver_Name = root.Name;
                    // The member Id is a string; new Guid throws a FormatException if it is not in
                    // GUID form.
                    result.SendingData_Receiver_Id = new Guid(root.Id);
                    result.SendingData_Receiver_Code = root.Code;
                }

                // The year is stored as text in the report properties.
                result.Properties_Year = year.ToString();

                result.Models_StoreDate = DateTime.MinValue;

                // The chosen interval is copied into the report's own type. Key and PrevKey are
                // parsed as integers and throw on non-numeric text; each Pair holds (day, month).
                result.Interval = new ReportData.Interval
                {
                    Key = int.Parse(selectedInterval.Key),
                    PrevKey = int.Parse(selectedInterval.PrevKey),
                    Name = selectedInterval.Name,
                    Start = new Pair<int, int>(selectedInterval.Start.Day, selectedInterval.Start.Month),
                    End = new Pair<int, int>(selectedInterval.End.Day, selectedInterval.End.Month),
                    Present = new Pair<int, int>(selectedInterval.Present.Day, selectedInterval.Present.Month)
                };
                // Delta is copied only when the interval uses it; otherwise the field keeps
                // whatever the template gave.
                if (selectedInterval.Present.IsDeltaUsed) result.Interval.Delta = selectedInterval.Present.Delta;
                //значения
                result.ConvertValuesToDocument();

                // Values are converted into the document before the object is returned.
                return result;
            }
        }
    }
}
