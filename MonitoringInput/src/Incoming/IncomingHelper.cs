using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter;
using Converter.Data;
using LocalStorage;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Wrappers;

namespace MonitoringInput.Incoming
{
    /// <summary>
    /// What the incoming list does with a file, without its windows: listing, the structural
    /// check of a report, and taking a document in where it belongs.
    /// </summary>
    public static class IncomingHelper
    {
        /// <summary>
        /// Every file of the incoming folder, subfolders included, as the incoming scan sees them;
        /// a file that cannot be read gives a wrapper of unknown kind with the error.
        /// </summary>
        public static List<CommonWrapper> GetIncomingWrappers()
        {
            var result = new List<CommonWrapper>();
            foreach (var f in Directory.GetFiles(ConfigHelper.IncomingRootFolder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    result.Add(CommonWrapper.ParseFromFile(f));
                }
                catch (Exception ex)
                {
                    Logger.Instance.Save(ex);
                    result.Add(new CommonWrapper(null) { FullFileName = f, DocType = DocTypeEnum.Unknown, DocTypeText = "Не определен",
                        CreationDate = File.GetCreationTime(f), ErrorText = string.Format("Файл недопустимого формата: {0}", ex.Message) });
                }
            }
            return result;
        }

        #region Check

        /// <summary>
        /// The checks of a received report that need no data: upload date, template revision,
        /// FGO sign and the sender's subtree. OK means the data check may follow.
        /// </summary>
        public static ReportCheckArg CheckReport(CommonWrapper wrapper)
        {
            var report = (Report)wrapper.Data;
            var arg = new ReportCheckArg { FileName = wrapper.FullFileName, CheckReport = CheckReportEnum.OK };
            if (report.IsNoSendDate)
                arg.CheckReport = CheckReportEnum.ReportNotUploadDate;
            else if (!ReportHelper.GetTemplateFileNames(a => a.Code == report.Code && a.Revision == report.Revision).Any())
            {
                arg.CheckReport = CheckReportEnum.WrongReportTemplateVersion;
                arg.ErrorDescription = string.Format("Не найден шаблон с шифром \"{0}\" версии \"{1}\"", report.Code, report.Revision);
            }
            else if (report.IsFGO != CurrentUser.Instance.IsFGO)
                arg.CheckReport = CheckReportEnum.DiffFGO;
            else if (!IsSubtreeAccepted(GetOwnMember(report.CodeFrom), GetReportTree(wrapper.FullFileName)))
                arg.CheckReport = CheckReportEnum.InvalidSubtree;
            return arg;
        }

        /// <summary>
        /// The sender's subtree that a report carries in its Tree element; null when it has none.
        /// </summary>
        public static Member GetReportTree(string fileName)
        {
            var tree = XElement.Parse(Converter.Utils.ReadFile(fileName)).Element("Tree");
            var e = tree == null ? null : tree.Element("Member");
            return e == null ? null : Member.Parse(e, null);
        }

        /// <summary>
        /// The organisation of the working tree with the code, removed ones left out.
        /// </summary>
        public static Member GetOwnMember(string code)
        {
            return Member.FindByCode(Member.LoadCollection(), code);
        }

        /// <summary>
        /// A received subtree is accepted when the working tree holds each of its nodes under the
        /// same parent (matched by Key, as Member.MergeMembersRecursive matches them).
        /// </summary>
        public static bool IsSubtreeAccepted(Member own, Member received)
        {
            if (received == null) return true;
            if (own == null) return false;
            return received.Children.All(c =>
            {
                var same = own.Children.FirstOrDefault(a => a.Key == c.Key);
                return same != null && IsSubtreeAccepted(same, c);
            });
        }

        /// <summary>
        /// Puts the merged subtree in the place of the organisation of the same code in the working
        /// tree, saves the tree and rebuilds the distribution file.
        /// </summary>
        public static void ReplaceMember(Member merged)
        {
            var items = Member.LoadCollection();
            var own = Member.Find(items, a => a.Key == merged.Key && !a.IsRemoved).First();
            var list = own.Parent == null ? items : own.Parent.Children;
            merged.Parent = own.Parent;
            list[list.IndexOf(own)] = merged;
            Member.SaveCollection(items, ConfigHelper.TreeFullFileName);
            Member.CreateDistributionFile(items);
        }

        #endregion

        #region Take in

        /// <summary>
        /// Whether the local storage already holds the request, response or ticket (by Id), as its
        /// answering or viewing window registers it.
        /// </summary>
        public static bool IsRegistered(CommonWrapper wrapper)
        {
            var s = Storage.Instance;
            switch (wrapper.DocType)
            {
                case DocTypeEnum.Request: return s.PwdRequests.Receive.Any(a => a.Id == ((PwdRequest)wrapper.Data).Id);
                case DocTypeEnum.Response: return s.PwdResponses.Receive.Any(a => a.Id == ((PwdResponse)wrapper.Data).Id);
                case DocTypeEnum.Ticket: return s.Tickets.Receive.Any(a => a.Id == ((Ticket)wrapper.Data).Id);
                case DocTypeEnum.PermissionOnEmptyRequest: return s.PermissionOnEmptyRequests.Receive.Any(a => a.Id == ((PermissionOnEmptyRequest)wrapper.Data).Id);
                case DocTypeEnum.PermissionOnEmptyResponse: return s.PermissionOnEmptyResponses.Receive.Any(a => a.Id == ((PermissionOnEmptyResponse)wrapper.Data).Id);
                default: return false;
            }
        }

