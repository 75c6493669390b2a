/*
 * Tests the exchange of files between organisations: reading the incoming folder, taking each kind
 * of document in, and checking permission and delivery codes. A tree 01 > 02 > 02.1 is saved with
 * the user at 02, and local storage is set up anew for each test. Helper methods build forms,
 * requests, users and tickets addressed from 02.1 to 02. Kod builds a code the same way for both
 * sides, and Resolved rebuilds it from a stored response.
 */
using System;
using System.IO;
using System.Linq;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using LocalStorage;
using MonitoringInput;
using MonitoringInput.Distribute;
using MonitoringInput.ExternalData;
using MonitoringInput.Incoming;
using MonitoringInput.Wrappers;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    // The user is 02 in the tree 01 > 02 > 02.1; files arrive in the incoming folder.
    [Collection("ConfigHelper")]
    public class ExchangeTests
    {
        /// <summary>
        /// One template id for the whole class, so templates, requests and codes built in different
        /// helpers refer to the same template.
        /// </summary>
        static readonly Guid IdTemplate = Guid.NewGuid();
        string In => ConfigHelper.IncomingRootFolder;

        // Mono: the first compile of Report.ParseFromFile fails on OrgMember's WPF field, later ones pass.
        static ExchangeTests()
        {
            // The empty path makes the call fail. The exception is swallowed, because only the
            // first compile matters.
            try { Report.ParseFromFile(""); } catch (Exception) { }
        }

        public ExchangeTests()
        {
            NewDataFolders();
            // Storage is initialised after the new folders exist, so each test starts with empty
            // journals.
            EntryPointHelper.InitLocalStorage();
            CurrentUser.Instance.Code = "02";
            var top = Node("01", null);
            Node("02.1", Node("02", top));
            SaveTree(ConfigHelper.TreeFullFileName, top);
        }

        // A template or a report of 02.1 to 02.
        string Form(string file, bool isReport, bool checkSum = true)
        {
            var fileName = Path.Combine(In, file);
            // The sender is 02.1 and the receiver is 02. Templates carry the class's template id,
            // and reports get a new id each time. The period is the request's quarter.
            Converter.Utils.WriteFile(fileName, $@"<Root><SendingData><Sender Name=""A"" Id=""{Guid.NewGuid()}"" Code=""02.1"" />
<Receiver Name=""B"" Id=""{Guid.NewGuid()}"" Code=""02"" /></SendingData><Models GUID=""{(isReport ? Guid.NewGuid() : IdTemplate)}"" Name=""F1""
Revision=""1"" FullName=""Form 1"" Code=""A17"" UploadDate=""2024-05-01T10:00:00"" /><Properties><Year>2024</Year></Properties>
<Period Name=""Квартал"">{Request().Interval.ToXElement()}</Period></Root>");
            // Without a saved checksum the file is read as NoCheckSum.
            if (checkSum) Converter.Utils.SaveCheckSum(fileName);
            return fileName;
        }

        /// <summary>
        /// Interval holds the first quarter, with key 1 and previous key 4. Both the code and the
        /// period in Form use it.
        /// </summary>
        static PwdRequest Request() => new PwdRequest
        {
            Id = Guid.NewGuid(), CreationDate = DateTime.Now, IdTemplate = IdTemplate, IdReport = Guid.NewGuid(), Year = 2024,
            CodeFrom = "02.1", CodeTo = "02", Cell = new Cell { Row = 3, Col = 4, Value = "150" },
            Interval = new Interval { Key = "1", PrevKey = "4", Name = "I квартал", Start = new Start { Day = 1, Month = 1 }, End = new End { Day = 31, Month = 3 } }
        };

        static UserInformation User() => new UserInformation { Id = Guid.NewGuid(), CodeFrom = "02.1", CodeTo = "02", ResponsibleFullName = "Ivanov", ResponsiblePost = "head" };
        static Ticket Ticket() => new Ticket { Id = Guid.NewGuid(), CodeFrom = "01", CodeTo = "02", CreationDate = DateTime.Now };

        /// <summary>
        /// The code depends on the cell, template, year and interval as well as on both sides'
        /// codes and the transport. A change to any of them gives a different code.
        /// </summary>
        static string Kod(PwdRequest r, string reportCreator, string responseCreator, TransportEnum transport) =>
            Converter.Utils.GenerateResponseKod(r.Cell, r.IdTemplate, reportCreator, responseCreator, transport, r.Year, r.Interval);

        // The code as Cell.IsResolve regenerates it from a stored response.
        static string Resolved(PwdResponse r) => Kod(r, r.CodeTo, r.CodeFrom, r.Transport);

        [Fact]
        public void IncomingFilesAreReadAsWhatTheyAre()
        {
            Form("t.mrpt", false);
            Form("r.rptm", true, false);
            var bad = Form("bad.rptm", true);
            // The text is edited after the checksum was saved, so the stored sum no longer
            // matches.
            File.WriteAllText(bad, File.ReadAllText(bad).Replace("Form 1", "Form 2"));   // changed after the checksum
            Ticket().SaveToFile(In);
            Request().SaveToFile(In);
            PwdResponse.CreateFromRequest(Request()).SaveToFile(In);
            User().SaveToFile(In);
            Converter.Utils.WriteFile(Path.Combine(In, "s.mdata"), "<Script TargetType=\"OrganizationTree\" CodeFrom=\"01\" CodeTo=\"02\" />");

            // Generated names of tickets, requests, responses and users have the kind before '$'.
            // Names without '$' stay whole, which gives one key per file.
            var w = IncomingHelper.GetIncomingWrappers().ToDictionary(a => a.FileName.Split('$')[0]);
            foreach (var (key, kind) in new[] { ("t.mrpt", DocTypeEnum.Template), ("r.rptm", DocTypeEnum.Report), ("Квитанция", DocTypeEnum.Ticket),
                ("Запрос", DocTypeEnum.Request), ("Ответ", DocTypeEnum.Response), ("Пользователь", DocTypeEnum.UserInfo), ("s.mdata", DocTypeEnum.ChangeData) })
                Assert.Equal(kind, w[key].DocType);
            Assert.Equal(CheckReportEnum.Unchcked, w["t.mrpt"].CheckReportResult); // valid: left to the check
            Assert.Equal(CheckReportEnum.NoCheckSum, w["r.rptm"].CheckReportResult);
            Assert.Equal(CheckReportEnum.InvalidCheckSum, w["bad.rptm"].CheckReportResult);
            Assert.True(w["bad.rptm"].HasError);
            // The addressee; a template goes to all below.
            Assert.All(w.Values, a => Assert.Equal(a.IsTemplate ? null : a.IsResponse ? "02.1" : "02", a.Data.CodeTo));
        }

        [Fact]
        public void TakingInPutsEachKindWhereItBelongs()
        {
            Form("t.mrpt", false);
            Form("r.rptm", true);
            var ticket = Ticket();
            ticket.SaveToFile(In);
            var user = User();
            user.SaveToFile(In);
            Converter.Utils.WriteFile(Path.Combine(In, "s.mdata"), "<Script TargetType=\"OrganizationTree\" CodeFrom=\"01\" CodeTo=\"02\">" +
                "<OrganizationAdd><Organization Id=\"" + Guid.NewGuid() + "\" Code=\"02.2\" Name=\"Org 02.2\" ParentCode=\"02\" /></OrganizationAdd></Script>");
            // An update pack with a template (see MakeDataPack).
            var pack = NewPath();
            // The pack is a zipped folder. files.xml maps each file in Files to a target name and
            // a key folder, here 1.dat to t2.mrpt in the template folder.
            Directory.CreateDirectory(Path.Combine(pack, "Files"));
            File.Move(Form("t2.mrpt", false), Path.Combine(pack, "Files", "1.dat"));
            Converter.Utils.WriteFile(Path.Combine(pack, "files.xml"), "<Root><FilesToCopy SenderCode=\"01\" SenderName=\"Org 01\">" +
                "<File PacketFileName=\"1.dat\" TargetFileName=\"t2.mrpt\" KeyFolder=\"TemplateFolder\" /></FilesToCopy></Root>");
            Zip.Zip.ZipFiles(pack, Path.Combine(In, "p.dpzip"), null);

            // Every wrapper is taken in. The incoming folder must end empty, with each kind in its
            // own place: templates in their folder, the report in the report folder and journal,
            // and the script's 02.2 under 02.
            foreach (var w in IncomingHelper.GetIncomingWrappers())
                IncomingHelper.TakeIn(w);

            Assert.Empty(Directory.GetFiles(In, "*", SearchOption.AllDirectories));
            Assert.All(new[] { "t.mrpt", "t2.mrpt" }, f => Assert.True(File.Exists(Path.Combine(ConfigHelper.TemplateFolder, f))));
            var report = Storage.Instance.Reports.Receive.Last();
            Assert.Equal(ReportStatusEnum.InWork, report.ReportStatus);
            Assert.Equal(new[] { Path.Combine(ConfigHelper.ReportFolder, "r.rptm") }, ReportHelper.GetReportFileNames(new[] { ConfigHelper.ReportFolder }, a => a.Id == report.Id));
            Assert.Contains(Storage.Instance.Templates.Receive, a => a.Id == IdTemplate && a.CodeTo == "02");
            Assert.Contains(Storage.Instance.Tickets.Receive, a => a.Id == ticket.Id);
            Assert.Contains(Storage.Instance.UserInformations.Receive, a => a.Id == user.Id);
            Assert.Equal("02", Find("02.2").Parent.Code);
        }

        [Fact] // 02.1 asks by file, 02 answers by file (RequestAndResponseViewModel's code)
        public void PermissionAnsweredByFileIsAcceptedByTheAskingSide()
        {
            Request().SaveToFile(In);
            var asked = IncomingHelper.GetIncomingWrappers().Single();
            var request = (PwdRequest)asked.Data;
            var response = PwdResponse.CreateFromRequest(request);
            response.Transport = TransportEnum.SystemMonitoring;
            // As in Resolved, the report creator is the asker 02.1 and the response creator is 02.
            response.Kod = Kod(request, request.CodeFrom, "02", TransportEnum.SystemMonitoring);
            // The request file is removed so that only the response is left for Single.
            IncomingHelper.RemoveIncomingFile(asked);
            response.SaveToFile(In);

            IncomingHelper.TakeIn(IncomingHelper.GetIncomingWrappers().Single());   // at 02.1
            var got = Storage.Instance.PwdResponses.Receive.Single(a => a.Id == response.Id);
            // The stored response's code must match the one rebuilt from its own fields, so the
            // asking side accepts it.
            Assert.Equal(got.Kod, Resolved(got));
        }

        [Fact] // 02 reads the code of ResponseViewModel out; RequestViewModel checks it at 02.1
        public void PermissionAnsweredByPhoneIsAcceptedByTheAskingSide()
        {
            var request = Request();
            // 02 computes the code from the asker's code and its own. The request side gets the
            // same value from its CodeFrom and CodeTo.
            var spoken = Kod(request, "02.1", CurrentUser.Instance.Code, TransportEnum.ByPhone);
            request.Transport = TransportEnum.ByPhone;
            Assert.Equal(spoken, Kod(request, request.CodeFrom, request.CodeTo, TransportEnum.ByPhone));
            var response = PwdResponse.CreateFromRequest(request);    // as the report window stores it
            Assert.Equal(spoken, Resolved(response));
            // The same request with a different transport gives a different code.
            Assert.NotEqual(spoken, Kod(request, "02.1", "02", TransportEnum.File));
        }

        [Fact] // 02 reads the code of its copy out (ReplayDeliveredReportViewModel); the sender looks it up (RegisterReportTicketManualViewModel)
        public void DeliveryCodeByPhoneFindsTheSentVersion()
        {
            var report = Report.ParseFromFile(Form("r.rptm", true));
            // The clone differs only in a send date one day earlier. It matches the report in year
            // and interval, so only the checksum can tell the two apart.
            var older = (Report)report.Clone();
            older.SendDate = older.SendDate.AddDays(-1);
            Storage.Instance.Reports.Send.Add(older);
            Storage.Instance.Reports.Send.Add(report);    // as the report window journals an upload
            // The journal goes through ToXElement and Parse to compare the values as stored, not
            // the objects in memory.
            var journal = Reports.Parse(Storage.Instance.Reports.ToXElement());   // as the storage file keeps it

            var spoken = Converter.Utils.GetReportStorageItemCheckSum(report);
            var found = journal.Send.Where(a => a.Year == report.Year && a.Period.Interval.Equals(report.Period.Interval)
                && Converter.Utils.GetReportStorageItemCheckSum(a) == spoken);
            // Exactly one entry matches, the later report, so the send date enters the checksum.
            Assert.Equal(report.SendDate, found.Single().SendDate);
        }

        [Fact]
        public void JournalListsWhatWasSentAndReceived()
        {
            var request = Request();
            Storage.Instance.PwdRequests.Send.Add(request);
            User().SaveToFile(In);
            IncomingHelper.TakeIn(IncomingHelper.GetIncomingWrappers().Single());

            var s = Storage.Instance;
            // The sent request, the user info taken in and the other received lists are merged
            // into one list of BaseItemData and wrapped.
            var journal = s.PwdRequests.Send.Concat<BaseItemData>(s.UserInformations.Receive).Concat(s.Reports.Receive).Concat(s.Tickets.Receive)
                .Select(a => new StorageItemWrapper(a)).ToList();   // as StorageListViewModel lists them
            Assert.Equal("Запрос на ввод противоречивых данных", journal.Single(a => a.Data == request).DocTypeText);
            Assert.Contains(journal, a => a.DocTypeText == "Пользователь");
            // No entry falls back to the undetermined type text.
            Assert.DoesNotContain(journal, a => a.DocTypeText == "Не определено");
        }
    }
}
