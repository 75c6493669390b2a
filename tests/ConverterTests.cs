/*
 * Runs the converter end to end: it saves and parses exchange documents, checks the response codes
 * from Utils, evaluates file-name rules, and converts an XML spreadsheet into a template with a
 * checksum. The shipped CellParse and Periods data are read as the program reads them. Fixtures
 * come from static builders that share the fixed timestamp At, so serialized XML compares string
 * for string. Each file test writes into a new directory from NewDir. Round trips are checked by
 * comparing ToXElement().ToString() before and after, so any field lost on save or parse fails the
 * test.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Converter;
using Converter.Data;
using Converter.ExcelConvert;
using Xunit;
using static Tests.Helpers;
using U = Converter.Utils;
using X = Microsoft.Office.Interop.Excel;

namespace Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// A fixed moment with non-zero seconds, so a date written and read back must match
        /// exactly, down to the second.
        /// </summary>
        static readonly DateTime At = new DateTime(2024, 3, 5, 9, 7, 2);

        /// <summary>
        /// Month 1, day 1 through month 1, day 31, under key "1". The request, the empty request
        /// and the ticket's period all get a fresh copy of this interval.
        /// </summary>
        static Interval January()
        {
            return new Interval { Key = "1", Name = "Январь", Start = new Start { Month = 1, Day = 1 }, End = new End { Month = 1, Day = 31 } };
        }

        /// <summary>
        /// Every field is set, so the XML round trip checks each attribute. Ids come from
        /// Guid.NewGuid, so two calls give two different requests. The cell is row 3, column 2,
        /// value 5; the code test later changes only the value.
        /// </summary>
        static PwdRequest Request()
        {
            return new PwdRequest
            {
                Id = Guid.NewGuid(), CodeFrom = "A1", CodeTo = "B2", NameFrom = "Район", NameTo = "Область", IdFrom = Guid.NewGuid(), IdTo = Guid.NewGuid(),
                Author = "Иванов", CreationDate = At, Description = "Рост в 5 раз", IdTemplate = Guid.NewGuid(), IdReport = Guid.NewGuid(), CodeTemplate = "F1",
                Cell = new Cell { Row = 3, Col = 2, Value = 5 }, Transport = TransportEnum.ByPhone, ReportName = "Форма 1", Year = 2024, Interval = January()
            };
        }

        /// <summary>
        /// Fills the inputs that GenerateCheckSumForEmptyReport takes: both codes, template code
        /// and revision, member code, year and interval.
        /// </summary>
        static PermissionOnEmptyRequest EmptyRequest()
        {
            return new PermissionOnEmptyRequest
            {
                Id = Guid.NewGuid(), CodeFrom = "A1", CodeTo = "B2", Author = "Иванов", CreationDate = At, Description = "Нет отчета", Transport = TransportEnum.ByPhone,
                Year = 2024, CodeTemplate = "F1", RevisionTemplate = "2", MemberCode = "A1.3", MemberName = "Школа", Interval = January()
            };
        }

        [Fact]
        public void ExchangeDocumentsComeBackFromTheirFilesUnderTheirOwnExtension()
        {
            var dir = NewDir();
            var request = Request();
            // The response takes its data from the request. Its creation date is then pinned to
            // At, so the saved text does not depend on the clock.
            var response = PwdResponse.CreateFromRequest(request);
            response.CreationDate = At;
            response.Author = "Петров";
            response.Description = "Разрешено";
            response.Kod = "12345";
            var emptyRequest = EmptyRequest();
            var emptyResponse = PermissionOnEmptyResponse.CreateFromRequest(emptyRequest);
            emptyResponse.CreationDate = At;
            emptyResponse.Kod = "678";
            var template = new Template { Id = Guid.NewGuid(), Name = "F1", Revision = "2", Code = "F1", SendDate = At, StartedAt = At, CreationDate = At, CodeFrom = "B2", CodeTo = "A1" };
            var ticket = new Ticket { Id = Guid.NewGuid(), CodeFrom = "B2", CodeTo = "A1", CreationDate = At, TicketType = TicketTypeEnum.ClosePeriod, SourceData = template,
                Data = "Период закрыт", Period = new Period { Name = "Месяц", Year = 2024, Interval = January() }, CheckSum = "4242" };
            var user = new UserInformation { Id = Guid.NewGuid(), CodeFrom = "A1", CodeTo = "B2", CreationDate = At, ResponsibleFullName = "Иванов И.И.", ResponsiblePost = "Инженер",
                Phones = new ObservableCollection<Phone>(), EMails = new ObservableCollection<Email>() };
            // Each row holds a document, the extension its FileName must carry, and the parser for
            // that kind. The static ParseFromFile methods convert to Func<string, BaseItemData> as
            // method groups.
            var docs = new (BaseItemServiceData Doc, string Ext, Func<string, BaseItemData> Parse)[]
            {
                (request, ".mreq", PwdRequest.ParseFromFile), (response, ".mres", PwdResponse.ParseFromFile),
                (emptyRequest, ".mreqe", PermissionOnEmptyRequest.ParseFromFile), (emptyResponse, ".mrespe", PermissionOnEmptyResponse.ParseFromFile),
                (ticket, ".mtic", Ticket.ParseFromFile), (user, ".mufo", UserInformation.ParseFromFile)
            };
            foreach (var d in docs)
            {
                // SaveToFile names the file itself, so the path is rebuilt from the document's
                // FileName.
                d.Doc.SaveToFile(dir);
                var file = Path.Combine(dir, d.Doc.FileName);
                Assert.Equal(d.Ext, Path.GetExtension(file)); // the program tells a document's kind by it
                Assert.Equal(d.Doc.ToXElement().ToString(), d.Parse(file).ToXElement().ToString());
            }
            // TicketTypeText is derived from TicketType after parsing. ClosePeriod yields the text
            // for a closed reporting period.
            Assert.Equal("Отчетный период закрыт", Ticket.ParseFromFile(Path.Combine(dir, ticket.FileName)).TicketTypeText);

            // The script is not written with SaveToFile. It goes through U.WriteFile under a name
            // chosen here, then ParseFromFile reads it back.
            var script = new Script("OrganizationTree") { CodeFrom = "B2", Description = "Новая школа" };
            var add = new OrganizationAdd();
            add.OrganizationList.Add(new Organization { Id = Guid.NewGuid(), Name = "Школа", Code = "A1.3", ParentCode = "A1" });
            script.OrganizationScriptItemList.Add(add);
            var scriptFile = Path.Combine(dir, "ОргДерево_B2.mdata");
            U.WriteFile(scriptFile, script.ToXElement().ToString());
            Assert.Equal(script.ToXElement().ToString(), Script.ParseFromFile(scriptFile).ToXElement().ToString());
        }

        [Fact]
        public void PhoneCodeOfTheAnsweringSideIsAcceptedOnlyForTheSameRequest()
        {
            // The requester keeps its request; the other side answers from the request file.
            var dir = NewDir();
            var request = Request();
            request.SaveToFile(dir);
            var received = PwdRequest.ParseFromFile(Path.Combine(dir, request.FileName));
            // The answering side computes the code from the parsed copy. Equality with the code
            // built from the original shows that every input to the code survives the file.
            string kod = U.GenerateResponseKod(received.Cell, received.IdTemplate, received.CodeFrom, received.CodeTo, TransportEnum.ByPhone, received.Year, received.Interval);
            Assert.Equal(kod, U.GenerateResponseKod(request.Cell, request.IdTemplate, request.CodeFrom, request.CodeTo, TransportEnum.ByPhone, request.Year, request.Interval));
            Assert.Equal(31, request.Interval.End.Day); // the interval is not changed by the code
            // The code depends on each input checked here: the transport (ByPhone vs CSTU), the
            // cell value (5 vs 6) and the template id each give a different code.
            Assert.NotEqual(kod, U.GenerateResponseKod(request.Cell, request.IdTemplate, request.CodeFrom, request.CodeTo, TransportEnum.CSTU, request.Year, request.Interval));
            Assert.NotEqual(kod, U.GenerateResponseKod(new Cell { Row = 3, Col = 2, Value = 6 }, request.IdTemplate, request.CodeFrom, request.CodeTo, TransportEnum.ByPhone, request.Year, request.Interval));
            Assert.NotEqual(kod, U.GenerateResponseKod(request.Cell, Guid.NewGuid(), request.CodeFrom, request.CodeTo, TransportEnum.ByPhone, request.Year, request.Interval));

            var empty = EmptyRequest();
            empty.SaveToFile(dir);
            var got = PermissionOnEmptyRequest.ParseFromFile(Path.Combine(dir, empty.FileName));
            // The same check for the empty-report code. A different member code (A1.3 vs A1.4) or
            // transport (ByPhone vs Http) must change it.
            string emptyKod = U.GenerateCheckSumForEmptyReport(got.CodeFrom, got.CodeTo, got.CodeTemplate, got.RevisionTemplate, got.MemberCode, TransportEnum.ByPhone, got.Year, got.Interval);
            Assert.Equal(emptyKod, U.GenerateCheckSumForEmptyReport(empty.CodeFrom, empty.CodeTo, empty.CodeTemplate, empty.RevisionTemplate, empty.MemberCode, TransportEnum.ByPhone, empty.Year, empty.Interval));
            Assert.NotEqual(emptyKod, U.GenerateCheckSumForEmptyReport(empty.CodeFrom, empty.CodeTo, empty.CodeTemplate, empty.RevisionTemplate, "A1.4", TransportEnum.ByPhone, empty.Year, empty.Interval));
            Assert.NotEqual(emptyKod, U.GenerateCheckSumForEmptyReport(empty.CodeFrom, empty.CodeTo, empty.CodeTemplate, empty.RevisionTemplate, empty.MemberCode, TransportEnum.Http, empty.Year, empty.Interval));
        }

        /// <summary>
        /// Builds one operation argument whose Value is either text or a Reference, as
        /// ArgumentContentType says.
        /// </summary>
        static Argument Arg(PartTypeEnum type, object value)
        {
            return new Argument { ArgumentContentType = type, Value = value };
        }

        [Fact]
        public void FileNameRuleJoinsTextReferencesAndOperationsOfTheTemplate()
        {
            // The rule is evaluated against this XML. Models carries Code "A17" and Period carries
            // Year 2024.
            var root = new MTemplate { Models = new Models { Name = "F1", Code = "A17" }, Period = new Period { Name = "Месяц", Year = 2024 } }.ToXElement();
            var year = new Reference { Element = "Period", Attribute = "Year" };
            // Period/Year plus the text "1". Worked through: 2024 + 1 gives 2025.
            var nextYear = new Operation { Name = OperationValueEnum.Addition, Arguments = new[] { Arg(PartTypeEnum.Reference, year), Arg(PartTypeEnum.Value, "1") }.ToList() };
            var rule = new FileNameCreationRule
            {
                Parts = new ObservableCollection<Part>
                {
                    new Part { PartType = PartTypeEnum.Value, Value = "Отчет_" },
                    new Part { PartType = PartTypeEnum.Reference, Value = new Reference { Element = "Models", Attribute = "Code" } },
                    new Part { PartType = PartTypeEnum.Value, Value = "_" },
                    new Part { PartType = PartTypeEnum.Operation, Value = nextYear }
                }
            };
            // Parts are joined in order: "Отчет_" + "A17" + "_" + "2025".
            Assert.Equal("Отчет_A17_2025", rule.GetValue(root));
            Assert.Equal("Отчет_A17_2025", FileNameCreationRule.Parse(rule.ToXElement()).GetValue(root)); // as saved and read back

            // The rule's part holds this same Operation object, so mutating it changes what the
            // rule computes.
            nextYear.Name = OperationValueEnum.Subtraction;
            nextYear.Arguments[0] = Arg(PartTypeEnum.Reference, new Reference { Element = "Models", Attribute = "Code" });
            // Subtraction now has the text "A17" as an operand, and evaluation throws
            // InvalidOperationException instead of producing a name.
            Assert.Throws<InvalidOperationException>(() => rule.GetValue(root)); // text cannot be subtracted

            // An empty text argument, as the template saves it, keeps its place when the report reads it
            var written = new Operation { Name = OperationValueEnum.Addition, Arguments = new[] { Arg(PartTypeEnum.Value, ""), Arg(PartTypeEnum.Reference, year) }.ToList() }.ToXElement();
            // ReportData.Operation reads from an XmlElement, so the saved XElement is reloaded
            // into an XmlDocument first.
            var read = new ReportData.Operation(new XmlDocument { InnerXml = written.ToString() }.DocumentElement);
            // A text argument reads back as a string. A reference reads back as a Pair of element
            // and attribute. The empty string stays at index 0, so later arguments keep their
            // positions.
            Assert.Equal(new object[] { "", new Wintellect.PowerCollections.Pair<string, string>("Period", "Year") }, read.Arguments);
        }

        /// <summary>
        /// A two-sheet XML Spreadsheet workbook. Data has a header cell merged across two columns,
        /// and a second row of formulas on Ref!R1C1 (7, so 7&gt;5 and 14). It also has conditional
        /// formatting on R2C1. Tests change it with string Replace, so each search text must match
        /// this constant exactly.
        /// </summary>
        const string Book = @"<?xml version='1.0'?>
<Workbook xmlns='urn:schemas-microsoft-com:office:spreadsheet' xmlns:ss='urn:schemas-microsoft-com:office:spreadsheet' xmlns:x='urn:schemas-microsoft-com:office:excel'>
 <ExcelWorkbook xmlns='urn:schemas-microsoft-com:office:excel'/>
 <Styles/>
 <Worksheet ss:Name='Data'>
  <Table ss:ExpandedColumnCount='3' ss:ExpandedRowCount='2'>
   <Column ss:Width='60'/><Column ss:Width='40'/>
   <Row ss:Height='20'><Cell ss:MergeAcross='1'><Data ss:Type='String'>Итого</Data></Cell><Cell><Data ss:Type='Number'>5</Data></Cell></Row>
   <Row><Cell ss:Formula='=Ref!R1C1&gt;5'><Data ss:Type='Boolean'>1</Data></Cell><Cell ss:Formula='=Ref!R1C1*2'><Data ss:Type='Number'>14</Data></Cell></Row>
  </Table>
  <ConditionalFormatting xmlns='urn:schemas-microsoft-com:office:excel'>
   <Range>R2C1</Range><Condition><Value1>R2C1</Value1><Format Style='color:#9C0006;background:#FFC7CE'/></Condition>
  </ConditionalFormatting>
 </Worksheet>
 <Worksheet ss:Name='Ref'><Table><Row><Cell><Data ss:Type='Number'>7</Data></Cell></Row></Table></Worksheet>
</Workbook>";

        [Fact]
        public void WorkbookBecomesATemplateWithSheetsCellsSourcesAndConditions()
        {
            // No style here: converting one names WPF's Color, which Mono cannot load. Excel writes ss:Index
            // on the row after an empty one.
            var dir = NewDir();
            var book = Path.Combine(dir, "Форма.xls");
            // Moves the formula row to row 3 with ss:Index, leaving row 2 empty. The row count and
            // the condition's cell are moved with it.
            File.WriteAllText(book, Book.Replace("ss:ExpandedRowCount='2'", "ss:ExpandedRowCount='3'").Replace("R2C1", "R3C1").Replace("<Row><Cell ss:Formula", "<Row ss:Index='3'><Cell ss:Formula"));

            var template = MTemplate.ParseFromExcelFile(book, new[] { "NoReadOnly" }, null);
            // Conversion must leave no intermediate .xml file beside the workbook.
            Assert.False(File.Exists(book + ".xml"));
            Assert.Equal(new[] { "Data", "Ref" }, template.Models.ModelList.Select(m => m.SheetName));
            var data = template.Models.ModelList[0];
            // The size comes from the expanded counts: 3 rows by 3 columns.
            Assert.Equal((3, 3), (data.Rows, data.Columns));
            var id = template.Sources.Single().SheetNames.Single().ID; // both formulas share one source
            // With no CellParse file given, only the sheet name is replaced by its source id in
            // braces; R1C1 is kept as written. Row 2 is zero-based and is the third spreadsheet
            // row.
            Assert.Equal(new[] { "={" + id + "}R1C1>5", "={" + id + "}R1C1*2" }, data.Cells.Where(c => c.Row == 2).Select(c => c.Formula));
            // The condition whose Value1 names R3C1 ends up with that cell's formula text.
            Assert.Equal("={" + id + "}R1C1>5", data.ConditionalFormattings.Single().Conditions.Single().Value);

            // Saved as the template wizard does it
            template.SendingData = new SendingData { Sender = new Sender { Name = "Область", Id = Guid.NewGuid() } };
            template.Models.GUID = Guid.NewGuid();
            data.Dimensions = new Converter.ExcelConvert.Dimension.Dimensions();
            data.Dimensions.RowCollection.Add(new Converter.ExcelConvert.Dimension.Row { Number = 2 });
            var file = Path.Combine(dir, "F1$1.mrpt");
            U.WriteFile(file, template.ToXElement().ToString());
            // A file with no stored checksum validates as None, not as Invalid.
            Assert.Equal(CheckSumValidEnum.None, U.ValidateCheckSum(file));
            U.SaveCheckSum(file);
            Assert.Equal(CheckSumValidEnum.Valid, U.ValidateCheckSum(file));
            var root = XElement.Parse(U.ReadFile(file));
            // The checksum stored under Properties/CheckSum is a uint. It must equal both what
            // GetChecksum computes and what Template parsing reports.
            Assert.Equal(uint.Parse(root.Element("Properties").Element("CheckSum").Value), MTemplate.GetChecksum(file));
            Assert.Equal(MTemplate.GetChecksum(file), Template.ParseFromFile(file).FileData.FileCheckSum);

            var source = root.Element("Sources").Element("Source").Element("SheetName");
            Assert.Equal(("Ref", id.ToString()), (source.Value, source.Attribute("ID").Value));
            var cells = root.Element("Models").Element("Model").Element("Cells").Elements("Cell").ToList();
            // Indices are zero-based. MergeAcross 1 becomes ColumnSpan 2, and Width 100 is the sum
            // of the spanned columns, 60 + 40. Height 20 comes from the row.
            Assert.Equal("<Cell Row=\"0\" Column=\"0\" ColumnSpan=\"2\" IsReadonly=\"true\" Width=\"100\" Height=\"20\"><Data Type=\"String\">Итого</Data></Cell>", cells[0].ToString(SaveOptions.DisableFormatting));
            // The merged cell fills columns 0 and 1, so the next cell in the row lands in column
            // 2.
            Assert.Equal("2", cells[1].Attribute("Column").Value);
            var format = root.Descendants("ConditionalFormatting").Single();
            // R3C1 becomes R2C0, both indices zero-based. Of the style only the background is
            // kept; the colour is dropped.
            Assert.Equal(("R2C0", "background:#FFC7CE"), (format.Element("Range").Value, format.Element("Condition").Element("Format").Attribute("Style").Value));
            // Read back as MReport.Parse reads a report's models, they keep the conditions and the rows' numbers
            var read = ReportModels.Parse(root.Element("Models")).ModelList[0];
            Assert.Equal(("R2C0", "={" + id + "}R1C1>5"), (read.ConditionalFormattings.Single().Range.Value, read.ConditionalFormattings.Single().Conditions.Single().Value));
            Assert.Equal(2, read.Dimensions.RowCollection.Single().Number);
            // A hairline border has no ss:Weight; its Border as the conversion keeps it, read as the template editor reads it
            var border = new ReportData.Border_(new XmlDocument { InnerXml = new Border { Position = "Bottom", LineStyle = "Continuous" }.ToXElement().ToString() }.DocumentElement);
            // With no weight given, the read border's Weight is the enum's zero value.
            Assert.Equal((X.XlBordersIndex.xlEdgeBottom, X.XlLineStyle.xlContinuous, (X.XlBorderWeight)0), (border.BordersIndex, border.LineStyle, border.Weight));

            // Changing any text after SaveCheckSum makes the stored sum disagree with the content.
            U.WriteFile(file, U.ReadFile(file).Replace("Итого", "Всего"));
            Assert.Equal(CheckSumValidEnum.Invalid, U.ValidateCheckSum(file));

            // Excel writes widths with a decimal point, and ss:Index with ss:Span after a gap
            File.WriteAllText(book, Book.Replace("<Column ss:Width='60'/><Column ss:Width='40'/>", "<Column ss:Width='60.5'/><Column ss:Index='2' ss:Span='1' ss:Width='40'/>"));
            var widths = MTemplate.ParseFromExcelFile(book, new[] { "NoReadOnly" }, null).Models.ModelList[0].Cells.Where(c => c.Row == 0).Select(c => c.Width);
            // The merged header width is 60.5 + 40 = 100.5; the third cell takes the second
            // column's 40.
            Assert.Equal(new[] { 100.5, 40 }, widths);
        }

        // The data files shipped beside the program (copied into this output folder with it)
        static string Shipped(params string[] path) => Path.Combine(new[] { AppDomain.CurrentDomain.BaseDirectory }.Concat(path).ToArray());

        [Fact]
        public void ShippedCellParseRewritesAbsoluteReferencesZeroBasedAndKeepsRelativeOnes()
        {
            var book = Path.Combine(NewDir(), "Форма.xls");
            // Adds a third row that mixes relative references, absolute ones and a quoted "R1C1"
            // literal. It also widens the condition's range and gives it a mixed expression.
            File.WriteAllText(book, Book.Replace("ss:ExpandedRowCount='2'>", "ss:ExpandedRowCount='3'>").Replace("</Row>\n  </Table>", @"</Row>
   <Row><Cell ss:Formula='=SUM(R[-2]C:R[-1]C)-R1C3'/><Cell ss:Formula='=ROUND(RC[-1]/R2C[-1],2)&amp;&quot;R1C1&quot;'/><Cell ss:Formula='=RC2+R1C'/></Row>
  </Table>").Replace("<Range>R2C1</Range><Condition><Value1>R2C1</Value1>", "<Range>R2C1:R3C2</Range><Condition><Value1>RC&gt;R1C3*R[1]C</Value1>"));

            var model = MTemplate.ParseFromExcelFile(book, new[] { "NoReadOnly" }, Shipped("Service", "CellParse.xml")).Models.ModelList[0];
            // The formula starts with "=" and then a braced Guid, which is 38 characters long.
            var id = model.Cells.Single(c => c.Row == 1 && c.Column == 0).Formula.Substring(1, 38);
            // Absolute parts lose one: R1C1 becomes R0C0, R1C3 becomes R0C2, RC2 becomes RC1, R1C
            // becomes R0C. Bracketed offsets such as R[-2]C are left as they are, and so is text
            // inside quotes.
            Assert.Equal(new[] { "=" + id + "R0C0>5", "=" + id + "R0C0*2", "=SUM(R[-2]C:R[-1]C)-R0C2", "=ROUND(RC[-1]/R1C[-1],2)&\"R1C1\"", "=RC1+R0C" },
                model.Cells.Where(c => c.Formula != null).Select(c => c.Formula));
            var condition = model.ConditionalFormattings.Single().Conditions.Single().Value;
            Assert.Equal("RC>R0C2*R[1]C", condition);
            // the report resolves every operand starting with R against the cell checked
            Assert.Equal(new[] { "RC", "R0C2", "R[1]C", "*", ">" }, Utils.PostfixNotationExpression.ConvertToPostfixNotation(condition));
        }

        [Fact]
        public void ShippedPeriodsChainTheQuartersAndTheYear()
        {
            // read as the template wizard reads it
            var periods = XElement.Parse(File.ReadAllText(Shipped("ExcelConvert", "Data", "Periods.xml"))).Elements("Period").Select(Period.Parse).ToList();
            Assert.Equal(new[] { "Квартальный", "Годовой" }, periods.Select(p => p.Name));
            var quarters = periods[0];
            Assert.Equal(new[] { "I квартал", "II квартал", "III квартал", "IV квартал" }, quarters.Intervals.Select(i => i.Name));
            Assert.Equal("I квартал", quarters.FindNextInterval(quarters.Intervals[3]).Name);
            Assert.Equal("IV квартал", quarters.FindPrevInterval(quarters.Intervals[0]).Name);
            // Noon on 30 June, 2024, still falls in the second quarter, so the time of day does
            // not push the date past the interval's end.
            Assert.Equal("II квартал", quarters.Intervals.Single(i => i.ContainsDate(2024, new DateTime(2024, 6, 30, 12, 0, 0))).Name);
            var year = periods[1].Intervals.Single();
            // The yearly period has one interval, which is its own next.
            Assert.Equal(("Годовой период", year), (year.Name, periods[1].FindNextInterval(year)));
            // In every shipped interval the submission day equals the end day, compared as
            // CalendarDay.
            Assert.All(periods.SelectMany(p => p.Intervals), i => Assert.Equal<CalendarDay>(i.End, i.Present));
            // "Сдача: смещение" of 0 days, as the template editor saves it, reads back as a delta
            Assert.True(Present.Parse(new Present { IsDeltaUsed = true, Delta = 0 }.ToXElement()).IsDeltaUsed);
        }
    }
}