        /// <summary>
        /// Takes the document in and removes it from the incoming folder: a template goes to the
        /// template folder, a report (in work) to the report folder, both into the received lists
        /// of the storage with tickets, responses and user information; a tree change script is
        /// applied to the tree and an update pack as the start-up applies the source folder.
        /// Requests are taken in by answering them. Returns the file's new place, if it has one; the
        /// caller saves the storage.
        /// </summary>
        public static string TakeIn(CommonWrapper wrapper)
        {
            var s = Storage.Instance;
            string target = null;
            switch (wrapper.DocType)
            {
                case DocTypeEnum.Template:
                    target = copyTo(wrapper.FullFileName, ConfigHelper.TemplateFolder);
                    var template = (Template)wrapper.Data.Clone();
                    template.CodeFrom = UpLevelUser.Instance.Code;
                    template.CodeTo = CurrentUser.Instance.Code;
                    s.Templates.Receive.Add(template);
                    break;
                case DocTypeEnum.Report:
                    target = copyTo(wrapper.FullFileName, ConfigHelper.ReportFolder);
                    var report = (Report)wrapper.Data.Clone();
                    report.CreationDate = DateTime.Now;
                    report.ReportStatus = ReportStatusEnum.InWork;
                    report.ErrorDescription = wrapper.CheckReportErrorDescription;
                    s.Reports.Receive.Add(report);
                    break;
                case DocTypeEnum.Ticket:
                    if (!IsRegistered(wrapper)) s.Tickets.Receive.Add((Ticket)wrapper.Data.Clone());
                    break;
                case DocTypeEnum.Response:
                    if (!IsRegistered(wrapper)) s.PwdResponses.Receive.Add((PwdResponse)wrapper.Data.Clone());
                    break;
                case DocTypeEnum.PermissionOnEmptyResponse:
                    if (!IsRegistered(wrapper)) s.PermissionOnEmptyResponses.Receive.Add((PermissionOnEmptyResponse)wrapper.Data.Clone());
                    break;
                case DocTypeEnum.UserInfo:
                    s.UserInformations.Receive.Add((UserInformation)wrapper.Data.Clone());
                    break;
                case DocTypeEnum.ChangeData:
                    // Rebuilds the distribution file and deletes the file.
                    Member.ChangeMembersTree((Script)wrapper.Data, wrapper.FullFileName, null, false, false, true, true);
                    s.Scripts.Receive.Add((Script)wrapper.Data);
                    return null;
                case DocTypeEnum.DataPack:
                    applyDataPack(wrapper.FullFileName);
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Документ \"{0}\" ({1}) не может быть принят без ответа", wrapper.FileName, wrapper.DocTypeText));
            }
            RemoveIncomingFile(wrapper);
            return target;
        }

        public static void RemoveIncomingFile(CommonWrapper wrapper)
        {
            ConfigHelper.DeleteFile(wrapper.FullFileName);
        }

        static string copyTo(string fileName, string folder)
        {
            var target = Path.Combine(folder, Path.GetFileName(fileName));
            ConfigHelper.CopyFile(fileName, target);
            return target;
        }

        /// <summary>
        /// An update pack (see PackMemberWrapper.MakeDataPack) brings templates and the tree: they
        /// go to the source folder, from which templates are copied and the tree is merged as on
        /// start-up.
        /// </summary>
        static void applyDataPack(string fileName)
        {
            string tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                Directory.CreateDirectory(tempFolder);
                Zip.Zip.Unzip(fileName, tempFolder);
                var files = XElement.Parse(Converter.Utils.ReadFile(Path.Combine(tempFolder, "files.xml"))).Element("FilesToCopy");
                Directory.CreateDirectory(Path.Combine(ConfigHelper.SourceFolder, "Templates"));
                foreach (var f in files.Elements("File"))
                {
                    var target = (string)f.Attribute("KeyFolder") == "SystemFolder"
                        ? ConfigHelper.InitTree
                        : Path.Combine(ConfigHelper.SourceFolder, "Templates", (string)f.Attribute("TargetFileName"));
                    ConfigHelper.CopyFile(Path.Combine(tempFolder, "Files", (string)f.Attribute("PacketFileName")), target);
                }
            }
            finally
            {
                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
            }

            ConfigHelper.CopySourceTemplates();
            if (File.Exists(ConfigHelper.InitTree) && CurrentUser.Instance.AppLevel != AppLevelEnum.Top)
            {
                if (Member.FindByCode(Member.LoadCollection(ConfigHelper.InitTree), CurrentUser.Instance.Code) == null)
                    Member.TryUpdateInitTreeFromWorkTree();
                if (Member.MergeTreeFiles(ConfigHelper.TreeFullFileName, ConfigHelper.InitTree, false))
                    Member.CreateDistributionFile(Member.LoadCollection());
            }
        }

        #endregion
    }
}
