using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Converter.ExcelConvert;
using MonitoringInput;
using MonitoringInput.ExternalData;
using Utils;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    // The report window and ReportObjLocal.ValidData cannot run under Mono: ReportData's Cell and
    // Paragraph hold WPF brushes and documents, and Converter.Data.Report (parsed by every report
    // search of ReportHelper) holds OrgMember with a ListCollectionView. These tests take the
    // formula engine of the checks and the template side of ReportHelper.
    [Collection("ConfigHelper")]
    public class ReportTests
    {
        public ReportTests()
        {
            NewDataFolders();
            // The templates below are not FGO; other tests may have left the shared user as one.
            MonitoringInput.ExternalData.CurrentUser.Instance.IsFGO = false;
            LocalStorage.Storage.CreateInstace(Path.Combine(ConfigHelper.DataRoot, "storage.xml"), ConfigHelper.StorageBackupFolder, 3);
        }

        // A check formula as ReportWindow.Calculation and ReportObjLocal.ValidData use it: postfix,
        // the cell references replaced by the cells' values, then evaluated.
        static object Check(string formula, params string[] values)
        {
            var postfix = PostfixNotationExpression.ConvertToPostfixNotation(formula);
            int v = 0;
            for (int i = 0; i < postfix.Length; i++)
                if (!PostfixNotationExpression.standart_operators.Contains(postfix[i]) && postfix[i].StartsWith("R"))
                    postfix[i] = values[v++];
            return PostfixNotationExpression.Result(postfix);
        }

        [Fact]
        public void FormulaPrecedenceBracketsAndReferences()
        {
            Assert.Equal(new[] { "RC", "R[-1]C", "2", "*", "1", "+", "<>" }, PostfixNotationExpression.ConvertToPostfixNotation("RC<>R[-1]C*2+1"));
            Assert.Equal(new[] { "R[@1]C", "-", "RC" }, PostfixNotationExpression.Separate("R[@1]C-RC"));
            Assert.True((bool)Check("RC<>R[-1]C*2+1", "10", "4"));   // 10 <> 9
            Assert.False((bool)Check("RC<>(R[-1]C+1)*2", "10", "4")); // 10 = 10
            Assert.Equal(-6m, Check("-2*3"));
            Assert.Equal(9m, Check("2+3^2-2"));
            Assert.True((bool)Check("RC>1000", "1 000,5")); // values as the window shows them
            Assert.True((bool)Check("RC<>\"\"", "x"));
            Assert.False((bool)Check("RC<>\"\"", ""));
        }

        [Fact] // as an Excel conditional format: a formula that fails does not hold
        public void DivisionByZeroDoesNotMarkTheCell()
        {
            Assert.Equal(false, Check("RC/R[1]C>0", "5", "0"));
            Assert.Equal(false, Check("RC/R[1]C<=0", "5", "0"));
            Assert.Equal(false, Check("RC+1>0", "abc"));
        }

        static Interval Quarter(int n) => new Interval
        {
            Key = n.ToString(), PrevKey = (n == 1 ? 4 : n - 1).ToString(), Name = new[] { "I", "II", "III", "IV" }[n - 1] + " квартал",
            Start = new Start { Day = 1, Month = n * 3 - 2 }, End = new End { Day = 28, Month = n * 3 },
            Present = new Present { Day = 15, Month = n % 4 * 3 + 1, IsDayUsed = true }
        };

        // A template as the template folder holds it: Name$Revision.mrpt with its checksum.
        static string SaveTemplate(string revision, string startedAt)
        {
            var file = Path.Combine(ConfigHelper.TemplateFolder, "Ф1$" + revision + ".mrpt");
            var period = new Period { Intervals = new System.Collections.ObjectModel.ObservableCollection<Interval>(Enumerable.Range(1, 4).Select(Quarter)) };
            WriteChecked(file, new XElement("Template",
                new XElement("SendingData", new XElement("Sender", new XAttribute("Name", "Минстат"), new XAttribute("Id", Guid.NewGuid()))),
                new XElement("Models", new XAttribute("GUID", Guid.NewGuid()), new XAttribute("Name", "Ф1"), new XAttribute("Code", "F1"),
                    new XAttribute("Revision", revision), new XAttribute("StartedAt", startedAt), new XAttribute("IsFGO", "false")),
                period.ToXElement()).ToString());
            return file;
        }

        [Fact] // the revision in force on the first day of the period is found again
        public void TemplateRevisionInForceIsFound()
        {
            SaveTemplate("1", "2015-01-01");
            SaveTemplate("2", "2016-07-01");
            Assert.Equal(2, ReportHelper.GetTemplateFileNames(t => t.Code == "F1").Count());
            Assert.Equal("2", ReportHelper.GetTemplateRevisionOnDate("F1", 2016, Quarter(3)));
            Assert.Equal("1", ReportHelper.GetTemplateRevisionOnDate("F1", 2016, Quarter(2)));
            Assert.Null(ReportHelper.GetTemplateRevisionOnDate("F1", 2014, Quarter(4)));

            // an older template without StartedAt and IsFGO counts from 2015 and is not FGO
            WriteChecked(Path.Combine(ConfigHelper.TemplateFolder, "Ф2$1.mrpt"), new XElement("Template",
                new XElement("Models", new XAttribute("Code", "F2"), new XAttribute("Revision", "1"))).ToString());
            Assert.Equal("2", ReportHelper.GetTemplateRevisionOnDate("F1", 2016, Quarter(3)));
            Assert.Equal("1", ReportHelper.GetTemplateRevisionOnDate("F2", 2015, Quarter(1)));
        }

        [Fact] // installed two years ago, nothing sent: every quarter since is due, the year turning after IV
        public void ReminderListsEveryPeriodDueSinceInstallation()
        {
            int year = DateTime.Now.Year - 2;
            var installed = new DateTime(year, 2, 1);
            Directory.SetCreationTime(ConfigHelper.SystemFolder, installed);
            Directory.SetLastWriteTime(ConfigHelper.SystemFolder, installed); // Mono takes the creation time from it
            SaveTemplate("1", "2015-01-01");

            var due = ReportHelper.GetTemplateRemindeInfo(new RunUser { Code = "713" }).Single().IntervalsByYear;
            Assert.Equal("F1_" + year + "_I квартал", due[0].Key);
            Assert.False(due[0].IsExistReport);
            Assert.True(due[0].IsDeliveryIntervalClosed);
            Assert.Equal(new[] { "I", "II", "III", "IV", "I" }, due.Take(5).Select(a => a.Interval.Name.Split(' ')[0]));
            Assert.Equal(year + 1, due[4].Year);
        }
    }
}
